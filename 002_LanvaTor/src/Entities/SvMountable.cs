/*
 * Server side of mountables. It moves occupants along when the mount is reparented, slowly rearms
 * armed world mounts, packs rider IDs into activation data, and steers an AI controller along nav
 * or waypoint paths through MoveTo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using LanvaTor.Prefabs;
using LanvaTor.Managers;
using LanvaTor.Collections;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Utility.AI;

namespace LanvaTor.Entities
{
    public class SvMountable : SvEntity
    {
        public ShMountable mountable;

        public ShItem mountLicense;

        [System.NonSerialized]
        public ShPlayer thrower;

        public virtual void SvSetParent(Transform parent)
        {
            // Nothing happens when the parent is unchanged; otherwise each occupant is reparented
            // as well.
            if (mountable.GetParent() != parent)
            {
                mountable.SetParent(parent);

                foreach (var occupant in mountable.occupants)
                    if (occupant)
                        occupant.svPlayer.SvSetParent(parent);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Only armed world entities that are not transports rearm over time.
            if (mountable.isWorldEntity && mountable.HasWeapons() && !(mountable is ShTransport))
                StartCoroutine(RearmCoroutine());
        }

        public void Rearm(float amount)
        {
            if ((mountable.ammoCount < mountable.ammoMax) && (mountable.HasWeapons()))
            {
                // Adds a fraction of the maximum, rounded up, then caps it: with ammoMax 15 and
                // amount 0.1 it adds ceil(1.5) = 2, so 14 becomes 16 and is capped to 15.
                mountable.ammoCount += Mathf.CeilToInt(mountable.ammoMax * amount);
                mountable.ammoCount = Mathf.Min(mountable.ammoCount, mountable.ammoMax);

                var driver = mountable.ActiveController();
                if (driver)
                {
                    driver.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte) SendOpcodes.MountAmmo,
                        mountable.ammoCount);
                }
            }
        }

        private IEnumerator RearmCoroutine()
        {
            WaitForSeconds delay = new WaitForSeconds(3);
            while (true)
            {
                // Every 3 seconds the mount regains 10% of the maximum.
                yield return delay;
                Rearm(0.1f);
            }
        }


        public virtual int GetNavMask => Physics.AllLayers;

        protected override void ActivateParameters()
        {
            // Four slots are allocated only when no array was passed in; slot 3 holds the riders.
            if (activateArgs == null)
                activateArgs = new object[4];
            activateArgs[3] = SerializeRiders();
            base.ActivateParameters();
        }

        protected byte[] SerializeRiders()
        {
            // One Sizes.ID-wide block per seat in seat order, with 0 for an empty seat: two seats
            // with only seat 1 filled give a zero ID followed by that rider's ID.
            var bytes = new byte[mountable.seats.Length * Sizes.ID];
            int bIndex = 0;
            for (int i = 0; i < mountable.occupants.Length; i++)
            {
                var occupant = mountable.occupants[i];
                MyConverter.GetBytes(occupant ? occupant.ID : 0).CopyTo(bytes, bIndex);
                bIndex += Sizes.ID;
            }
            return bytes;
        }

        protected virtual void MoveTo(Vector3 next, Vector3 nextNext)
        {
            // Assumes seat 0 is occupied; the base version only turns the controller toward next
            // and ignores nextNext.
            var controller = mountable.ActiveController().svPlayer;
            controller.LookAt(next - entity.GetPosition());
        }

        public bool MoveNavPath()
        {
            var controller = mountable.ActiveController().svPlayer;
            int c = controller.navPath.GetCornersNonAlloc(controller.corners);
            // False once every corner of the path has been consumed.
            if (controller.cornerIndex >= c)
                return false;

            var nextPos = controller.corners[controller.cornerIndex];

            // Within waypoint range the corner counts as reached, and the next one is targeted on
            // a later call.
            if (entity.DistanceSqr(nextPos) > mountable.WaypointRangeSqr())
            {
                // The look-ahead corner is clamped to the last one: with 4 corners and cornerIndex
                // 3, it is corner 3 again.
                int nindex = Mathf.Min(controller.cornerIndex + 1, c - 1);
                MoveTo(nextPos, controller.corners[nindex]);
            }
            else
                controller.cornerIndex++;
            return true;
        }

        public void MoveWaypointPath()
        {
            var controller = mountable.ActiveController().svPlayer;
            // Same reach test for waypoints: steer while farther than the range, otherwise advance
            // to the next waypoint.
            if (entity.DistanceSqr(controller.nextWaypoint.Position()) > mountable.WaypointRangeSqr())
                MoveTo(controller.nextWaypoint.Position(), controller.nextNextWaypoint.Position());
            else
                controller.GetNextWaypoint();
        }

        public List<Waypoint> GetWaypointList()
        {
            return entity.GetPlace().waypoints[(int) WaypointProperty];
        }

        public WaypointGroup GetWaypointGroup()
        {
            return svManager.worldWaypoints[(int) WaypointProperty];
        }
    }
}
