/*
 * Gathers the file names, folder names, extensions and type-name prefixes the program uses into
 * constants and static fields. The static readonly paths are built once, during type
 * initialization, either through AbsolutePath, which anchors them beside the data folder, or
 * through Path.Combine on Unity's persistent data or data path. ResourceFilename trims a
 * backslash-separated resource path down to its last segment.
 */
using System.IO;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class Paths
    {
        public enum PathType { Null, File, Directory }

        public const uint maxPath = 260;

        public const string windowsAppName = "LanvaTor.exe";
        public const string linuxAppName = "bpgameserver.x86_64";
        public const string testSuffix = "test";

        public const string gameWebsite = "https://game.example/";

        public const string serverLog = "Server.log";

        /// <summary>
        /// These readonly fields are fixed on first use of the class, so they reflect
        /// Application.dataPath and isEditor at that moment; in the editor, groups.json resolves
        /// under the inserted LanvaTor/ folder.
        /// </summary>
        public static readonly string groupsFile = AbsolutePath("groups.json");

        public static readonly string serverInfoFile = AbsolutePath("server_info.txt");

        public static readonly string serverStartedFile = AbsolutePath("server.tmp");

        public static readonly string settingsFile = AbsolutePath("settings.json");

        public static readonly string translationsFile = AbsolutePath("translations.json");

        public static readonly string absoluteMapsPath = AbsolutePath("Maps/");

        public static readonly string absoluteWorkshopPath = AbsolutePath("Workshop/");

        public static readonly string absolutePluginsPath = AbsolutePath("Plugins/");

        public static readonly string absoluteAssetBundlesPath = AbsolutePath("AssetBundles/");

        public static readonly string absolutePrefabSnapshotsPath = AbsolutePath("PrefabSnapshots/");

        public static readonly string absoluteCustomSnapshotsPath = AbsolutePath("CustomSnapshots/");

        /// <summary>
        /// ResourceFilename splits on this backslash, not on the forward slash that AbsolutePath
        /// uses.
        /// </summary>
        public const char resourcePathSeparator = '\\';

        public const string wildcard = "*";

        public const string textureExtension = ".png";
        public const string mapExtension = ".bpm";
        public const string pluginExtension = ".dll";
        public const string assetBundleExtension = "";
        public const string whitelistFile = "whitelist.txt";
        public const string npcFile = "npc_names.txt";
        public const string folderAssetFile = "AssetBundles";
        public const string tempAssetFile = "TempAsset";
        public const string autosaveFile = "Autosave.bpm";
        public const string workshopInfo = "info.json";
        public const string appIdFile = "steam_appid.txt";
        public const string iconFile = "icon.jpg";

        public const string contentFolder = "content/";
        public const string buildFolder = "LanvaTor/";
        public const string customFolder = "Custom";

        public const string blankUrl = "about:blank";

        public const string publicHttp = "/public/";
        public const string publicHttpCef = "/public/cef/";

        /// <summary>
        /// Local web root on disk, placed beside the data folder like the other AbsolutePath
        /// entries, unlike the relative /public/ strings above.
        /// </summary>
        public static readonly string localHttp = AbsolutePath("www/");

        public const string propertiesPrefix = "LanvaTor.Properties.";
        public const string entitiesPrefix = "LanvaTor.Entities.";
        public const string propertiesSuffix = "Properties";
        public const string referenceSuffix = "Reference";
        public const string domainSuffix = ", Scripts";

        public const string exportScriptsPath = "Scripts/Export/ClassProperties/";
        public const string scriptsPath = "Assets/Scripts/Actionable/Entity";
        public const string exportEntitiesPath = "Assets/ExportEntities";
        public const string exportPackagePath = "LanvaTor/BPResources.unitypackage";
        public const string prefabsDirectory = "Prefab/";

        public const string entityNameField = "entityName";
        public const string selfReferenceName = "self";

        /// <summary>
        /// Unlike the AbsolutePath entries, the database and cache live under Unity's persistent
        /// data folder, so the editor folder insertion does not apply to them.
        /// </summary>
        public static readonly string databaseFile = Path.Combine(Application.persistentDataPath, "users.db");

        public static readonly string absoluteCefServerPath = AbsolutePath("CEF/SharedPluginServer.exe");

        public static readonly string absoluteCachePath = Path.Combine(Application.persistentDataPath, "Cache/");
        /// <summary>
        /// Path.Combine joins dataPath, "Resources/" and prefabsDirectory, giving dataPath +
        /// "/Resources/Prefab/".
        /// </summary>
        public static readonly string absolutePrefabPath = Path.Combine(Application.dataPath, "Resources/", prefabsDirectory);

        public static string[] scenes = new string[] { "Assets/Scenes/Main.unity", "Assets/Scenes/Builder.unity" };

        /// <summary>
        /// Relative path to the git ref file that holds the commit of the remote master branch.
        /// </summary>
        public const string gitHead = ".git/refs/remotes/origin/master";

        /// <summary>
        /// Keeps dataPath up to and including its last '/', which is the folder holding the data
        /// folder. Example: "/g/BP_Data" with "groups.json" gives "/g/groups.json". In the editor,
        /// "LanvaTor/" is inserted after that folder.
        /// </summary>
        public static string AbsolutePath(string relativePath)
        {
            // If dataPath contains no '/', LastIndexOf gives -1, the +1 makes it 0 and the prefix
            // is empty, so only the relative path (after buildFolder in the editor) is returned.
            var absolute = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/') + 1);

            if(Application.isEditor)
            {
                absolute += buildFolder;
            }

            return absolute + relativePath;
        }

        /// <summary>
        /// Returns the text after the last backslash: "Prefab\Door" gives "Door", a path without
        /// any backslash comes back unchanged, and a path ending in a backslash gives an empty
        /// string.
        /// </summary>
        public static string ResourceFilename(string path)
        {
            var index = path.LastIndexOf(resourcePathSeparator);

            return (index < 0) ? path : path.Substring(index + 1);
        }
    }
}
