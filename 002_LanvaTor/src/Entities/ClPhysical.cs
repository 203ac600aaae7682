/*
 * Moves a client-side copy of a networked physical body toward the latest reported pose by setting
 * velocities instead of positions. Activation reads pose and velocities, seeds both stored states
 * and starts a watchdog coroutine. Each state update shifts the previous state into lastState and
 * recomputes both velocities, while collisions play an impact sound scaled by speed.
 */
using UnityEngine;
using System.Collections;
using LanvaTor.Utility.Networking;
using LanvaTor.Client;
using LanvaTor.Managers;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class ClPhysical : ClDestroyable
    {
        [SerializeField] protected ShPhysical physical;

        [System.NonSerialized] public NetState latestState;
        [System.NonSerialized] public NetState lastState;

        [SerializeField] protected AudioClip[] collisionClips;
        [SerializeField] protected AudioSource collisionSource;

        public override void Initialize()
        {
            base.Initialize();

            physical.positionRB.interpolation = RigidbodyInterpolation.Interpolate;

            RealPhysicsActive(false);
        }

        public override void RealPhysicsActive(bool setting)
        {
            if(setting)
            {
                physical.UpdatePhysics();
            }
            else
            {
                // With real physics off, drag is zeroed so the velocities set from network states
                // are not slowed before the next state arrives.
                physical.positionRB.drag = 0;
                physical.positionRB.angularDrag = 0;
            }
        }

        protected void PositionVelocity()
        {
            // The velocity closes the gap in one send interval: 2 units off with sendRate 10 gives
            // 20 units/s, reaching the target after 0.1 s.
            physical.SetVelocity((latestState.position - physical.GetPosition()) * physical.sendRate);
        }

        protected void RotationVelocity()
        {
            Quaternion difference = latestState.rotation * Quaternion.Inverse(physical.GetRotation());

            if (difference != Util.badRotation) // Don't set velocity if quaternion will break
            {
                difference.ToAngleAxis(out float angle, out Vector3 axis);

                // ToAngleAxis gives 0 to 360 degrees and DeltaAngle folds that into -180 to 180,
                // so 350 becomes -10 and the body turns the short way.
                angle = Mathf.DeltaAngle(0, angle); // Make sure the angle is shortest way from start

                // Convert from Angle-Axis to world space radian velocity
                physical.SetAngularVelocity(axis * angle * Mathf.Deg2Rad * physical.sendRate);
            }
        }

        protected virtual void SetVelocities()
        {
            PositionVelocity();
            RotationVelocity();
        }

        public void UpdateLatestState(Vector3 position, Quaternion rotation)
        {
            // The old latest state is copied before it is overwritten, so lastState holds the
            // previous update.
            lastState.Set(latestState);

            latestState.Set(position, rotation, physical.GetStanceIndex());

            SetVelocities();
        }

        IEnumerator Resetter()
        {
            var delay = new WaitForSeconds(5f);
            while (true)
            {
                yield return delay;
                // Checked every 5 seconds; a body not controlled by the local player snaps to the
                // latest state once it is older than four send intervals, such as 0.4 s at
                // sendRate 10.
                if (physical.ActiveController() != clManager.myPlayer && SceneManager.Instance.time - latestState.timestamp > 4f / physical.sendRate)
                {
                    physical.SetTransform(latestState.position, latestState.rotation, true);
                }
            }
        }

        public override void ClActivateEntity(MyReader reader)
        {
            base.ClActivateEntity(reader);

            ResetTransformAndStates(reader.ReadVector3(), reader.ReadQuaternion());

            physical.SetVelocity(reader.ReadVector3());
            physical.SetAngularVelocity(reader.ReadVector3());

            StartCoroutine(Resetter());
        }

        protected void OnCollisionEnter(Collision collision)
        {
            if (!ShManager.gameStarted || !collisionSource || collisionClips.Length == 0)
            {
                return;
            }

            float dotProduct = Vector3.Dot(collision.relativeVelocity, collision.GetContact(0).normal);

            if (dotProduct <= entity.manager.collisionDamageMinimum)
            {
                return;
            }

            // Only impact speed beyond the minimum counts: a relative speed of 15 along the
            // contact normal with minimum 5 gives volume 1.
            dotProduct -= entity.manager.collisionDamageMinimum;
            collisionSource.clip = Util.GetRandom(collisionClips);
            collisionSource.volume = (dotProduct) * 0.1f;
            collisionSource.Play();
        }

        public override void ResetTransformAndStates(Vector3 position, Quaternion rotation)
        {
            base.ResetTransformAndStates(position, rotation);
            latestState.Set(position, rotation, physical.GetStanceIndex());
            lastState.Set(latestState);
        }
    }
}
