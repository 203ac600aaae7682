/*
 * Runs the authoritative game server as a Unity component. StartServer depends on settings, which
 * Start reads from disk, and it then registers one handler per client opcode, loads and serializes
 * the map, gives world entities IDs, loads plugins and the HTTP server, and starts the ENet host
 * with the ServerLoop and Maintenance coroutines. ServerLoop polls ENet: a connecting peer must
 * pass the rate and kick limits, then Steam ticket checks and a database lookup, before it gets a
 * player entity. After that, each of its packets goes through the opcode table to that player's
 * svPlayer. Outgoing packets are built in the shared Buffers.writer and sent straight from it,
 * while MasterLoop reports server info and player counts to a master host.
 */
using LanvaTor.API;
using Events = LanvaTor.API.Events;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.GameConsole;
using LanvaTor.Prefabs;
using LanvaTor.Required;
using LanvaTor.Server.Http;
using LanvaTor.Server.LiteDB;
using LanvaTor.Server.LiteDB.Models;
using LanvaTor.Utility;
using LanvaTor.Utility.AI;
using LanvaTor.Utility.Jobs;
using LanvaTor.Utility.Missions;
using LanvaTor.Utility.Networking;
using LanvaTor.Utility.Parameters;
using LanvaTor.Utility.Votes;
using ENet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Proyecto26;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Host = ENet.Host;
using Event = ENet.Event;

namespace LanvaTor.Managers
{
    public class SvManager : MonoBehaviour
    {
        /// <summary>
        /// Shared manager that supplies the ENet host, prefabs, missions, languages and the game
        /// version used throughout this class.
        /// </summary>
        public ShManager manager;
        /// <summary>
        /// One entry per random-spawn job. InitializeStartEntities gives each entry one pool per
        /// WaypointType value, and AddRandomSpawn appends every spawned entity to the pool picked
        /// by its job and waypoint index.
        /// </summary>
        public RandomInfo[] randomInfo;

        /// <summary>
        /// Set in StartServer when the raw command line contains "-singleplayer". It skips the EULA
        /// and web-key checks, makes Authenticate use the fixed ID "OFF", and starts a 16-slot
        /// local host whose lifetime SingleplayerLoop watches.
        /// </summary>
        [NonSerialized] public bool singlePlayer;
        /// <summary>
        /// Full text of the server info file. UpdateServerDescription rereads it, and it goes to
        /// the master in the Info packet on every master connect.
        /// </summary>
        [NonSerialized] public string serverDescription;
        /// <summary>
        /// Deserialized in Start. StartServer can overwrite its map field from the "-map"
        /// command-line argument before the map is searched for.
        /// </summary>
        [NonSerialized] public Settings settings;
        /// <summary>
        /// Filled only when settings.allowFileWatchers is true. One watcher rereads the server info
        /// file and one rereads the groups file when they change.
        /// </summary>
        public List<FileWatcher> FileWatchers { get; } = [];

        /// <summary>
        /// ENet host used only for the master connection. It is null whenever no master link is up:
        /// MasterLoop sets it to null on disconnect, which ends its service loop, and
        /// UpdateServerDescription sends nothing while it is null.
        /// </summary>
        private Host masterHost;
        /// <summary>
        /// Peer returned by Connect in MasterLoop. SendToMaster sends every master packet through
        /// it.
        /// </summary>
        private Peer masterConnection;

        // vehicle collisions
        public float collisionDamageScalar;

        /// <summary>
        /// Only printed in the startup log of StartServer here.
        /// </summary>
        public string apiVersionNumber = "[unknown]";
        /// <summary>
        /// Holds each top-level interior transform of the loaded level, added in sibling order by
        /// StartServer.
        /// </summary>
        public HashSet<Transform> fixedPlaces = [];
        /// <summary>
        /// Spawn points found among level children during StartServer. AddNewPlayer places each
        /// newly registered player at a random one.
        /// </summary>
        [NonSerialized] public List<SpawnLocation> spawnLocations = [];

        // entities
        public Dictionary<uint, ShPlayer> connectedPlayers = [];
        public ShEntity deathZonePrefab;
        /// <summary>
        /// Peer IDs that passed the Connect checks. A Connect event for an ID already in this set
        /// is refused. RemoveConnection destroys a player only when removing the ID from here
        /// succeeds, so a second removal does nothing.
        /// </summary>
        public HashSet<uint> connections = [];

        /// <summary>
        /// Next entity ID. AddNewEntityExisting post-increments it, so the first entity gets 1 and
        /// the next gets 2. Within this class it only grows, so IDs are not handed out twice during
        /// a run.
        /// </summary>
        [NonSerialized] public int IDCount = 1;

        /// <summary>
        /// Auth data stored by AuthSucceed, keyed by peer. RegisterPlayer and LoginPlayer packets
        /// are acted on only for peers found here, and RemoveConnection deletes the entry.
        /// </summary>
        readonly Dictionary<ENet.Peer, AuthData> playerAuthData = [];
        public Dictionary<int, ShApartment> apartments = [];
        public ShEntity firePrefab;
        internal API.API API { get; set; }
        public ShEntity markerGoalPrefab;
        public ShEntity markerSelfPrefab;
        public ShEntity greenCheckpointPrefab;
        public ShEntity redCheckpointPrefab;
        // Checked before each connection is added: three per IP in 60 s, the fourth refused.
        public LimitQueue<string> recentConnections = new(2, 60);
        /// <summary>
        /// IPs recorded by KickConnection and when the target of a vote kick disconnects.
        /// ServerLoop checks this queue on each Connect and refuses an IP that is over its limit.
        /// </summary>
        public LimitQueue<string> kickedConnections = new(0, 600f);
        public LimitQueue<ShPlayer> startedVote = new(0, 60f);
        public LimitQueue<ShPlayer> placedItem = new(8, 20f);
        public LimitQueue<ShPlayer> chatted = new(8, 20f);
        /// <summary>
        /// Whitelisted Steam IDs. HandleWhitelist clears it and rereads the whitelist file on every
        /// check while the whitelist is enabled.
        /// </summary>
        public HashSet<string> whitelisted = [];

        /// <summary>
        /// Server Database
        /// </summary>
        public Driver Database { get; private set; }

        /// <summary>
        /// HTTP Server
        /// </summary>
        public HttpServer HttpServer { get; private set; }

        /// <summary>
        /// Starting balance for new characters
        /// </summary>
        public int StartMoney => manager.testVersion ? 100000 : 1000;

        /// <summary>
        /// Copied from settings.debug in StartServer, which also sets BPLogger.Verbose to the same
        /// value.
        /// </summary>
        public static bool DebugMode { get; private set; }

        /// <summary>
        /// Sectors stored per place transform and per integer grid cell. GetSector returns the
        /// stored one if present, and Maintenance removes sectors left with nothing controlled.
        /// </summary>
        [NonSerialized] public MultiDictionary<Transform, int, int, Sector> sectors = new();
        /// <summary>
        /// Territories stored per 200-unit grid cell, with cell indices computed by GetTerritory
        /// and SetTerritory.
        /// </summary>
        [NonSerialized] public MultiDictionary<int, int, ShTerritory> territories = new();
        /// <summary>
        /// Passed into every new Sector. Maintenance walks it each second and then clears it, so
        /// each pass sees only the sectors added since the last pass.
        /// </summary>
        [NonSerialized] public MultiDictionary<Transform, int, int, Sector> checkSectors = new();
        /// <summary>
        /// Maps a client opcode byte to the method that reads that packet's arguments. StartServer
        /// fills it; ServerLoop ignores opcodes with no entry.
        /// </summary>
        private readonly Dictionary<byte, Action<MyReader, ShPlayer>> handler = [];
        public WaypointGroup[] worldWaypoints;
        /// <summary>
        /// Last player count reported to the master. MasterLoop calls SendPlayerCount whenever
        /// connectedPlayers.Count differs from it, and SendPlayerCount stores the new count.
        /// </summary>
        [NonSerialized] public int playerCount;
        /// <summary>
        /// votedYes and votedNo are both cleared when the StartVote coroutine ends a vote.
        /// </summary>
        [NonSerialized] public IDCollection<ShPlayer> votedYes = [];
        [NonSerialized] public IDCollection<ShPlayer> votedNo = [];
        [NonSerialized] public IDCollection<ShPlayer> missionPlayers = [];
        public const int sectorRange = 8;
        /// <summary>
        /// Side of a square sector cell in world units, used by GetSectorX and GetSectorZ.
        /// </summary>
        public const float sectorSize = 20f;
        const float territorySize = 200f;
        /// <summary>
        /// RunMission keeps updating while this is non-null, so setting it to null ends the running
        /// mission on the next frame.
        /// </summary>
        public Mission curMission;
        /// <summary>
        /// Current vote. The StartVote coroutine ends it and sets it to null after ten seconds. On
        /// a peer disconnect, ServerLoop checks whether it is a VoteKick aimed at that peer.
        /// </summary>
        [NonSerialized] public Vote vote;
        [NonSerialized] public bool gangWar;
        [NonSerialized] public ShPlayer mayor;
        [NonSerialized] public int fireCount;
        public ShEntity[] briefcasePrefabs;
        public int[] payScale;
        [NonSerialized] public string[] names;
        /// <summary>
        /// Entry 0 has a null type, while the others pair an item base type with a line of
        /// dialogue.
        /// </summary>
        public BuyerType[] buyerTypes =
        [
            new(null, "Outta my face!"),
            new(typeof(ShWearable), "I'll buy any clothes you got"),
            new(typeof(ShConsumable), "I need some food or drugs!"),
            new(typeof(ShWeapon), "What weapons you got?")
        ];

