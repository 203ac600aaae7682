/*
 * Adds skid steering for tracked vehicles. After the base wheel handling, any steering input on
 * the ground applies yaw torque. That torque pulls the body's yaw rate toward plus or minus
 * rotateLimit, scaled by the input's strength and rotateStrength.
 */
using UnityEngine;
using UnityEngine.Audio;
using LanvaTor.Required;
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ShTracked : ShWheeled
    {
        [SerializeField]
        protected float rotateStrength;
        [SerializeField]
        protected float rotateLimit;

        protected override void MoveControlled(ShPlayer controller)
        {
            base.MoveControlled(controller);

            if (controller.input.z != 0 && Grounded())
            {
                float rotateTarget;
                float rotateFactor;

                // Negative steering targets +rotateLimit and positive steering targets
                // -rotateLimit; rotateFactor is always the input's magnitude.
                if(controller.input.z < 0)
                {
                    rotateTarget = rotateLimit;
                    rotateFactor = -controller.input.z;
                }
                else
                {
                    rotateTarget = -rotateLimit;
                    rotateFactor = controller.input.z;
                }

                if(absoluteInput == 0 && Mathf.Abs(forwardVelocity) < 0.1f)
                {
                    // When there is no throttle and the vehicle is nearly stopped, a small motor
                    // torque with no brake is set so it can turn in place.
                    SetMotorBrake(0.1f * engineStrength, 0);
                }

                float difference = GetPositionT().InverseTransformVector(positionRB.angularVelocity).y;

                // Torque is proportional to the yaw-rate error. For example, factor 0.5, strength
                // 4, target -1 and current -0.4 give 0.5 * 4 * -0.6 = -1.2.
                positionRB.AddRelativeTorque(0, rotateFactor * rotateStrength * (rotateTarget - difference), 0, ForceMode.Acceleration);
            }
        }
    }
}
