/*
 * Defines snapshot classes that capture a scene object's transform and type-specific component
 * settings and later reapply them to a target object. Each constructor copies values from a live
 * component. UpdateObject writes them back, calling the base first so parenting and transform are
 * set before subclass fields. WriteBytes fills a flat object array for sending, and ReadBytes
 * reads the same fields back from Buffers.reader in slot order, after the prefab index in slot 0
 * has already been consumed. References to other scene objects are stored as ChildIndex values and
 * resolved later: UpdateObject queues a ChildIndexActionPair on SceneManager.childActionPairs
 * whose action assigns the found object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LanvaTor.Utility.Networking;
using LanvaTor.Managers;
using LanvaTor.Client.Builder;
using LanvaTor.Prefabs;
using LanvaTor.Entities;
using LanvaTor.Required;

namespace LanvaTor.Utility.Parameters
{
    // used for identification in SceneManager.
    [Serializable]
    public struct ChildIndex
    {
        /// <summary>
        /// SplineNodeParameters puts -1 in both fields to mean that no linked node exists.
        /// </summary>
        public int interiorIndex;
        public int siblingIndex;
        public ChildIndex(int interiorIndex, int siblingIndex)
        {
            this.interiorIndex = interiorIndex;
            this.siblingIndex = siblingIndex;
        }
    }

    // used to set references to new objects in SceneManager.
    public struct ChildIndexActionPair
    {
        public ChildIndex childIndex;
        /// <summary>
        /// Callers pass lambdas that cast the received Serialized to the expected component and
        /// store it on the object being restored.
        /// </summary>
        public Action<Serialized> action;

        public ChildIndexActionPair(ChildIndex childIndex, Action<Serialized> action)
        {
            this.childIndex = childIndex;
            this.action = action;
        }
    }

    [Serializable]
    public class Parameters
    {
        public int index; // prefab index
        public int placeIndex; // parent transform (interior/elevator)
        public Vector3 position;
        public Quaternion rotation;

        public Parameters(GameObject o)
        {
            Transform t = o.transform;

            index = Util.GetPrefabIndex(o);
            // Stores the parent's own sibling index, not an id. UpdateObject reparents under the
            // SceneManager transform's child at that index, so the parent is expected to be a
            // direct child of that transform; -1 means no parent.
            placeIndex = t.parent ? t.parent.GetSiblingIndex() : -1;
            position = t.position;
            rotation = t.rotation;
        }

        public virtual void UpdateObject(GameObject o)
        {
            Transform t = o.transform;

            if (placeIndex >= 0)
            {
                // Runs with the same index before GetChild, which throws when the SceneManager
                // transform has no child at placeIndex.
                MonoBehaviourSingleton<SceneManager>.Instance.SetMinInteriors(placeIndex);
                t.SetParent(MonoBehaviourSingleton<SceneManager>.Instance.mTransform.GetChild(placeIndex));
            }
            else
            {
                t.SetParent(null);
            }
            // World position and rotation are applied after reparenting, so the result does not
            // depend on the new parent's transform.
            t.position = position;
            t.rotation = rotation;
        }


        // Put all data no longer in prefabs into an array to send to clients.
        public virtual void WriteBytes(ref object[] args)
        {
            // 4 = number of params to send all objects
            if (args == null)
                args = new object[4];
            // Slots 0-3 are shared by every subclass. This method only allocates when args is
            // null, so a derived override allocates the larger array first and fills its own slots
            // above 3. For example, SplineNodeParameters creates 9 slots, PrefabParameters fills
            // slot 4 with scale, and this fills 0-3.
            args[0] = index;
            args[1] = placeIndex;
            args[2] = position;
            args[3] = rotation;
        }

        // Update the object with data sent from editor/clients.
        // Beginning of bytes was already read to get index
        public virtual void ReadBytes(GameObject o)
        {
            // Reads in the same order as slots 1-3. Subclasses read their extra fields after
            // calling this, matching their higher slots.
            placeIndex = Buffers.reader.ReadInt32();
            position = Buffers.reader.ReadVector3();
            rotation = Buffers.reader.ReadQuaternion();
        }

        /// <summary>
        /// Each subclass overrides this to name the editor type for its own parameter kind.
        /// </summary>
        public virtual Type EditorType
        {
            get => typeof(pb_BaseEditor);
        }
    }

    [Serializable]
    public class PrefabParameters : Parameters
    {
        public Vector3 scale;

        public PrefabParameters(GameObject o) : base(o)
        {
            Transform t = o.transform;

            scale = t.localScale;
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            // Local scale is restored after the base reparenting, so it is relative to the new
            // parent.
            o.transform.localScale = scale;
        }

        public override void WriteBytes(ref object[] args)
        {
            // 5 = number of params for these objects
            if (args == null)
                args = new object[5];
            // Slot 4 follows rotation. The base call then fills slots 0-3 of the same array,
            // whether it was allocated here or by a subclass.
            args[4] = scale;

            base.WriteBytes(ref args);
        }
        public override void ReadBytes(GameObject o)
        {
            base.ReadBytes(o);
            // Read after the base fields, matching scale's place in slot 4.
            scale = Buffers.reader.ReadVector3();
        }

        public override Type EditorType
        {
            get => typeof(pb_PrefabEditor);
        }
    }


    [Serializable]
    public class EntityParameters : Parameters
    {
        /// <summary>
        /// Stays null for entities without an inventory, and is not placed in the WriteBytes array.
        /// </summary>
        public List<SerializedItemOption> itemOptions;

        public EntityParameters(ShEntity serialized) : base(serialized.gameObject)
        {
            if (serialized.hasInventory)
            {
                itemOptions = new List<SerializedItemOption>();
                foreach (ItemOption io in serialized.svEntity.itemOptions)
                {
                    // Items are stored by prefab index instead of by name. UpdateObject maps the
                    // index back to an item and uses that item's name.
                    SerializedItemOption sio = new SerializedItemOption
                    {
                        optionIndex = Util.GetPrefabIndex(io.itemName),
                        minCount = io.minCount,
                        maxCount = io.maxCount,
                        chance = io.chance
                    };
                    itemOptions.Add(sio);
                }
            }
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            ShEntity serialized = o.GetComponent<ShEntity>();
            if (serialized.hasInventory)
            {
                // The list is replaced rather than merged, so any options already on the target
                // object are discarded.
                serialized.svEntity.itemOptions = new List<ItemOption>();
                foreach (SerializedItemOption sio in itemOptions)
                {
                    ShItem item = ShManager.GetEntity<ShItem>(sio.optionIndex);
                    // Indices with no matching item are dropped with a warning, so the rebuilt
                    // list can be shorter than itemOptions.
                    if (item)
                    {
                        ItemOption io = new ItemOption
                        {
                            itemName = item.name,
                            minCount = sio.minCount,
                            maxCount = sio.maxCount,
                            chance = sio.chance
                        };
                        serialized.svEntity.itemOptions.Add(io);
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("[BLDR] Invalid inventory item: {0} {1}", o.name, o.transform.position));
                    }
                }
            }
        }

        public override Type EditorType
        {
            get => typeof(pb_EntityEditor);
        }
    }

    [Serializable]
    public class HeightmapParameters : PrefabParameters
    {
        public byte[] pngBytes;

        public HeightmapParameters(Heightmap serialized) : base(serialized.gameObject)
        {
            if (serialized.heightmap)
            {
                // Keeps the heightmap as PNG bytes; pngBytes stays null when there is no heightmap
                // texture.
                pngBytes = serialized.heightmap.EncodeToPNG();
            }
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            if (pngBytes != null)
            {
                // The 2x2 size is only a starting size, because LoadImage resizes the texture to
                // the decoded image. Terrain is built only when decoding succeeds.
                Texture2D heightmap = new Texture2D(2, 2);
                if (heightmap.LoadImage(pngBytes))
                    o.GetComponent<Heightmap>().CreateTerrain(heightmap);
            }
        }

        public override void WriteBytes(ref object[] args)
        {
            // 6 = number of params for these objects
            if (args == null)
                args = new object[6];
            // Without a heightmap slot 5 is empty, which UpdateObject's LoadImage refuses.
            args[5] = pngBytes ?? new byte[0];
            base.WriteBytes(ref args);
        }
        public override void ReadBytes(GameObject o)
        {
            base.ReadBytes(o);
            // Read after scale, matching the byte array placed in slot 5.
            pngBytes = Buffers.reader.ReadBytesAndSize();
        }

        public override Type EditorType
        {
            get => typeof(pb_HeightmapEditor);
        }
    }

    [Serializable]
    public class SpawnLocationParameters : Parameters
    {
        public string locationName;

        public SpawnLocationParameters(SpawnLocation serialized) : base(serialized.gameObject)
        {
            locationName = serialized.locationName;
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            o.GetComponent<SpawnLocation>().locationName = locationName;
        }

        public override Type EditorType
        {
            get => typeof(pb_SpawnLocationEditor);
        }
    }

    [Serializable]
    public class PlayerParameters : EntityParameters
    {
        public bool stop;

        public PlayerParameters(ShPlayer serialized) : base(serialized)
        {
            // Copied from the server-side player component and written back to it in UpdateObject.
            stop = serialized.svPlayer.stop;
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            o.GetComponent<ShPlayer>().svPlayer.stop = stop;
        }

        public override Type EditorType
        {
            get => typeof(pb_PlayerEditor);
        }
    }

    [Serializable]
    public class ScalableParameters : EntityParameters
    {
        public Vector3 scale;

        public ScalableParameters(ShScalable serialized) : base(serialized)
        {
            // Scale comes from the transform returned by GetPositionT rather than the object's own
            // transform, and UpdateObject restores it there.
            scale = serialized.GetPositionT().localScale;
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            o.GetComponent<ShScalable>().GetPositionT().localScale = scale;
        }

        public override Type EditorType
        {
            get => typeof(pb_ScalableEditor);
        }
    }

    [Serializable]
    public class DoorParameters : ScalableParameters
    {
        public bool hasKey;
        public int keyIndex;
        public bool hasOther;
        public ChildIndex otherIndex;

        public DoorParameters(ShDoor serialized) : base(serialized)
        {
            scale = serialized.GetPositionT().localScale;
            // The key is kept as its index and looked up again through ShManager.GetEntity when
            // the door is restored.
            if (serialized.svDoor.key)
            {
                hasKey = true;
                keyIndex = serialized.svDoor.key.index;
            }
            else
            {
                hasKey = false;
            }

            if (serialized.svDoor.other)
            {
                hasOther = true;
                otherIndex = serialized.svDoor.other.GetChildIndex();
            }
            else
            {
                hasOther = false;
            }
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            ShDoor serialized = o.GetComponent<ShDoor>();
            serialized.GetPositionT().localScale = scale;
            if (hasKey)
            {
                // When hasKey is false, the target's existing key is left unchanged rather than
                // cleared; the same holds for other when hasOther is false.
                serialized.svDoor.key = ShManager.GetEntity<ShItem>(keyIndex);
            }

            if (hasOther)
            {
                // The paired door is resolved later through SceneManager's pending list. The
                // lambda captures this door's component and sets its other field when the action
                // runs.
                MonoBehaviourSingleton<SceneManager>.Instance.childActionPairs.Add(
                    new ChildIndexActionPair(otherIndex, x => serialized.svDoor.other = x as ShDoor));
            }
        }

        public override Type EditorType
        {
            get => typeof(pb_DoorEditor);
        }
    }


    [Serializable]
    public class SplineNodeParameters : PrefabParameters
    {
        public bool hasPrevious;
        public ChildIndex previousIndex;
        public bool hasNext;
        public ChildIndex nextIndex;

        public SplineNodeParameters(SplineNode serialized) : base(serialized.gameObject)
        {
            if (serialized.previous)
            {
                hasPrevious = true;
                previousIndex = serialized.previous.GetChildIndex();
            }
            else
            {
                hasPrevious = false;
                // -1 in both fields marks a missing neighbour. WriteBytes sends -1 in that case
                // too, and ReadBytes uses it to rebuild hasPrevious and hasNext.
                previousIndex.interiorIndex = previousIndex.siblingIndex = -1;
            }

            if (serialized.next)
            {
                hasNext = true;
                nextIndex = serialized.next.GetChildIndex();
            }
            else
            {
                hasNext = false;
                nextIndex.interiorIndex = nextIndex.siblingIndex = -1;
            }
        }

        public override void WriteBytes(ref object[] args)
        {
            // 9 = number of params for these objects
            if (args == null)
                args = new object[9];

            // Slots 5-8 follow PrefabParameters' scale in slot 4, in this order: previous
            // interior, previous sibling, next interior, next sibling.
            if (hasPrevious)
            {
                args[5] = previousIndex.interiorIndex;
                args[6] = previousIndex.siblingIndex;
            }
            else
            {
                args[5] = args[6] = -1;
            }

            if (hasNext)
            {
                args[7] = nextIndex.interiorIndex;
                args[8] = nextIndex.siblingIndex;
            }
            else
            {
                args[7] = args[8] = -1;
            }
            base.WriteBytes(ref args);
        }
        public override void ReadBytes(GameObject o)
        {
            base.ReadBytes(o);
            previousIndex.interiorIndex = Buffers.reader.ReadInt32();
            previousIndex.siblingIndex = Buffers.reader.ReadInt32();
            nextIndex.interiorIndex = Buffers.reader.ReadInt32();
            nextIndex.siblingIndex = Buffers.reader.ReadInt32();
            // Only interiorIndex is tested, so a link counts as present when that value is 0 or
            // more. For example, a sent -1 yields false.
            hasPrevious = previousIndex.interiorIndex >= 0;
            hasNext = nextIndex.interiorIndex >= 0;
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            SplineNode serialized = o.GetComponent<SplineNode>();
            if (hasPrevious)
            {
                MonoBehaviourSingleton<SceneManager>.Instance.childActionPairs.Add(
                    new ChildIndexActionPair(previousIndex, x => serialized.previous = x as SplineNode));
            }

            if (hasNext)
            {
                MonoBehaviourSingleton<SceneManager>.Instance.childActionPairs.Add(
                    new ChildIndexActionPair(nextIndex, x =>
                    {
                        // Compute runs only after the next node is assigned. If the nearest
                        // ShManager among the parents has isClient set, the SplineNode component
                        // is then destroyed; with no ShManager it is kept.
                        serialized.next = x as SplineNode;
                        serialized.Compute();
                        ShManager sv = o.GetComponentInParent<ShManager>();
                        if (sv && sv.isClient)
                            GameObject.Destroy(serialized);
                    }));
            }
        }

        public override Type EditorType
        {
            get => typeof(pb_SplineNodeEditor);
        }
    }

    [Serializable]
    public class SpeedBoostZoneParameters : PrefabParameters
    {
        public float boost;

        public SpeedBoostZoneParameters(SpeedBoostZone serialized) : base(serialized.gameObject)
        {
            boost = serialized.boost;
        }

        public override void WriteBytes(ref object[] args)
        {
            // 6 = number of params for these objects
            if (args == null)
                args = new object[6];
            // Slot 5 comes after scale, and ReadBytes reads it back with ReadSingle in the same
            // position.
            args[5] = boost;

            base.WriteBytes(ref args);
        }
        public override void ReadBytes(GameObject o)
        {
            base.ReadBytes(o);
            boost = Buffers.reader.ReadSingle();
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            o.GetComponent<SpeedBoostZone>().boost = boost;
        }

        public override Type EditorType
        {
            get => typeof(pb_SpeedBoostZoneEditor);
        }
    }

    [Serializable]
    public class TriggerParameters : ScalableParameters
    {
        public string onEnterEvent;
        public string onExitEvent;
        public string identifier;
        public bool playersOnly;
        public Color color;


        public TriggerParameters(ShTrigger serialized) : base(serialized)
        {
            onEnterEvent = serialized.enterEvent;
            onExitEvent = serialized.exitEvent;
            identifier = serialized.identifier;
            playersOnly = serialized.playersOnly;
            color = serialized.color;
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            ShTrigger serialized = o.GetComponent<ShTrigger>();
            serialized.enterEvent = onEnterEvent;
            serialized.exitEvent = onExitEvent;
            serialized.identifier = identifier;
            serialized.playersOnly = playersOnly;
            // Color is read from ShTrigger.color when captured but is applied through
            // clTrigger.SetColor.
            serialized.clTrigger.SetColor(color);
        }

        public override Type EditorType
        {
            get => typeof(pb_TriggerEditor);
        }
    }

    [Serializable]
    public class ApartmentParameters : DoorParameters
    {
        public int value;

        public ApartmentParameters(ShApartment serialized) : base(serialized)
        {
            // DoorParameters handles the door, key and scale fields; this class adds only value.
            value = serialized.value;
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            o.GetComponent<ShApartment>().value = value;
        }

        public override Type EditorType
        {
            get => typeof(pb_ApartmentEditor);
        }
    }

    [Serializable]
    public class TransportParameters : EntityParameters
    {
        public bool forSale;

        public TransportParameters(ShTransport serialized) : base(serialized)
        {
            // Only the for-sale state survives; any other state is restored as Unlocked.
            forSale = serialized.state == EntityState.ForSale;
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            o.GetComponent<ShTransport>().state = forSale ? EntityState.ForSale : EntityState.Unlocked;
        }

        public override Type EditorType
        {
            get => typeof(pb_TransportEditor);
        }
    }


    [Serializable]
    public class MapMarkerParameters : Parameters
    {
        public string locationName;

        public MapMarkerParameters(MapMarker serialized) : base(serialized.gameObject)
        {
            locationName = serialized.locationName;
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            o.GetComponent<MapMarker>().locationName = locationName;
            // The target needs both a MapMarker and a UI Text component, and the Text shows the
            // same name.
            o.GetComponent<UnityEngine.UI.Text>().text = locationName;
        }

        public override void WriteBytes(ref object[] args)
        {
            // 5 = number of params for these objects
            if (args == null)
                args = new object[5];
            // Slot 4 comes directly after rotation, because this class derives from Parameters
            // rather than PrefabParameters.
            args[4] = locationName;

            base.WriteBytes(ref args);
        }
        public override void ReadBytes(GameObject o)
        {
            base.ReadBytes(o);
            locationName = Buffers.reader.ReadString();
        }

        public override Type EditorType
        {
            get => typeof(pb_MapMarkerEditor);
        }
    }

    [Serializable]
    public class WaypointParameters : Parameters
    {
        public List<ChildIndex> neighborIndices;

        public WaypointParameters(Waypoint serialized) : base(serialized.gameObject)
        {

            neighborIndices = new List<ChildIndex>();
            foreach (Waypoint n in serialized.neighbors)
            {
                // Null entries are skipped, so neighborIndices can be shorter than neighbors.
                if (n)
                {
                    neighborIndices.Add(n.GetChildIndex());
                }
            }
        }

        public override void UpdateObject(GameObject o)
        {
            base.UpdateObject(o);
            Waypoint serialized = o.GetComponent<Waypoint>();
            // The list is cleared before queuing, so neighbors is refilled only as the queued
            // actions run, in the order they are processed.
            serialized.neighbors.Clear();
            foreach (ChildIndex ci in neighborIndices)
            {
                MonoBehaviourSingleton<SceneManager>.Instance.childActionPairs.Add(
                    new ChildIndexActionPair(ci, x => serialized.neighbors.Add(x as Waypoint)));
            }
        }

        public override Type EditorType
        {
            get => typeof(pb_WaypointEditor);
        }
    }
}