        /// <summary>
        /// Builds the starting random pools. For each randomInfo entry it creates an empty
        /// collection per WaypointType, spawns poolSize skinned NPCs at waypoint index 0, and
        /// spawns poolSize vehicles from each non-empty transport array at waypoint index k. For
        /// example, with poolSize 3 and two transport arrays of which the first is empty: 3 NPCs go
        /// to index 0, none to index 1 and 3 vehicles to index 2.
        /// </summary>
        public void InitializeStartEntities()
        {
            // Its length sizes each pool array, so every waypoint index passed to AddRandomSpawn,
            // including the transport index k, must stay below it.
            var waypointTypes = Enum.GetValues(typeof(WaypointType)) as WaypointType[];
            for (var i = 0; i < randomInfo.Length; i++)
            {
                randomInfo[i].randomEntities = new IDCollection<ShEntity>[waypointTypes.Length];
                for (var j = 0; j < waypointTypes.Length; j++)
                {
                    randomInfo[i].randomEntities[j] = [];
                }

                for (var j = 0; j < randomInfo[i].poolSize; j++)
                {
                    // Skin prefab chosen at random and placed in this job's pool at waypoint index
                    // 0.
                    var npc = AddRandomSpawn(manager.skinPrefabs.GetRandom(), i, 0);
                    npc.spawnJobIndex = randomInfo[i].jobIndex;
                    // The rank is uniform over the job's rank-item count; for three rank entries,
                    // Range(0, 3) yields 0, 1 or 2.
                    npc.spawnJobRank = UnityEngine.Random.Range(0, npc.jobs[npc.spawnJobIndex].info.rankItems.Length);
                    // Initialize ran before the spawn job was known: the job and its rank items now.
                    npc.svPlayer.SvSetJob(npc.jobs[npc.spawnJobIndex], true, false);
                }

                // Starts at 1 because waypoint index 0 holds the NPC pool.
                var k = 1;
                foreach (var array in randomInfo[i].transportArray)
                {
                    if (array.transports.Length != 0)
                    {
                        for (var l = 0; l < randomInfo[i].poolSize; l++)
                        {
                            AddRandomSpawn(array.transports.GetRandom(), i, k);
                        }
                    }

                    // Incremented even for an empty transport array, so each array's position in
                    // transportArray always maps to the same waypoint index.
                    k++;
                }
            }
        }

        private void SetupDatabase()
        {
            Debug.Log("[DB] Instantiating database..");
            Database = new Driver(this);
        }

        /// <summary>
        /// Writes the opcode and arguments once into the shared writer, then sends the same bytes
        /// to each connected player. Players whose svEntity is holding packets get a queued Packet
        /// for that channel instead of a direct send.
        /// </summary>
        public void SendToAll(PacketFlags channel, byte packet, params object[] args)
        {
            Buffers.writer.SeekZero();
            Buffers.writer.Write(packet);
            Buffers.WriteObject(args);
            foreach (var player in connectedPlayers.Values)
            {
                if (player.svEntity.holdPackets)
                {
                    // Unreliable packets are not queued for holding players, so those players
                    // simply miss them.
                    if (channel != Channel.Unreliable)
                    {
                        player.svEntity.packetQueue.Add(new Utility.Networking.Packet(channel));
                    }
                }
                else
                {
                    SendToConnection(player.svPlayer.connection, channel);
                }
            }
        }

        /// <summary>
        /// The first element is the opcode byte, followed by day, weather, and the red, green and
        /// blue of the sky, cloud and water colours, in the order they are written.
        /// </summary>
        private object[] EnvironmentData()
        {
            var sceneManager = MonoBehaviourSingleton<SceneManager>.Instance;
            return
            [
                (byte)SendOpcodes.Environment,
                sceneManager.dayFraction,
                sceneManager.weatherFraction,
                sceneManager.skyColor.r,
                sceneManager.skyColor.g,
                sceneManager.skyColor.b,
                sceneManager.cloudColor.r,
                sceneManager.cloudColor.g,
                sceneManager.cloudColor.b,
                sceneManager.waterColor.r,
                sceneManager.waterColor.g,
                sceneManager.waterColor.b
            ];
        }

        public void SvCustomEnvironmentPacket(ShPlayer player)
        {
            // svPlayer.Send is given the whole array, opcode included.
            player.svPlayer.Send(SvSendType.Self, PacketFlags.Reliable, EnvironmentData());
        }

        public void SvCustomEnvironmentPacket()
        {
            // SendToAll writes the opcode itself, so the range [1..] drops the leading opcode
            // element and keeps the eleven values.
            SendToAll(PacketFlags.Reliable, (byte)SendOpcodes.Environment, EnvironmentData()[1..]);
            // Marks the scene as no longer on its default environment; SvSetDefaultEnvironment
            // sets it back to true.
            MonoBehaviourSingleton<SceneManager>.Instance.defaultEnvironment = false;
        }

        public void SvSetDefaultEnvironment()
        {
            SendToAll(PacketFlags.Reliable, (byte)SendOpcodes.EnvironmentDefault);
            MonoBehaviourSingleton<SceneManager>.Instance.defaultEnvironment = true;
        }

        /// <summary>
        /// Each of these setters changes one SceneManager field and then broadcasts the whole
        /// environment, so changing three values sends three full packets.
        /// </summary>
        public void SvSetDayFraction(float fraction)
        {
            MonoBehaviourSingleton<SceneManager>.Instance.dayFraction = fraction;
            SvCustomEnvironmentPacket();
        }

        public void SvSetWeatherFraction(float fraction)
        {
            MonoBehaviourSingleton<SceneManager>.Instance.weatherFraction = fraction;
            SvCustomEnvironmentPacket();
        }

        public void SvSetSkyColor(Color color)
        {
            MonoBehaviourSingleton<SceneManager>.Instance.skyColor = color;
            SvCustomEnvironmentPacket();
        }

        public void SvSetCloudColor(Color color)
        {
            MonoBehaviourSingleton<SceneManager>.Instance.cloudColor = color;
            SvCustomEnvironmentPacket();
        }

        public void SvSetWaterColor(Color color)
        {
            MonoBehaviourSingleton<SceneManager>.Instance.waterColor = color;
            SvCustomEnvironmentPacket();
        }

        public void SetMission(int index)
        {
            // Indexes manager.missions directly, so index must be in range. The coroutine below
            // drives the mission.
            curMission = manager.missions[index];
            StartCoroutine(RunMission());
        }

        public IEnumerator RunMission()
        {
            // The index is kept at entry so that ExitMission is called on the mission that was
            // entered, even after curMission is set to null.
            var index = curMission.index;
            curMission.EnterMission();
            // UpdateMission runs once per frame until curMission becomes null.
            while (curMission != null)
            {
                curMission.UpdateMission();
                yield return null;
            }

            manager.missions[index].ExitMission();
        }

        /// <summary>
        /// Picks a uniform index below the human count and walks the collection to it. With no
        /// humans, Range(0, 0) returns 0, the loop body never runs and null is returned.
        /// </summary>
        public ShPlayer GetRandomHuman()
        {
            var playersCount = EntityCollections.Humans.Count;
            var randomIndex = UnityEngine.Random.Range(0, playersCount);
            var i = 0;
            foreach (var player in EntityCollections.Humans)
            {
                if (i == randomIndex)
                {
                    return player;
                }
                i++;
            }

            return null;
        }

        /// <summary>
        /// Draws from the first randomInfo entry's waypoint-0 pool, which InitializeStartEntities
        /// fills with NPCs. ElementAt needs that pool to be non-empty, and the as cast gives null
        /// for a non-player entry.
        /// </summary>
        public ShPlayer GetRandomAIPlayer()
        {
            var entities = randomInfo[0].randomEntities[0];
            return entities.ElementAt(UnityEngine.Random.Range(0, entities.Count)) as ShPlayer;
        }

        /// <summary>
        /// Waits ten seconds of game time, checking every 0.1 s, then ends the vote and clears both
        /// ballot sets. vote must be set before this coroutine reaches its end.
        /// </summary>
        public IEnumerator StartVote()
        {
            var delay = new WaitForSeconds(0.1f);
            var endVoteTime = Time.time + 10f;
            while (Time.time < endVoteTime)
            {
                yield return delay;
            }

            vote.EndVote();
            vote = null;
            votedYes.Clear();
            votedNo.Clear();
        }
        public int GetSectorX(float x)
        {
            // Floor division keeps negative coordinates in negative cells: x = 19.9 gives 0, x =
            // 20 gives 1 and x = -0.1 gives -1.
            return Mathf.FloorToInt(x / sectorSize);
        }

        public int GetSectorZ(float z)
        {
            return Mathf.FloorToInt(z / sectorSize);
        }

        public Sector GetSector(Transform placeT, Vector3 position)
        {
            return GetSector(placeT, GetSectorX(position.x), GetSectorZ(position.z));
        }

        /// <summary>
        /// For a cell with no stored sector, this builds a new Sector handed checkSectors. It does
        /// not add that sector to sectors itself.
        /// </summary>
        private Sector GetSector(Transform placeT, int x, int z)
        {
            if (sectors.ContainsKey(placeT, x, z))
            {
                return sectors[placeT, x, z];
            }

            return new Sector(placeT, x, z, checkSectors);
        }

        public ShTerritory GetTerritory(Vector3 position)
        {
            // Adding 0.5 before the floor centres cell 0 on the origin, so it spans -100 to 100. x
            // = 250 gives floor(1.75) = 1, x = 350 gives 2 and x = -150 gives floor(-0.25) = -1.
            var territoryX = Mathf.FloorToInt(position.x / territorySize + 0.5f);
            var territoryZ = Mathf.FloorToInt(position.z / territorySize + 0.5f);
            // Returns null for a cell with no territory assigned.
            return territories.ContainsKey(territoryX, territoryZ) ? territories[territoryX, territoryZ] : null;
        }

