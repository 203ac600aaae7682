/*
 * Helicopter flight while controlled: collective lift along local up, cyclic torque from the input
 * vector, and a torque swinging the nose toward the direction of travel in the rotor plane.
 */
using UnityEngine;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Collections;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class ShHelo : ShAircraft
    {
        public BoxCollider rotorCollider;
        float collectiveStrength;
        [SerializeField]
        protected float cyclicStrength;

        /// <summary>
        /// Example: with gravity y of -9.81 the collective is 8.81, so in modes other than Positive
        /// and Negative the helicopter sinks at about 1 unit/s².
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // The script assumes that this uniform acceleration downward
            // (provided by game default gravity) is constantly applied.
            collectiveStrength = -Physics.gravity.y - 1f;
        }

        protected override void MoveControlled(ShPlayer controller)
        {
            base.MoveControlled(controller);
            float collective = collectiveStrength;
            if (controller.mode == MoveMode.Negative)
            {
                // Negative mode scales lift by slowInput, and Positive mode scales it by
                // fastInput.
                collective *= controller.slowInput;
            }
            else if (controller.mode == MoveMode.Positive)
            {
                collective *= controller.fastInput;
            }
            positionRB.AddRelativeForce(
                collective * Vector3.up
                , ForceMode.Acceleration);
            positionRB.AddRelativeTorque(
                controller.input * cyclicStrength
                , ForceMode.Acceleration);
            // The cross of forward with the planar velocity turns the nose toward travel; scaling
            // by its squared length keeps the torque weak at low speed.
            Vector3 planar = Vector3.ProjectOnPlane(positionRB.velocity, GetPositionT().up);
            Vector3 uprightForce = Vector3.Cross(GetPositionT().forward, planar);
            positionRB.AddTorque(
                uprightForce * uprightForce.sqrMagnitude * forwardStrength
                , ForceMode.Acceleration);
        }
    }
}
