/*
 * Runs transport logic on the server. SvSetTransportOwner changes ownership and lock state and
 * broadcasts the result to nearby players. CheckHazardDamage deals damage, MoveSimple steers AI
 * drivers, and AbandonedVehicle respawns abandoned vehicles. MoveSimple turns the next two path
 * points into throttle and steering for the AI controller. It slows down for sharp upcoming turns
 * and for obstacles, closed intersections or busy junctions found by IsBlocked. Initialize records
 * the starting lock state and sets hazard damage to a tenth of maxStat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Collections;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class SvTransport : SvMovable
    {
        const byte transportStatePacket = (byte)SendOpcodes.TransportState;
        const byte transportOwnerPacket = (byte)SendOpcodes.TransportOwner;
        const byte destroyEffectPacket = (byte)SendOpcodes.DestroyEffect;

        public ShTransport transport;

        private float collisionTime;
        protected float hazardDamage;

        [NonSerialized]
        protected float brakeDistance = 25;
        [NonSerialized]
        public byte initialState;

        public void SvSetTransportOwner(ShPlayer buyer)
        {
            // A null buyer only restores the state recorded at Initialize; the owner and
            // ownedTransports fields are left as they are.
            if (buyer)
            {
                buyer.ownedTransports.Add(transport);
                transport.owner = buyer;

                buyer.svPlayer.Send(SvSendType.Self, Channel.Reliable, transportOwnerPacket, entity.ID);
                // A transport that has just been bought starts locked.
                transport.state = EntityState.Locked;
            }
            else
                transport.state = initialState;

            // Other nearby players receive the new state reliably in both branches.
            Send(SvSendType.LocalOthers, Channel.Reliable, transportStatePacket, entity.ID, transport.state);
        }

        protected override void ActivateParameters()
        {
            if (activateArgs == null)
            {
                activateArgs = new object[10];
            }
            // Slot 9 sits above SvPhysical's slots 4 to 7, so this override sizes the array to 10
            // when it allocates first.
            activateArgs[9] = transport.state;

            base.ActivateParameters();
        }

        public override void Initialize()
        {
            initialState = transport.state;

            // For example, a maxStat of 100 gives 10 damage per hazard tick.
            hazardDamage = movable.maxStat * 0.1f;

            base.Initialize();
        }

        protected void MoveSimple(Vector3 next, Vector3 nextNext)
        {
            float steeringAngle;
            float forwardInput;

            Vector3 transportForward = transport.GetPositionT().forward;
            Vector3 transportNext = next - transport.GetPosition();

            float angle = Vector3.Angle(transportForward, transportNext);
            Vector3 cross = Vector3.Cross(transportForward, transportNext);

            ShPlayer controller = transport.ActiveController();

            // Handle edge cases to reorient if far off track
            if (angle > 80)
            {
                // Targets reverse at the speed limit while steering fully toward the point.
                forwardInput = -transport.GetSpeedLimit();

                // Choose direction to turn based on cross product
                steeringAngle = cross.y > 0 ? transport.maxSteeringAngle : -transport.maxSteeringAngle;
            }
            else
            {
                // Vector3.Angle is unsigned, so the cross product's y supplies the side. A point
                // to the right gives positive y and therefore a negative angle.
                if (cross.y > 0)
                    angle = -angle;

                steeringAngle = Mathf.Clamp(angle, -transport.maxSteeringAngle, transport.maxSteeringAngle);

                // Measured from the front offset point rather than the body origin.
                float distance = Vector3.Distance(next, transport.GetPositionT().TransformPoint(transport.frontOffset));

                // Detect if path in front is clear
                if (!controller.svPlayer.targetEntity && IsBlocked(out RaycastHit raycastHit))
                    forwardInput = ((raycastHit.distance - 5) / brakeDistance) * transport.GetSpeedLimit();
                else
                {
                    if (distance < brakeDistance)
                    {
                        // Slows down by how sharply the path turns after next and how close next
                        // is. Ten units away with a multiplier of 0.5 gives 1 - 0.6 * 0.5 = 0.7 of
                        // the limit. The multiplier is capped at 0.95.
                        float angleMultiplier = Vector3.Angle(nextNext - next, transport.GetPositionT().forward) / transport.maxSteeringAngle;
                        angleMultiplier = Mathf.Clamp(angleMultiplier, 0, .95f);

                        forwardInput = (1 - ((brakeDistance - distance) / brakeDistance) * angleMultiplier) * transport.GetSpeedLimit();
                    }
                    else
                        forwardInput = transport.GetSpeedLimit();
                }
            }

            // Throttle is half the speed error, clamped to plus or minus 1. Steering doubles the
            // normalized angle, so half the maximum angle already gives full input.
            controller.TrySetInput(
                Mathf.Clamp(.5f * (forwardInput - transport.forwardVelocity), -1, 1),
                0,
                Mathf.Clamp((2 * steeringAngle / (transport.maxSteeringAngle)), -1, 1));
        }

        protected bool IsBlocked(out RaycastHit raycastHit)
        {
            Transform entityT = transport.GetPositionT();
            // Casts along the controller's facing, not the body's, out to brakeDistance.
            if (Physics.Raycast(entityT.TransformPoint(transport.frontOffset), transport.ActiveController().GetRotationT().forward, out raycastHit, brakeDistance, MaskIndex.entityJunctionMask))
            {
                if (raycastHit.transform.CompareTag(ObjectTag.interSectionTag))
                {
                    // aligned is true when the vehicle faces mostly along the world X axis. Any
                    // intersection color other than 2 for that axis counts as blocked.
                    bool aligned = Mathf.Abs(Vector3.Dot(entityT.forward, Vector3.forward)) < .5f;

                    return SceneManager.Instance.GetIntersectionColor(aligned) != 2;
                }

                if (raycastHit.transform.CompareTag(ObjectTag.junctionTag))
                {
                    // A junction blocks only when the vehicle faces at least 120 degrees against
                    // its forward and the manager reports traffic there.
                    return Vector3.Dot(entityT.forward, raycastHit.transform.forward) <= -0.5f && transport.manager.HasTraffic(raycastHit.transform);
                }

                if (raycastHit.collider.GetComponent<ShTransport>() is ShTransport transportHit)
                {
                    if (transportHit.ActiveController())
                        return true;

                    // A transport in the way with no controller is respawned instead of counting
                    // as a block, and the method falls through to false.
                    transportHit.svTransport.Respawn();
                }
                else
                    return true;
            }

            return false;
        }

        public IEnumerator CheckHazardDamage()
        {
            WaitForSeconds delay = new WaitForSeconds(2);

            yield return delay;
            // After a 2 s wait, checks every 2 s until the vehicle is dead. It deals damage if a
            // contact happened in the last 0.1 s while the up axis is tilted past about 72
            // degrees, or if the transport is underwater and is not an ShBoat.
            while (!movable.IsDead())
            {
                if ((Time.time - collisionTime < .1f && movable.GetPositionT().up.y < 0.3f) || 
                    (movable.isUnderwater && !(transport is ShBoat)))
                {
                    Damage(DamageIndex.Null, hazardDamage, null, null);
                }

                yield return delay;
            }
        }

        protected void OnCollisionStay(Collision collision)
        {
            if (!ShManager.gameStarted) return;

            // Only the latest contact time is kept; CheckHazardDamage compares it with the current
            // time.
            collisionTime = Time.time;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            StartCoroutine(AbandonedVehicle());
        }

        public override void PreRespawn()
        {
            // Tells other nearby players to show the destroy effect and deals explosion damage. It
            // then places a fire on the ground if a ray from one unit above finds ground within 10
            // units.
            Send(SvSendType.LocalOthers, Channel.Reliable, destroyEffectPacket, transport.ID);
            ExplosionDamage(20, 1500, null);
            if (Physics.Raycast(transport.GetPosition() + Vector3.up, Vector3.down, out RaycastHit hit, 10, MaskIndex.defaultMask))
                svManager.AddNewEntity(svManager.firePrefab, transport.GetPlace(), hit.point, Quaternion.identity, false);
        }

        bool IsAbandoned()
        {
            // Locked vehicles never count as abandoned, so the abandonment timer never respawns
            // them.
            return !transport.ActiveController() && !(transport.state == EntityState.Locked);
        }

        public override void Despawn()
        {
            ShPlayer driver = transport.ActiveController();
            // An AI driver is respawned along with the vehicle, while a human driver is left
            // alone.
            if (driver && !driver.isHuman)
                driver.svPlayer.Respawn();

            base.Despawn();
        }

        IEnumerator AbandonedVehicle()
        {
            bool timeStarted = false;
            float respawnTime = 0;

            WaitForSeconds delay = new WaitForSeconds(3);
            while (true)
            {
                yield return delay;
                // Checked every 3 s. The first abandoned check starts a 240 s timer, and any check
                // that finds the vehicle in use cancels it. After the timer expires, the vehicle
                // respawns only if it is more than 20 units from its original position.
                if (!timeStarted)
                {
                    if (IsAbandoned())
                    {
                        timeStarted = true;
                        respawnTime = Time.time + 240;
                    }
                }
                else if (!IsAbandoned())
                    timeStarted = false;
                else if (Time.time > respawnTime && transport.DistanceSqr(transport.originalPosition) > 20f * 20f)
                    Respawn();
            }
        }
    }
}