        public void SetTerritory(Vector3 position, ShTerritory territory)
        {
            // Uses the same cell mapping as GetTerritory and overwrites any territory already
            // stored for that cell.
            var territoryX = Mathf.FloorToInt(position.x / territorySize + 0.5f);
            var territoryZ = Mathf.FloorToInt(position.z / territorySize + 0.5f);
            territories[territoryX, territoryZ] = territory;
        }
        /// <summary>
        /// Runs once per second for the life of the server. For each sector added to checkSectors
        /// since the last pass, it despawns random spawns centred there unless players control the
        /// sector, and drops sectors with nothing controlled from sectors.
        /// </summary>
        private IEnumerator Maintenance()
        {
            var despawnEntities = new List<ShEntity>();
            var delay = new WaitForSeconds(1f);
            while (true)
            {
                yield return delay;
                var enumerator = checkSectors.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var sector = enumerator.Current;
                    // Only random spawns are despawned here, and only in sectors that
                    // PlayerControlled reports as free of players.
                    if (!sector.PlayerControlled())
                    {
                        foreach (var entity in sector.centered)
                        {
                            if (entity.svEntity.randomSpawn)
                            {
                                despawnEntities.Add(entity);
                            }
                        }

                        // Despawning happens after the scan over centered, so the scan is not
                        // affected by any change Despawn makes to that collection. The list is
                        // reused across sectors and passes.
                        foreach (var entity in despawnEntities)
                        {
                            entity.svEntity.Despawn();
                        }

                        despawnEntities.Clear();
                    }

                    // Destroy sector if nothing left
                    if (sector.controlled.Count == 0)
                    {
                        sectors.Remove(sector.placeT, sector.x, sector.z);
                    }
                }

                // Emptied after every pass, so a sector is checked again only once it is added
                // back.
                checkSectors.Clear();
            }
        }

        /// <summary>
        /// Each handler reads its arguments in wire order. C# evaluates call arguments left to
        /// right, so the first Read call consumes the first field; reordering the arguments would
        /// change the wire format.
        /// </summary>
        private void UpdateInput(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvUpdateInput(reader.ReadVector3(), reader.ReadByte());
        }

        private void UpdatePlayer(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvUpdatePlayer(reader.ReadVector3(), reader.ReadQuaternion());
        }

        private void UpdateTransport(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvUpdateTransport(reader.ReadVector3(), reader.ReadQuaternion());
        }

        private void UpdateRotation(MyReader reader, ShPlayer sender)
        {
            sender.SetRotation(reader.ReadQuaternion());
        }

        private void Fire(MyReader reader, ShPlayer sender)
        {
            sender.Fire();
        }

        /// <summary>
        /// Clears the flag that marks the player as still receiving initial data.
        /// </summary>
        private void Loaded(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.transferringData = false;
        }

        /// <summary>
        /// Reads a quaternion, then an Int32, then a byte.
        /// </summary>
        private void CheckHit(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvCheckHit(reader.ReadQuaternion(), reader.ReadInt32(), reader.ReadByte());
        }

        private void Jump(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvJump();
        }

        private void Stance(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvSetStance((StanceIndex)reader.ReadByte());
        }

        private void TrySetEquipable(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvTrySetEquipable(reader.ReadInt32());
        }

        private void SetWearable(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvSetWearable(reader.ReadInt32());
        }

        private void Dismount(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvDismount();
        }

        private void MountPrimary(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvMountPrimary(reader.ReadInt32());
        }

        private void MountBack(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvMountBack(reader.ReadInt32());
        }

        private void BuyTransport(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvBuyTransport(reader.ReadInt32());
        }

        private void BuyApartment(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvBuyApartment(reader.ReadInt32());
        }

        private void SellApartment(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvSellApartment(reader.ReadInt32());
        }

        private void RemoveEntity(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvRemoveFurniture(reader.ReadInt32());
        }

        private void RequestAdd(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.RequestAdd(reader.ReadInt32());
        }

        private void AcceptRequest(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvAcceptRequest(reader.ReadInt32());
        }

        private void DenyRequest(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvDenyRequest(reader.ReadInt32());
        }

        /// <summary>
        /// The sender is passed both as the caller's svPlayer and as an explicit argument.
        /// </summary>
        private void EnterDoor(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvEnterDoor(reader.ReadInt32(), sender);
        }

        private void VoiceChat(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvVoiceChat(reader.ReadBytesAndSize());
        }

        private void Timescale(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvTimescale(reader.ReadSingle());
        }

        private void StartVote(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvStartVote(reader.ReadByte(), reader.ReadInt32());
        }

        private void VoteYes(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvVoteYes();
        }

        private void VoteNo(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvVoteNo();
        }

        private void ShowCrimes(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvShowCrimes(reader.ReadInt32());
        }

        private void Collect(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvCollect(reader.ReadInt32());
        }

        private void ConfirmTrade(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvConfirmTrade();
        }

        private void Drop(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvDrop();
        }

        private void FinalizeTrade(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvFinalizeTrade();
        }

        private void Free(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvFree(reader.ReadInt32());
        }

        private void GetJob(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvGetJob(reader.ReadInt32());
        }

        private void GetItemValue(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvGetItemValue(reader.ReadInt32());
        }

        private void GetEntityValue(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvGetEntityValue(reader.ReadInt32());
        }

        private void HandsUp(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvHandsUp(reader.ReadInt32());
        }

        private void QuitJob(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvQuitJob(reader.ReadInt32());
        }

        private void Reload(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvReload();
        }

        private void Restrict(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvRestrict(reader.ReadInt32());
        }

        private void Unrestrict(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvUnrestrict(reader.ReadInt32());
        }

        private void Search(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvSearch(reader.ReadInt32());
        }

        private void Shop(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvShop(reader.ReadInt32());
        }

        /// <summary>
        /// Always passes false to SvStopInventory.
        /// </summary>
        private void StopInventory(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvStopInventory(false);
        }

        private void TradeRequest(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvTradeRequest(reader.ReadInt32());
        }

        /// <summary>
        /// The four Transfer handlers share one layout: a byte, then two Int32 values.
        /// </summary>
        private void TransferSearch(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvTransferSearch(reader.ReadByte(), reader.ReadInt32(), reader.ReadInt32());
        }

        private void TransferShop(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvTransferShop(reader.ReadByte(), reader.ReadInt32(), reader.ReadInt32());
        }

        private void TransferTrade(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvTransferTrade(reader.ReadByte(), reader.ReadInt32(), reader.ReadInt32());
        }

        private void TransferView(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvTransferView(reader.ReadByte(), reader.ReadInt32(), reader.ReadInt32());
        }

        private void View(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvView(reader.ReadInt32());
        }

        private void Rob(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvRob(reader.ReadInt32());
        }

        private void Embark(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvEmbark(reader.ReadInt32(), reader.ReadInt32());
        }

        private void Disembark(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvDisembark(reader.ReadInt32());
        }

        private void PlaceInJail(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvPlaceInJail(reader.ReadInt32());
        }

        private void AccessATM(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvAccessATM(reader.ReadInt32());
        }

        private void Deposit(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvDeposit(reader.ReadInt32());
        }

        private void Withdraw(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvWithdraw(reader.ReadInt32());
        }

        private void LocalMessage(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvLocalChatMessage(reader.ReadString());
        }

        private void GlobalMessage(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvGlobalChatMessage(reader.ReadString());
        }

        private void ProgressAction(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvProgressAction(reader.ReadByte(), reader.ReadInt32());
        }

        private void SetSiren(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvSetSiren(reader.ReadBoolean());
        }

        private void Consume(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvConsume(reader.ReadInt32());
        }

        private void DrugTest(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvDrugTest(reader.ReadInt32());
        }

        private void Suicide(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvKillSelf();
        }

        /// <summary>
        /// Kick and Ban read an Int32 and then a string.
        /// </summary>
        private void Kick(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvKick(reader.ReadInt32(), reader.ReadString());
        }

        private void Ban(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvBan(reader.ReadInt32(), reader.ReadString());
        }

        private void Restrain(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvRestrain(reader.ReadInt32());
        }

        private void Teleport(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvTeleport(reader.ReadInt32());
        }

        private void RemoveJob(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvRemoveJob(reader.ReadInt32());
        }

        private void StopServer(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvStopServer();
        }

        private void BuyFurniture(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvBuyFurniture(reader.ReadInt32());
        }

        private void Invite(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvInvite(reader.ReadInt32());
        }

        private void KickOut(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvKickOut(reader.ReadInt32());
        }

        private void DeliverItem(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvDeliverItem(reader.ReadInt32());
        }

        private void SendCall(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvSendCall(reader.ReadByte());
        }

        private void TransportState(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvTransportState(reader.ReadInt32(), reader.ReadBoolean());
        }

        /// <summary>
        /// Carries no payload; it answers the sender through SendServerInfo.
        /// </summary>
        private void RequestServerInfo(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SendServerInfo();
        }

        private void Horn(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.Horn();
        }

        private void FunctionKey(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvFunctionKey(reader.ReadByte());
        }

        private void Deploy(MyReader reader, ShPlayer sender)
        {
            sender.svPlayer.SvDeploy();
        }

        /// <summary>
        /// Both strings are read before any check, so the reader advances past the whole packet
        /// whatever happens next.
        /// </summary>
        private void TriggerEvent(MyReader reader, ShPlayer sender)
        {
            string eventName = reader.ReadString();
            string jsonArray = reader.ReadString();
            JToken parsedArray = null;

            // A blank or whitespace argument string gives a null token. Anything else must be
            // valid JSON, or the event is dropped rather than ending the server loop.
            if (!string.IsNullOrWhiteSpace(jsonArray))
            {
                try
                {
                    parsedArray = JToken.Parse(jsonArray);
                }
                catch (JsonException)
                {
                    return;
                }
            }

            EventsHandler.Call(eventName, sender, parsedArray);
        }

        /// <summary>
        /// A SaveAll request without save permission is ignored without any reply.
        /// </summary>
        private void SaveAll(MyReader reader, ShPlayer sender)
        {
            if (sender.svPlayer.HasSavePermission)
            {
                SaveAll();
            }
        }
        /// <summary>
        /// Empties the set and reloads it from file, skipping lines that begin with "#". Duplicate
        /// lines collapse into one entry, and lines are stored untrimmed.
        /// </summary>
        private void ParseFile(ref HashSet<string> hashSet, string file)
        {
            hashSet.Clear();
            var lines = File.ReadAllLines(file);
            foreach (var line in lines)
            {
                if (!line.StartsWith("#"))
                {
                    hashSet.Add(line);
                }
            }
        }

