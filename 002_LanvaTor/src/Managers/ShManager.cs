using LanvaTor.Entities;
using LanvaTor.Utility;
using LanvaTor.Utility.Jobs;
using LanvaTor.Utility.Missions;
using ENet;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Host = ENet.Host;

namespace LanvaTor.Managers
{
    /// <summary>
    /// Root of scene 0, shared by server and client. Awake creates and joins the other managers and
    /// decides the mode from the command line: -batchmode or -singleplayer make a server, anything
    /// else the client.
    /// </summary>
    public class ShManager : MonoBehaviour
    {
        /// <summary>
        /// Must match between client and server; Authenticate refuses any other text.
        /// </summary>
        private const string versionNumber = "1.0";

        /// <summary>
        /// Points the game's web services at another site (e.g. http://127.0.0.1:8000/); the game's
        /// own site otherwise.
        /// </summary>
        private const string websiteVariable = "LANVATOR_WEBSITE";

        /// <summary>
        /// Delta type of TransferMoney for money that comes from nowhere, e.g. a new character's
        /// start money.
        /// </summary>
        public const byte Treasury = DeltaInv.AddToMe;

        // ENet peer timeouts: limit, minimum and maximum (ms)
        private const uint timeoutLimit = 32;
        private const uint timeoutMinimum = 5000;
        private const uint timeoutMaximum = 30000;

        private const int randomVectorCount = 256;
        private const int randomVectorSeed = 1;

        public static bool gameStarted;
        public static Language language;
        public static JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public SvManager svManager;
        public ClManager clManager;

        [NonSerialized] public bool isServer;
        [NonSerialized] public bool isClient;
        [NonSerialized] public Host host;

        // Networking
        public ushort offlinePort = 5558;
        public string localHost = "127.0.0.1";
        public ushort MasterPort = 5555;

        // Game data
        public ShPlayer[] skinPrefabs = new ShPlayer[0];
        public JobInfo[] jobInfo = new JobInfo[0];
        public ShWearable[] nullWearable = new ShWearable[0];
        public ShItem[] requestableItems = new ShItem[0];
        public ShEquipable hands;
        public ShEquipable surrender;
        public ShItem money;
        public ShItem lockpick;
        public ShItem toolkit;
        public ShItem bomb;
        public ShRestraint handcuffs;
        public ShHealer defibrillator;
        public ShExtinguisher extinguisher;
        public int apartmentLimit = 30;
        public float collisionDamageMinimum = 10f;

        // Ground friction by collider tag; the three arrays run in parallel
        [SerializeField] private string[] frictionTags = new string[0];
        [SerializeField] private WheelFrictionCurve[] forwardFrictions = new WheelFrictionCurve[0];
        [SerializeField] private WheelFrictionCurve[] sidewaysFrictions = new WheelFrictionCurve[0];
        [NonSerialized] public Dictionary<string, WheelFrictionCurve> forwardFriction = new Dictionary<string, WheelFrictionCurve>();
        [NonSerialized] public Dictionary<string, WheelFrictionCurve> sidewaysFriction = new Dictionary<string, WheelFrictionCurve>();

        // Settings
        public float xSensitivity = 1f;
        public float ySensitivity = 1f;

        [NonSerialized] public Mission[] missions;
        [NonSerialized] public Language[] languages;
        [NonSerialized] public Vector2[] randomVector;
        [NonSerialized] public List<ShJail> jails = new List<ShJail>();
        [NonSerialized] public List<PhoneCall> phoneCalls = new List<PhoneCall>();
        [NonSerialized] public List<RequestItem> requestItems = new List<RequestItem>();

        private string website;

        public string Version => versionNumber;
        public bool testVersion => Version.EndsWith(Paths.testSuffix);

        public string VersionURL => website + "version.txt";
        public string NewsURL => website + "news.txt";
        public string ServerlistSourceURL => website + "serverlist.txt";
        public string MasterHostURL => website + "master.txt";

