/*
 * Wraps the entity's rigidbody: the force, velocity and transform helpers all act on positionRB.
 * Each FixedUpdate calls Move, which resets bodies that fall far down on the server and handles
 * water. Initialize saves the rigidbody's drag values, and UpdatePhysics restores them on leaving
 * water. On entering water, UpdatePhysics swaps in waterDrag for both drags. The saved drags stay
 * at zero until Initialize runs, so it must come before UpdatePhysics.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using LanvaTor.API;
using LanvaTor.Utility.Networking;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Collections;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class ShPhysical : ShDestroyable
    {
        public ClPhysical clPhysical;
        public SvPhysical svPhysical;

        public Rigidbody positionRB;
        [NonSerialized]
        public float originalDrag;
        [NonSerialized]
        public float originalAngularDrag;

        [SerializeField]
        protected float waterDrag = 2f;

        [NonSerialized]
        public bool isUnderwater;
        /// <summary>
        /// Updates per second. SvPhysical waits 1/sendRate seconds between state sends, so 8 gives
        /// 0.125 s.
        /// </summary>
        [NonSerialized]
        public float sendRate = 8;

        protected virtual void FixedUpdate()
        {
            Move();
        }

        public override void AddForce(Vector3 force)
        {
            positionRB.AddForce(force, ForceMode.Impulse);
        }

        public override Vector3 GetVelocity()
        {
            return positionRB.velocity;
        }

        public void SetVelocity(Vector3 velocity)
        {
            positionRB.velocity = velocity;
        }

        public void SetAngularVelocity(Vector3 velocity)
        {
            positionRB.angularVelocity = velocity;
        }

        protected override Vector3 GetWaterline()
        {
            return positionRB.worldCenterOfMass;
        }
       
        public virtual void UpdatePhysics()
        {
            // Drag is switched only for simulated bodies, while Move keeps tracking the
            // isUnderwater flag regardless.
            if (IsSimulated())
            {
                if (isUnderwater)
                {
                    positionRB.drag = waterDrag;
                    positionRB.angularDrag = waterDrag;
                }
                else
                {
                    positionRB.drag = originalDrag;
                    positionRB.angularDrag = originalAngularDrag;
                }
            }
        }

        protected virtual void Move()
        {
            if (manager.isServer && GetPositionT().localPosition.y < -100)
                svPhysical.ResetOriginal();

            // The flag flips only when the water test changes, so UpdatePhysics runs once per
            // entry or exit rather than every step.
            if(isUnderwater != IsUnderwater())
            {
                isUnderwater = !isUnderwater;

                UpdatePhysics();
            }    

            if (isUnderwater)
            {
                Vector3 waterline = GetWaterline();
                // The acceleration is gravity scaled by the signed depth of the waterline. Three
                // units below the surface gives Physics.gravity * -3, about 29.4 upward with
                // default gravity. If the waterline is above the level while the body is still
                // flagged underwater, the force points down.
                positionRB.AddForce(Physics.gravity * (waterline.y - OceanJob.WaterLevel(waterline.x, waterline.z)), ForceMode.Acceleration);
            }
        }

        public override void Initialize()
        {
            // Initialize turns on physics simulation for the body.
            positionRB.isKinematic = false;

            // If the collision detection mode is continuous speculative, change it to continuous dynamic
            if (positionRB.collisionDetectionMode == CollisionDetectionMode.ContinuousSpeculative)
                positionRB.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            // Saved so UpdatePhysics can put these drags back when the body leaves water.
            originalDrag = positionRB.drag;
            originalAngularDrag = positionRB.angularDrag;

            base.Initialize();
        }

        public virtual StanceIndex GetStanceIndex()
        {
            return StanceIndex.Stand;
        }

        public override void Reset(Vector3 position, Quaternion rotation, Transform placeT)
        {
            base.Reset(position, rotation, placeT);

            // A hard push clears the server's buffered states, so history from before the reset is
            // discarded.
            if (manager.isServer)
                svPhysical.PushStateUpdate(true);
        }

        public override void SetTransform(Vector3 position, Quaternion rotation, bool zeroVelocity)
        {
            // Clearing both velocities first stops the body from carrying momentum into the new
            // transform.
            if (zeroVelocity)
            {
                SetVelocity(Vector3.zero);
                SetAngularVelocity(Vector3.zero);
            }

            base.SetTransform(position, rotation, zeroVelocity);
        }

        public virtual void SmoothTransform(Vector3 position, Quaternion rotation)
        {
            positionRB.MovePosition(position);
            positionRB.MoveRotation(rotation);
        }
    }
}