        /// <summary>
        /// Waits 0.25 s of real time and creates an empty file at Paths.serverStartedFile. It then
        /// waits up to five seconds for a first peer and keeps the process alive while any peer
        /// stays connected, then quits. If nobody connects within five seconds, the second loop
        /// finds zero peers and ForceQuit runs at once.
        /// </summary>
        private IEnumerator SingleplayerLoop()
        {
            var delay = new WaitForSecondsRealtime(0.25f);
            yield return delay;

            // Close is called right away so no file handle stays open.
            File.Create(Paths.serverStartedFile).Close();
            var endTime = Time.time + 5f;
            while ((manager.host?.IsSet ?? false) && manager.host.PeersCount == 0)
            {
                if (Time.time >= endTime)
                {
                    break;
                }

                yield return delay;
            }

            while ((manager.host?.IsSet ?? false) && manager.host.PeersCount > 0)
            {
                yield return delay;
            }

            ForceQuit();
        }

        public void UpdateWhitelisted()
        {
            ParseFile(ref whitelisted, Paths.AbsolutePath(Paths.whitelistFile));
        }

        /// <summary>
        /// Loads NPC names from the npc file. Duplicates are removed, and the array follows the
        /// HashSet's enumeration order.
        /// </summary>
        public void UpdateNPCs()
        {
            var hashSet = new HashSet<string>();
            ParseFile(ref hashSet, Paths.AbsolutePath(Paths.npcFile));
            names = new string[hashSet.Count];
            hashSet.CopyTo(names);
        }

