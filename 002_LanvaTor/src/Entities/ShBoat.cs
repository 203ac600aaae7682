/*
 * Boat physics: the waterline is the origin, and steering rotates the motor transform instead of
 * wheels. While isUnderwater is set, a torque rights the hull and thrust is applied at the motor's
 * position.
 */
using UnityEngine;
using LanvaTor.Required;
using LanvaTor.Collections;

namespace LanvaTor.Entities
{
    public class ShBoat : ShTransport
    {
        [SerializeField]
        protected Transform motorT;
        [SerializeField]
        protected float engineFactor;

        protected override Vector3 GetWaterline()
        {
            return GetOrigin();
        }

        protected override void SetSteeringAngle(float angle)
        {
            motorT.localRotation = Quaternion.AngleAxis(-angle, Vector3.up);
        }

        protected override void Move()
        {
            if (isUnderwater)
            {
                Vector3 q = Vector3.Cross(GetPositionT().up, Vector3.up);
                // Torque grows with the cube of the tilt's sine: a 30-degree tilt gives 0.5 × 0.25
                // × 450 = 56.25.
                positionRB.AddTorque(q * q.sqrMagnitude * 450, ForceMode.Acceleration);
            }
            base.Move();
        }

        protected override void MoveControlled(ShPlayer controller)
        {
            base.MoveControlled(controller);
            // base.MoveControlled has just set absoluteInput, so the base call must come first;
            // inputs of 0.05 or less add no thrust.
            if (isUnderwater && absoluteInput > 0.05f)
            {
                positionRB.AddForceAtPosition(
                    motorT.forward * engineFactor * controller.input.x
                    , motorT.position
                    , ForceMode.Acceleration);
            }
        }
    }
}
