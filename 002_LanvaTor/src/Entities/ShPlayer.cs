using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanvaTor.API;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Jobs;
using LanvaTor.Utility.Networking;
using LanvaTor.Utility.Parameters;
using Events = LanvaTor.API.Events;

namespace LanvaTor.Entities
{
    /// <summary>
    /// Shared state of a player, human or NPC: job, crimes, property, mount, held and worn items,
    /// stance and the movement input (x forward, y up while swimming, z sideways).
    /// </summary>
    public class ShPlayer : ShMovable
    {
        public ClPlayer clPlayer;
        public SvPlayer svPlayer;

        /// <summary>
        /// The aim transform (pitch, under the body) that holds the equipable, and the point
        /// shots and throws start from.
        /// </summary>
        public Transform rotationT;
        public Transform originT;

        // Speed factors of the slow (walk) and fast (sprint) modes, also for driven transports
        public float slowInput = 0.5f;
        public float fastInput = 1.5f;
        public float switchTime = 0.5f;
        public float clickTime = 0.25f;
        public float weightLimit = 50f;
        /// <summary>
        /// Indexed by EffectIndex: Intoxicated, Flashed.
        /// </summary>
        public PlayerEffect[] effects = { new PlayerEffect(60f), new PlayerEffect(5f) };
        /// <summary>
        /// Items that can be deployed as a transport, e.g. a parachute.
        /// </summary>
        public Deployable[] deployables = new Deployable[0];

        /// <summary>
        /// Indexed by StanceIndex.
        /// </summary>
        public static readonly StanceType[] stances =
        {
            new StanceType(StanceIndex.Stand, 1.8f, Vector3.zero, 1f, true, false, false),
            new StanceType(StanceIndex.Crouch, 1.2f, new Vector3(0, -0.6f, 0), 0.5f, true, false, false),
            new StanceType(StanceIndex.SitMovable, 1.2f, new Vector3(0, -0.6f, 0), 0f, false, false, false),
            new StanceType(StanceIndex.SitFixed, 1.2f, new Vector3(0, -0.6f, 0), 0f, false, false, true),
            new StanceType(StanceIndex.SitMotorcycle, 1.4f, new Vector3(0, -0.4f, 0), 0f, false, false, true),
            new StanceType(StanceIndex.SitKart, 1f, new Vector3(0, -0.8f, 0), 0f, false, false, true),
            new StanceType(StanceIndex.Parachute, 1.8f, Vector3.zero, 0f, false, false, true),
            new StanceType(StanceIndex.Gunner, 1.8f, Vector3.zero, 0f, false, false, false),
            new StanceType(StanceIndex.Sleep, 0.5f, new Vector3(0, -1.3f, 0), 0f, false, false, true),
            new StanceType(StanceIndex.KnockedDown, 0.5f, new Vector3(0, -1.3f, 0), 0f, false, true, false),
            new StanceType(StanceIndex.Recovering, 1.2f, new Vector3(0, -0.6f, 0), 0f, false, false, false),
            new StanceType(StanceIndex.KnockedOut, 0.5f, new Vector3(0, -1.3f, 0), 0f, false, true, false),
            new StanceType(StanceIndex.Dead, 0.5f, new Vector3(0, -1.3f, 0), 0f, false, true, false)
        };

        [NonSerialized] public string username;
        [NonSerialized] public string steamID;

        // Jobs: one instance per JobIndex
        [NonSerialized] public Dictionary<JobIndex, Job> jobs;
        [NonSerialized] public Job job;
        [NonSerialized] public JobIndex spawnJobIndex = JobIndex.Citizen;
        [NonSerialized] public int spawnJobRank;

        // Crime
        [NonSerialized] public List<Offense> offenses = new List<Offense>();
        [NonSerialized] public int wantedLevel;
        [NonSerialized] public float wantedNormalized;

        // Property: each owned apartment with the place of its own copy of the interior
        [NonSerialized] public Dictionary<ShApartment, Place> ownedApartments = new Dictionary<ShApartment, Place>();
        [NonSerialized] public List<ShTransport> ownedTransports = new List<ShTransport>();

        // Dealing with another entity: shop, storage, search or trade
        [NonSerialized] public ShEntity otherEntity;
        [NonSerialized] public bool lockedTrade;
        [NonSerialized] public List<KeyValuePair<ShPlayer, RequestItem>> requests = new List<KeyValuePair<ShPlayer, RequestItem>>();

