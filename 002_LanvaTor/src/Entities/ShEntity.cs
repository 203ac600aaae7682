using System;
using System.Collections.Generic;
using UnityEngine;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Prefabs;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Utility.Parameters;

namespace LanvaTor.Entities
{
    /// <summary>
    /// Shared root of every entity: identity, place, pose and inventory. The server half is
    /// svEntity, the client half clEntity; PreInitialize keeps only the half of this side.
    /// </summary>
    public class ShEntity : Serialized
    {
        public SvEntity svEntity;
        public ClEntity clEntity;

        /// <summary>
        /// Prefab index, serialized so that every instance keeps its prefab's.
        /// </summary>
        [HideInInspector] public int index;

        //Entity
        public bool hasInventory;

        //GameEntity
        public bool shop;

        //ActiveEntity
        public Transform mainT;
        public int value;

        [NonSerialized] public int ID;
        [NonSerialized] public ShManager manager;
        [NonSerialized] public bool isHuman;
        [NonSerialized] public bool isWorldEntity;

        [NonSerialized] public Vector3 originalPosition;
        [NonSerialized] public Quaternion originalRotation;
        [NonSerialized] public Transform originalParent;

        [NonSerialized] public List<MeshRenderer> renderers;

        // Inventory, keyed by item index
        [NonSerialized] public Dictionary<int, InventoryItem> myItems = new Dictionary<int, InventoryItem>();
        [NonSerialized] public Dictionary<int, InventoryItem> tradeItems = new Dictionary<int, InventoryItem>();
        /// <summary>
        /// Server only: players whose inventory menu shows this entity's items.
        /// </summary>
        [NonSerialized] public HashSet<ShPlayer> viewers = new HashSet<ShPlayer>();

        public override Parameters Parameters => new EntityParameters(this);

        protected void Awake()
        {
            // Prefabs that name no main transform move as a whole.
            if (!mainT)
            {
                mainT = transform;
            }
        }

        /// <summary>
        /// Server: id from SvManager, client: id from the server. Only the half of this side
        /// stays; the other is destroyed.
        /// </summary>
        public void PreInitialize(int ID, ShManager manager, SvManager svManager)
        {
            this.ID = ID;
            this.manager = manager;
            isWorldEntity = true;

            originalPosition = GetPosition();
            originalRotation = GetRotation();
            originalParent = GetParent();

            if (manager.isServer)
            {
                svEntity.svManager = svManager;
                Destroy(clEntity);
                clEntity = null;
            }
            else
            {
                clEntity.clManager = manager.clManager;
                Destroy(svEntity);
                svEntity = null;
            }
        }

        /// <summary>
        /// Registers the entity, spawns it where it stands (full stats) and then enables its
        /// halves; the server half announces it to the players. The client half is made before
        /// the spawn, whose health update uses it (e.g. a transport's smoke).
        /// </summary>
        public virtual void Initialize()
        {
            EntityCollections.Entities.Add(this);

            if (manager.isClient)
            {
                clEntity.Initialize();
            }

            Spawn(GetPosition(), GetRotation(), GetParent());

            if (manager.isServer)
            {
                svEntity.Initialize();
                svEntity.enabled = true;
            }
            else
            {
                clEntity.enabled = true;
            }

            enabled = true;
        }

        public virtual void Spawn(Vector3 position, Quaternion rotation, Transform placeT)
        {
            SetParent(placeT);
            SetTransform(position, rotation, true);
            gameObject.SetActive(true);
        }

        public virtual void Reset(Vector3 position, Quaternion rotation, Transform placeT)
        {
            SetParent(placeT);
            SetTransform(position, rotation, true);
        }