        protected void Start()
        {
            // settings must be read here before StartServer runs, because nearly every step of
            // StartServer reads it.
            settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(Paths.settingsFile));
            MonoBehaviourSingleton<SceneManager>.Instance.dayLength = settings.dayLength;
        }

        /// <summary>
        /// Raises PreSave, tells every client, saves each human, writes the database out and raises
        /// Save. Players are saved before WriteOut so the written database includes their latest
        /// state.
        /// </summary>
        public void SaveAll()
        {
            GameSourceHandler.Call(Events.Manager.PreSave);
            SendToAll(Channel.Unsequenced, (byte)SendOpcodes.Notification, "Saving server status...");

            foreach (var player in EntityCollections.Humans)
            {
                player.svPlayer.Save();
            }

            Database.WriteOut();
            GameSourceHandler.Call(Events.Manager.Save);
        }

        internal void StartServer()
        {
            var sw = new Stopwatch();
            sw.Start();
            // A plain substring test on the whole command line, so any argument containing that
            // text also turns single-player mode on.
            singlePlayer = Environment.CommandLine.Contains("-singleplayer");
            ConsoleHandler.Title = "LanvaTor Server Console";
            MonoBehaviourSingleton<ConsoleHandler>.Instantiate();

            // Database is still null here, so ForceQuit sleeps five seconds and ends the process
            // without attempting a save.
            if (!singlePlayer && !settings.eula)
            {
                Debug.LogError(
                    "[SRV] EULA has not been accepted. Please view eula.txt for more info. Closing in 5 seconds.");
                ForceQuit(5000);
            }

            // Configure console, database and groups
            DebugMode = settings.debug;
            // Verbose logging follows the debug setting; otherwise Swan's console logger is
            // removed below.
            BPLogger.Verbose = DebugMode;
            if (settings.debug)
            {
                Debug.Log("[SRV] Debug mode enabled");
            }
            else
            {
                Swan.Logging.Logger.UnregisterLogger<Swan.Logging.ConsoleLogger>();
            }

            // Steam is checked first, so a missing web key ends the process before a database
            // exists. Groups and server info are read after the database is set up.
            SetupSteam();
            SetupDatabase();
            ReadGroups();
            ReadServerInfo();

            Debug.Log($"[CEF] Cef enabled: {settings.cef}");

            Debug.Log("[SRV] Initializing handlers..");
            // Dictionary.Add throws on a duplicate key, so each opcode can be registered only
            // once, and StartServer can run only once per instance.
            handler.Add((byte)ReceiveOpcodes.Loaded, Loaded);
            handler.Add((byte)ReceiveOpcodes.TransferView, TransferView);
            handler.Add((byte)ReceiveOpcodes.TransferSearch, TransferSearch);
            handler.Add((byte)ReceiveOpcodes.TransferShop, TransferShop);
            handler.Add((byte)ReceiveOpcodes.TransferTrade, TransferTrade);
            handler.Add((byte)ReceiveOpcodes.View, View);
            handler.Add((byte)ReceiveOpcodes.Rob, Rob);
            handler.Add((byte)ReceiveOpcodes.Collect, Collect);
            handler.Add((byte)ReceiveOpcodes.StopInventory, StopInventory);
            handler.Add((byte)ReceiveOpcodes.Drop, Drop);
            handler.Add((byte)ReceiveOpcodes.TradeRequest, TradeRequest);
            handler.Add((byte)ReceiveOpcodes.FinalizeTrade, FinalizeTrade);
            handler.Add((byte)ReceiveOpcodes.ConfirmTrade, ConfirmTrade);
            handler.Add((byte)ReceiveOpcodes.GetItemValue, GetItemValue);
            handler.Add((byte)ReceiveOpcodes.CheckHit, CheckHit);
            handler.Add((byte)ReceiveOpcodes.Reload, Reload);
            handler.Add((byte)ReceiveOpcodes.Dismount, Dismount);
            handler.Add((byte)ReceiveOpcodes.MountPrimary, MountPrimary);
            handler.Add((byte)ReceiveOpcodes.MountBack, MountBack);
            handler.Add((byte)ReceiveOpcodes.GetEntityValue, GetEntityValue);
            handler.Add((byte)ReceiveOpcodes.BuyTransport, BuyTransport);
            handler.Add((byte)ReceiveOpcodes.BuyApartment, BuyApartment);
            handler.Add((byte)ReceiveOpcodes.SellApartment, SellApartment);
            handler.Add((byte)ReceiveOpcodes.HandsUp, HandsUp);
            handler.Add((byte)ReceiveOpcodes.ShowCrimes, ShowCrimes);
            handler.Add((byte)ReceiveOpcodes.Search, Search);
            handler.Add((byte)ReceiveOpcodes.Shop, Shop);
            handler.Add((byte)ReceiveOpcodes.GetJob, GetJob);
            handler.Add((byte)ReceiveOpcodes.QuitJob, QuitJob);
            handler.Add((byte)ReceiveOpcodes.Restrict, Restrict);
            handler.Add((byte)ReceiveOpcodes.Unrestrict, Unrestrict);
            handler.Add((byte)ReceiveOpcodes.Free, Free);
            handler.Add((byte)ReceiveOpcodes.DeliverItem, DeliverItem);
            handler.Add((byte)ReceiveOpcodes.UpdateInput, UpdateInput);
            handler.Add((byte)ReceiveOpcodes.UpdatePlayer, UpdatePlayer);
            handler.Add((byte)ReceiveOpcodes.UpdateTransport, UpdateTransport);
            handler.Add((byte)ReceiveOpcodes.UpdateRotation, UpdateRotation);
            handler.Add((byte)ReceiveOpcodes.Jump, Jump);
            handler.Add((byte)ReceiveOpcodes.Embark, Embark);
            handler.Add((byte)ReceiveOpcodes.Disembark, Disembark);
            handler.Add((byte)ReceiveOpcodes.PlaceInJail, PlaceInJail);
            handler.Add((byte)ReceiveOpcodes.AccessATM, AccessATM);
            handler.Add((byte)ReceiveOpcodes.Deposit, Deposit);
            handler.Add((byte)ReceiveOpcodes.Withdraw, Withdraw);
            handler.Add((byte)ReceiveOpcodes.LocalChatMessage, LocalMessage);
            handler.Add((byte)ReceiveOpcodes.GlobalChatMessage, GlobalMessage);
            handler.Add((byte)ReceiveOpcodes.ProgressAction, ProgressAction);
            handler.Add((byte)ReceiveOpcodes.TransportState, TransportState);
            handler.Add((byte)ReceiveOpcodes.SetSiren, SetSiren);
            handler.Add((byte)ReceiveOpcodes.TrySetEquipable, TrySetEquipable);
            handler.Add((byte)ReceiveOpcodes.StartVote, StartVote);
            handler.Add((byte)ReceiveOpcodes.VoteYes, VoteYes);
            handler.Add((byte)ReceiveOpcodes.VoteNo, VoteNo);
            handler.Add((byte)ReceiveOpcodes.DrugTest, DrugTest);
            handler.Add((byte)ReceiveOpcodes.Suicide, Suicide);
            handler.Add((byte)ReceiveOpcodes.Stance, Stance);
            handler.Add((byte)ReceiveOpcodes.EnterDoor, EnterDoor);
            handler.Add((byte)ReceiveOpcodes.Consume, Consume);
            handler.Add((byte)ReceiveOpcodes.VoiceChat, VoiceChat);
            handler.Add((byte)ReceiveOpcodes.Timescale, Timescale);
            handler.Add((byte)ReceiveOpcodes.Kick, Kick);
            handler.Add((byte)ReceiveOpcodes.Ban, Ban);
            handler.Add((byte)ReceiveOpcodes.Restrain, Restrain);
            handler.Add((byte)ReceiveOpcodes.Teleport, Teleport);
            handler.Add((byte)ReceiveOpcodes.RemoveJob, RemoveJob);
            handler.Add((byte)ReceiveOpcodes.StopServer, StopServer);
            handler.Add((byte)ReceiveOpcodes.BuyFurniture, BuyFurniture);
            handler.Add((byte)ReceiveOpcodes.Invite, Invite);
            handler.Add((byte)ReceiveOpcodes.KickOut, KickOut);
            handler.Add((byte)ReceiveOpcodes.Horn, Horn);
            handler.Add((byte)ReceiveOpcodes.RemoveEntity, RemoveEntity);
            handler.Add((byte)ReceiveOpcodes.SendCall, SendCall);
            handler.Add((byte)ReceiveOpcodes.RequestAdd, RequestAdd);
            handler.Add((byte)ReceiveOpcodes.AcceptRequest, AcceptRequest);
            handler.Add((byte)ReceiveOpcodes.DenyRequest, DenyRequest);
            handler.Add((byte)ReceiveOpcodes.SetWearable, SetWearable);
            handler.Add((byte)ReceiveOpcodes.FunctionKey, FunctionKey);
            handler.Add((byte)ReceiveOpcodes.Deploy, Deploy);
            handler.Add((byte)ReceiveOpcodes.TriggerEvent, TriggerEvent);
            handler.Add((byte)ReceiveOpcodes.SaveAll, SaveAll);
            handler.Add((byte)ReceiveOpcodes.Fire, Fire);
            handler.Add((byte)ReceiveOpcodes.RequestServerInfo, RequestServerInfo);

            // NPC names come from the npc file before the map loads.
            UpdateNPCs();

            Debug.Log($"[SRV] Finding and loading map: {settings.map}");
            // The value after "-map" replaces the configured map name; the first "-map" found
            // wins.
            var args = Environment.GetCommandLineArgs();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "-map")
                {
                    settings.map = args[i + 1];
                    BPLogger.LogVerbose($"[SRV] Found map by command line argument: {settings.map}");
                    break;
                }
            }

            var mapPath = string.Empty;
            // A map file matches when its name without extension equals settings.map exactly; the
            // first match is used.
            foreach (var mapFile in manager.MapFileArray())
            {
                if (Path.GetFileNameWithoutExtension(mapFile) == settings.map)
                {
                    mapPath = mapFile;
                    BPLogger.LogVerbose($"[SRV] Found map path: {mapPath}");
                    break;
                }
            }

            // An empty path means no file matched, so the server logs and quits after five
            // seconds.
            if (string.IsNullOrEmpty(mapPath))
            {
                Debug.LogError($"[SRV] Map {settings.map} not found. Closing in 5 seconds.");
                ForceQuit(5000);
            }

            MonoBehaviourSingleton<SceneManager>.Instance.LoadAssetBundles();
            MonoBehaviourSingleton<SceneManager>.Instance.ReadLevel(mapPath);

            // Load world objects and initialize them
            foreach (Transform interior in MonoBehaviourSingleton<SceneManager>.Instance.mTransform)
            {
                // Each top-level child of the scene root becomes a Place and a fixed place, in
                // sibling order.
                BPLogger.LogVerbose($"[SRV] Adding interior {interior.GetSiblingIndex()}");
                MonoBehaviourSingleton<SceneManager>.Instance.places.Add(new Place(interior));
                fixedPlaces.Add(interior);
                foreach (Transform child in interior)
                {
                    var go = child.gameObject;
                    Util.DestroyExtras(go);

                    // Destructibles are initialized with true and spawn points are collected from
                    // the direct children of each interior.
                    var destructible = go.GetComponent<Destructible>();
                    if (destructible)
                    {
                        destructible.Initialize(true);
                    }

                    var spawnLocation = go.GetComponent<SpawnLocation>();
                    if (spawnLocation)
                    {
                        spawnLocations.Add(spawnLocation);
                    }
                }
            }

            BPLogger.LogVerbose("[SRV] Storing level..");
            // Serializes the level into the shared writer, starting from position zero. A
            // Serialized object with SendInitial writes its own parameters. A Serialized object
            // without it is moved to the last sibling and writes nothing. Any other object writes
            // PrefabParameters.
            var allObjects = MonoBehaviourSingleton<SceneManager>.Instance.AllGameObjects();
            Buffers.writer.SeekZero();
            foreach (var levelObject in allObjects)
            {
                var serialized = levelObject.GetComponent<Serialized>();
                Parameters parameters = null;
                if (serialized)
                {
                    if (serialized.SendInitial)
                    {
                        parameters = serialized.Parameters;
                    }
                    else
                    {
                        levelObject.transform.SetAsLastSibling();
                    }
                }
                else
                {
                    parameters = new PrefabParameters(levelObject);
                }
                if (parameters != null)
                {
                    object[] bytes = null;
                    // WriteBytes fills bytes through ref. A null result adds nothing to the buffer
                    // for that object.
                    parameters.WriteBytes(ref bytes);
                    if (bytes != null)
                    {
                        Buffers.WriteObject(bytes);
                    }
                }
            }

            Debug.Log("[SRV] Initializing map entities..");
            // mapData takes exactly the bytes written so far, copied out of the shared buffer
            // before it is reused. mapHash is the checksum of that copy and is sent to clients and
            // to the master.
            MonoBehaviourSingleton<SceneManager>.Instance.mapData = new byte[Buffers.writer.Position()];
            Array.Copy(Buffers.writeBuffer, MonoBehaviourSingleton<SceneManager>.Instance.mapData,
                MonoBehaviourSingleton<SceneManager>.Instance.mapData.Length);
            MonoBehaviourSingleton<SceneManager>.Instance.mapHash =
                Util.GetChecksum(MonoBehaviourSingleton<SceneManager>.Instance.mapData);

            // A renderer and a flat box collider spanning the map bounds at waterMinZ height exist
            // on this object only while the waypoint groups initialize, and are destroyed right
            // after.
            var serverRenderer = gameObject.AddComponent<MeshRenderer>();
            var serverCollider = gameObject.AddComponent<BoxCollider>();
            var bounds = MonoBehaviourSingleton<SceneManager>.Instance.bounds;

            serverCollider.center = new Vector3(bounds.center.x,
                MonoBehaviourSingleton<SceneManager>.Instance.waterMinZ, bounds.center.z);
            serverCollider.size = new Vector3(bounds.size.x, 0, bounds.size.z);
            foreach (var waypointGroup in worldWaypoints)
            {
                waypointGroup.Initialize(this);
            }

            Destroy(serverRenderer);
            Destroy(serverCollider);
            // Active direct children of each interior that carry an ShEntity get an ID and are
            // initialized; inactive ones are left alone.
            foreach (Transform parent in MonoBehaviourSingleton<SceneManager>.Instance.mTransform)
            {
                foreach (Transform child in parent)
                {
                    if (child.gameObject.activeSelf)
                    {
                        var component = child.GetComponent<ShEntity>();
                        if (component)
                        {
                            AddNewEntityExisting(component);
                        }
                    }
                }
            }

            BPLogger.LogVerbose("[SRV] Initializing ENet..");
            // ENet's library must be initialized before StartHost creates any host below.
            Library.Initialize();

            BPLogger.LogVerbose("[SRV] Initializing API..");
            API = new API.API(Paths.absolutePluginsPath, this);
            // The game's own handlers first, so that plugins' handlers see their result.
            new GameSource.Destroyable();
            new GameSource.Movable();
            new GameSource.Player();
            API.RegisterPlugins();
            LanvaTor.API.Server.SetSvManagerInstance(this);
            // After the plugins, so that their HttpServer.Setup handlers take part.
            SetupHttpServer();

            BPLogger.LogVerbose($"[SRV] Singleplayer: {singlePlayer}");
            // Single-player opens 16 slots on the offline port. Otherwise a host opens only when
            // StartAsServer succeeds, and the master connection starts alongside it.
            if (singlePlayer)
            {
                manager.host = manager.StartHost(16, manager.offlinePort, manager.localHost);
                StartCoroutine(SingleplayerLoop());
            }
            else if (manager.StartAsServer())
            {
                manager.host = manager.StartHost((int)settings.players, settings.port, settings.hostName);
                MasterLoopStarter();
            }

            // A host that failed to bind leaves IsSet false, and the server quits after five
            // seconds.
            if (!manager.host.IsSet)
            {
                Debug.LogError("[SRV] Host not set correctly. Closing in 5 seconds.");
                ForceQuit(5000);
            }

            // The console gets this instance before the server and maintenance loops begin.
            ConsoleHandler.SvManager = this;
            StartCoroutine(ServerLoop());
            StartCoroutine(Maintenance());
            sw.Stop();
            Debug.Log(
                $"[SRV] Ready to serve clients after {sw.Elapsed.TotalSeconds}s. ({sw.Elapsed.TotalMilliseconds}ms)");
            Debug.Log("[SRV] Game: v" + manager.Version + " / API: v" + apiVersionNumber + " / DB: v" +
                    Driver.Version);
            Debug.Log("[SRV] Map: " + settings.map);
            Debug.Log(
                $"[SRV] Plugins ({API.Plugins.Count}):\n{string.Join("\n", API.Plugins.Select((x) => x.Value.Plugin.GetPluginName()))}");
            Debug.Log(
                $"[SRV] Asset Bundles ({MonoBehaviourSingleton<SceneManager>.Instance.assetFiles.Count}):\n{string.Join("\n", MonoBehaviourSingleton<SceneManager>.Instance.assetFiles.Select((x) => x.Value.name))}");
            Debug.Log($"[SRV] Listening on :{settings.port}.");
            // OnStarted fires last, once the host is up and both loops have started.
            GameSourceHandler.Call(Events.Manager.OnStarted, this);
        }

        public void ReadServerInfo()
        {
            Debug.Log("[SRV] Reading server info..");

            // The watcher, when allowed, rereads the description on each change of the server info
            // file.
            if (settings.allowFileWatchers)
            {
                FileWatchers.Add(new FileWatcher(Paths.serverInfoFile, (FileWatcher fw) => { UpdateServerDescription(); }));
            }

            // On this first call during StartServer, masterHost is still null, so the text reaches
            // the master only through the Info packet on connect.
            UpdateServerDescription();
            Debug.Log($"[SRV] Server info read");
        }

        public void UpdateServerDescription()
        {
            // The file is always reread. Sending to the master is skipped while no master host
            // exists or when the text is blank or whitespace.
            serverDescription = File.ReadAllText(Paths.serverInfoFile);
            if (masterHost == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(serverDescription))
            {
                return;
            }

            SendToMaster(MasterPacket.ServerDescription, serverDescription);
        }

        private void SetupSteam()
        {
            Debug.Log("[STEAM] Setting up steam..");

            // Only the key's length is logged, never the key itself.
            if (settings.steam.webkey.Length > 0)
            {
                Debug.Log($"[STEAM] Web API key (length: {settings.steam.webkey.Length}) loaded in");
            }

            // spoofID only logs a warning and startup continues. Otherwise a blank web key outside
            // single-player ends the process.
            if (settings.steam.spoofID)
                Debug.LogWarning("[STEAM] SpoofID is enabled! Players will not be able to login now. *Do not use in production mode*");
            else if (!singlePlayer && string.IsNullOrWhiteSpace(settings.steam.webkey))
            {
                Debug.LogError("[STEAM] 'webkey' seems to be invalid and spoofID is false, cannot start server. Closing in 5 seconds.");
                ForceQuit(5000);
                return;
            }

            Debug.Log("[STEAM] Steam ready");
        }
        private void ReadGroups()
        {
            Debug.Log("[GM] Reading groups..");

            if (settings.allowFileWatchers)
            {
                // When allowed, a change of the groups file reruns GroupManager.ReadGroups.
                FileWatchers.Add(new FileWatcher(Paths.groupsFile, (FileWatcher fw) => { GroupManager.ReadGroups(); }));
            }

            GroupManager.ReadGroups();
            Debug.Log($"[GM] Groups read");
        }

        private void SetupHttpServer()
        {
            Debug.Log("[HTTP] Instantiating HTTPServer..");
            // The scheme is "https" when settings.http.https is true, otherwise "http", followed
            // by the internal host, the port and a trailing slash.
            string url = $"{(settings.http.https ? "https" : "http")}://{settings.http.internalHost}:{settings.http.port}/";
            HttpServer = new HttpServer(this, url);

            // Start :)
            if (!HttpServer.Start())
            {
                // A failed Start is only logged; the game server keeps running without HTTP.
                Debug.LogError("[HTTP] HttpServer.Start() Returned false. Server not ready.");
                return;
            }

            Debug.Log("[HTTP] Ready. Listening on " + url);
        }

