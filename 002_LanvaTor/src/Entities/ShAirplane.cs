/*
 * Adds engine thrust to fixed-wing flight while controlled: Positive mode pushes forward at
 * thrustStrength, Negative mode pushes backward at half of that, and other modes add none.
 */
using UnityEngine;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Collections;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class ShAirplane : ShFixedWing
    {
        [SerializeField]
        protected GameObject wheelsParent;
        [SerializeField]
        protected float thrustStrength;

        protected override void Move()
        {
            wheelsParent.SetActive(GetPosition().y < 25); // Can't land if too high (crash if high speed & low framerate)
            base.Move();
        }

        protected override void MoveControlled(ShPlayer controller)
        {
            base.MoveControlled(controller);
            float thrust;
            if (controller.mode == MoveMode.Positive)
            {
                thrust = thrustStrength;
            }
            else if (controller.mode == MoveMode.Negative)
            {
                thrust = thrustStrength * -0.5f;
            }
            else
            {
                thrust = 0;
            }
            // Acceleration mode ignores mass, so thrustStrength acts directly as an acceleration
            // along the plane's local forward axis, e.g. 10 gives 10 units/s² and Negative gives
            // -5.
            positionRB.AddRelativeForce(
                thrust * Vector3.forward
                , ForceMode.Acceleration);
        }
    }
}