        public virtual void Destroy()
        {
            CleanUp();

            if (manager.isServer)
            {
                svEntity.Destroy();
            }
            else
            {
                clEntity.Destroy();
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// On despawn, death and destruction: players viewing the inventory are sent away.
        /// </summary>
        public virtual void CleanUp()
        {
            if (manager.isServer && hasInventory)
            {
                ClearAllViewers();
            }
        }

        public void ClearAllViewers()
        {
            // StopInventory takes the viewer out of this set, so a copy is walked.
            foreach (var viewer in new List<ShPlayer>(viewers))
            {
                viewer.svPlayer.SvStopInventory(true);
            }

            viewers.Clear();
        }

        /// <summary>
        /// Strips the editor-only children; subclasses add their own extras.
        /// </summary>
        public virtual void DestroyExtras()
        {
            Util.DestroyExtras(gameObject);
        }

        /// <summary>
        /// The item a player gets by collecting this entity; plain entities give none.
        /// </summary>
        public virtual ShItem GetCollectedItem()
        {
            return null;
        }

        public virtual ShMountable ActiveMount()
        {
            return null;
        }

        public virtual bool IsAttackable(ShPlayer attacker)
        {
            return isWorldEntity && attacker != this;
        }

        #region Transform
        public Transform GetPositionT()
        {
            return mainT;
        }

        public Vector3 GetPosition()
        {
            return mainT.position;
        }

        public Quaternion GetRotation()
        {
            return mainT.rotation;
        }

        public Transform GetParent()
        {
            return mainT.parent;
        }

        /// <summary>
        /// Where shots, blasts and ranges are measured from.
        /// </summary>
        public virtual Vector3 GetOrigin()
        {
            return GetPosition();
        }

        protected virtual Vector3 GetWaterline()
        {
            return GetPosition();
        }

        public void SetParent(Transform parent)
        {
            mainT.SetParent(parent, true);
        }

        public void SetPosition(Vector3 position)
        {
            mainT.position = position;
        }

        public void SetRotation(Quaternion rotation)
        {
            mainT.rotation = rotation;
        }

        public void SetTransform(Vector3 position, Quaternion rotation)
        {
            SetTransform(position, rotation, true);
        }

        public virtual void SetTransform(Vector3 position, Quaternion rotation, bool zeroVelocity)
        {
            mainT.position = position;
            mainT.rotation = rotation;
        }

        public float Distance(ShEntity other)
        {
            return Vector3.Distance(GetPosition(), other.GetPosition());
        }

        public float DistanceSqr(ShEntity other)
        {
            return DistanceSqr(other.GetPosition());
        }

        public float DistanceSqr(Vector3 position)
        {
            return (GetPosition() - position).sqrMagnitude;
        }
        #endregion

        #region Place
        /// <summary>
        /// Places are the children of the SceneManager: 0 is the outside world.
        /// </summary>
        public int GetPlaceIndex()
        {
            return GetParent().GetSiblingIndex();
        }

        public Place GetPlace()
        {
            return SceneManager.Instance.places[GetPlaceIndex()];
        }

        public bool IsOutside()
        {
            return GetPlaceIndex() == PlaceIndex.SpawnPeninsula;
        }

        /// <summary>
        /// Only the outside world has the ocean.
        /// </summary>
        public bool IsUnderwater()
        {
            var waterline = GetWaterline();
            return IsOutside() && waterline.y < OceanJob.WaterLevel(waterline.x, waterline.z);
        }
        #endregion

        #region Inventory
        public int ItemCount(Dictionary<int, InventoryItem> items, int itemIndex)
        {
            return items.TryGetValue(itemIndex, out var invItem) ? invItem.count : 0;
        }

        public int MyItemCount(int itemIndex)
        {
            return ItemCount(myItems, itemIndex);
        }

        /// <summary>
        /// Applies one DeltaInv code: Me is this entity, Other the entity a player is dealing
        /// with (ShPlayer.otherEntity). On the server a removal takes at most what is there, and
        /// with dispatch the owner's client, the viewers and the other side are told.
        /// </summary>
        public virtual void TransferItem(byte deltaType, int itemIndex, int amount, bool dispatch)
        {
            var other = (this as ShPlayer)?.otherEntity;

            switch (deltaType)
            {
                case DeltaInv.AddToMe:
                    AddItems(myItems, itemIndex, amount);
                    break;
                case DeltaInv.RemoveFromMe:
                    amount = RemoveItems(myItems, itemIndex, amount);
                    break;
                case DeltaInv.AddToOther:
                    AddItems(other.myItems, itemIndex, amount);
                    break;
                case DeltaInv.RemoveFromOther:
                    amount = RemoveItems(other.myItems, itemIndex, amount);
                    break;
                case DeltaInv.MeToOther:
                    amount = MoveItems(myItems, other.myItems, itemIndex, amount);
                    break;
                case DeltaInv.OtherToMe:
                case DeltaInv.StealFromOther:
                    amount = MoveItems(other.myItems, myItems, itemIndex, amount);
                    break;
                case DeltaInv.MeToTrade:
                    amount = MoveItems(myItems, tradeItems, itemIndex, amount);
                    break;
                case DeltaInv.TradeToMe:
                    amount = MoveItems(tradeItems, myItems, itemIndex, amount);
                    break;
                case DeltaInv.OtherToTrade:
                    amount = MoveItems(other.myItems, other.tradeItems, itemIndex, amount);
                    break;
                case DeltaInv.TradeToOther:
                    amount = MoveItems(other.tradeItems, other.myItems, itemIndex, amount);
                    break;
                default:
                    return;
            }

            if (dispatch && manager.isServer && amount > 0)
            {
                svEntity.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.TransferItem, deltaType, itemIndex, amount);
                SendToViewers(DeltaInv.ViewerDelta[deltaType], itemIndex, amount, other);

                var inverse = DeltaInv.InverseDelta[deltaType];
                if (other && inverse != DeltaInv.Null)
                {
                    other.svEntity.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.TransferItem, inverse, itemIndex, amount);
                    other.SendToViewers(DeltaInv.ViewerDelta[inverse], itemIndex, amount, this);
                }
            }
        }