        // Mount, held and worn items
        [NonSerialized] public ShMountable curMount;
        [NonSerialized] public Transform curMountT;
        [NonSerialized] public ShEquipable curEquipable;
        [NonSerialized] public ShWearable[] curWearables = new ShWearable[Enum.GetValues(typeof(WearableType)).Length];
        [NonSerialized] public float armor;
        [NonSerialized] public BoxCollider shieldCollider;
        [NonSerialized] public bool switching;

        // Movement
        private const float jumpVelocity = 6f;
        [NonSerialized] public Vector3 input;
        [NonSerialized] public byte mode;
        [NonSerialized] public StanceType stance = stances[(int)StanceIndex.Stand];

        public override Parameters Parameters => new PlayerParameters(this);

        /// <summary>
        /// Carried weight in kilograms.
        /// </summary>
        public float weight
        {
            get
            {
                var sum = 0f;
                foreach (var invItem in myItems.Values)
                {
                    sum += invItem.item.weight * invItem.count;
                }
                return sum;
            }
        }

        public override void Initialize()
        {
            jobs = new Dictionary<JobIndex, Job>();
            for (var i = 0; i < manager.jobInfo.Length; i++)
            {
                var jobIndex = (JobIndex)i;
                jobs[jobIndex] = NewJob(jobIndex);
                jobs[jobIndex].Initialize(this, manager.jobInfo[i], jobIndex);
            }
            job = jobs[JobIndex.Citizen];

            base.Initialize();

            EntityCollections.Players.Add(this);
            if (isHuman)
            {
                EntityCollections.Humans.Add(this);
            }
            else
            {
                EntityCollections.NPCs.Add(this);
            }
        }

        private static Job NewJob(JobIndex jobIndex)
        {
            switch (jobIndex)
            {
                case JobIndex.Citizen: return new Citizen();
                case JobIndex.Criminal: return new Criminal();
                case JobIndex.Prisoner: return new Prisoner();
                case JobIndex.Police:
                case JobIndex.SpecOps: return new Police();
                case JobIndex.Paramedic: return new Paramedic();
                case JobIndex.Firefighter: return new Firefighter();
                case JobIndex.GangsterRed:
                case JobIndex.GangsterGreen:
                case JobIndex.GangsterBlue: return new Gangster();
                case JobIndex.Mayor: return new Mayor();
                case JobIndex.DeliveryDriver: return new DeliveryDriver();
                default: return new Job();
            }
        }

        public override void Destroy()
        {
            EntityCollections.Players.Remove(this);
            EntityCollections.Humans.Remove(this);
            EntityCollections.NPCs.Remove(this);

            base.Destroy();
        }

        /// <summary>
        /// As a movable's death, but the server raises Events.Player.OnDeath, with the last
        /// attacker, in place of Events.Movable.OnDeath.
        /// </summary>
        public override void ShDie()
        {
            CleanUp();
            ResetInputs();
            health = 0;
            if (manager.isServer)
            {
                GameSourceHandler.Call(Events.Player.OnDeath, this, svPlayer.lastAttacker);
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();

            if (manager.isServer && curMount)
            {
                svPlayer.SvDismount();
            }
        }

        #region State
        public override ShPlayer ActiveController()
        {
            return this;
        }

        public override ShMountable ActiveMount()
        {
            return curMount ? curMount : this;
        }

        /// <summary>
        /// What this player steers: itself on foot, the mount when in its driver seat, nothing
        /// as a passenger.
        /// </summary>
        public ShMountable ActiveControlled()
        {
            if (!curMount)
            {
                return this;
            }

            return IsDriving() ? curMount : null;
        }

        public bool IsDriving()
        {
            return curMount && curMount.occupants[0] == this;
        }

        public bool IsPassenger()
        {
            return curMount && !IsDriving();
        }

        public override StanceIndex GetStanceIndex()
        {
            return stance.index;
        }

        public void SetStance(StanceIndex stanceIndex)
        {
            stance = stances[(int)stanceIndex];
        }

        /// <summary>
        /// Alive and on its feet.
        /// </summary>
        public bool IsUp()
        {
            return !IsDead() && !stance.ragdoll;
        }

        public bool IsRestrained()
        {
            return curEquipable is ShRestrained;
        }

        public bool IsMobile()
        {
            return IsUp() && !IsRestrained();
        }

        public bool IsClientMain()
        {
            return manager.isClient && clPlayer.isMain;
        }

        /// <summary>
        /// Riders of a mount that closes its interior around them are hidden, and a blast outside
        /// does not reach them.
        /// </summary>
        public bool Invisible()
        {
            return curMount && curMount.hideInterior;
        }

        public bool InOwnApartment()
        {
            return ownedApartments.ContainsValue(GetPlace());
        }

        /// <summary>
        /// Entities placed in the interior the player stands in, players not counted.
        /// </summary>
        public int CurrentInteriorItemCount()
        {
            var count = 0;
            foreach (Transform child in GetParent())
            {
                var entity = child.GetComponent<ShEntity>();
                if (entity && !(entity is ShPlayer))
                {
                    count++;
                }
            }
            return count;
        }

        public override Vector3 GetOrigin()
        {
            return originT.position;
        }

        public Transform GetRotationT()
        {
            return rotationT;
        }

        public void StartEffect(byte effectIndex)
        {
            var effect = effects[effectIndex];
            effect.active = true;
            effect.expire = Time.time + effect.maxTime;

            if (manager.isServer)
            {
                svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.StartEffect, effectIndex);
            }
        }

