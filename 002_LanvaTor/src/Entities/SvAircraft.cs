/*
 * Steers an AI-flown aircraft toward its next waypoint after base MoveTo, climbing in Positive
 * mode and descending in Negative mode. Desired pitch and yaw to the waypoint are measured in
 * forwardT's frame and clamped to 0.2 radians. The current pitch and bank of forwardT against the
 * horizon are subtracted from them, and the differences, clamped to [-1, 1], become the
 * controller's inputs.
 */
using UnityEngine;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Server;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class SvAircraft : SvTransport
    {
        public ShAircraft aircraft;
        private readonly float radianLimit = 0.2f;

        protected override void MoveTo(Vector3 next, Vector3 nextNext)
        {
            base.MoveTo(next, nextNext);
            ShPlayer controller = movable.ActiveController();
            if (next.y > transport.GetPosition().y)
            {
                controller.svPlayer.SvUpdateMode(MoveMode.Positive);
            }
            else
            {
                controller.svPlayer.SvUpdateMode(MoveMode.Negative);
            }

            Vector3 relative = aircraft.forwardT.InverseTransformPoint(next);
            float pitchAtan = -Mathf.Atan2(relative.y, relative.z);
            float yawAtan = -Mathf.Atan2(relative.x, relative.z);
            // Example: a waypoint at local (0, 5, 10) gives pitchAtan of -0.46, which is clamped
            // to -0.2; in level flight pitchInput is then -0.2.
            float pitchClamp = Mathf.Clamp(
                    pitchAtan
                , -radianLimit
                , radianLimit
            );
            float yawClamp = Mathf.Clamp(
                    yawAtan
                , -radianLimit
                , radianLimit
            );

            Vector3 planarForward = Vector3.ProjectOnPlane(aircraft.forwardT.forward, Vector3.up);
            Vector3 planarRight = Vector3.ProjectOnPlane(aircraft.forwardT.right, Vector3.up);
            Vector3 relativeV3Pitch = aircraft.forwardT.InverseTransformDirection(planarForward);
            Vector3 relativeV3Yaw = aircraft.forwardT.InverseTransformDirection(planarRight);
            float pitchCurAtan = Mathf.Atan2(relativeV3Pitch.y, relativeV3Pitch.z);
            // This is measured from the horizontal right axis, so it is forwardT's bank angle
            // rather than a heading.
            float yawCurAtan = -Mathf.Atan2(relativeV3Yaw.y, relativeV3Yaw.x);

            float pitchInput = Mathf.Clamp(
                pitchClamp - pitchCurAtan
                , -1, 1);
            float yawInput = Mathf.Clamp(
                yawClamp - yawCurAtan
                , -1, 1);

            controller.TrySetInput(
                pitchInput, 
                -yawInput, 
                yawInput);
        }
    }
}
