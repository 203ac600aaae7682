using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;

using LanvaTor.Entities;

namespace LanvaTor.Utility.ResourceDB
{
    /// <summary>
    /// Tree of the prefabs under Resources/Prefab/, built on first use: folders and assets as
    /// ResourceItems (resources[ID]), the prefab paths ("Folder\Name") and the entity prefabs.
    /// Custom assets added later are dropped again by ResetResources.
    /// </summary>
    public class ResourceDB
    {
        private static ResourceDB instance;

        public List<ResourceItem> resources = new List<ResourceItem>();
        public ResourceItem root;
        public int indexID;

        public List<ShEntity> entityArray = new List<ShEntity>();
        public List<string> prefabArray = new List<string>();

        // Items from ID builtinCount on were added after the build
        private int builtinCount;

        public static ResourceDB Instance
        {
            get
            {
                if (instance == null)
                {
                    // Assigned before building, because every ResourceItem adds itself through
                    // Instance.
                    instance = new ResourceDB();
                    instance.Build();
                }
                return instance;
            }
        }

        private void Build()
        {
            root = new ResourceItem("", "", ResourceItem.Type.Folder);
            if (Directory.Exists(Paths.absolutePrefabPath))
            {
                AddFolder(Paths.absolutePrefabPath, "");
            }
            builtinCount = resources.Count;
            BPLogger.LogVerbose($"[RDB] {prefabArray.Count} prefabs, {entityArray.Count} entities");
        }

        private void AddFolder(string absolutePath, string path)
        {
            foreach (var directory in Directory.GetDirectories(absolutePath).OrderBy(x => x, StringComparer.Ordinal))
            {
                var folder = new ResourceItem(Path.GetFileName(directory), path, ResourceItem.Type.Folder);
                folder.AddRelationships();
                AddFolder(directory, Combine(path, folder.name));
            }

            foreach (var file in Directory.GetFiles(absolutePath).OrderBy(x => x, StringComparer.Ordinal))
            {
                var prefabPath = Combine(path, Path.GetFileNameWithoutExtension(file));
                var prefab = Resources.Load<GameObject>(Paths.prefabsDirectory + prefabPath);
                if (!prefab)
                {
                    continue;
                }

                var asset = new ResourceItem(Path.GetFileName(file), path, ResourceItem.Type.Asset);
                asset.AddRelationships();
                prefabArray.Add(prefabPath);

                var entity = prefab.GetComponent<ShEntity>();
                if (entity)
                {
                    // The same index SceneManager files the prefab path under.
                    entity.index = asset.name.GetPrefabIndex();
                    entityArray.Add(entity);
                }
            }
        }

        private static string Combine(string path, string name)
        {
            return string.IsNullOrEmpty(path) ? name : path + Paths.resourcePathSeparator + name;
        }

        /// <summary>
        /// The folder at path ('\' or '/' between names, "" for the root); missing folders are
        /// created.
        /// </summary>
        public ResourceItem GetFolder(string path)
        {
            var folder = root;
            var folderPath = "";
            foreach (var name in (path ?? "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var child = folder.GetChild(name);
                if (child == null)
                {
                    child = new ResourceItem(name, folderPath, ResourceItem.Type.Folder);
                    child.AddRelationships();
                }
                folder = child;
                folderPath = Combine(folderPath, name);
            }
            return folder;
        }

        public IEnumerable<ResourceItem> GetAllAssets(string searchText)
        {
            return root.GetChildren(searchText, ResourceItem.Type.Asset, true);
        }

        /// <summary>
        /// Forgets every item added since the build, e.g. the assets of unloaded bundles.
        /// </summary>
        public void ResetResources()
        {
            resources.RemoveRange(builtinCount, resources.Count - builtinCount);
            indexID = builtinCount;
            foreach (var item in resources)
            {
                item.children?.RemoveAll(id => id >= builtinCount);
            }
        }
    }
}
