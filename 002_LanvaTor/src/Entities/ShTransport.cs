/*
 * Vehicle physics and ownership: each FixedUpdate records speed along local z, then Move passes
 * control input to MoveControlled, which sets the limit for the driving direction and steers the
 * first steeringCount wheels. On the server, Initialize stores the map-given state, and each Spawn
 * starts hazard checks and clears ownership when an unowned vehicle's state differs from it.
 * Destroy and DestroyExtras unlink the owner and remove the client's engine and light objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Server;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Collections;

namespace LanvaTor.Entities
{
    public class ShTransport : ShMovable
    {
        public ClTransport clTransport;
        public SvTransport svTransport;
        public byte state;
        [SerializeField]
        protected int steeringCount = 2;
        public float maxSteeringAngle = 45, minSteeringAngle = 20;
        [System.NonSerialized]
        public ShPlayer owner;
        public WheelCollider[] wheels;
        protected float limit;
        [System.NonSerialized]
        public float forwardVelocity;
        protected float absoluteInput;

        public override Utility.Parameters.Parameters Parameters => new Utility.Parameters.TransportParameters(this);

        /// <summary>
        /// forwardVelocity is refreshed before Move so steering in MoveControlled uses this step's
        /// speed.
        /// </summary>
        protected override void FixedUpdate()
        {
            forwardVelocity = GetPositionT().InverseTransformDirection(positionRB.velocity).z;
            Move();
        }

        public override bool IsAccessible(ShPlayer attempter)
        {
            return state == EntityState.Unlocked || owner == attempter;
            //                   e.g. not hijackable ^
        }

        public override void Initialize()
        {
            // The first Spawn (in base.Initialize) compares the state the map gave with this.
            if (manager.isServer)
            {
                svTransport.initialState = state;
            }
            base.Initialize();
        }

        public override void Spawn(Vector3 position, Quaternion rotation, Transform placeT)
        {
            base.Spawn(position, rotation, placeT);
            if (manager.isServer)
            {
                StartCoroutine(svTransport.CheckHazardDamage());
                // Only an unowned vehicle whose state differs from the map's initial state is
                // reset through SvSetTransportOwner(null).
                if (this.owner == null && this.state != svTransport.initialState)
                {
                    svTransport.SvSetTransportOwner(null);
                }
            }
        }

        /// <summary>
        /// The owner's ownedTransports list is cleaned before base destruction so it does not keep
        /// this vehicle.
        /// </summary>
        public override void Destroy()
        {
            if (owner)
            {
                owner.ownedTransports.Remove(this);
            }
            base.Destroy();
        }

        /// <summary>
        /// The first steeringCount entries of wheels are the steered ones, so wheels must hold at
        /// least that many.
        /// </summary>
        protected virtual void SetSteeringAngle(float angle)
        {
            for (int i = 0; i < steeringCount; i++)
            {
                wheels[i].steerAngle = angle;
            }
        }

        public override void ResetInputs()
        {
            SetSteeringAngle(0);
        }

        /// <summary>
        /// Example: maxSpeed 20 with the controller in Negative mode and slowInput 0.5 gives 10;
        /// without a controller the result is maxSpeed.
        /// </summary>
        public override float GetSpeedLimit()
        {
            float value = maxSpeed;
            ShPlayer controller = ActiveController();
            if (controller)
            {
                if (controller.mode == MoveMode.Negative)
                {
                    value *= controller.slowInput;
                }
                else if (controller.mode == MoveMode.Positive)
                {
                    value *= controller.fastInput;
                }
            }
            return value;
        }

        public override void Reset(Vector3 position, Quaternion rotation, Transform placeT)
        {
            base.Reset(position, rotation, placeT);
            if (manager.isServer)
            {
                svTransport.thrower = null;
            }
        }

        /// <summary>
        /// Reversing input sets the limit to minus half of maxSpeed (maxSpeed 20 gives -10);
        /// absoluteInput keeps the input's magnitude for subclasses such as ShBoat.
        /// </summary>
        protected override void MoveControlled(ShPlayer controller)
        {
            if (controller.input.x < 0)
            {
                absoluteInput = -controller.input.x;
                limit = maxSpeed * -0.5f;
            }
            else
            {
                absoluteInput = controller.input.x;
                limit = maxSpeed;
            }
            if (controller.mode == MoveMode.Negative)
            {
                limit *= controller.slowInput;
            }
            else if (controller.mode == MoveMode.Positive)
            {
                limit *= controller.fastInput;
            }
            // Steering narrows with speed: with angles 45 and 20, moving at half the limit gives
            // 32.5 degrees, scaled by -input.z. Lerp clamps its fraction, so moving against the
            // input direction keeps the full 45.
            SetSteeringAngle(Mathf.Lerp(maxSteeringAngle, minSteeringAngle, forwardVelocity / limit) * -controller.input.z);
        }

        public override void DestroyExtras()
        {
            if (clTransport.lightsObject)
            {
                Destroy(clTransport.lightsObject);
                clTransport.lightsObject = null;
            }
            // Destroying engineTransform's object also removes the smoke and fire effects
            // ClTransport parented under it.
            Destroy(clTransport.engineTransform.gameObject);
            clTransport.engineTransform = null;
            base.DestroyExtras();
        }

        /// <summary>
        /// Example: frontOffset.z 2 and maxSpeed 20 give a squared range of (2 + 2)^2 = 16, which
        /// grows with top speed.
        /// </summary>
        public override float WaypointRangeSqr()
        {
            return Mathf.Pow(frontOffset.z + maxSpeed * 0.1f, 2);
        }

        /// <summary>
        /// Example: a 2 × 1.5 × 4 bounds box gives 4.
        /// </summary>
        public override float CameraDistance()
        {
            return Mathf.Max(new float[] { bounds.size.x, bounds.size.y, bounds.size.z });
        }
    }
}