        /// <summary>
        /// The two sides of a transfer were told already, so they are skipped as viewers.
        /// </summary>
        private void SendToViewers(byte viewerDelta, int itemIndex, int amount, ShEntity except)
        {
            if (viewerDelta == DeltaInv.Null)
            {
                return;
            }

            foreach (var viewer in viewers)
            {
                if (viewer != except)
                {
                    viewer.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.TransferItem, viewerDelta, itemIndex, amount);
                }
            }
        }

        private void AddItems(Dictionary<int, InventoryItem> items, int itemIndex, int amount)
        {
            if (amount <= 0)
            {
                return;
            }

            if (items.TryGetValue(itemIndex, out var invItem))
            {
                invItem.count += amount;
            }
            else
            {
                items[itemIndex] = new InventoryItem(ShManager.GetEntity<ShItem>(itemIndex), amount);
            }
        }

        /// <summary>
        /// Returns the amount that counts as removed: on the server what was there, on a client
        /// the server's figure (a client may not hold the other side's whole inventory).
        /// </summary>
        private int RemoveItems(Dictionary<int, InventoryItem> items, int itemIndex, int amount)
        {
            if (!items.TryGetValue(itemIndex, out var invItem))
            {
                return manager.isServer ? 0 : amount;
            }

            var removed = Mathf.Min(amount, invItem.count);
            invItem.count -= removed;
            if (invItem.count <= 0)
            {
                items.Remove(itemIndex);
            }

            return manager.isServer ? removed : amount;
        }

        private int MoveItems(Dictionary<int, InventoryItem> from, Dictionary<int, InventoryItem> to, int itemIndex, int amount)
        {
            amount = RemoveItems(from, itemIndex, amount);
            AddItems(to, itemIndex, amount);
            return amount;
        }

        private const int shopEntrySize = Sizes.Index + Sizes.Count + Sizes.Value;

        /// <summary>
        /// The shop's stock for the Shop packet: per item its index, count and unit price (the
        /// marked-up value, which falls as stock grows), 12 bytes each.
        /// </summary>
        public byte[] SerializeShop()
        {
            var bytes = new byte[myItems.Count * shopEntrySize];
            var i = 0;
            foreach (var invItem in myItems.Values)
            {
                MyConverter.GetBytes(invItem.item.index).CopyTo(bytes, i);
                MyConverter.GetBytes(invItem.count).CopyTo(bytes, i + Sizes.Index);
                MyConverter.GetBytes(invItem.item.GetValue(invItem.count, true)).CopyTo(bytes, i + Sizes.Index + Sizes.Count);
                i += shopEntrySize;
            }
            return bytes;
        }

        /// <summary>
        /// Client side of SerializeShop: the shop's stock and prices replace myItems.
        /// </summary>
        public void DeserializeShop(byte[] bytes)
        {
            myItems.Clear();
            for (var i = 0; i + shopEntrySize <= bytes.Length; i += shopEntrySize)
            {
                var itemIndex = ReadInt(bytes, i);
                myItems[itemIndex] = new InventoryItem(ShManager.GetEntity<ShItem>(itemIndex),
                    ReadInt(bytes, i + Sizes.Index), ReadInt(bytes, i + Sizes.Index + Sizes.Count));
            }
        }

        private static int ReadInt(byte[] bytes, int offset)
        {
            var word = new byte[4];
            Array.Copy(bytes, offset, word, 0, 4);
            return MyConverter.ToInt32(word);
        }
        #endregion
    }
}