#nullable enable
        private void MasterLoopStarter()
        {
            // Fetches a random master URL, and the trimmed response body becomes the master
            // address. Success and failure both enter MasterLoop, where a null address leads to a
            // 30-second wait and a new attempt.
            RestClient.Get(Util.RandomURL(manager.MasterHostURL)).Then(response =>
            {
                // Start loop in background
                StartCoroutine(MasterLoop(response.Text.Trim()));
            }).Catch(err =>
            {
                // Start anyway
                StartCoroutine(MasterLoop(null));
            });
        }

        /// <summary>
        /// Keeps one master connection alive. It connects, services events each frame, sends server
        /// info on Connect and player counts when they change, and on disconnect or timeout drops
        /// the host, waits 30 seconds of real time and starts over through MasterLoopStarter.
        /// </summary>
        private IEnumerator MasterLoop(string? masterAddress)
        {
            if (string.IsNullOrEmpty(masterAddress))
            {
                Debug.LogError("[SRV] Could not get master address. Retrying in 30 seconds.");
                yield return new WaitForSecondsRealtime(30);
                MasterLoopStarter();
                yield break;
            }

            // A dedicated host, separate from the game host, serves this connection.
            masterHost = manager.StartHost(1, 0);
            var masterA = new Address()
            {
                Port = manager.MasterPort
            };

            // Fail-safe
            if (!masterHost.IsSet || !masterA.SetHost(masterAddress))
            {
                // A bind or address failure disposes the host before the retry.
                Debug.LogError($"[SRV] Masterhost could not bind to IP: {masterAddress}. Retrying in 30 seconds.");
                // The retry makes a host of its own.
                masterHost.Dispose();
                masterHost = null;
                yield return new WaitForSecondsRealtime(30);
                MasterLoopStarter();
                yield break;
            }

            // The connect is asynchronous; the Connect event below fires once the master answers.
            masterConnection = masterHost.Connect(masterA);

            while (masterHost != null)
            {
                // A zero timeout returns at once with at most one event, so the loop yields only
                // when there is nothing to handle.
                masterHost.Service(0, out var masterEvent);
                switch (masterEvent.Type)
                {
                    case ENet.EventType.Connect:
                        // Sends name, version, port, whitelist flag, slots, difficulty, tags, map
                        // name with hash and size, the description, and each asset bundle and
                        // plugin, as one JSON string.
                        SendToMaster(MasterPacket.Info, JsonConvert.SerializeObject(new ServerData()
                        {
                            Name = settings.serverName,
                            ServerVersion = manager.Version,
                            Port = settings.port,
                            Whitelisted = settings.whitelist,
                            MaxPlayers = settings.players,
                            Difficulty = settings.difficulty,
                            Tags = settings.tags,
                            Map = new FileDetails(settings.map, MonoBehaviourSingleton<SceneManager>.Instance.mapHash, MonoBehaviourSingleton<SceneManager>.Instance.mapData.Length),
                            ServerInfo = new ServerInfo()
                            {
                                Description = serverDescription,
                                ShortDescription = settings.shortDescription,
                                AssetBundles = [.. MonoBehaviourSingleton<SceneManager>.Instance.assetFiles.Select(x => new FileDetails(x.Value.name, x.Key, x.Value.data.Length))],
                                Plugins = [.. API.Plugins.Select(x => new PluginDetails(x.Value.Plugin.GetPluginName(), x.Value.Plugin.GetPluginDescription()))]
                            }
                        }));

                        // After a reconnect, a nonzero count is sent again right away so the
                        // master matches the server.
                        if (playerCount != 0)
                        {
                            SendPlayerCount();
                        }

                        break;
                    case ENet.EventType.Disconnect:
                    case ENet.EventType.Timeout:
                        // Flushing, disposing and nulling the host ends the while loop, which
                        // leads to the 30-second wait and restart below.
                        Debug.LogError("[SRV] Disconnected from master. Trying to reconnect..");
                        masterHost.Flush();
                        masterHost.Dispose();
                        masterHost = null;
                        break;
                    default:
                        // playerCount holds the last count sent, so the count goes out only when
                        // it changes, for example from 4 to 5.
                        if (connectedPlayers.Count != playerCount)
                        {
                            SendPlayerCount();
                        }

                        yield return null;
                        break;
                }
            }

            yield return new WaitForSecondsRealtime(30);
            MasterLoopStarter();
        }
