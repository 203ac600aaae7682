/*
 * Shared logic for things players mount, used by both client and server. The occupant of seat 0 is
 * the controller: mounting it switches on local physics for the main player or records the thrower
 * on the server, and starts a turret-following coroutine when a barrel exists. TryMountFire spends
 * ammo and then either spawns the thrown entities and notifies other clients (server) or plays
 * sound, particles and a HUD update (client). Occupants, bounds and ammo are runtime state set in
 * Initialize and Spawn.
 */
using System.Collections;
using UnityEngine;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ShMountable : ShEntity
    {
        public ClMountable clMountable;

        public SvMountable svMountable;

        public Seat[] seats;
        [System.NonSerialized]
        public ShPlayer[] occupants;

        public Transform exitTransform;

        [SerializeField]
        protected float fireDelay = 0.1f;

        [SerializeField]
        protected AudioSource fireSound;

        private float nextFire = 0f;

        public GameObject hideInterior;

        public Transform turretT;
        public Transform barrelT;

        [System.NonSerialized]
        public Bounds bounds;

        [System.NonSerialized]
        public Vector3 frontOffset;

        public float viewAngleLimit = 89f;

        public override void Initialize()
        {
            // One slot per seat, indexed by seat number; empty slots stay null.
            occupants = new ShPlayer[seats.Length];

            bounds = Util.GetLocalBounds(gameObject);
            // A point 2 units up, just inside the front face of the local bounds: with center.z 1
            // and extents.z 2, z is 1 + 2 - 0.1 = 2.9.
            frontOffset = new Vector3(0, 2, bounds.center.z + bounds.extents.z - 0.1f);
            
            base.Initialize();
        }

        public override ShMountable ActiveMount()
        {
            return this;
        }

        public virtual ShPlayer ActiveController()
        {
            // The controller is whoever sits in seat 0; returns null when there are no seats or
            // seat 0 is empty.
            if (occupants.Length != 0 && occupants[0])
                return occupants[0];
            return null;
        }

        public override void Spawn(Vector3 position, Quaternion rotation, Transform placeT)
        {
            base.Spawn(position, rotation, placeT);
            // Every spawn refills ammo to the maximum.
            ammoCount = ammoMax;
        }

        public bool IsSimulated()
        {
            // The server simulates every mount; a client simulates only the mount its main player
            // is controlling.
            if (manager.isServer)
                return true;

            var controller = ActiveController();

            return controller && controller.clPlayer.isMain;
        }

        public bool CanSpawn(Vector3 position, Quaternion rotation)
        {
            // True when no collider in physicalMask overlaps the bounds box placed at the
            // candidate position and rotation.
            return !Physics.CheckBox(position + bounds.center, bounds.extents, rotation, MaskIndex.physicalMask);
        }

        public virtual float WaypointRangeSqr()
        {
            // This is a squared distance, so a waypoint counts as reached within 3 units.
            return 9;
        }

        public virtual float CameraDistance()
        {
            return 7;
        }

        public void Mounted(ShPlayer occupant, int seat)
        {
            occupants[seat] = occupant;
            
            if (seat == 0)
            {
                if (manager.isClient)
                {
                    if (occupant.clPlayer.isMain)
                        clMountable.RealPhysicsActive(true);
                }
                else
                    svMountable.thrower = occupant;

                ResetInputs();

                // The coroutine runs on the occupant, not on this mountable.
                if (barrelT)
                    occupant.StartCoroutine(MoveTurret());
            }
        }

        /// <summary>
        /// Each fixed update copies the controller's aim onto the turret and barrel, and the loop
        /// ends once seat 0 is empty.
        /// </summary>
        private IEnumerator MoveTurret()
        {
            WaitForFixedUpdate delay = new WaitForFixedUpdate();
            while (true)
            {
                var controller = ActiveController();
                if (!controller)
                    yield break;

                if (turretT)
                {
                    turretT.rotation = controller.GetPositionT().rotation;
                    barrelT.localRotation = controller.GetRotationT().localRotation;
                }
                else
                    barrelT.rotation = controller.GetRotation();

                yield return delay;
            }
        }

        public virtual bool IsAccessible(ShPlayer attempter)
        {
            return true;
        }

        public virtual void ResetInputs()
        {
        }

        public virtual Vector3 GetVelocity()
        {
            return Vector3.zero;
        }

        public virtual void AddForce(Vector3 force)
        {
        }

        public virtual bool IsDead()
        {
            return false;
        }

        [SerializeField]
        protected ThrownEntity[] thrownEntities;

        public int ammoMax = 15;
        [System.NonSerialized]
        public int ammoCount = 0;

        public bool HasWeapons()
        {
            // Mounts with no thrown entities configured have no weapons, and rearming skips them.
            return thrownEntities.Length != 0;
        }

        protected readonly float serverFudge = 0.9f;

        public bool TryMountFire()
        {
            var controller = ActiveController();
            if (controller)
            {
                // && binds tighter than ||, so a mount that is not simulated here fires
                // unconditionally and still decrements ammo. A simulated mount needs the cooldown
                // to have passed and ammo left.
                if (!IsSimulated() || Time.time > nextFire && ammoCount > 0)
                {
                    ammoCount -= 1;
                    if (manager.isServer)
                    {
                        // The server cooldown is shortened: with the default 0.1 s delay it is
                        // 0.09 s, so a client shot timed to its own 0.1 s cooldown still passes.
                        nextFire = Time.time + fireDelay * serverFudge;

                        foreach (var cur in thrownEntities)
                        {
                            var thrown = ShManager.GetEntity<ShThrown>(Util.GetPrefabIndex(cur.thrownName));
                            if (thrown)
                            {
                                var svthrown = manager.svManager.AddNewEntity(thrown, GetPlace(),
                                    cur.startPositionT.position, cur.startPositionT.rotation,
                                    false);
                                if (svthrown)
                                {
                                    svthrown.svThrown.thrower = controller;
                                    controller.svPlayer.thrownItems.Add(svthrown);
                                }
                            }
                        }
                        // Notifies other clients with MountFire, carrying this mount's ID.
                        svMountable.Send(SvSendType.LocalOthers, Channel.Reliable, (byte) SendOpcodes.MountFire,
                            ID);
                    }
                    else
                    {
                        nextFire = Time.time + fireDelay;
                        fireSound.Play();

                        foreach (var cur in thrownEntities)
                            cur.particles.Play(false);

                        if (controller.clPlayer.isMain)
                            manager.clManager.HUD.UpdateMountAmmo();
                    }
                    return true;
                }
            }

            // When a shot is refused on the server, the current ammo count is resent to the
            // controller.
            if (manager.isServer && controller)
            {
                controller.svPlayer.Send(SvSendType.Self, Channel.Reliable,
                    (byte) SendOpcodes.MountAmmo,
                    ammoCount);
            }

            return false;
        }

        public override void CleanUp()
        {
            base.CleanUp();

            if (manager.isServer)
            {
                // Each remaining occupant is dismounted, and non-human occupants also have their
                // AI reset.
                for (int i = 0; i < occupants.Length; i++)
                {
                    var occupant = occupants[i];
                    if (occupant)
                    {
                        occupant.svPlayer.SvDismount();

                        if (!occupant.isHuman)
                            occupant.svPlayer.ResetAI();
                    }
                }
            }
        }
    }
}