        public void SendChatMessage(string message, bool local)
        {
            svPlayer.Send(SvSendType.Self, Channel.Unsequenced,
                (byte)(local ? SendOpcodes.LocalChatMessage : SendOpcodes.GlobalChatMessage), message);
        }
        #endregion

        #region Items
        public bool HasItem(int itemIndex)
        {
            return MyItemCount(itemIndex) > 0;
        }

        /// <summary>
        /// Rounds carried for the equipable, the loaded ones included.
        /// </summary>
        public int AmmoCount(ShEquipable equipable)
        {
            return equipable.ammoItem ? MyItemCount(equipable.ammoItem.index) : 0;
        }

        public int MyMoneyCount()
        {
            return MyItemCount(manager.money.index);
        }

        public void TransferMoney(byte deltaType, int amount, bool dispatch = true)
        {
            TransferItem(deltaType, manager.money.index, amount, dispatch);
        }

        public void RecalculateArmor()
        {
            armor = 0;
            foreach (var wearable in curWearables)
            {
                if (wearable)
                {
                    armor += wearable.protection;
                }
            }
        }

        /// <summary>
        /// Puts a copy of the prefab in the hands, on every side that sees the player.
        /// </summary>
        public void SetEquipable(ShEquipable prefab)
        {
            if (curEquipable)
            {
                Destroy(curEquipable.gameObject);
            }

            curEquipable = Instantiate(prefab, rotationT, false);
            curEquipable.name = prefab.name;
            curEquipable.InitializeOnPlayer(this);

            if (manager.isClient)
            {
                clPlayer.animator.SetInteger(Constants.gripParameter, (int)curEquipable.grip);
                clPlayer.animator.SetTrigger(Constants.startSwitchParameter);
                curEquipable.clEquipable.StartDelayRender();
            }

            StartCoroutine(Switch());
        }

        private IEnumerator Switch()
        {
            switching = true;
            yield return new WaitForSeconds(switchTime);
            switching = false;
        }

        /// <summary>
        /// Replaces the wearable of the prefab's type with a copy of it.
        /// </summary>
        public void SetWearable(ShWearable prefab)
        {
            var type = (int)prefab.type;
            if (curWearables[type])
            {
                Destroy(curWearables[type].gameObject);
            }

            curWearables[type] = Instantiate(prefab, mainT, false);
            curWearables[type].name = prefab.name;
            curWearables[type].InitializeOnPlayer(this);
        }

        /// <summary>
        /// The jump's lift, the same on the server and every client.
        /// </summary>
        public void Jump()
        {
            SetVelocity(GetVelocity() + Vector3.up * jumpVelocity);
        }

        public void CancelZoom()
        {
            if (mode == MoveMode.Zoom)
            {
                mode = MoveMode.Normal;
            }
        }

        /// <summary>
        /// Uses the held item, or fires the mount's weapons from its driver seat. The server and
        /// the main client check that it can fire; the main client then tells the server, the
        /// server the players around.
        /// </summary>
        public void Fire()
        {
            if (curMount)
            {
                if (!IsDriving() || !curMount.HasWeapons() || !curMount.TryMountFire())
                {
                    return;
                }
            }
            else
            {
                if (!curEquipable || (manager.isServer || clPlayer.isMain) && !curEquipable.CanUse())
                {
                    return;
                }

                curEquipable.Use();

                if (manager.isServer)
                {
                    svPlayer.Send(SvSendType.LocalOthers, Channel.Reliable, (byte)SendOpcodes.Fire, ID);
                }
            }

            if (IsClientMain())
            {
                manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Fire);
            }
        }
        #endregion