#nullable disable

        /// <summary>
        /// The master receives the Steam IDs of all connected players as a JSON array, not just a
        /// number.
        /// </summary>
        public void SendPlayerCount()
        {
            // Send count packet
            playerCount = connectedPlayers.Count;
            SendToMaster(MasterPacket.PlayerCount, JsonConvert.SerializeObject(connectedPlayers.Select(x => x.Value.steamID)));
        }
        /// <summary>
        /// Builds a player from a saved record. The prefab comes from the saved skin index. The
        /// saved position, rotation and place are used only when the saved map matches the current
        /// one; otherwise the player goes under the SpawnPeninsula place. A missing prefab or
        /// instance disconnects the peer with UserData.
        /// </summary>
        public void LoadSavedPlayer(User playerData, AuthData authData, ConnectData connectData)
        {
            var prefab = ShManager.GetEntity<ShPlayer>(playerData.Character.SkinIndex);
            if (prefab)
            {
                ShPlayer newPlayer;
                if (settings.map == playerData.Character.MapName)
                {
                    newPlayer = Instantiate(prefab, playerData.Character.Position, playerData.Character.Rotation,
                        MonoBehaviourSingleton<SceneManager>.Instance
                            .places[playerData.Character.PlaceIndex].mTransform);
                }
                else
                {
                    newPlayer = Instantiate(prefab,
                        MonoBehaviourSingleton<SceneManager>.Instance.places[PlaceIndex.SpawnPeninsula]
                            .mTransform);
                }

                if (newPlayer)
                {
                    newPlayer.name = prefab.name;
                    newPlayer.svPlayer.PlayerData = playerData;
                    newPlayer.svEntity.CustomData = playerData?.Character.CustomData;
                    newPlayer.isHuman = true;
                    // false marks a player loaded from a saved record; AddNewPlayer sets true for
                    // a new registration.
                    newPlayer.svPlayer.registered = false;
                    newPlayer.svPlayer.connection = authData.connection;
                    // The client's language index is capped at the last language: index 9 with
                    // three languages gives index 2.
                    newPlayer.svPlayer.language =
                        manager.languages[Mathf.Min(connectData.languageIndex, manager.languages.Length - 1)];
                    newPlayer.steamID = authData.steamID;
                    newPlayer.svPlayer.cachedAssets = connectData.cachedAssets;
                    newPlayer.svPlayer.cachedMap = connectData.cachedMap;

                    // Saved data is applied partly before Initialize runs in AddNewEntityExisting
                    // and partly after it.
                    newPlayer.svPlayer.ApplyPrePlayerData();
                    AddNewEntityExisting(newPlayer);
                    newPlayer.svPlayer.ApplyPostPlayerData();
                    return;
                }
            }

            Disconnect(authData.connection, DisconnectTypes.UserData);
        }
        /// <summary>
        /// Creates a player for a new registration. The skin index is capped at the last prefab,
        /// and the spawn point is random. The player is initialized, dressed, given the Citizen job
        /// and paid StartMoney from the Treasury.
        /// </summary>
        public void AddNewPlayer(AuthData authData, ConnectData connectData)
        {
            var prefab = manager.skinPrefabs[Mathf.Min(connectData.skinIndex, manager.skinPrefabs.Length - 1)];
            var spawn =
                Util.GetRandom(spawnLocations).transform;
            var player = Instantiate(prefab, spawn.position, spawn.rotation, spawn.parent);
            player.name = prefab.name;
            player.username = connectData.username;
            player.svPlayer.wearableIndices = connectData.wearableIndices;
            player.isHuman = true;
            player.svPlayer.registered = true;
            player.svPlayer.connection = authData.connection;
            player.svPlayer.language =
                manager.languages[Mathf.Min(connectData.languageIndex, manager.languages.Length - 1)];
            player.steamID = authData.steamID;
            player.svPlayer.cachedAssets = connectData.cachedAssets;
            player.svPlayer.cachedMap = connectData.cachedMap;

            AddNewEntityExisting(player);

            player.svPlayer.SetInitialWearables();

            player.svPlayer.SvSetJob(player.jobs[JobIndex.Citizen], false, false);
            // StartMoney is 100000 in the test version and 1000 otherwise.
            player.TransferMoney(ShManager.Treasury, StartMoney, true);
        }

        /// <summary>
        /// Creates the entity under the SpawnPeninsula place with its local transform kept. It is
        /// flagged as a random spawn, so Maintenance may despawn it, and it is added to the pool
        /// for the given job and waypoint index after it is initialized.
        /// </summary>
        public T AddRandomSpawn<T>(T prefab, int randomJobIndex, int randomWaypointIndex) where T : ShEntity
        {
            var entity = Instantiate(prefab, MonoBehaviourSingleton<SceneManager>.Instance.places[PlaceIndex.SpawnPeninsula].mTransform,
                false);
            entity.svEntity.randomSpawn = true;
            entity.svEntity.randomJobIndex = randomJobIndex;
            entity.svEntity.randomWaypointIndex = randomWaypointIndex;
            AddNewEntityExisting(entity);
            randomInfo[randomJobIndex].randomEntities[randomWaypointIndex].Add(entity);
            return entity;
        }

        public void AddNewEntityDelay(ShEntity prefab, Place place, Vector3 position, Quaternion rotation,
            bool respawnable, float delay)
        {
            // The delay is in game-time seconds, and the created entity is not returned to the
            // caller.
            StartCoroutine(AddNewEntityCoroutine(prefab, place, position, rotation, respawnable, delay));
        }

        private IEnumerator AddNewEntityCoroutine(ShEntity prefab, Place place, Vector3 position, Quaternion rotation,
            bool respawnable, float delay)
        {
            yield return new WaitForSeconds(delay);
            AddNewEntity(prefab, place, position, rotation, respawnable);
        }

        public T AddNewEntity<T>(T prefab, Place place, Vector3 position, Quaternion rotation, bool respawnable)
            where T : ShEntity
        {
            // A null place or a destroyed transform fails this test, so nothing is created and
            // null is returned.
            if (place?.mTransform)
            {
                var newEntity = Instantiate(prefab, position, rotation, place.mTransform);
                newEntity.name = prefab.name;
                newEntity.svEntity.respawnable = respawnable;
                AddNewEntityExisting(newEntity);

                return newEntity;
            }

            return null;
        }

        /// <summary>
        /// Unlike the overload above, this one does not check place. The entity is never
        /// respawnable, and it gets a fresh subscriber collection before Initialize, with
        /// subscribers added only after it.
        /// </summary>
        public T AddNewEntity<T>(T prefab, Place place, Vector3 position, Quaternion rotation,
            IDCollection<ShPlayer> subscribedPlayers) where T : ShEntity
        {
            var newEntity = Instantiate(prefab, position, rotation, place.mTransform);
            newEntity.name = prefab.name;
            newEntity.svEntity.subscribers = new IDCollection<ShPlayer>();
            newEntity.svEntity.respawnable = false;
            AddNewEntityExisting(newEntity);

            foreach (var player in subscribedPlayers)
            {
                newEntity.svEntity.AddSubscribedPlayer(player);
            }

            return newEntity;
        }

        /// <summary>
        /// Every creation path in this class ends here. The entity takes the next ID from IDCount
        /// and is then initialized.
        /// </summary>
        public void AddNewEntityExisting(ShEntity entity)
        {
            entity.PreInitialize(IDCount++, manager, this);
            entity.Initialize();
        }
        private bool ValidUsername(string username)
        {
            // Accepts 3 to 16 characters, counting inner spaces, but not blank names: "ab" fails,
            // "Bob" passes and 17 characters fail.
            return !string.IsNullOrWhiteSpace(username) && username.Length >= 3 && username.Length <= 16;
        }
        /// <summary>
        /// With the whitelist off, everyone passes. Otherwise the file is reread on every call, so
        /// edits take effect at the next login or registration.
        /// </summary>
        private bool HandleWhitelist(string steamID)
        {
            if (!settings.whitelist)
                return true;

            UpdateWhitelisted();
            return whitelisted.Contains(steamID);
        }
        private string CleanString(string s)
        {
            // Turns both quote characters into spaces and trims: "'Bob'" becomes " Bob " and then
            // "Bob".
            return s.Replace('\"', ' ').Replace('\'', ' ').Trim();
        }
        /// <summary>
        /// Checks a ban on any existing record for the ID, then the username, then the whitelist.
        /// It creates the player only when all three pass, and each failure sends its own AuthFail
        /// message.
        /// </summary>
        private void SvTryRegister(AuthData authData, ConnectData connectData)
        {
            if (TryGetUserData(authData.steamID, out var user) && user.BanInfo.IsBanned)
            {
                AuthFail(authData.connection, "You're currently banned - " + user.BanInfo.Reason);
                return;
            }
            if (!ValidUsername(connectData.username))
            {
                AuthFail(authData.connection, "Name cannot be registered (min length: 3, max: 16)");
                return;
            }
            if (!HandleWhitelist(authData.steamID))
            {
                AuthFail(authData.connection, "You're currently not whitelisted");
                return;
            }


            AddNewPlayer(authData, connectData);
        }

        /// <summary>
        /// Login is refused while spoofID is on. Otherwise it needs an existing record, a whitelist
        /// pass and no active ban, checked in that order, before the saved player is loaded.
        /// </summary>
        private void SvTryLogin(AuthData authData, ConnectData connectData)
        {
            if (settings.steam.spoofID)
            {
                AuthFail(authData.connection, "SpoofID enabled - Register only");
                return;
            }

            if (!TryGetUserData(authData.steamID, out var user))
            {
                AuthFail(authData.connection, "Account not found - Please register a new account");
                return;
            }

            if (!HandleWhitelist(authData.steamID))
            {
                AuthFail(authData.connection, "You're currently not whitelisted");
                return;
            }

            if (user.BanInfo.IsBanned)
            {
                AuthFail(authData.connection, "You're currently banned - " + user.BanInfo.Reason);
                return;
            }

            LoadSavedPlayer(user, authData, connectData);
        }

        /// <summary>
        /// Rejects mismatched versions. spoofID gives a random numeric ID and single-player the
        /// fixed ID "OFF", and both succeed without Steam. Any other connection must use an ID not
        /// already held by a human on the server, and its session ticket must be confirmed by the
        /// Steam Web API before AuthSucceed runs.
        /// </summary>
        private void Authenticate(AuthData authData)
        {
            if (authData.version != manager.Version)
            {
                Debug.Log("[SVR] Incompatible version connecting from: " + authData.steamID + " " +
                          authData.connection.IP);
                Disconnect(authData.connection, DisconnectTypes.Incompatible);
                return;
            }

            if (settings.steam.spoofID)
            {
                // The random ID lies in 0 to int.MaxValue - 1 and replaces whatever ID the client
                // sent.
                authData.steamID = UnityEngine.Random.Range(0, int.MaxValue).ToString();
                AuthSucceed(authData);
                return;
            }

            if (singlePlayer)
            {
                authData.steamID = "OFF";
                AuthSucceed(authData);
                return;
            }

            foreach (var player in EntityCollections.Humans)
            {
                if (player.steamID == authData.steamID)
                {
                    Debug.Log("[SVR] Existing SteamID on server: " + authData.steamID + " " +
                              authData.connection.IP);
                    Disconnect(authData.connection, DisconnectTypes.Authentication);
                    return;
                }
            }

            // Asks Steam's AuthenticateUserTicket endpoint to check the ticket with a ten-second
            // timeout. The ticket is sent as hex with dashes removed, so bytes 0A FF become
            // "0AFF".
            RequestHelper httpRequest = new RequestHelper()
            {
                Uri = "https://api.steampowered.com/ISteamUserAuth/AuthenticateUserTicket/v1/",
                Method = "GET",
                Timeout = 10,
                Params = new Dictionary<string, string>()
                {
                    {"key", settings.steam.webkey},
                    {"appid", Util.GetAppID()},
                    {"ticket", BitConverter.ToString(authData.sessionTicket).Replace("-", string.Empty)}
                }
            };

            RestClient.Request(httpRequest).Then(res =>
            {
                // The reply arrives later, so the peer may have left in the meantime; such a peer
                // is dropped without further checks.
                if (authData.connection.State != PeerState.Connected)
                {
                    Debug.Log("[SVR] Peer already disconnected: " + authData.steamID);
                    Disconnect(authData.connection, DisconnectTypes.Unknown);
                    return;
                }

                JToken parsed = null;
                try
                {
                    parsed = JToken.Parse(res.Text);
                }
                catch (Exception ex)
                {
                    Debug.Log("[SVR] Exception on Authentication: " + ex.ToString() + " " + authData.steamID +
                              " " + authData.connection.IP);
                    Disconnect(authData.connection, DisconnectTypes.Authentication);
                    return;
                }

                var validation = parsed.SelectToken("response.params");
                if (validation == null)
                {
                    Debug.Log("[SVR] Authentication response.params not found: " + authData.steamID + " " +
                              authData.connection.IP);
                    Disconnect(authData.connection, DisconnectTypes.Authentication);
                    return;
                }

                // The result must equal "OK", ignoring case, and the steamid in the reply must
                // match the ID the client claimed.
                var result = validation.SelectToken("result");
                if (result == null)
                {
                    Debug.Log("[SVR] Authentication result not found: " + authData.steamID + " " +
                              authData.connection.IP);
                    Disconnect(authData.connection, DisconnectTypes.Authentication);
                    return;
                }

                string resultString = result.ToObject<string>();
                if (!resultString.Equals("OK", StringComparison.CurrentCultureIgnoreCase))
                {
                    Debug.Log("[SVR] Authentication result is: " + resultString + " " + authData.steamID +
                              " " + authData.connection.IP);
                    Disconnect(authData.connection, DisconnectTypes.Authentication);
                    return;
                }

                var cid = validation.SelectToken("steamid");
                if (cid == null || cid.ToObject<string>() != authData.steamID)
                {
                    Debug.Log("[SVR] SteamID discrepancy detected: " + authData.steamID + " " +
                              authData.connection.IP);
                    Disconnect(authData.connection, DisconnectTypes.Authentication);
                    return;
                }

                // Success
                AuthSucceed(authData);
            }).Catch(ex =>
            {
                // Network failures and timeouts disconnect the peer with the Authentication code.
                Debug.LogError($"[SVR] Authentication error: {ex.Message}");
                Disconnect(authData.connection, DisconnectTypes.Authentication);
            });
        }

        /// <summary>
        /// Stores the auth data so that the peer's later RegisterPlayer or LoginPlayer packet is
        /// accepted. It then tells the client whether a database record already exists for the ID.
        /// </summary>
        private void AuthSucceed(AuthData authData)
        {
            playerAuthData[authData.connection] = authData;

            Buffers.writer.SeekZero();
            Buffers.writer.Write((byte)SendOpcodes.AuthSucceed);
            Buffers.writer.Write(TryGetUserData(authData.steamID, out _));
            SendToConnection(authData.connection, Channel.Reliable);
        }

        /// <summary>
        /// Sends a reliable AuthFail packet carrying the message and leaves the connection open.
        /// </summary>
        private void AuthFail(Peer connection, string message)
        {
            Buffers.writer.SeekZero();
            Buffers.writer.Write((byte)SendOpcodes.AuthFail);
            Buffers.writer.Write(message);
            SendToConnection(connection, Channel.Reliable);
        }

        private bool TryGetUserData(string steamID, out User playerData)
        {
            // The Steam ID string is the record's id in the users collection, and no record gives
            // false.
            playerData = Database.Users.FindById((LiteDB.BsonValue)steamID);
            return playerData != null;
        }

        /// <summary>
        /// Written in this order: asset bundle count, each bundle key, the map hash, the HTTP port,
        /// the https flag and the cef flag.
        /// </summary>
        private void SendTransferInfo(Peer connection)
        {
            Buffers.writer.SeekZero();
            Buffers.writer.Write((byte)SendOpcodes.Transfer);

            Buffers.writer.Write(MonoBehaviourSingleton<SceneManager>.Instance.assetFiles.Count);
            foreach (var key in MonoBehaviourSingleton<SceneManager>.Instance.assetFiles.Keys)
            {
                Buffers.writer.Write(key);
            }

            Buffers.writer.Write(MonoBehaviourSingleton<SceneManager>.Instance.mapHash);
            Buffers.writer.Write(settings.http.port);
            Buffers.writer.Write(settings.http.https);
            Buffers.writer.Write(settings.cef);

            SendToConnection(connection, Channel.Reliable);
        }

        /// <summary>
        /// Handles every queued ENet event in one frame. Service with a zero timeout returns one
        /// event at a time, and the coroutine yields only when none is left. The loop runs as long
        /// as manager.host is not null.
        /// </summary>
        private IEnumerator ServerLoop()
        {
            while (manager.host != null)
            {
                manager.host.Service(0, out var @event);
                switch (@event.Type)
                {
                    case ENet.EventType.Receive:
                        var packet = @event.Packet;
                        // Packets larger than the shared read buffer are disposed unread.
                        if (packet.Length > Buffers.readBuffer.Length)
                        {
                            packet.Dispose();
                            break;
                        }

                        packet.CopyTo(Buffers.readBuffer);
                        Buffers.reader.SeekZero();
                        // The first byte is the opcode, and all later reads continue from the
                        // shared reader.
                        var packetId = Buffers.reader.ReadByte();

                        // Peers with a player go through the handler table, where unknown opcodes
                        // are ignored. Other peers may send only Login, RegisterPlayer and
                        // LoginPlayer; anything else is dropped.
                        if (connectedPlayers.ContainsKey(@event.Peer.ID))
                        {
                            if (handler.TryGetValue(packetId, out var handle))
                            {
                                handle(Buffers.reader, connectedPlayers[@event.Peer.ID]);
                            }
                        }

                        else if (packetId == (byte)ReceiveOpcodes.Login)
                        {
                            var authData = new AuthData()
                            {
                                connection = @event.Peer,
                                version = Buffers.reader.ReadString(),
                                steamID = Buffers.reader.ReadString(),
                                sessionTicket = Buffers.reader.ReadBytesAndSize(),
                            };
                            Authenticate(authData);
                        }

                        else if (packetId == (byte)ReceiveOpcodes.RegisterPlayer)
                        {
                            // Fields are read in wire order. The username is cleaned before
                            // validation, and the packet counts only after AuthSucceed has stored
                            // data for this peer.
                            var connectData = new ConnectData()
                            {
                                skinIndex = Buffers.reader.ReadByte(),
                                username = CleanString(Buffers.reader.ReadString()),
                                wearableIndices = Buffers.reader.ReadBytesAndSize(),
                                languageIndex = Buffers.reader.ReadByte(),
                                cachedAssets = Buffers.reader.ReadBytesAndSize(),
                                cachedMap = Buffers.reader.ReadBoolean(),
                            };

                            if(playerAuthData.TryGetValue(@event.Peer, out var data))
                            {
                                SvTryRegister(data, connectData);
                            }
                        }

                        else if (packetId == (byte)ReceiveOpcodes.LoginPlayer)
                        {

                            var connectData = new ConnectData()
                            {
                                languageIndex = Buffers.reader.ReadByte(),
                                cachedAssets = Buffers.reader.ReadBytesAndSize(),
                                cachedMap = Buffers.reader.ReadBoolean(),
                            };

                            if (playerAuthData.TryGetValue(@event.Peer, out var data))
                            {
                                SvTryLogin(data, connectData);
                            }
                        }

                        // Packets are disposed here on every path except the oversized one, which
                        // disposes its own.
                        packet.Dispose();
                        break;
                    case ENet.EventType.Connect:
                        // A peer ID already in use or an IP over the recent-connection limit is
                        // refused with UserData; an IP recently kicked is refused with Kicked.
                        if (connections.Contains(@event.Peer.ID) || recentConnections.OverLimit(@event.Peer.IP))
                        {
                            Disconnect(@event.Peer, DisconnectTypes.UserData);
                            break;
                        }

                        if (kickedConnections.OverLimit(@event.Peer.IP))
                        {
                            Disconnect(@event.Peer, DisconnectTypes.Kicked);
                            break;
                        }

                        manager.ConfigurePeer(@event.Peer);

                        // The IP and ID are recorded only after both checks pass, and the client
                        // then gets the transfer info.
                        recentConnections.Add(@event.Peer.IP);
                        connections.Add(@event.Peer.ID);
                        SendTransferInfo(@event.Peer);
                        break;
                    case ENet.EventType.Disconnect:
                    case ENet.EventType.Timeout:
                        if (vote != null)
                        {
                            // If the disconnecting peer is the target of a running vote kick, its
                            // IP is recorded as kicked, so kickedConnections then applies to it at
                            // Connect.
                            if (vote is VoteKick voteKick)
                            {
                                if (voteKick.player.svPlayer.connection.ID == @event.Peer.ID)
                                {
                                    kickedConnections.Add(@event.Peer.IP);
                                }
                            }
                        }

                        RemoveConnection(@event.Peer);
                        break;
                    default:
                        yield return null;
                        break;
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread for delay milliseconds, so 5000 is five seconds.
        /// </summary>
        public void ForceQuit(int delay = 0)
        {
            if (delay > 0)
            {
                Thread.Sleep(delay);
            }

            // Everything is saved and the database closed before the process is killed, once the
            // database is set up. Kill follows Quit so the process ends even if Quit is deferred.
            if (Database != null)
            {
                SaveAll();
                Database.Dispose();
            }
            Application.Quit();
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Writes the arguments with no separate opcode byte, so the first argument is the
        /// MasterPacket type. Each packet goes to the master on the fragmented channel.
        /// </summary>
        public void SendToMaster(params object[] args)
        {
            Buffers.writer.SeekZero();
            Buffers.WriteObject(args);

            ENet.Packet packet = default;
            packet.Create(Buffers.writeBuffer, Buffers.writer.Position(), Channel.Fragmented);
            masterConnection.Send(0, ref packet);
        }

        /// <summary>
        /// Sends whatever the shared writer holds up to its position, so the caller must have
        /// written the packet just before the call.
        /// </summary>
        public void SendToConnection(Peer connection, PacketFlags channel)
        {
            ENet.Packet packet = default;
            packet.Create(Buffers.writeBuffer, Buffers.writer.Position(), channel);
            connection.Send(0, ref packet);
        }

        public void KickConnection(Peer connection)
        {
            // The IP is recorded before the disconnect, so an immediate reconnect from it is
            // refused.
            kickedConnections.Add(connection.IP);
            Disconnect(connection, DisconnectTypes.Kicked);
        }

        public void Disconnect(Peer connection, uint data)
        {
            // Local cleanup runs at once instead of waiting for the Disconnect event. When that
            // event arrives later, RemoveConnection finds the ID already gone and destroys nothing
            // twice.
            connection.Disconnect(data);
            RemoveConnection(connection);
        }

        public void RemoveConnection(Peer connection)
        {
            // The player is destroyed only when the ID was still in connections and a player
            // exists for it. The auth data is removed in every case.
            if (connections.Remove(connection.ID) && connectedPlayers.TryGetValue(connection.ID, out var player))
            {
                player.Destroy();
            }

            playerAuthData.Remove(connection);
        }
    }
}
