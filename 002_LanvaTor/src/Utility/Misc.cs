/*
 * Holds small client and simulation helpers. PhoneCall and RequestItem each turn a menu choice
 * into one reliable message to the server. Sector and Place index entities and waypoints by
 * location. OceanJob and TileJob are Unity jobs that set ocean vertex heights and wrap tile
 * transforms around an origin. The other classes mostly just carry fields.
 */
using System;
using LanvaTor.Client;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Prefabs;
using LanvaTor.Required;
using LanvaTor.Client.Builder;
using UnityEngine;
using System.Collections.Generic;
using Unity.Jobs;
using Unity.Collections;
using UnityEngine.Jobs;
using LanvaTor.Utility.Networking;
using LanvaTor.API;
using ENet;

namespace LanvaTor.Utility
{
    public sealed class PhoneCall
    {
        private readonly ShManager manager;

        public byte callIndex;
        public JobIndex jobIndex;

        public PhoneCall(ShManager manager, byte callIndex, JobIndex jobIndex)
        {
            this.manager = manager;
            this.callIndex = callIndex;
            this.jobIndex = jobIndex;
        }

        /// <summary>
        /// Closes the current menu first, then sends callIndex on the reliable channel with the
        /// SendCall opcode.
        /// </summary>
        public void SendCall()
        {
            manager.clManager.DestroyCurrentMenu();
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.SendCall, callIndex);
        }
    }

    public sealed class RequestItem
    {
        private readonly ShManager manager;

        public int index;
        public ShItem item;

        public RequestItem(ShManager manager, int index)
        {
            this.manager = manager;
            this.index = index;
            // The item is read once here, so item keeps whatever was at that index at
            // construction, even if requestableItems changes later.
            this.item = manager.requestableItems[index];
        }

        public void RequestAdd()
        {
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.RequestAdd, index);
        }
    }

    public sealed class AuthData
    {
        public Peer connection;
        public string version;
        public string steamID;
        public byte[] sessionTicket;
    }

    public sealed class ConnectData
    {
        public byte skinIndex;
        public string username;
        public byte[] wearableIndices;
        public byte languageIndex;
        public byte[] cachedAssets;
        public bool cachedMap;
    }

    public sealed class AssetData
    {
        public string name;
        public byte[] data;
    }

    public sealed class LayerType
    {
        public Type type;
        public string name;
        public bool visible;

        public LayerType(Type type, string name)
        {
            this.type = type;
            this.name = name;
            this.visible = true;
        }

        /// <summary>
        /// The flag is stored before the editor refresh so that the refresh sees the new value.
        /// </summary>
        public void ChangeSetting(bool visible)
        {
            this.visible = visible;
            MonoBehaviourSingleton<pb_EditorManager>.Instance.UpdateActiveVisibility();
        }
    }

    [Serializable]
    public class TrafficLight
    {
        public Transform mTransform;
        public LensFlare flare;
    }

    /// <summary>
    /// One grid cell (x, z) of placeT. The checkSectors map is shared with other sectors and its
    /// order matters. A sector leaves the map when it is created and goes back in at the end each
    /// time an entity is removed. Adding entities never puts it back.
    /// </summary>
    public sealed class Sector
    {
        public Transform placeT;
        public int x;
        public int z;
        readonly MultiDictionary<Transform, int, int, Sector> checkSectors;
        public HashSet<ShEntity> centered;
        public HashSet<ShEntity> controlled;

        public Sector(Transform placeT, int x, int z, MultiDictionary<Transform, int, int, Sector> checkSectors)
        {
            centered = new HashSet<ShEntity>();
            controlled = new HashSet<ShEntity>();

            this.placeT = placeT;
            this.x = x;
            this.z = z;
            this.checkSectors = checkSectors;

            checkSectors.Remove(placeT, x, z); // REMOVE KEY TO MOVE TO END OF DCT ORDER
        }

        public void RemoveCentered(ShEntity e)
        {
            centered.Remove(e);
            checkSectors[placeT, x, z] = this; // ADD KEY TO END OF DCT ORDER
        }

        public void RemoveControlled(ShEntity e)
        {
            controlled.Remove(e);
            checkSectors[placeT, x, z] = this; // ADD KEY TO END OF DCT ORDER
        }

        public void AddCentered(ShEntity entity)
        {
            centered.Add(entity);
        }

        public void AddControlled(ShEntity entity)
        {
            controlled.Add(entity);
        }

        /// <summary>
        /// Gives the square block of cells within range. For x = 5, z = -2, range = 1 the limits
        /// are minX 4, maxX 6, minZ -3, maxZ -1.
        /// </summary>
        public void GetSectorLimits(int range, out int minX, out int maxX, out int minZ, out int maxZ)
        {
            minX = x - range;
            maxX = x + range;
            minZ = z - range;
            maxZ = z + range;
        }

        public bool PlayerControlled()
        {
            foreach (ShEntity e in controlled)
            {
                if (e.isHuman) return true;
            }
            return false;
        }

        public bool HumanCentered()
        {
            foreach (ShEntity e in centered)
            {
                if (e.isHuman) return true;
            }
            return false;
        }

        /// <summary>
        /// Counts only controlled entities that were spawned randomly and whose waypoint property
        /// equals type. Centered entities are ignored.
        /// </summary>
        public int AreaTypeCount(WaypointType type)
        {
            int value = 0;
            foreach (ShEntity shEntity in controlled)
            {
                if (shEntity.svEntity.randomSpawn && shEntity.svEntity.WaypointProperty == type)
                {
                    value++;
                }
            }
            return value;
        }
    }

    public sealed class Spawn
    {
        public Vector3 position;
        public Quaternion rotation;
        public Waypoint nextWaypoint;

        public Spawn(Vector3 position, Quaternion rotation, Waypoint nextWaypoint)
        {
            this.position = position;
            this.rotation = rotation;
            this.nextWaypoint = nextWaypoint;
        }
    }

    public sealed class Place
    {
        public Transform mTransform;
        public ShDoor mainDoor;
        public List<Waypoint>[] waypoints;

        public Place(Transform t)
        {
            mTransform = t;
            UpdateFields();
        }

        /// <summary>
        /// Rebuilds from the current children, so call it again after they change. If no ShDoor is
        /// found, mainDoor is null.
        /// </summary>
        public void UpdateFields()
        {
            mainDoor = mTransform.GetComponentInChildren<ShDoor>();

            Waypoint[] allWaypoints = mTransform.GetComponentsInChildren<Waypoint>();
            WaypointType[] allTypes = (WaypointType[])Enum.GetValues(typeof(WaypointType));
            // There is one list per enum value, indexed by its position in Enum.GetValues order
            // (sorted by underlying value). Types with no waypoints still get an empty list.
            waypoints = new List<Waypoint>[allTypes.Length];

            int index = 0;
            foreach (WaypointType type in allTypes)
            {
                waypoints[index] = new List<Waypoint>();
                foreach (Waypoint waypoint in allWaypoints)
                {
                    if (waypoint.waypointType == type)
                    {
                        waypoints[index].Add(waypoint);
                    }
                }
                index++;
            }
        }

        public int GetIndex()
        {
            // Reordering the transform among its siblings changes this index.
            return mTransform.GetSiblingIndex();
        }
    }

    public struct OceanJob : IJobParallelFor
    {
        const float tileSize = 32;

        public NativeArray<Vector3> vertices;

        /// <summary>
        /// The base level is Lerp(waterMinZ, waterMaxZ, (weatherFraction - .79) * 35). Mathf.Lerp
        /// clamps its t, so the level stays at waterMinZ up to .79 and reaches waterMaxZ near .819;
        /// for example, .8 gives t = .35. Wave amplitude scales from .5x to 2x with
        /// weatherFraction.
        /// </summary>
        public static float WaterLevel(float x, float z)
        {
            // Normal waves
            float t = MonoBehaviourSingleton<SceneManager>.Instance.time * 0.02f;
            float velX = Util.FastCos(t);
            float velZ = Util.FastSin(t);

            float t2 = MonoBehaviourSingleton<SceneManager>.Instance.time * 4;
            // Each cosine repeats every 2 * tileSize = 64 units and scrolls with t2. velX and velZ
            // are the cos and sin of one angle, so their absolute sum is at most √2, and adding
            // Mathf.Sqrt(2) keeps y within 0 to 2√2.
            float y = Mathf.Sqrt(2) + velX * Util.FastCos((x + t2) / tileSize * Mathf.PI) + velZ * Util.FastCos((z + t2) / tileSize * Mathf.PI);

            // Height
            float waterFactor = Mathf.Lerp(MonoBehaviourSingleton<SceneManager>.Instance.waterMinZ, MonoBehaviourSingleton<SceneManager>.Instance.waterMaxZ, ((MonoBehaviourSingleton<SceneManager>.Instance.weatherFraction - .79f) * 35));

            // Return
            return Mathf.Lerp(.5f, 2f, MonoBehaviourSingleton<SceneManager>.Instance.weatherFraction) * y + waterFactor;
        }

        // Execute chunk update for deformation
        public void Execute(int i)
        {
            // Only y is rewritten, in place. Nothing happens when the array was never created.
            if (vertices.IsCreated)
            {
                Vector3 vector = vertices[i];
                vector.y = WaterLevel(vector.x, vector.z);
                vertices[i] = vector;
            }
        }
    }

    public struct TileJob : IJobParallelForTransform
    {
        [ReadOnly]
        public Vector3 scale;
        [ReadOnly]
        public Vector3 origin;
        [ReadOnly]
        public float span;

        /// <summary>
        /// Wraps the local x and z to within one span of origin, rounds them, and sets y to 0. C# %
        /// keeps the dividend's sign, so span is added and % applied again. With origin 0 and span
        /// 100, x = -30 becomes 70 and x = 130 becomes 30.
        /// </summary>
        public void Execute(int i, TransformAccess t)
        {
            t.localScale = scale;
            t.localPosition = new Vector3(Mathf.Round(origin.x + ((t.localPosition.x - origin.x) % span + span) % span), 0, Mathf.Round(origin.z + ((t.localPosition.z - origin.z) % span + span) % span));
        }
    }
}