        #region Mount
        /// <summary>
        /// In range (checkDistance), alive, free and allowed in: the driver seat for enterIndex 0,
        /// otherwise the first free seat from enterIndex on.
        /// </summary>
        public bool CanMount(ShMountable mountable, bool checkDistance, int enterIndex, out int seatIndex)
        {
            seatIndex = -1;

            if (curMount || !IsMobile() || mountable.IsDead() || !mountable.IsAccessible(this) ||
                checkDistance && DistanceSqr(mountable) > mountRange * mountRange)
            {
                return false;
            }

            var last = enterIndex == 0 ? 1 : mountable.seats.Length;
            for (var i = enterIndex; i < last && i < mountable.seats.Length; i++)
            {
                if (!mountable.occupants[i])
                {
                    seatIndex = i;
                    return true;
                }
            }

            return false;
        }

        private const float mountRange = 8f;

        /// <summary>
        /// The rider stays in its place and follows the seat's position each physics step.
        /// </summary>
        public void Mount(ShMountable mountable, int seatIndex)
        {
            var seat = mountable.seats[seatIndex];
            curMount = mountable;
            curMountT = seat.seatPositionT;
            SetTransform(curMountT.position, curMountT.rotation, true);
            positionRB.isKinematic = true;
            SetStance(seat.stanceIndex);
            mountable.Mounted(this, seatIndex);
        }

        /// <summary>
        /// Leaves the seat by the mount's exit, if it has one.
        /// </summary>
        public void Dismount()
        {
            var mountable = curMount;
            for (var i = 0; i < mountable.occupants.Length; i++)
            {
                if (mountable.occupants[i] == this)
                {
                    mountable.occupants[i] = null;
                    if (i == 0)
                    {
                        mountable.ResetInputs();
                    }
                }
            }

            curMount = null;
            curMountT = null;
            positionRB.isKinematic = false;
            SetStance(StanceIndex.Stand);

            if (mountable.exitTransform)
            {
                SetTransform(mountable.exitTransform.position, GetRotation(), true);
            }
        }
        #endregion

        #region Movement
        public void TrySetInput(float x, float y, float z)
        {
            if (IsMobile())
            {
                input = new Vector3(Mathf.Clamp(x, -1, 1), Mathf.Clamp(y, -1, 1), Mathf.Clamp(z, -1, 1));
            }
        }

        public void ZeroInputs()
        {
            input = Vector3.zero;
        }

        public override void ResetInputs()
        {
            ZeroInputs();
        }

        /// <summary>
        /// Smooth noise in 0..1 of this player's own (per ID), for wandering aim and steps.
        /// </summary>
        public float Perlin(float speed)
        {
            return Mathf.PerlinNoise(Time.time * speed, ID);
        }

        public override void UpdatePhysics()
        {
            base.UpdatePhysics();

            // Water switches to swimming, and leaving it back to running.
            if (isUnderwater)
            {
                mode = MoveMode.Swim;
            }
            else if (mode == MoveMode.Swim)
            {
                mode = MoveMode.Run;
            }
        }

        protected override void Move()
        {
            foreach (var effect in effects)
            {
                if (effect.active && Time.time > effect.expire)
                {
                    effect.active = false;
                }
            }

            if (curMount)
            {
                SetPosition(curMountT.position);
            }

            base.Move();
        }

        /// <summary>
        /// On foot: speed from the stance, the held item and the mode, along the body's forward and
        /// right; swimmers also rise and sink with input.y.
        /// </summary>
        protected override void MoveControlled(ShPlayer controller)
        {
            if (curMount)
            {
                return;
            }

            var speed = maxSpeed * stance.input * (curEquipable ? curEquipable.moveSpeed : 1f);
            if (mode == MoveMode.Walk)
            {
                speed *= slowInput;
            }
            else if (mode == MoveMode.Sprint)
            {
                speed *= fastInput;
            }

            var velocity = (mainT.forward * input.x + mainT.right * input.z) * speed;
            velocity.y = isUnderwater ? input.y * speed : positionRB.velocity.y;
            positionRB.velocity = velocity;
        }
        #endregion
    }
}
