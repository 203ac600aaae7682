/*
 * Server half of a networked entity: it decides which players receive which packets and tracks the
 * entity's place in the spatial sector grid. It also handles spawning, destruction and respawn,
 * and keeps inventory restocked. Every Send overload rewinds the shared Buffers.writer, writes the
 * payload, then dispatches through the sender map that Initialize fills, so Initialize must run
 * before any Send. Entities without subscribers use sectors: NewSector and RemoveSectors keep
 * localSectors current and activate or deactivate the entity for nearby humans. Entities with a
 * subscriber collection skip sectors and reach only subscribed players. OnEnable starts the sector
 * and restock coroutines, Despawn undoes sector links, and Destroy also arranges a respawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanvaTor.Client;
using LanvaTor.Required;
using LanvaTor.Managers;
using LanvaTor.Collections;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.API.Types;

namespace LanvaTor.Entities
{
	public class SvEntity : MonoBehaviour
	{
		// Serialized Assets
		public ShEntity entity;
		/// <summary>
		/// When non-null the entity is subscription-based: SendToPlayer only reaches listed
		/// players, SendToLocalOthers goes to all other players, OnEnable skips sector tracking and
		/// RemoveSectors does nothing.
		/// </summary>
		public IDCollection<ShPlayer> subscribers;

		// Sector Management
		[NonSerialized] public MultiDictionary<Transform, int, int, Sector> localSectors = new MultiDictionary<Transform, int, int, Sector>();
		[NonSerialized] public SvManager svManager;
		/// <summary>
		/// The single sector the entity is centered in; the foreach variables named sector in this
		/// class shadow it.
		/// </summary>
		[NonSerialized] public Sector sector;

		// Flags
		[NonSerialized] public bool respawnable = true;
		[NonSerialized] public bool transferringData = true;
		/// <summary>
		/// Checked on the receiving player's component: while true, SendToPlayer queues
		/// reliable-type packets in packetQueue and drops unreliable ones.
		/// </summary>
		[NonSerialized] public bool holdPackets = true;

		// Data Transfer
		[NonSerialized] public List<Packet> packetQueue = new List<Packet>();
		/// <summary>
		/// Maps each SvSendType to its routing method; filled once in Initialize, so Send before
		/// Initialize throws KeyNotFoundException and a second Initialize throws on the duplicate
		/// Add.
		/// </summary>
		private readonly Dictionary<SvSendType, Action<ENet.PacketFlags>> sender = new Dictionary<SvSendType, Action<ENet.PacketFlags>>();

		// Extra Serialized Data
		[NonSerialized] public bool randomSpawn = false;
		/// <summary>
		/// Set when spawned from a random waypoint; Destroy then removes the entity from
		/// svManager.randomInfo[randomJobIndex].randomEntities[randomWaypointIndex] instead of
		/// queuing a respawn.
		/// </summary>
		[NonSerialized] public int randomJobIndex = 0, randomWaypointIndex = 0;
		public float destroyAfter;
		public bool destroyEmpty;
		public bool lockable;

		public List<ItemOption> itemOptions;
		/// <summary>
		/// Snapshot of the starting inventory, taken on the first RestockItems run; stays null
		/// until then, and RestockAmount and DefaultItemCount depend on it.
		/// </summary>
		private Dictionary<int, InventoryItem> defaultItems = null;

		/// <summary>
		/// Reused between sends; subclasses may allocate a longer array before calling the base
		/// ActivateParameters, which then fills only slots 0-2.
		/// </summary>
		protected object[] activateArgs = null;

		public CustomData CustomData { get; internal set; } = new CustomData();

		public virtual WaypointType WaypointProperty { get { return WaypointType.Player; } }

		public virtual bool SpawnOK()
		{	
			return true;
		}

		public bool InApartment()
		{
			// Place indices at or beyond the number of fixed places count as apartments; with 5
			// fixed places, index 5 returns true.
			return entity.GetPlaceIndex() >= svManager.fixedPlaces.Count;
		}

		public int GetOriginalParentIndex()
		{
			// The sibling index is passed to SvReset as a place index, so it must match the
			// position in SceneManager.Instance.places.
			return entity.originalParent.GetSiblingIndex();
		}

		public void ResetOriginal()
		{
			SvReset(entity.originalPosition, entity.originalRotation, GetOriginalParentIndex());
		}

		public bool BuyEntity(ShPlayer buyer)
		{
			// Funds exactly equal to the value are enough; on success the value is removed from
			// the buyer, and on failure only the buyer is notified.
			if (buyer.MyMoneyCount() >= entity.value)
			{
				buyer.TransferMoney(DeltaInv.RemoveFromMe, entity.value);
				return true;
			}

			buyer.svPlayer.Send(SvSendType.Self, Channel.Unsequenced, (byte)SendOpcodes.Notification, "Not enough funds");
			return false;
		}

		public void SvRelocate(Transform t)
		{
			// Moves the entity locally first, then sends ID, position and rotation to local
			// receivers so clients follow.
			entity.SetTransform(t.position, t.rotation);
			Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.Relocate, entity.ID, t.position, t.rotation);
		}

		public void SvRelocate(Vector3 position, Quaternion rotation)
		{
			entity.SetTransform(position, rotation);
			Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.Relocate, entity.ID, position, rotation);
		}

		protected virtual void ActivateParameters()
		{
			if (activateArgs == null)
			{
				// Payload layout is opcode, ID, then a flag that is true when the entity uses
				// sectors rather than subscribers.
				activateArgs = new object[3];
			}

			activateArgs[0] = (byte)SendOpcodes.ActivateEntity;
			activateArgs[1] = entity.ID;
			activateArgs[2] = subscribers == null;
		}

		public void SendActivateToOther(ShEntity other)
		{
			if (other != entity)
			{
				ActivateParameters();
				// Sent through the receiver's own Send with Self; the base SendToSelf is empty, so
				// delivery depends on the receiver's override.
				other.svEntity.Send(SvSendType.Self, Channel.Reliable, activateArgs);
			}
		}

		public void SendDeactivateToOther(ShEntity other)
		{
			if (other != entity)
			{
				other.svEntity.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.DeactivateEntity, entity.ID);
			}
		}

		public virtual void AddEntityPacket()
		{
			object[] initializeArgs = null;
			// Passing null makes InitializeParameters allocate a fresh array, so the layout comes
			// from the most derived override.
			InitializeParameters(ref initializeArgs, false);
			Send(SvSendType.AllOthers, Channel.Reliable, (byte)SendOpcodes.AddEntity, initializeArgs);
		}

		public virtual void Initialize()
		{
			// Routing must be registered first, because AddEntityPacket below already sends
			// through it.
			sender.Add(SvSendType.Self, SendToSelf);
			sender.Add(SvSendType.Local, SendToLocal);
			sender.Add(SvSendType.LocalOthers, SendToLocalOthers);
			sender.Add(SvSendType.All, SendToAll);
			sender.Add(SvSendType.AllOthers, SendToAllOthers);

			AddEntityPacket();

			// Humans and entities without inventory get no random loot.
			if (entity.hasInventory && !entity.isHuman)
			{
				SetRandomItems();
			}
			entity.DestroyExtras();
		}

		protected virtual void SetRandomItems()
		{
			foreach(ItemOption io in itemOptions)
			{
				// Each option rolls independently; Random.Range with ints excludes the maximum, so
				// minCount 1 and maxCount 3 gives 1 or 2, and a count of 0 adds nothing.
				if (UnityEngine.Random.value < io.chance)
				{
					int count = UnityEngine.Random.Range(io.minCount, io.maxCount);
					if (count > 0)
						entity.TransferItem(DeltaInv.AddToMe, io.itemName.GetPrefabIndex(), count, false);
				}
			}
		}

		public ShDoor GetDoor()
		{
            // Returns null outdoors; otherwise the current place's main door.
            return entity.IsOutside() ? null : entity.GetPlace().mainDoor;
		}

		protected Sector GetEntitySector()
		{
			Transform parent = entity.GetParent();
			// Sectors are keyed by parent transform, so a missing parent is logged before the
			// lookup.
			if (!parent)
			{
				Debug.LogError("[SRV] Null Parent: " + name);
			}
			return svManager.GetSector(parent, entity.GetPosition());
		}

		protected virtual IEnumerator CheckLocalSectors()
		{
			// Waits one frame after enabling before the first sector assignment.
			yield return null;
			NewSector(GetEntitySector());
		}

		public void AddSubscribedPlayer(ShPlayer player)
		{
			// The subscriber is added first, then AddEntity and Activate go to that player alone,
			// and finally the player records the entity so both sides track the link.
			subscribers.Add(player);

			object[] initializeArgs = null;
			InitializeParameters(ref initializeArgs, false);
			player.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.AddEntity, initializeArgs);

			SendActivateToOther(player);
			player.svPlayer.subscribedEntities.Add(entity);
		}

		public void RemoveSubscribedPlayer(ShPlayer player, bool dispatch)
		{
			// With dispatch false, no RemoveEntity packet is sent and the player's
			// subscribedEntities list is left unchanged.
			if (dispatch)
			{
				player.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.RemoveEntity, entity.ID);
				player.svPlayer.subscribedEntities.Remove(entity);
			}

			subscribers.Remove(player);
			// A non-respawnable entity is destroyed once its last subscriber leaves.
			if (!respawnable && subscribers.Count == 0)
			{
				entity.Destroy();
			}
		}

		public virtual void NewSector(Sector newSector)
		{
			// Unsubscribe
			newSector.GetSectorLimits(SvManager.sectorRange, out int xA, out int xB, out int zA, out int zB);
			var removeLocal = new List<Sector>();
			foreach (Sector sector in localSectors)
			{
				// A sector stays only if it has the same parent and lies inside the new window;
				// moving to another parent drops every old sector.
				bool inside = sector.placeT == entity.GetParent() && sector.x >= xA && sector.x < xB && sector.z >= zA && sector.z < zB;
				if (!inside)
				{
					foreach (ShEntity other in sector.centered)
					{
						if (other.isHuman)
						{
							// Humans centered in a dropped sector stop seeing this entity.
							SendDeactivateToOther(other);
						}
					}

					sector.RemoveControlled(entity);
					removeLocal.Add(sector);
				}
			}

			// Removal runs after the loop so localSectors is not changed while it is being
			// enumerated.
			foreach (Sector sector in removeLocal)
			{
				localSectors.Remove(sector.placeT, sector.x, sector.z);
			}
			// Leaves the old center before re-centering below; null on the first assignment.
			this.sector?.RemoveCentered(entity);

			// Subscribe
			for (int x = xA; x < xB; x++)
			{
				for (int z = zA; z < zB; z++)
				{
					// Global sectors are created on demand the first time any entity needs them.
					if (!svManager.sectors.ContainsKey(entity.GetParent(), x, z))
					{
						svManager.sectors[entity.GetParent(), x, z] = new Sector(entity.GetParent(), x, z, svManager.checkSectors);
					}

					// Only cells not already local get OnAddedSector, so kept sectors do not
					// resend Activate.
					if (!localSectors.ContainsKey(entity.GetParent(), x, z))
					{
						OnAddedSector(x, z);
					}
				}
			}

			// Looked up in localSectors, so the new center cell must fall inside the limits
			// computed above.
			sector = localSectors[entity.GetParent(), newSector.x, newSector.z];
			sector.AddCentered(entity);
		}

		protected virtual void OnAddedSector(int x, int z)
		{
			// Copies the global sector into the local map and marks the entity as controlled
			// there.
			localSectors[entity.GetParent(), x, z] = svManager.sectors[entity.GetParent(), x, z];
			localSectors[entity.GetParent(), x, z].AddControlled(entity);

			// Humans centered in the newly covered sector start seeing this entity.
			foreach (ShEntity other in localSectors[entity.GetParent(), x, z].centered)
			{
				if (other.isHuman)
				{
					SendActivateToOther(other);
				}
			}
		}

		private void RemoveSectors(bool sendDeactivate)
		{
			// Subscription-based entities never join sectors, so there is nothing to undo.
			if (subscribers != null) { return; }
			foreach (Sector sector in localSectors)
			{
				// Despawn passes true; Destroy passes false because it sends RemoveEntity to all
				// other players itself.
				if (sendDeactivate)
				{
					foreach (ShEntity other in sector.centered)
					{
						if (other.isHuman)
						{
							SendDeactivateToOther(other);
						}
					}
				}

				sector.RemoveControlled(entity);
			}

			localSectors.Clear();
			if (sector != null)
			{
				sector.RemoveCentered(entity);
				sector = null;
			}
		}

		protected virtual void SameSector(Sector oldSector) { }

		/// <summary>
		/// Seconds passed to AddNewEntityDelay when Destroy queues a respawn.
		/// </summary>
		public virtual float GetRespawnDelay() { return 60; }

		public virtual void Destroy()
		{
			// Continues only if the entity was still registered, so a second call does nothing.
			if (Collections.EntityCollections.Entities.Remove(entity))
			{
				if (entity.hasInventory)
				{
					entity.ClearAllViewers();
				}
				RemoveSectors(false);
				Send(SvSendType.AllOthers, Channel.Reliable, (byte)SendOpcodes.RemoveEntity, entity.ID);

				if (subscribers != null)
				{
					foreach (ShPlayer p in subscribers)
					{
						p.svPlayer.subscribedEntities.Remove(entity);
					}
					subscribers.Clear();
				}

				if (randomSpawn)
				{
					svManager.randomInfo[randomJobIndex].randomEntities[randomWaypointIndex].Remove(entity);
				}
				else if (!entity.isHuman && respawnable)
				{
					svManager.AddNewEntityDelay(ShManager.GetEntity(entity.index), entity.GetPlace(), entity.GetPosition(), entity.GetRotation(), true, GetRespawnDelay());
				}
			}
		}

		public List<T> GetLocalInRange<T>(float range) where T : ShEntity
		{
			// The range is squared once so distances compare as SqrMagnitude without square roots;
			// range 10 becomes 100, so an entity 8 away (64) is included and one exactly 10 away
			// is not.
			range *= range;
			List<T> entities = new List<T>();
			foreach (Sector sector in localSectors)
			{
				// Only entities centered in this entity's local sectors are considered, and the
				// entity itself is skipped.
				foreach (ShEntity shEntity in sector.centered)
				{
					if (shEntity == entity) { continue; }
					if (shEntity is T && Vector3.SqrMagnitude(((T)shEntity).GetOrigin() - entity.GetOrigin()) < range)
					{
						entities.Add((T)shEntity);
					}
				}
			}
			return entities;
		}

		public void ExplosionDamage(float range, float damage, ShPlayer attacker)
		{
			List<ShDestroyable> destroyables = GetLocalInRange<ShDestroyable>(range);
			foreach (ShDestroyable other in destroyables)
			{
				ShPlayer shPlayer = other as ShPlayer;
				// Invisible players get neither damage nor push.
				if (shPlayer && shPlayer.Invisible())
					continue;

				Vector3 diff = other.GetOrigin() - entity.GetOrigin();
				// Damage falls off linearly with distance: range 10, damage 100 and distance 4
				// give (10-4)/10*100 = 60.
				float explosionDamage = ((range - diff.magnitude) / range) * damage;
				if (!other.IsDead()) { other.svDestroyable.Damage(DamageIndex.Explosion, explosionDamage, attacker); }

				ShPhysical otherPhys = other as ShPhysical;
				// Dead targets are still pushed; the push scales with damage, so the example above
				// applies a force of 180 along the direction away from the centre.
				if (otherPhys && !otherPhys.positionRB.isKinematic) { otherPhys.svPhysical.SvForce(diff.normalized * explosionDamage * 3); }
			}
		}

		public void EffectRadius(byte effectIndex, float radius)
		{
			List<ShPlayer> effectedPlayers = GetLocalInRange<ShPlayer>(radius);
			foreach (ShPlayer shPlayer in effectedPlayers)
			{
				shPlayer.StartEffect(effectIndex);
			}
		}

		public virtual void InitializeParameters(ref object[] initializeArgs, bool isPlayer)
		{
			if (initializeArgs == null)
			{
				// Layout is prefab index, position, rotation, place index, ID; isPlayer is unused
				// here and a longer array allocated by a subclass is kept.
				initializeArgs = new object[5];
			}

			initializeArgs[0] = entity.index;
			initializeArgs[1] = entity.GetPosition();
			initializeArgs[2] = entity.GetRotation();
			initializeArgs[3] = entity.GetPlaceIndex();
			initializeArgs[4] = entity.ID;
		}

		protected virtual void OnEnable() 
		{
			// Only world entities start coroutines: sector tracking if not subscription-based, and
			// restocking for non-human respawnable entities with inventory.
			if (entity.isWorldEntity)
			{
				if (subscribers == null)
				{
					StartCheckingLocalSectors();
				}
				if (!entity.isHuman && entity.hasInventory && respawnable)
				{
					StartCoroutine(RestockItems());
				}
			}
		}

		public void StartCheckingLocalSectors() { StartCoroutine(CheckLocalSectors()); }

		public virtual void Despawn()
		{
			entity.CleanUp();
			// Sends Deactivate to nearby humans; deactivating the GameObject then stops this
			// object's coroutines, and OnEnable starts them again on reactivation.
			RemoveSectors(true);

			gameObject.SetActive(false);
		}

		public void SvReset(Vector3 position, Quaternion rotation, int placeIndex)
		{
			// Clients are told first, then the entity is reset under the transform of the place at
			// placeIndex.
			Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.ResetPosition, entity.ID, position, rotation, placeIndex);
			entity.Reset(position, rotation, SceneManager.Instance.places[placeIndex].mTransform);
		}

		protected void SendToPlayer(ShPlayer toPlayer, ENet.PacketFlags channel)
		{
			// Packets are only ever delivered to human players.
			if (!toPlayer.isHuman)
				return;

			if (subscribers == null || subscribers.Contains(toPlayer))
			{
				if (toPlayer.svEntity.holdPackets)
				{
					// While the receiver holds packets, reliable-type sends are queued in its
					// packetQueue and unreliable sends are dropped.
					if (channel != Channel.Unreliable)
						toPlayer.svEntity.packetQueue.Add(new Packet(channel));
				}
				else
				{
					// Delivers the payload currently written in Buffers.writer to the player's
					// connection.
					svManager.SendToConnection(toPlayer.svPlayer.connection, channel);
				}
			}
		}

		/// <summary>
		/// Empty in the base class, so entities without an override receive nothing addressed to
		/// Self.
		/// </summary>
		protected virtual void SendToSelf(ENet.PacketFlags channel) { }

		protected virtual void SendToLocal(ENet.PacketFlags channel)
		{
			SendToLocalOthers(channel);
		}

		protected void SendToLocalOthers(ENet.PacketFlags channel)
		{
			if (subscribers != null)
			{
				// Subscription-based entities have no sectors, so local sends go to every other
				// connected player and SendToPlayer filters them by subscription.
				SendToAllOthers(channel);
				return;
			}

			foreach (Sector sector in localSectors)
			{
				foreach (ShEntity e in sector.centered)
				{
					if (e != entity && e.isHuman)
					{
						// Each nearby human delivers the buffer through its own SendToSelf.
						e.svEntity.SendToSelf(channel);
					}
				}
			}
		}

		protected void SendToAll(ENet.PacketFlags channel)
		{
			foreach (ShPlayer p in svManager.connectedPlayers.Values)
			{
				SendToPlayer(p, channel);
			}
		}

		protected void SendToAllOthers(ENet.PacketFlags channel)
		{
			foreach (ShPlayer p in svManager.connectedPlayers.Values)
			{
				// Skips the player whose entity is this one.
				if (p != entity)
				{
					SendToPlayer(p, channel);
				}
			}
		}

		public IEnumerator RestockItems()
		{
			// Waits a frame so the inventory is populated before it is snapshotted as the
			// defaults.
			yield return null;

			// Find the default items (Usually when you first put them into the world).
			if (defaultItems == null)
			{
				defaultItems = new Dictionary<int, InventoryItem>();
				foreach (KeyValuePair<int, InventoryItem> kvp in entity.myItems)
				{
					// New InventoryItem objects are built so the defaults hold their own counts,
					// separate from myItems.
					defaultItems[kvp.Key] = new InventoryItem(kvp.Value.item, kvp.Value.count);
				}
			}

			// Every 60 seconds inventory moves 10% toward the defaults; the loop runs until the
			// coroutine is stopped.
			WaitForSeconds delay = new WaitForSeconds(60);
			while (true)
			{
				yield return delay;
				RestockAmount(0.1f);
			}
		}

		/// <summary>
		/// Ceil and floor make each step move at least one unit whenever a count is off: with
		/// default 10 and amount 0.1, holding 4 gives -6, floor(-0.6) = -1, so 1 is added; holding
		/// 15 gives 5, ceil(0.5) = 1, so 1 is removed; a non-default item with 3 loses ceil(0.3) =
		/// 1.
		/// </summary>
		public virtual void RestockAmount(float amount)
		{
			// Items not in the default items are removed by the given fraction, default items move back toward their default counts.
			List<int> removeItems = new List<int>();
			foreach (KeyValuePair<int, InventoryItem> kvp in entity.myItems)
			{
				if (!defaultItems.ContainsKey(kvp.Key))
				{
					removeItems.Add(kvp.Key);
				}
			}

			foreach (int index in removeItems)
			{
				entity.TransferItem(DeltaInv.RemoveFromMe, index, Mathf.CeilToInt(entity.MyItemCount(index) * amount), true);
			}


			foreach (KeyValuePair<int, InventoryItem> kvp in defaultItems)
			{
				int count = entity.MyItemCount(kvp.Key) - DefaultItemCount(kvp.Key);
				if (count > 0)
				{
					count = Mathf.CeilToInt(count * amount);
					entity.TransferItem(DeltaInv.RemoveFromMe, kvp.Key, count, true);
				}
				else if (count < 0)
				{
					count = Mathf.FloorToInt(count * amount);
					entity.TransferItem(DeltaInv.AddToMe, kvp.Key, -count, true);
				}
			}
		}

		public int DefaultItemCount(int itemIndex)
		{
			// Requires defaultItems to be set by RestockItems first.
			return entity.ItemCount(defaultItems, itemIndex);
		}

		public virtual void Shop(ShPlayer customer)
		{
			// The customer becomes a viewer, which Destroy clears through ClearAllViewers; the
			// shop data goes on the fragmented channel.
			customer.otherEntity = entity;
			entity.viewers.Add(customer);
			customer.svPlayer.Send(SvSendType.Self, Channel.Fragmented, (byte)SendOpcodes.Shop, entity.ID, entity.SerializeShop());
		}

		public void SendGameMessage(string message)
		{
			// Goes to Self, so it reaches only entities whose SendToSelf override delivers.
			Send(SvSendType.Self, Channel.Unsequenced, (byte)SendOpcodes.Notification, message);
		}

		#region Send
		public void Send(SvSendType sendType, ENet.PacketFlags channel, byte packet, object[] args)
		{
			// All overloads share one static writer: each rewinds it, writes, and dispatches
			// synchronously, so a payload must be sent before any other Send starts.
			Buffers.writer.SeekZero();
			Buffers.writer.Write(packet);
			Buffers.WriteObject(args);
			sender[sendType](channel);
		}

		public void Send(SvSendType sendType, ENet.PacketFlags channel, object[] args)
		{
			Buffers.writer.SeekZero();
			Buffers.WriteObject(args);
			sender[sendType](channel);
		}

		/// <summary>
		/// Calls such as Send(type, channel, (byte)opcode, id, position, rotation) resolve here in
		/// expanded params form, so the opcode is written as the first array element.
		/// </summary>
		public void Send(SvSendType sendType, ENet.PacketFlags channel, params ValueType[] args)
		{
			Buffers.writer.SeekZero();
			Buffers.WriteObject(args);
			sender[sendType](channel);
		}

		public void Send(SvSendType sendType, ENet.PacketFlags channel)
		{
			// Sends whatever the shared writer already holds, without rewriting it.
			sender[sendType](channel);
		}

		public void Send(SvSendType sendType, ENet.PacketFlags channel, byte packet, string s)
		{
			Buffers.writer.SeekZero();
			Buffers.writer.Write(packet);
			Buffers.writer.Write(s);
			sender[sendType](channel);
		}

		public void Send(SvSendType sendType, ENet.PacketFlags channel, byte packet, int i, string s)
		{
			Buffers.writer.SeekZero();
			Buffers.writer.Write(packet);
			Buffers.writer.Write(i);
			Buffers.writer.Write(s);
			sender[sendType](channel);
		}

		public void Send(SvSendType sendType, ENet.PacketFlags channel, byte packet, byte[] b)
		{
			Buffers.writer.SeekZero();
			Buffers.writer.Write(packet);
			Buffers.writer.WriteByteArray(b);
			sender[sendType](channel);
		}

		public void Send(SvSendType sendType, ENet.PacketFlags channel, byte packet, int i, byte[] b)
		{
			Buffers.writer.SeekZero();
			Buffers.writer.Write(packet);
			Buffers.writer.Write(i);
			Buffers.writer.WriteByteArray(b);
			sender[sendType](channel);
		}
		#endregion
	}
}
