/*
 * Runs the server side of one player entity. It checks each request from a human client (movement,
 * held and worn items, mounts, doors, chat, timed actions, admin commands, votes) against the
 * player's current state before changing anything and relaying packets to the clients concerned.
 * On join, Initialize registers the connection, builds the timed-action table and equips hands.
 * For a human it then streams the missing assets and map straight to the connection, while other
 * packets wait in a queue that FlushWhenLoaded releases once the transfer ends. Destroy saves and
 * then unwinds subscriptions, apartments, transports, mayor requests, job and vote membership.
 * Save writes the live player into its User/Character record, and the two Apply methods read it
 * back, one before Initialize and one after.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LanvaTor.API;
using LanvaTor.API.ExtensionMethods;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Server.LiteDB.Models;
using LanvaTor.Utility;
using LanvaTor.Utility.AI;
using LanvaTor.Utility.Jobs;
using LanvaTor.Utility.Networking;
using LanvaTor.Utility.Votes;
using Events = LanvaTor.API.Events;

namespace LanvaTor.Entities
{
    /// <summary>
    /// Server half of a player: the connection of a human and what its packets ask for, the saved
    /// record, and (SvPlayer.AI.cs) the AI of an NPC. Inventory and money in SvPlayer.Inventory.cs,
    /// jobs and crime in SvPlayer.Jobs.cs.
    /// </summary>
    public partial class SvPlayer : SvMovable
    {
        // Permissions read from groups.json
        private const string PermissionKick = "lanvator.kick";
        private const string PermissionBan = "lanvator.ban";
        private const string PermissionTeleport = "lanvator.teleport";
        private const string PermissionTimescale = "lanvator.timescale";
        private const string PermissionStopServer = "lanvator.stopserver";
        private const string PermissionRestrain = "lanvator.restrain";
        private const string PermissionRemoveJob = "lanvator.removejob";
        private const string PermissionSave = "lanvator.save";
        /// <summary>
        /// Matched verbatim against each group's Permissions in HasPermission, where a "*" entry
        /// grants every one of them. Vote start, kick, ban, restrain, teleport and remove job are
        /// also sent to the client at join as one Permissions packet.
        /// </summary>
        private const string PermissionVoteStart = "lanvator.votestart";

        /// <summary>
        /// Default reach for InRange, which compares it squared against DistanceSqr: 8 becomes 64,
        /// so an entity 7.9 units away is reachable and one 8.1 units away is not.
        /// </summary>
        const float actionRange = 8f;
        /// <summary>
        /// 524288 bytes (512 KiB) per asset or map packet. A 1,200,000-byte map goes out as three
        /// chunks of 524288, 524288 and 151424 bytes.
        /// </summary>
        const int chunkSize = 1 << 19;

        /// <summary>
        /// The shared entity this server half controls; position, inventory, stance and mounts are
        /// all read from and written to it.
        /// </summary>
        public ShPlayer player;

        // Connection
        [NonSerialized] public ENet.Peer connection;
        [NonSerialized] public Language language;
        /// <summary>
        /// One flag per entry of sceneManager.assetFiles, in enumeration order. A nonzero byte
        /// means the client already holds that bundle. A null or shorter array counts the remaining
        /// bundles as not cached.
        /// </summary>
        [NonSerialized] public byte[] cachedAssets;
        /// <summary>
        /// When true, the map bytes are neither counted in LoadStart nor sent.
        /// </summary>
        [NonSerialized] public bool cachedMap;
        /// <summary>
        /// A new account: its record is written at its first save.
        /// </summary>
        [NonSerialized] public bool registered;
        /// <summary>
        /// Per WearableType, the position of the chosen item in SetInitialWearables' sorted option
        /// list, not a prefab index.
        /// </summary>
        [NonSerialized] public byte[] wearableIndices;
        /// <summary>
        /// Entities whose subscriber lists include this player. Destroy takes the player off every
        /// one of them and then empties the set.
        /// </summary>
        [NonSerialized] public HashSet<ShEntity> subscribedEntities = new HashSet<ShEntity>();
        [NonSerialized] public IDCollection<ShThrown> thrownItems = new IDCollection<ShThrown>();

        /// <summary>
        /// The saved record a returning player was loaded from; null until a new one is saved.
        /// </summary>
        public User PlayerData { get; set; }

        /// <summary>
        /// Checked by callers outside the shown code; it reads the same group table as every other
        /// permission.
        /// </summary>
        public bool HasSavePermission => HasPermission(PermissionSave);

        /// <summary>
        /// jobRank and experience are restored by ApplyPrePlayerData and written back into the
        /// JobSave by Save.
        /// </summary>
        private int jobRank;
        private int experience;
        /// <summary>
        /// Four values sent in order by SendStats. Save stores a copy, and ApplyPrePlayerData
        /// overwrites them from the record as far as both arrays reach.
        /// </summary>
        private float[] stats = { 1f, 1f, 1f, 0f };
        /// <summary>
        /// Indexed by the byte a client sends in SvProgressAction, so the order set in Initialize
        /// is part of the protocol.
        /// </summary>
        private ProgressAction[] progressActions;
        /// <summary>
        /// True while a RunProgress coroutine is active; SvProgressAction refuses a second action
        /// until it is cleared.
        /// </summary>
        private bool progressing;

        #region Life cycle
        public override void Initialize()
        {
            if (player.isHuman)
            {
                // Keyed by ENet peer ID. Destroy removes the entry only if it still points to this
                // player.
                svManager.connectedPlayers[connection.ID] = player;
            }
            else
            {
                InitializeStates();
            }

            // Index 0 is Process, 1 Bomb, 2 Repair and 3 Lockpick, each with its duration in
            // seconds. Each entry pairs a test, checked at the start and again at the end, with
            // the method that does the work.
            progressActions = new ProgressAction[]
            {
                new ProgressAction(ProcessTest, Process, 5f),
                new ProgressAction(BombTest, Bomb, 5f),
                new ProgressAction(RepairTest, Repair, 8f),
                new ProgressAction(LockpickTest, Lockpick, 8f)
            };

            base.Initialize();
            // Every player starts with empty hands.
            player.SetEquipable(player.manager.hands);

            if (player.isHuman)
            {
                // The initial data goes through SendDirect, which bypasses the hold queue.
                // FlushWhenLoaded then waits for the transfer to finish before releasing
                // everything else queued for this player.
                SendInitialData();
                StartCoroutine(FlushWhenLoaded());
                StartCoroutine(SpawnLoop());
                Debug.Log("[SRV] " + player.username + " joined (" + player.steamID + ")");
            }
            else
            {
                // An NPC takes the job at its spawnJobIndex when that key exists in its jobs
                // dictionary, and otherwise keeps its current job.
                SvSetJob(player.jobs.TryGetValue(player.spawnJobIndex, out Job job) ? job : player.job, true, false);
                ResetAI();
            }

            // Raised last, so handlers see a player that is registered, equipped and, for a human,
            // already receiving its data.
            GameSourceHandler.Call(Events.Player.OnInitialize, player);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            StartCoroutine(AILoop());
        }

        public override void Destroy()
        {
            // Cleanup runs only while the player is still listed among the entities. A second
            // Destroy, or one for a player that was never listed, goes straight to base.Destroy.
            if (EntityCollections.Entities.Contains(player))
            {
                // Raised before anything is torn down, so handlers still see the job, apartments
                // and transports.
                GameSourceHandler.Call(Events.Player.OnDestroy, player);

                if (player.isHuman)
                {
                    // Saved before any ownership or job is released, so the record holds the state
                    // at the moment of leaving.
                    Save();
                    // The connection ID mapping is removed only if it still maps to this player,
                    // leaving alone any other player now registered under the same ID.
                    if (svManager.connectedPlayers.TryGetValue(connection.ID, out ShPlayer connected) && connected == player)
                        svManager.connectedPlayers.Remove(connection.ID);
                    Debug.Log("[SRV] " + player.username + " left");
                }

                SvStopInventory(false);
                // Walks a copy, so the loop stays valid if the calls change the set; destroyed
                // entities, which compare false, are skipped.
                foreach (ShEntity subscribed in subscribedEntities.ToArray())
                {
                    if (subscribed)
                        subscribed.svEntity.RemoveSubscribedPlayer(player, false);
                }
                subscribedEntities.Clear();
                // Walks a copy of the owned apartments and releases each one by key and value.
                foreach (var owned in player.ownedApartments.ToArray())
                    ReleaseApartment(owned.Key, owned.Value, false);
                // Each owned transport loses its owner both on the entity and through
                // SvSetTransportOwner, and then the list is emptied.
                foreach (ShTransport transport in player.ownedTransports.ToArray())
                {
                    transport.owner = null;
                    transport.svTransport.SvSetTransportOwner(null);
                }
                player.ownedTransports.Clear();

                ShPlayer mayor = svManager.mayor;
                // RemoveAll returns how many of this player's requests were dropped; the mayor's
                // client is told only when at least one was.
                if (mayor && mayor.requests.RemoveAll(x => x.Key == player) > 0)
                    mayor.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.RemoveRequest, player.ID);
                LeaveJob();

                // The player leaves both vote sets and the mission list. The vote counts are not
                // re-sent here.
                svManager.votedYes.Remove(player);
                svManager.votedNo.Remove(player);
                svManager.missionPlayers.Remove(player);
            }

            base.Destroy();
        }

        /// <summary>
        /// The damage is raised as Events.Player.OnDamage; its handlers decide the health change,
        /// as for every destroyable.
        /// </summary>
        public override void Damage(DamageIndex damageIndex, float amount, ShPlayer attacker = null, Collider collider = null)
        {
            // Stored before the event is raised, so damage handlers and any death they cause can
            // read the attacker.
            lastAttacker = attacker;
            GameSourceHandler.Call(Events.Player.OnDamage, player, damageIndex, amount, attacker, collider);
        }

        public override void Respawn()
        {
            // All respawn behaviour lives in the event handlers; nothing is reset here.
            GameSourceHandler.Call(Events.Player.OnRespawn, player);
        }

        /// <summary>
        /// A revived player gets up again: recovering for 2 s, then standing.
        /// </summary>
        public IEnumerator Recover()
        {
            // Only a knocked-out player starts recovering; any other stance leaves the coroutine
            // at once.
            if (player.GetStanceIndex() != StanceIndex.KnockedOut)
                yield break;

            SetStance(StanceIndex.Recovering);
            yield return new WaitForSeconds(2f);

            // Checked again after the wait: a player who died or changed stance during those 2 s
            // is left as they are.
            if (!player.IsDead() && player.GetStanceIndex() == StanceIndex.Recovering)
                SetStance(StanceIndex.Stand);
        }
        #endregion

        #region Sending
        protected override void SendToSelf(ENet.PacketFlags channel)
        {
            SendToPlayer(player, channel);
        }

        protected override void SendToLocal(ENet.PacketFlags channel)
        {
            // Local delivery is the player's own client plus the local others, sent in that order.
            SendToSelf(channel);
            SendToLocalOthers(channel);
        }

        /// <summary>
        /// After the entity fields: username, steamID, isHuman, job index, held item index, worn
        /// item indices (4 bytes each by WearableType), stance and wanted level; for the player's
        /// own client also its items (as ShEntity.SerializeShop).
        /// </summary>
        public override void InitializeParameters(ref object[] initializeArgs, bool isPlayer)
        {
            // 14 slots for the player's own client (the last holds the shop items) and 13 for
            // anyone else. Slots 0 to 4 are left for base.InitializeParameters, which runs last.
            if (initializeArgs == null)
                initializeArgs = new object[isPlayer ? 14 : 13];

            initializeArgs[5] = player.username ?? string.Empty;
            initializeArgs[6] = player.steamID ?? string.Empty;
            initializeArgs[7] = player.isHuman;
            initializeArgs[8] = (int)player.job.jobIndex;
            // With nothing held, the hands prefab index is sent, so the slot always holds a valid
            // index.
            initializeArgs[9] = player.curEquipable ? player.curEquipable.index : player.manager.hands.index;
            initializeArgs[10] = SerializeWearables();
            initializeArgs[11] = (byte)player.GetStanceIndex();
            initializeArgs[12] = player.wantedLevel;
            if (isPlayer)
                initializeArgs[13] = player.SerializeShop();

            base.InitializeParameters(ref initializeArgs, isPlayer);
        }

        /// <summary>
        /// Slots 9 and 10: the held item index and the stance.
        /// </summary>
        protected override void ActivateParameters()
        {
            // Nine slots are left for the base fields, followed by the held item and the stance.
            if (activateArgs == null)
                activateArgs = new object[11];

            activateArgs[9] = player.curEquipable ? player.curEquipable.index : player.manager.hands.index;
            activateArgs[10] = (byte)player.GetStanceIndex();

            base.ActivateParameters();
        }

        private byte[] SerializeWearables()
        {
            // One index per WearableType slot, with -1 for an empty slot. With 4-byte indices and
            // seven types this is 28 bytes; an empty third slot puts -1 at offset 8.
            var bytes = new byte[player.curWearables.Length * Sizes.Index];
            for (int i = 0; i < player.curWearables.Length; i++)
            {
                ShWearable wearable = player.curWearables[i];
                MyConverter.GetBytes(wearable ? wearable.index : -1).CopyTo(bytes, i * Sizes.Index);
            }
            return bytes;
        }

        /// <summary>
        /// Past the queue that holds a loading player's packets.
        /// </summary>
        private void SendDirect(ENet.PacketFlags channel, SendOpcodes packet, params object[] args)
        {
            // The shared writer is reset, filled with the opcode and arguments, and sent at once,
            // so no other packet can be built into it in between.
            Buffers.writer.SeekZero();
            Buffers.writer.Write((byte)packet);
            Buffers.WriteObject(args);
            svManager.SendToConnection(connection, channel);
        }

        /// <summary>
        /// What a joining client lacks: the total byte count (LoadStart), the asset bundles its
        /// cache flags do not have and the map unless cached, in chunks of 512 KiB, then its own
        /// player. The rest of the world is queued until it reports Loaded.
        /// </summary>
        private void SendInitialData()
        {
            var sceneManager = SceneManager.Instance;
            var assets = new List<KeyValuePair<string, AssetData>>();
            int total = 0;
            int i = 0;
            foreach (var asset in sceneManager.assetFiles)
            {
                // i follows the position in assetFiles, so the cache flags must be in the same
                // order the client reported them.
                if (cachedAssets == null || i >= cachedAssets.Length || cachedAssets[i] == 0)
                {
                    assets.Add(asset);
                    total += asset.Value.data.Length;
                }
                i++;
            }
            if (!cachedMap)
                total += sceneManager.mapData.Length;

            // The grand total lets the client track progress across every bundle and the map. Two
            // uncached bundles of 300,000 and 700,000 bytes plus an uncached map of 1,200,000 give
            // 2,200,000.
            SendDirect(Channel.Reliable, SendOpcodes.LoadStart, total);
            foreach (var asset in assets)
            {
                // Every chunk carries the asset key and the full length, so the client can place
                // each piece and knows when the bundle is complete.
                foreach (byte[] chunk in Chunks(asset.Value.data))
                    SendDirect(Channel.Fragmented, SendOpcodes.AssetData, asset.Key, asset.Value.data.Length, chunk);
            }
            if (!cachedMap)
            {
                foreach (byte[] chunk in Chunks(sceneManager.mapData))
                    SendDirect(Channel.Fragmented, SendOpcodes.MapData, sceneManager.mapData.Length, chunk);
            }

            object[] args = null;
            // isPlayer is true here, so the packet includes the player's own items in slot 13.
            InitializeParameters(ref args, true);
            SendDirect(Channel.Reliable, SendOpcodes.InitializePlayer, args);

            foreach (ShEntity entity in EntityCollections.Entities)
            {
                // The player itself is skipped, as are entities with a subscriber list; those
                // reach only their subscribers.
                if (entity == player || entity.svEntity.subscribers != null) continue;
                object[] entityArgs = null;
                entity.svEntity.InitializeParameters(ref entityArgs, false);
                Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.AddEntity, entityArgs);
            }
            // Territories are seen by every player through their subscribers.
            foreach (ShTerritory territory in svManager.territories)
                territory.svEntity.AddSubscribedPlayer(player);

            // The client reads these flags in this order: vote start, kick, ban, restrain,
            // teleport, remove job.
            Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.Permissions,
                HasPermission(PermissionVoteStart), HasPermission(PermissionKick), HasPermission(PermissionBan),
                HasPermission(PermissionRestrain), HasPermission(PermissionTeleport), HasPermission(PermissionRemoveJob));
            SendStats();
            // The custom environment packet is sent only when the scene does not use its default
            // environment.
            if (!sceneManager.defaultEnvironment) svManager.SvCustomEnvironmentPacket(player);
        }

        private static IEnumerable<byte[]> Chunks(byte[] data)
        {
            // Every chunk has chunkSize bytes except the last, which holds the remainder; an empty
            // array yields no chunks at all.
            for (int offset = 0; offset < data.Length; offset += chunkSize)
            {
                var chunk = new byte[Math.Min(chunkSize, data.Length - offset)];
                Array.Copy(data, offset, chunk, 0, chunk.Length);
                yield return chunk;
            }
        }

        /// <summary>
        /// Once the client reports Loaded, the packets held for it go out in order.
        /// </summary>
        private IEnumerator FlushWhenLoaded()
        {
            // Polls once per frame until transferringData clears.
            while (transferringData)
                yield return null;

            // Holding stops first, and then the queue is sent in the order the packets were held
            // and emptied.
            holdPackets = false;
            foreach (Packet packet in packetQueue)
                packet.SendToPlayer(player);
            packetQueue.Clear();
        }

        /// <summary>
        /// Entities seen from the old centre sector and not the new one are hidden from this
        /// player, and those newly in view shown.
        /// </summary>
        public override void NewSector(Sector newSector)
        {
            // The old sector must be read before base.NewSector replaces sector.
            Sector oldSector = sector;
            base.NewSector(newSector);

            // Only a human has a client to show entities to, so an NPC only moves between sectors.
            if (!player.isHuman) return;

            foreach (ShEntity other in sector.controlled)
            {
                // With no old sector, as on first placement, every controlled entity of the new
                // sector except the player is shown.
                if (other != player && (oldSector == null || !oldSector.controlled.Contains(other)))
                    other.svEntity.SendActivateToOther(player);
            }
            if (oldSector != null)
            {
                foreach (ShEntity other in oldSector.controlled)
                {
                    // Hidden only when the new sector no longer lists the entity.
                    if (other != player && !sector.controlled.Contains(other))
                        other.svEntity.SendDeactivateToOther(player);
                }
            }
        }

        public void SendServerInfo()
        {
            Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.ServerInfo, svManager.serverDescription ?? string.Empty);
        }

        private void SendStats()
        {
            Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.Stats, stats[0], stats[1], stats[2], stats[3]);
        }
        #endregion

        #region Movement and held items
        public void SvUpdateInput(Vector3 input, byte mode)
        {
            player.TrySetInput(input.x, input.y, input.z);
            // The client can neither enter nor leave swimming: if the current or the requested
            // mode is Swim, the mode is unchanged.
            if (player.mode != MoveMode.Swim && mode != MoveMode.Swim)
                player.mode = mode;
        }

        public void SvUpdatePlayer(Vector3 position, Quaternion rotation)
        {
            // While mounted, the client's own position is ignored; a driver moves the mount
            // through SvUpdateTransport.
            if (!player.curMount)
                SvTryUpdateSmooth(position, rotation);
        }

        public void SvUpdateTransport(Vector3 position, Quaternion rotation)
        {
            // Only the driver's updates move the mount, and only when the mount is movable.
            if (player.IsDriving() && player.curMount is ShMovable mount)
                mount.svMovable.SvTryUpdateSmooth(position, rotation);
        }

        public void SvUpdateMode(int mode)
        {
            // Same rule as SvUpdateInput: the server alone sets or clears Swim.
            if (player.mode != MoveMode.Swim)
                player.mode = (byte)mode;
        }

        public void SvJump()
        {
            // A mounted or immobile player cannot jump, and nothing is relayed.
            if (player.curMount || !player.IsMobile())
                return;

            player.Jump();
            Send(SvSendType.LocalOthers, Channel.Reliable, (byte)SendOpcodes.Jump, player.ID);
        }

        /// <summary>
        /// Only the stances a player may pick (stand, crouch), on foot and up.
        /// </summary>
        public void SvSetStance(StanceIndex stance)
        {
            // The stance byte comes from the network, so it is checked against the stances table
            // bounds before the setable flag is read.
            if ((int)stance < 0 || (int)stance >= ShPlayer.stances.Length || !ShPlayer.stances[(int)stance].setable)
                return;
            if (player.curMount || !player.IsUp())
                return;

            SetStance(stance);
        }

        public void SetStance(StanceIndex stance)
        {
            player.SetStance(stance);
            Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.Stance, player.ID, (byte)stance);
        }

        /// <summary>
        /// A client's choice: hands or an item it holds, while free, up and not already switching.
        /// </summary>
        public void SvTrySetEquipable(int index)
        {
            if (player.IsRestrained() || !player.IsUp() || player.switching)
                return;
            // Hands and surrender are always allowed; any other index must be an item the player
            // carries.
            if (index != player.manager.hands.index && index != player.manager.surrender.index && !player.HasItem(index))
                return;

            SvSetEquipable(index);
        }

        public void SvSetEquipable(int index)
        {
            // Picking the item already held does nothing; SvForceEquipable skips this check.
            if (player.curEquipable && player.curEquipable.index == index)
                return;
            SvForceEquipable(index);
        }

        /// <summary>
        /// A new copy in the hands even when the same item is held, e.g. the next grenade.
        /// </summary>
        public void SvForceEquipable(int index)
        {
            // An unknown index or a prefab that is not an equipable is ignored.
            ShEquipable prefab = ShManager.GetEntity<ShEquipable>(index);
            if (!prefab) return;

            player.SetEquipable(prefab);
            Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.SetEquipable, player.ID, index);
        }

        /// <summary>
        /// Worn items must be carried; the manager's empty wearable of a type takes one off.
        /// </summary>
        public void SvSetWearable(int index)
        {
            ShWearable wearable = ShManager.GetEntity<ShWearable>(index);
            if (!wearable) return;
            // Empty wearables need no item; anything else must be in the inventory.
            if (!IsNullWearable(wearable) && !player.HasItem(index))
                return;

            player.SetWearable(wearable);
            Send(SvSendType.All, Channel.Reliable, (byte)SendOpcodes.SetWearable, player.ID, index);
        }

        private bool IsNullWearable(ShWearable wearable)
        {
            int type = (int)wearable.type;
            // True only when the type has an entry in nullWearable, that entry exists and its
            // index matches.
            return type < player.manager.nullWearable.Length && player.manager.nullWearable[type] && player.manager.nullWearable[type].index == wearable.index;
        }

        /// <summary>
        /// A new character's clothes: per WearableType, wearableIndices picks among the free
        /// wearables of that type (value 0, by prefab index); none or out of range is the empty
        /// one. Each pick is given and worn.
        /// </summary>
        public void SetInitialWearables()
        {
            for (int type = 0; type < player.curWearables.Length; type++)
            {
                // Free wearables of this type, empty ones excluded, sorted by prefab index. With
                // options of index 12, 15 and 20, a choice of 1 gives 15, and a choice of 5 or -1
                // gives the empty wearable of the type.
                var options = SceneManager.Instance.entityCollection.Values.OfType<ShWearable>()
                    .Where(x => (int)x.type == type && x.value == 0 && !IsNullWearable(x))
                    .OrderBy(x => x.index).ToList();

                int choice = wearableIndices != null && type < wearableIndices.Length ? wearableIndices[type] : -1;
                ShWearable wearable = choice >= 0 && choice < options.Count ? options[choice]
                    : type < player.manager.nullWearable.Length ? player.manager.nullWearable[type] : null;
                if (!wearable) continue;

                // A real pick is put in the inventory first, so the HasItem check in SvSetWearable
                // passes.
                if (!IsNullWearable(wearable))
                    player.TransferItem(DeltaInv.AddToMe, wearable.index, 1, true);
                SvSetWearable(wearable.index);
            }
        }

        /// <summary>
        /// After items left the inventory: what is no longer carried is no longer held or worn.
        /// </summary>
        private void CheckHeldItems()
        {
            ShEquipable held = player.curEquipable;
            // A held item is swapped for hands only when it is a real item no longer carried and
            // the player is not restrained.
            if (held && !player.IsRestrained() && held.index != player.manager.hands.index &&
                held.index != player.manager.surrender.index && !player.HasItem(held.index))
                SvSetEquipable(player.manager.hands.index);

            for (int type = 0; type < player.curWearables.Length; type++)
            {
                ShWearable worn = player.curWearables[type];
                // Each worn item no longer carried is replaced by the empty wearable of its type,
                // when that type has one.
                if (worn && !IsNullWearable(worn) && !player.HasItem(worn.index) && type < player.manager.nullWearable.Length)
                    SvSetWearable(player.manager.nullWearable[type].index);
            }
        }

        public void SvReload()
        {
            // Reloads only a held gun that reports it can; other clients are told so they show the
            // reload.
            if (player.curEquipable is ShGun gun && gun.CanReload())
            {
                gun.ReloadStart();
                Send(SvSendType.LocalOthers, Channel.Reliable, (byte)SendOpcodes.Reload, player.ID);
            }
        }

        /// <summary>
        /// A client's hitscan hit, checked here: the held tool, a live target other than itself
        /// within the tool's range and in front of the aim the client reports.
        /// </summary>
        public void SvCheckHit(Quaternion rotation, int hitID, byte burst)
        {
            // The burst number must lie below the gun's burstSize, so a client cannot report more
            // hits than one burst allows.
            if (player.curMount || !player.IsUp() || !(player.curEquipable is ShHitscan hitscan) || burst >= hitscan.burstSize)
                return;

            ShDestroyable target = EntityCollections.FindByID<ShDestroyable>(hitID);
            // The target must be attackable by this player and share its parent, so hits across
            // interiors are refused.
            if (!target || target == player || !target.IsAttackable(player) || target.GetParent() != player.GetParent())
                return;

            Vector3 toTarget = target.GetOrigin() - player.GetOrigin();
            // Allows 2 units beyond the weapon's range and 45 degrees either side of the reported
            // aim. With a range of 50, a target 51 units away counts and one 53 units away does
            // not.
            if (toTarget.magnitude > hitscan.range + 2f || Vector3.Angle(rotation * Vector3.forward, toTarget) > 45f)
                return;

            // The reported aim is applied before HitEffect, so the effect starts from that
            // rotation.
            player.GetRotationT().rotation = rotation;
            hitscan.HitEffect(target, player, null);
        }
        #endregion

        #region Mounts, doors, deploy
        public void SvMountPrimary(int mountableID)
        {
            // enterIndex 0 is the primary entry; SvMountBack uses 1.
            TryMount(EntityCollections.FindByID<ShMountable>(mountableID), 0);
        }

        public void SvMountBack(int mountableID)
        {
            TryMount(EntityCollections.FindByID<ShMountable>(mountableID), 1);
        }

        private void TryMount(ShMountable mountable, int enterIndex)
        {
            // Only world entities can be mounted, and CanMount picks the seat, so the client never
            // chooses it.
            if (mountable && mountable.isWorldEntity && player.CanMount(mountable, true, enterIndex, out int seat))
                SvMount(mountable, seat);
        }

        /// <summary>
        /// Taking the driver seat without the mount's licence is a crime, and so is driving off
        /// with someone else's transport.
        /// </summary>
        private void SvMount(ShMountable mountable, int seat)
        {
            // Leaving the old mount first keeps one player from occupying two seats.
            if (player.curMount)
                SvDismount();

            // The parent is taken from the mount before mounting, so the player ends up in the
            // mount's place.
            SvSetParent(mountable.GetParent());
            player.Mount(mountable, seat);
            Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.Mount, player.ID, mountable.ID, (byte)seat);

            // Seat 0 is the driver's seat; passengers commit neither crime.
            if (seat == 0)
            {
                ShItem license = mountable.svMountable.mountLicense;
                if (license && !player.HasItem(license.index))
                    SvAddCrime(CrimeIndex.NoLicense, null);
                if (mountable is ShTransport transport && transport.owner && transport.owner != player)
                    SvAddCrime(CrimeIndex.AutoTheft, transport.owner);
            }
        }

        public void SvDismount()
        {
            if (!player.curMount) return;

            player.Dismount();
            Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.Dismount, player.ID);
        }

        /// <summary>
        /// Puts a restrained player near by into a free passenger seat of a mount near by.
        /// </summary>
        public void SvEmbark(int mountableID, int playerID)
        {
            ShMountable mountable = EntityCollections.FindByID<ShMountable>(mountableID);
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            // The mountable may be missing; InRange returns false for it, so the seat loop below
            // always has a real mount.
            if (!target || !target.IsRestrained() || target.curMount || !InRange(target) || !InRange(mountable) || !player.IsMobile())
                return;

            // Starts at seat 1, so a restrained player is never put in the driver's seat.
            for (int seat = 1; seat < mountable.occupants.Length; seat++)
            {
                if (!mountable.occupants[seat])
                {
                    target.svPlayer.SvMount(mountable, seat);
                    return;
                }
            }
            SendGameMessage("No free seat");
        }

        public void SvDisembark(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (target && target.curMount && target.IsRestrained() && InRange(target) && player.IsMobile())
                target.svPlayer.SvDismount();
        }

        public void SvTransportState(int transportID, bool locked)
        {
            ShTransport transport = EntityCollections.FindByID<ShTransport>(transportID);
            // Only the owner may lock or unlock, and never while the transport is for sale.
            if (!transport || transport.owner != player || transport.state == EntityState.ForSale)
                return;

            transport.state = locked ? EntityState.Locked : EntityState.Unlocked;
            transport.svTransport.Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.TransportState, transport.ID, transport.state);
        }

        public void SvSetSiren(bool siren)
        {
            if (!player.IsDriving() || !(player.curMount is ShEmergencyVehicle vehicle) || vehicle.siren == siren)
                return;

            vehicle.siren = siren;
            // ClearPath is started only when the siren turns on.
            if (siren)
                vehicle.StartCoroutine(vehicle.svEmergencyVehicle.ClearPath());
            vehicle.svEntity.Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.SetSiren, vehicle.ID, siren);
        }

        public void Horn()
        {
            if (player.IsDriving())
                player.curMount.svMountable.Send(SvSendType.LocalOthers, Channel.Reliable, (byte)SendOpcodes.Horn, player.curMount.ID);
        }

        /// <summary>
        /// Through the door to its other side. An apartment's front door leads its owner (or a
        /// guest the owner invited) into the owner's own copy, anyone else to the show interior.
        /// A door with a key needs the key.
        /// </summary>
        public void SvEnterDoor(int doorID, ShPlayer sender)
        {
            ShDoor door = EntityCollections.FindByID<ShDoor>(doorID);
            if (!door || sender != player || player.curMount || !player.IsMobile() || !InRange(door))
                return;

            // A keyed door refuses anyone without the key, whoever owns the place.
            ShItem key = door.svDoor.key;
            if (key && !player.HasItem(key.index))
            {
                SendGameMessage("Locked");
                return;
            }

            ShDoor destination = door.svDoor.other;
            if (door is ShApartment apartment)
            {
                // ApartmentPlaceFor chooses which interior this player gets. When that interior
                // has a main door, it replaces the door's fixed other side.
                Place place = ApartmentPlaceFor(apartment);
                if (place != null && place.mainDoor)
                    destination = place.mainDoor;
            }
            else if (!destination)
            {
                // A door with no fixed other side inside an apartment copy leads out through that
                // apartment's front door.
                destination = ApartmentOfCopy(door.GetPlace());
            }
            if (!destination) return;

            // The door's spawn point is used if it has one, otherwise the door's own transform.
            Transform spawn = destination.spawnPoint ? destination.spawnPoint : destination.GetPositionT();
            SvReset(spawn.position, spawn.rotation, destination.GetPlaceIndex());
        }

        /// <summary>
        /// Deploys the first deployable whose item is carried (e.g. a parachute) and takes its seat.
        /// </summary>
        public void SvDeploy()
        {
            if (player.curMount || !player.IsMobile())
                return;

            // Only the first deployable whose item is carried is used; if spawning its transport
            // fails, the item is kept and nothing else is tried.
            foreach (Deployable deployable in player.deployables)
            {
                if (deployable.item && deployable.transport && player.HasItem(deployable.item.index))
                {
                    ShTransport transport = svManager.AddNewEntity(deployable.transport, player.GetPlace(), player.GetPosition(), player.GetRotation(), false);
                    if (transport)
                    {
                        // The item is used up only once the transport exists.
                        player.TransferItem(DeltaInv.RemoveFromMe, deployable.item.index, 1, true);
                        SvMount(transport, 0);
                    }
                    return;
                }
            }
        }

        private bool InRange(ShEntity entity, float range = actionRange)
        {
            // A missing entity, a different parent or a distance beyond range all give false; the
            // comparison is squared, so no square root is taken.
            return entity && entity.GetParent() == player.GetParent() && player.DistanceSqr(entity) <= range * range;
        }
        #endregion

        #region Chat and voice
        public void SvGlobalChatMessage(string message)
        {
            // CanChat trims the message in place before the command prefix is tested.
            if (!CanChat(ref message)) return;

            // Commands are handed to OnCommand and never shown to other players.
            if (message.StartsWith(LanvaTor.API.API.commandPrefix))
            {
                GameSourceHandler.Call(Events.Player.OnCommand, player, message);
                return;
            }

            GameSourceHandler.Call(Events.Player.OnGlobalChatMessage, player, message);
            // The username is prefixed before sanitizing, so both are cleaned together.
            svManager.SendToAll(Channel.Unsequenced, (byte)SendOpcodes.GlobalChatMessage, (player.username + ": " + message).SanitizeString());
        }

        /// <summary>
        /// Heard by the players around, the sender included.
        /// </summary>
        public void SvLocalChatMessage(string message)
        {
            if (!CanChat(ref message)) return;

            if (message.StartsWith(LanvaTor.API.API.commandPrefix))
            {
                GameSourceHandler.Call(Events.Player.OnCommand, player, message);
                return;
            }

            GameSourceHandler.Call(Events.Player.OnLocalChatMessage, player, message);
            Send(SvSendType.Local, Channel.Unsequenced, (byte)SendOpcodes.LocalChatMessage, (player.username + ": " + message).SanitizeString());
        }

        /// <summary>
        /// Eight lines per 20 s; the ninth is refused (and counts).
        /// </summary>
        private bool CanChat(ref string message)
        {
            // Blank messages are refused before being counted against the chat limit.
            if (string.IsNullOrWhiteSpace(message))
                return false;
            message = message.Trim();

            svManager.chatted.Add(player);
            if (svManager.chatted.OverLimit(player))
            {
                SendGameMessage("Chat limit reached, wait a moment");
                return false;
            }
            return true;
        }

        public void SvVoiceChat(byte[] data)
        {
            // Relayed on the unreliable channel, and only to other players; empty frames are
            // dropped.
            if (data != null && data.Length > 0)
                Send(SvSendType.LocalOthers, Channel.Unreliable, (byte)SendOpcodes.VoiceChat, player.ID, data);
        }

        public void SvFunctionKey(byte key)
        {
            GameSourceHandler.Call(Events.Player.OnFunctionKey, player, key);
        }

        /// <summary>
        /// A phone call reaches every human of the called job.
        /// </summary>
        public void SvSendCall(byte callIndex)
        {
            // The call index is a byte from the client, checked against the phoneCalls list.
            if (callIndex >= player.manager.phoneCalls.Count) return;

            PhoneCall call = player.manager.phoneCalls[callIndex];
            string jobName = player.manager.jobInfo[(int)call.jobIndex].jobName;
            int answered = 0;
            // Only humans other than the caller whose job matches the call are told.
            foreach (ShPlayer other in EntityCollections.Humans)
            {
                if (other != player && other.job.jobIndex == call.jobIndex)
                {
                    other.svPlayer.SendGameMessage(player.username + " calls for " + jobName + " at " + FormatPosition(player.GetPosition()));
                    answered++;
                }
            }
            SendGameMessage(answered > 0 ? "Call sent to " + answered + " " + jobName : "No " + jobName + " to answer");
        }

        private static string FormatPosition(Vector3 position)
        {
            // Only x and z are shown, rounded: (123.6, 4, -7.2) reads "(124, -7)".
            return "(" + Mathf.RoundToInt(position.x) + ", " + Mathf.RoundToInt(position.z) + ")";
        }
        #endregion

        #region Progress actions
        /// <summary>
        /// Timed work on an entity near by (ProgressIndex): tested now, done after the duration if
        /// the player stayed up, free, on foot and near it. The client shows Progress(duration),
        /// and Progress(0) when it ends.
        /// </summary>
        public void SvProgressAction(byte progressIndex, int entityID)
        {
            // One timed action at a time, with an index inside the table, and only while on foot
            // and mobile.
            if (progressing || progressIndex >= progressActions.Length || player.curMount || !player.IsMobile())
                return;

            ProgressAction action = progressActions[progressIndex];
            // The test runs now, so a failing request never shows a progress bar.
            if (action.testMethod(entityID))
                StartCoroutine(RunProgress(action, entityID));
        }

        private IEnumerator RunProgress(ProgressAction action, int entityID)
        {
            progressing = true;
            Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.Progress, action.duration);

            // Example: a Repair started at Time.time 100 ends at 108 if none of the loop's
            // conditions fail first.
            float endTime = Time.time + action.duration;
            // The entity is looked up once; if it is destroyed meanwhile, InRange becomes false
            // and the action is interrupted.
            ShEntity entity = EntityCollections.FindByID(entityID);
            while (Time.time < endTime && player.IsMobile() && !player.curMount && InRange(entity))
                yield return null;

            // Cleared before the result, so a new action can start even when this one failed.
            progressing = false;
            Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.Progress, 0f);

            // The test runs again at the end, so losing the item or the target during the wait
            // makes the action fail as interrupted.
            if (Time.time >= endTime && action.testMethod(entityID))
                action.actionMethod(entityID);
            else
                SendGameMessage("Interrupted");
        }

        private bool ProcessTest(int entityID)
        {
            ShProcessor processor = EntityCollections.FindByID<ShProcessor>(entityID);
            // A missing processor makes InRange false, and the && stops before its members are
            // read.
            return InRange(processor) && processor.isWorldEntity && processor.ProcessTest(player);
        }

        private void Process(int entityID)
        {
            EntityCollections.FindByID<ShProcessor>(entityID).Process(player);
        }

        private bool BombTest(int entityID)
        {
            ShVault vault = EntityCollections.FindByID<ShVault>(entityID);
            return InRange(vault) && vault.vaultState == VaultState.Locked && player.HasItem(player.manager.bomb.index);
        }

        private void Bomb(int entityID)
        {
            // The bomb is used up before the vault changes state.
            player.TransferItem(DeltaInv.RemoveFromMe, player.manager.bomb.index, 1, true);
            EntityCollections.FindByID<ShVault>(entityID).svVault.SvSetVault(VaultState.Bombing);
            SvAddCrime(CrimeIndex.Bombing, null);
            // The bomb may have been the held item, so what is held and worn is checked again.
            CheckHeldItems();
        }

        private bool RepairTest(int entityID)
        {
            ShTransport transport = EntityCollections.FindByID<ShTransport>(entityID);
            // A toolkit is required but not used up, and a dead transport cannot be repaired.
            return InRange(transport) && !transport.IsDead() && transport.health < transport.maxStat && player.HasItem(player.manager.toolkit.index);
        }

        private void Repair(int entityID)
        {
            ShTransport transport = EntityCollections.FindByID<ShTransport>(entityID);
            // Heals by maxStat, which restores full health whatever damage remains.
            transport.svTransport.Heal(transport.maxStat);
        }

        private bool LockpickTest(int entityID)
        {
            ShTransport transport = EntityCollections.FindByID<ShTransport>(entityID);
            // Not the player's own transport, not already unlocked and with no active controller.
            return InRange(transport) && transport.state != EntityState.Unlocked && transport.owner != player &&
                !transport.ActiveController() && player.HasItem(player.manager.lockpick.index);
        }

        /// <summary>
        /// The lockpick is used up; the transport opens and its theft is a crime.
        /// </summary>
        private void Lockpick(int entityID)
        {
            ShTransport transport = EntityCollections.FindByID<ShTransport>(entityID);
            player.TransferItem(DeltaInv.RemoveFromMe, player.manager.lockpick.index, 1, true);
            transport.state = EntityState.Unlocked;
            transport.svTransport.Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.TransportState, transport.ID, transport.state);
            // The owner may be null for an unowned transport; the crime is recorded either way.
            SvAddCrime(CrimeIndex.AutoTheft, transport.owner);
            CheckHeldItems();
        }
        #endregion

        #region Permissions and admin
        /// <summary>
        /// True when a group of groups.json lists this player's steamID (or "*", everyone) and
        /// grants the permission (or "*", all).
        /// </summary>
        public bool HasPermission(string permission)
        {
            // Every group is checked in turn, and the first match grants.
            foreach (Group group in GroupManager.Groups.Values)
            {
                // Groups with a missing user or permission list are skipped.
                if (group.Users == null || group.Permissions == null)
                    continue;
                if ((group.Users.Contains(player.steamID) || group.Users.Contains("*")) &&
                    (group.Permissions.Contains("*") || group.Permissions.Contains(permission)))
                    return true;
            }
            return false;
        }

        private bool CheckPermission(string permission)
        {
            if (HasPermission(permission))
                return true;

            SendGameMessage("No Permission");
            return false;
        }

        private ShPlayer OtherHuman(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            // Only another human can be kicked or banned; NPCs and the caller give null.
            return target && target.isHuman && target != player ? target : null;
        }

        /// <summary>
        /// Kicked: the IP is refused for the next 600 s.
        /// </summary>
        public void SvKick(int playerID, string reason)
        {
            if (!CheckPermission(PermissionKick)) return;
            ShPlayer target = OtherHuman(playerID);
            if (!target) return;

            // Raised before the notice and the disconnect, while the target is still connected.
            GameSourceHandler.Call(Events.Player.OnKick, target, player, reason);
            Debug.Log("[SRV] " + player.username + " kicked " + target.username + ": " + reason);
            svManager.SendToAll(Channel.Unsequenced, (byte)SendOpcodes.Notification, target.username + " kicked: " + reason);
            svManager.KickConnection(target.svPlayer.connection);
        }

        /// <summary>
        /// The account's record is marked banned, so its logins are refused.
        /// </summary>
        public void SvBan(int playerID, string reason)
        {
            if (!CheckPermission(PermissionBan)) return;
            ShPlayer target = OtherHuman(playerID);
            if (!target) return;

            GameSourceHandler.Call(Events.Player.OnBan, target, player, reason);
            // Saving first creates the record of an account that has none. If it is still null, as
            // when Save returned without writing, the ban stops here.
            target.svPlayer.Save();
            if (target.svPlayer.PlayerData == null) return;
            target.svPlayer.PlayerData.BanInfo = new BanInfo { IsBanned = true, Reason = reason, Date = DateTime.Now };
            svManager.Database.Users.Upsert(target.svPlayer.PlayerData);

            Debug.Log("[SRV] " + player.username + " banned " + target.username + ": " + reason);
            svManager.SendToAll(Channel.Unsequenced, (byte)SendOpcodes.Notification, target.username + " banned: " + reason);
            svManager.Disconnect(target.svPlayer.connection, DisconnectTypes.Banned);
        }

        /// <summary>
        /// To the other player's side.
        /// </summary>
        public void SvTeleport(int playerID)
        {
            if (!CheckPermission(PermissionTeleport)) return;
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (!target || target == player) return;

            SvDismount();
            // One unit to the target's right and facing the way the target faces, in the target's
            // place.
            SvReset(target.GetPosition() + target.GetPositionT().right, target.GetRotation(), target.GetPlaceIndex());
        }

        /// <summary>
        /// Kept within 0.1 to 10 so that a bad entry cannot stop the server's clock.
        /// </summary>
        public void SvTimescale(float timescale)
        {
            if (!CheckPermission(PermissionTimescale)) return;

            // Example: a request of 0 becomes 0.1 and one of 50 becomes 10; clients get the
            // clamped value.
            Time.timeScale = Mathf.Clamp(timescale, 0.1f, 10f);
            svManager.SendToAll(Channel.Reliable, (byte)SendOpcodes.Timescale, Time.timeScale);
        }

        public void SvStopServer()
        {
            if (!CheckPermission(PermissionStopServer)) return;

            Debug.Log("[SRV] Server stopped by " + player.username);
            svManager.ForceQuit();
        }
        #endregion

        #region Votes
        /// <summary>
        /// One start per player per minute and one vote at a time; the starter votes yes.
        /// </summary>
        public void SvStartVote(byte voteIndex, int ID)
        {
            // Checked in order: a vote already running, then permission, then the per-player rate
            // limit.
            if (svManager.vote != null)
            {
                SendGameMessage("A vote is already running");
                return;
            }
            if (!CheckPermission(PermissionVoteStart)) return;
            if (svManager.startedVote.OverLimit(player))
            {
                SendGameMessage("Only one vote per minute");
                return;
            }

            Vote vote;
            // Only kick and mission votes exist; any other index is dropped silently.
            if (voteIndex == VoteIndex.Kick)
                vote = new VoteKick(player.manager, voteIndex, null);
            else if (voteIndex == VoteIndex.Mission)
                vote = new Vote(player.manager, voteIndex, null);
            else
                return;

            // The vote's own check must accept the target, and a player cannot start a kick vote
            // on themselves.
            if (!vote.CheckVote(ID) || voteIndex == VoteIndex.Kick && ID == player.ID)
            {
                SendGameMessage("Cannot vote on that");
                return;
            }

            // A start counts against the limit only once the vote is valid.
            svManager.startedVote.Add(player);
            svManager.votedYes.Clear();
            svManager.votedNo.Clear();
            // The mission list is reset only for a mission vote.
            if (voteIndex == VoteIndex.Mission)
                svManager.missionPlayers.Clear();

            svManager.vote = vote;
            svManager.StartCoroutine(svManager.StartVote());
            svManager.SendToAll(Channel.Reliable, (byte)SendOpcodes.StartVote, voteIndex, ID);
            // The starter's yes goes through SvVoteYes, so it is counted and broadcast like any
            // other.
            SvVoteYes();
        }

        /// <summary>
        /// A yes on a mission vote also enters the mission.
        /// </summary>
        public void SvVoteYes()
        {
            if (!CanVote()) return;

            svManager.votedYes.Add(player);
            if (svManager.vote.index == VoteIndex.Mission)
                svManager.missionPlayers.Add(player);
            SendVoteCount();
        }

        public void SvVoteNo()
        {
            if (!CanVote()) return;

            svManager.votedNo.Add(player);
            SendVoteCount();
        }

        private bool CanVote()
        {
            // One vote per player per running vote, yes or no.
            return svManager.vote != null && !svManager.votedYes.Contains(player) && !svManager.votedNo.Contains(player);
        }

        private void SendVoteCount()
        {
            // Both totals are sent to everyone after each vote.
            svManager.SendToAll(Channel.Reliable, (byte)SendOpcodes.VoteUpdate, svManager.votedYes.Count, svManager.votedNo.Count);
        }
        #endregion

        #region Saving
        /// <summary>
        /// Writes the player's record to the database (users.db): the account and its character.
        /// In an apartment the character is kept at the apartment's front door, since copies of
        /// interiors do not outlive the server.
        /// </summary>
        public void Save()
        {
            // NPCs and players without a steamID are never written.
            if (!player.isHuman || string.IsNullOrEmpty(player.steamID))
                return;

            // A player with no record gets a new User keyed by steamID and a new Character.
            User user = PlayerData ?? new User(player.steamID);
            Character character = user.Character ?? new Character();

            character.Username = player.username;
            character.Health = player.health;
            character.BankBalance = bankBalance;
            character.Job = new JobSave { Index = player.job.jobIndex, Rank = jobRank, Experience = experience };
            // Only a prisoner's remaining time is kept, never less than 0. A sentence ending at
            // 500 saved at Time.time 380 stores 120.
            character.JailTime = player.job is Prisoner ? Mathf.Max(0f, jailEndTime - Time.time) : 0f;
            // A copy is stored, so later changes to stats do not reach the saved record.
            character.Stats = (float[])stats.Clone();
            character.MapName = svManager.settings.map;
            character.SkinIndex = player.index;

            // Inside an apartment copy, the spot in front of its front door is saved instead, with
            // that door's place.
            ShDoor exit = InApartment() ? ApartmentOfCopy(player.GetPlace()) : null;
            if (exit)
            {
                Transform spawn = exit.spawnPoint ? exit.spawnPoint : exit.GetPositionT();
                character.Position = spawn.position;
                character.Rotation = spawn.rotation;
                character.PlaceIndex = exit.GetPlaceIndex();
            }
            else
            {
                character.Position = player.GetPosition();
                character.Rotation = player.GetRotation();
                character.PlaceIndex = player.GetPlaceIndex();
            }

            // A restrained player is saved holding hands.
            character.EquipableIndex = player.curEquipable && !player.IsRestrained() ? player.curEquipable.index : player.manager.hands.index;
            // Saved as prefab index to count.
            character.Items = player.myItems.ToDictionary(x => x.Key, x => x.Value.count);
            character.Wearables = player.curWearables.Where(x => x).Select(x => x.index).ToList();
            // Each crime stores the time since it was committed, because Time.time starts again
            // from zero with the server. Committed at 200 and saved at 260 gives 60; on load the
            // commit time becomes the new Time.time minus 60.
            character.Crimes = player.offenses.Select(x => new CrimeSave(x.crimeIndex, x.wearables ?? new List<int>(), x.witnessType, Time.time - x.commitTime)).ToList();
            character.Apartments = SaveApartments();
            character.CustomData = CustomData;

            user.Character = character;
            user.LastUpdated = DateTime.Now;
            svManager.Database.Users.Upsert(user);
            PlayerData = user;
            // The record now exists, so the account is no longer new.
            registered = false;
        }

        /// <summary>
        /// Before the player is initialized: what its first packets already carry.
        /// </summary>
        public void ApplyPrePlayerData()
        {
            // Requires PlayerData with a Character; a new account has neither and must not come
            // here.
            Character character = PlayerData.Character;
            player.username = character.Username;
            bankBalance = character.BankBalance;
            if (character.Stats != null)
                Array.Copy(character.Stats, stats, Mathf.Min(stats.Length, character.Stats.Length));
            if (character.Job != null)
            {
                jobRank = character.Job.Rank;
                experience = character.Job.Experience;
            }
        }

        /// <summary>
        /// After the player is initialized: items, clothes, job, crimes, apartments, health, the
        /// held item and any jail time left.
        /// </summary>
        public void ApplyPostPlayerData()
        {
            Character character = PlayerData.Character;

            foreach (var item in character.Items)
            {
                // Items whose index no longer maps to an item prefab are dropped.
                if (ShManager.GetEntity<ShItem>(item.Key))
                    player.TransferItem(DeltaInv.AddToMe, item.Key, item.Value, true);
            }
            // Items are given first, so the HasItem check in SvSetWearable passes for saved
            // clothes.
            foreach (int wearable in character.Wearables)
                SvSetWearable(wearable);

            JobIndex jobIndex = character.Job != null ? character.Job.Index : JobIndex.Citizen;
            // A saved job this player does not have, or no job at all, falls back to Citizen.
            if (!player.jobs.ContainsKey(jobIndex))
                jobIndex = JobIndex.Citizen;
            SvSetJob(player.jobs[jobIndex], false, false);

            foreach (CrimeSave crime in character.Crimes)
            {
                // Index 0 and indices beyond the crime table are skipped.
                if (crime.Index > 0 && crime.Index < Crime.crimes.Length)
                    player.offenses.Add(new Offense(crime.Index, Time.time - crime.TimeSinceLast, null, crime.WitnessType, crime.Wearables));
            }
            // The wanted level is recalculated from the restored offenses before they are sent to
            // the player.
            UpdateWanted();
            SendOffenses(player, false);

            LoadApartments(character.Apartments);

            // A saved health of 0 or less is not applied, and higher values are capped at maxStat.
            if (character.Health > 0f)
            {
                player.health = Mathf.Min(character.Health, player.maxStat);
                Send(SvSendType.Local, Channel.Reliable, (byte)SendOpcodes.UpdateHealth, player.ID, player.health);
            }

            // Equipped only after the items are back, and only if the item is still carried.
            if (character.EquipableIndex != player.manager.hands.index && player.HasItem(character.EquipableIndex))
                SvSetEquipable(character.EquipableIndex);

            // The remaining sentence is restarted only when the restored job is Prisoner.
            if (player.job is Prisoner && character.JailTime > 0f)
                StartJail(character.JailTime);

            // Sent last, after ApplyPrePlayerData has already loaded the saved stats.
            SendStats();
        }
        #endregion
    }
}
