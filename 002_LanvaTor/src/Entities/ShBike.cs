/*
 * Keeps a bike upright and leaning into turns through rigidbody torque. On the ground, it steers
 * the roll toward a lean angle computed from speed and yaw rate. In the air, player input becomes
 * torque directly. The kickstand collider is enabled only while nobody controls the bike.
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
    public class ShBike : ShSteerable
    {
        [SerializeField]
        protected float leanForce;

        [SerializeField]
        protected float airControl;

        [SerializeField]
        protected Collider kickStand;

        protected override void Start()
        {
            base.Start();

            // Runs after base.Start, so it replaces the base halving of the center of mass and
            // puts the center at the body origin.
            positionRB.centerOfMass = Vector3.zero;
        }

        protected override void MoveControlled(ShPlayer controller)
        {
            if (Grounded())
            {
                float inner;
                Transform entityT = GetPositionT();
                // Below 0.1 rad/s of yaw the target lean is zero, which also avoids dividing by a
                // near-zero rate below.
                if (Mathf.Abs(positionRB.angularVelocity.y) < .1f)
                    inner = 0;
                else
                {
                    float radius = forwardVelocity / entityT.InverseTransformVector(positionRB.angularVelocity).y;
                    float outer = entityT.InverseTransformVector(positionRB.angularVelocity).x * forwardVelocity;
                    // Lean comes from atan2 of speed squared against gravity plus roll rate times
                    // speed, multiplied by the turn radius. Results past 90 degrees are shifted by
                    // minus pi.
                    float angle = Mathf.Atan2(forwardVelocity * forwardVelocity, (outer + Physics.gravity.y) * radius);
                    if (angle > Math.PI / 2f)
                        angle -= (float)Math.PI;
                    // Capped at plus or minus 45 degrees and then scaled by 0.75, so the target
                    // never exceeds about 0.59 rad.
                    inner = Mathf.Clamp(angle, -Mathf.PI / 4, Mathf.PI / 4) * .75f;
                }
                // The current roll is taken from the height of the right axis, with its sign set
                // by whether the bike is upright.
                float dif = Mathf.Asin(entityT.right.y) * entityT.up.y;
                positionRB.AddRelativeTorque(0, 0, leanForce * (inner - dif), ForceMode.VelocityChange);
            }
            else
            {
                positionRB.AddRelativeTorque(controller.input * airControl, ForceMode.Acceleration);
            }

            base.MoveControlled(controller);
        }

        public override void ResetInputs()
        {
            base.ResetInputs();
            kickStand.enabled = !ActiveController();
        }
    }
}
