/*
 * Fixed-wing forces while controlled: a self-righting torque, plus turning torque and lift that
 * scale with speed up to maxSpeed, and a torque aligning forwardT with the velocity.
 */
using UnityEngine;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Collections;

namespace LanvaTor.Entities
{
    public class ShFixedWing : ShAircraft
    {
        [SerializeField]
        protected float uprightStrength;
        [SerializeField]
        protected float liftStrength;
        [SerializeField]
        protected float turnStrength;
        private const float clamp = 0.15f;

        protected override void MoveControlled(ShPlayer controller)
        {
            base.MoveControlled(controller);
            // Upright
            Vector3 upright = Vector3.Cross(GetPositionT().up, Vector3.up);
            // The cross product's length is the sine of the tilt, so the torque grows with its
            // cube: 30 degrees gives 0.125 × uprightStrength.
            positionRB.AddTorque(upright * upright.sqrMagnitude * uprightStrength, ForceMode.Acceleration);
            // Strength curves
            float strengthCurve = Mathf.Clamp01(GetVelocity().magnitude / maxSpeed);
            // Turn
            positionRB.AddRelativeTorque(
                controller.input * turnStrength * strengthCurve
                , ForceMode.Acceleration);
            // Align with velocity
            Vector3 alignment = Vector3.Cross(positionRB.velocity, forwardT.forward);
            positionRB.AddTorque(-alignment * alignment.sqrMagnitude * forwardStrength, ForceMode.Acceleration);
            // Lift
            float liftCurve = Mathf.Clamp(Vector3.Dot(GetPositionT().up, positionRB.velocity.normalized), -clamp, clamp) / clamp;
            // liftCurve spans -1 to 1 and saturates once the dot of up and velocity direction
            // reaches 0.15. When the plane falls belly-first the dot is negative, so the downward
            // force becomes lift.
            positionRB.AddRelativeForce(
                liftCurve * liftStrength * strengthCurve * Vector3.down
                , ForceMode.Acceleration);
        }
    }
}