        protected void Awake()
        {
            // Statics outlive a reload of the scene.
            gameStarted = false;

            var args = Environment.GetCommandLineArgs();
            isServer = Application.isBatchMode || args.Contains("-singleplayer");
            isClient = !isServer;

            website = Environment.GetEnvironmentVariable(websiteVariable);
            if (string.IsNullOrWhiteSpace(website))
            {
                website = Paths.gameWebsite;
            }
            else if (!website.EndsWith("/"))
            {
                website += "/";
            }

            languages = new Language[]
            {
                new LanguageEN(0, "en", "English", "English"),
                new LanguagePL(1, "pl", "Polish", "Polski"),
                new LanguageRU(2, "ru", "Russian", "Русский"),
                new LanguageES(3, "es", "Spanish", "Español"),
                new LanguageBR(4, "pt-BR", "Portuguese (Brazil)", "Português (Brasil)"),
                new LanguageTR(5, "tr", "Turkish", "Türkçe"),
                new LanguageFR(6, "fr", "French", "Français"),
                new LanguageDE(7, "de", "German", "Deutsch")
            };
            language = languages[Mathf.Clamp(PlayerPrefs.GetInt(PrefsKey.languageKey, 0), 0, languages.Length - 1)];
            xSensitivity = PlayerPrefs.GetFloat(PrefsKey.xSensitivityKey, xSensitivity);
            ySensitivity = PlayerPrefs.GetFloat(PrefsKey.ySensitivityKey, ySensitivity);

            missions = new Mission[]
            {
                new LastManStanding(this, 0, "Last Man Standing"),
                new BattleRoyale(this, 1, "Battle Royale"),
                new PrisonBrawl(this, 2, "Prison Brawl"),
                new DrunkenPrisonBrawl(this, 3, "Drunken Prison Brawl"),
                new Race(this, 4, "Race")
            };

            // One request per requestable item, at its index
            for (var i = 0; i < requestableItems.Length; i++)
            {
                requestItems.Add(new RequestItem(this, i));
            }

            // One phone call per job, at its index
            for (var i = 0; i < jobInfo.Length; i++)
            {
                phoneCalls.Add(new PhoneCall(this, (byte)i, (Required.JobIndex)i));
            }

            // Shots pick their spread from this table by ammo count, so every peer must build the
            // same one: a fixed seed.
            var random = new System.Random(randomVectorSeed);
            randomVector = new Vector2[randomVectorCount];
            for (var i = 0; i < randomVector.Length; i++)
            {
                var angle = random.NextDouble() * 2 * Math.PI;
                var radius = Math.Sqrt(random.NextDouble());
                randomVector[i] = new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }

            for (var i = 0; i < frictionTags.Length; i++)
            {
                forwardFriction[frictionTags[i]] = forwardFrictions[i];
                sidewaysFriction[frictionTags[i]] = sidewaysFrictions[i];
            }

            // Map objects sit under SceneManager, which sits under this object, so they find this
            // manager with GetComponentInParent.
            var sceneManager = GetComponentInChildren<SceneManager>(true);
            if (!sceneManager)
            {
                AddManager<SceneManager>();
            }

            if (!svManager)
            {
                svManager = GetComponentInChildren<SvManager>(true);
            }
            if (!svManager)
            {
                svManager = AddManager<SvManager>();
            }
            svManager.manager = this;

            if (!clManager)
            {
                clManager = GetComponentInChildren<ClManager>(true);
            }
            if (isClient && !clManager)
            {
                clManager = AddManager<ClManager>();
            }
            if (clManager)
            {
                clManager.manager = this;
                // A server has no screen, so its client half never runs.
                clManager.enabled = isClient;
            }

            Debug.Log($"[SH] v{Version} starting as {(isServer ? "server" : "client")}");
        }

        /// <summary>
        /// A server starts here; a client's ClManager shows the main menu in its own Start.
        /// </summary>
        protected void Start()
        {
            if (isServer)
            {
                StartCoroutine(StartServer());
            }
        }

        private IEnumerator StartServer()
        {
            // One frame, so that every Start has run first: SvManager.Start reads settings.json.
            yield return null;

            svManager.StartServer();
            // The NPC and transport pools need the map's waypoints and entities.
            svManager.InitializeStartEntities();
            gameStarted = true;
        }

        private T AddManager<T>() where T : MonoBehaviour
        {
            var managerObject = new GameObject(typeof(T).Name);
            managerObject.transform.SetParent(transform, false);
            return managerObject.AddComponent<T>();
        }

