/*
 * Turns player input into wheel torque for wheeled transports. Initialize spreads the rigidbody
 * mass evenly over the wheels to size engine and brake strength, so it must run before any torque
 * is set. MoveControlled has three cases. It brakes when the throttle opposes the current motion.
 * It drives with torque that shrinks as wheel speed nears the limit. Otherwise it coasts with a
 * brake that grows with speed. It then applies the friction curves for the surface under each
 * wheel.
 */
using System;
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
    public class ShWheeled : ShTransport
    {
        [SerializeField]
        protected float engineFactor = 1;

        [SerializeField]
        protected float brakeFactor = 1;

        [NonSerialized]
        public float nextBoostTime;

        protected float engineStrength;
        protected float brakeStrength;

        protected virtual void Start()
        {
            // Halves the center of mass height, which lowers the body's balance point.
            positionRB.centerOfMass = new Vector3(positionRB.centerOfMass.x, positionRB.centerOfMass.y * 0.5f, positionRB.centerOfMass.z);
        }

        protected bool Grounded()
        {
            // True as soon as any wheel touches the ground, and false when there are no wheels.
            bool grounded = false;
            foreach(WheelCollider wheel in wheels)
            {
                if(wheel.isGrounded)
                {
                    grounded = true;
                    break;
                }
            }
            return grounded;
        }

        public override void Initialize()
        {
            // With no wheels the strengths stay at zero. For example, 1200 kg on 4 wheels with
            // engineFactor 1 gives an engine strength of 300.
            if(wheels.Length != 0)
            {
                float carrying = positionRB.mass / wheels.Length;
                engineStrength = engineFactor * carrying;
                brakeStrength = brakeFactor * carrying;
            }
            base.Initialize();
        }

        protected void SetMotorBrake(float motor, float brake)
        {
            foreach (WheelCollider wheel in wheels)
            {
                wheel.motorTorque = motor;
                wheel.brakeTorque = brake;
            }
        }

        public override void ResetInputs()
        {
            base.ResetInputs();
            if (ActiveController())
            {
                SetMotorBrake(0, 0);
            }
            else
            {
                SetMotorBrake(0, 0.5f * brakeStrength);//stop gradually unless parked
            }
        }

        protected override void MoveControlled(ShPlayer controller)
        {
            base.MoveControlled(controller);

            if (absoluteInput > 0.05f)
            {
                // When moving faster than 0.1 with the throttle pointed the other way, brakes in
                // proportion to the input instead of applying reverse torque.
                if (Mathf.Abs(forwardVelocity) > 0.1f && Mathf.Sign(forwardVelocity) != Mathf.Sign(controller.input.x))
                {
                    SetMotorBrake(0, absoluteInput * brakeStrength);
                }
                else
                {
                    foreach (WheelCollider wheel in wheels)
                    {
                        // Torque falls linearly with the wheel's surface speed, 2 pi r rpm / 60,
                        // relative to limit. For example, radius 0.4 at 238.7 rpm is 10 units/s,
                        // so with limit 20 the torque is halved. The torque reaches zero at the
                        // limit.
                        wheel.motorTorque = controller.input.x * engineStrength * (1 - 2 * Mathf.PI * wheel.radius * wheel.rpm / 60 / limit);
                        wheel.brakeTorque = 0;
                    }
                }
            }
            else
            {
                // Uses a factor of (speed/limit) squared, so at half the limit the brake is 0.5 *
                // brakeStrength * 0.25.
                SetMotorBrake(0, 0.5f * brakeStrength * Mathf.Pow(forwardVelocity / limit, 2)); //stop gradually unless parked
            }

            foreach (WheelCollider wheel in wheels)
            {
                if (wheel.GetGroundHit(out WheelHit hit))
                {
                    // Friction curves stay as they are on surface tags that have no entry.
                    if(manager.forwardFriction.TryGetValue(hit.collider.tag, out WheelFrictionCurve forward))
                    {
                        wheel.forwardFriction = forward;
                    }
                    if (manager.sidewaysFriction.TryGetValue(hit.collider.tag, out WheelFrictionCurve sideways))
                    {
                        wheel.sidewaysFriction = sideways;
                    }
                }
            }
        }
    }
}