        /// <summary>
        /// Only a process started in batch mode hosts a dedicated server.
        /// </summary>
        public bool StartAsServer()
        {
            if (!Application.isBatchMode)
            {
                Debug.LogError("[SRV] A dedicated server must be started with -batchmode");
                return false;
            }

            Debug.Log("[SRV] Starting dedicated server..");
            return true;
        }

        /// <summary>
        /// Port 0 gives a host that only connects out; any other port listens there, on hostName
        /// when one is given. A failed start returns a host whose IsSet is false.
        /// </summary>
        public Host StartHost(int peerLimit, ushort port, string hostName = null)
        {
            var newHost = new Host();
            try
            {
                if (port == 0)
                {
                    newHost.Create(null, peerLimit);
                }
                else
                {
                    var address = new Address { Port = port };
                    if (!string.IsNullOrWhiteSpace(hostName) && !address.SetHost(hostName))
                    {
                        Debug.LogError($"[NET] Cannot resolve host name: {hostName}");
                        return newHost;
                    }

                    newHost.Create(address, peerLimit);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[NET] Cannot start host on port {port}: {e.Message}");
            }

            return newHost;
        }

        public void ConfigurePeer(Peer peer)
        {
            peer.Timeout(timeoutLimit, timeoutMinimum, timeoutMaximum);
        }

        /// <summary>
        /// Connects this client to a server; ClManager services host from here on and takes the
        /// server's peer from the Connect event.
        /// </summary>
        public void InitializeClient(string ip, ushort port, string serverName)
        {
            Library.Initialize();
            if (host != null && host.IsSet)
            {
                host.Flush();
                host.Dispose();
            }

            host = StartHost(1, 0);
            var address = new Address { Port = port };
            if (!host.IsSet || !address.SetHost(ip))
            {
                clManager.ShowGameMessage($"Cannot connect to {ip}:{port}");
                clManager.ShowMainMenu();
                return;
            }

            Debug.Log($"[CLT] Connecting to {serverName} ({ip}:{port})");
            Client.DiscordSDK.DiscordController.Instance.JoinGame(serverName);
            ConfigurePeer(host.Connect(address));
        }

        public string[] MapFileArray()
        {
            Directory.CreateDirectory(Paths.absoluteMapsPath);
            var maps = Directory.GetFiles(Paths.absoluteMapsPath, Paths.wildcard + Paths.mapExtension);
            Array.Sort(maps, StringComparer.Ordinal);
            return maps;
        }

        public static ShEntity GetEntity(int index)
        {
            return MonoBehaviourSingleton<SceneManager>.Instance.entityCollection.TryGetValue(index, out var entity) ? entity : null;
        }

        public static T GetEntity<T>(int index) where T : ShEntity
        {
            return GetEntity(index) as T;
        }

        /// <summary>
        /// True when a driven transport is inside the junction's collider.
        /// </summary>
        public bool HasTraffic(Transform junctionT)
        {
            var junction = junctionT.GetComponent<Collider>();
            if (!junction)
            {
                return false;
            }

            var bounds = junction.bounds;
            foreach (var collider in Physics.OverlapBox(bounds.center, bounds.extents))
            {
                var transport = collider.GetComponentInParent<ShTransport>();
                if (transport && transport.ActiveController())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the interior at placeIndex into a new place, which becomes child cloneParentIndex
        /// of the scene; the server gives the copied entities their own IDs.
        /// </summary>
        public Place CloneInterior(int placeIndex, int cloneParentIndex, int i)
        {
            var sceneManager = MonoBehaviourSingleton<SceneManager>.Instance;
            var original = sceneManager.mTransform.GetChild(placeIndex);
            var cloneT = Instantiate(original.gameObject, original.position, original.rotation).transform;
            cloneT.SetParent(sceneManager.mTransform, true);
            cloneT.name = cloneParentIndex.ToString();
            BPLogger.LogVerbose($"[SH] Interior {placeIndex} cloned to place {cloneT.GetSiblingIndex()} (slot {i})");

            var place = new Place(cloneT);
            sceneManager.places.Add(place);

            if (isServer)
            {
                foreach (Transform child in cloneT)
                {
                    if (child.gameObject.activeSelf && child.GetComponent<ShEntity>() is ShEntity entity)
                    {
                        svManager.AddNewEntityExisting(entity);
                    }
                }
            }

            return place;
        }
    }
}
