/*
 * Keeps the visible wheel models aligned with the physics wheels. On every MoveOn and on TurnOff,
 * it copies each wheel collider's world pose onto the matching model before calling the base
 * method.
 */
using UnityEngine;
using UnityEngine.Audio;
using LanvaTor.API;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Client.Buttons;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClVehicle : ClSteerable
    {
        public Transform[] wheelsModels;

        public override void TurnOff()
        {
            UpdateWheels();
            base.TurnOff();
        }

        public override void MoveOn()
        {
            UpdateWheels();
            base.MoveOn();
        }

        private void UpdateWheels()
        {
            // Wheels and models are paired by index, so steerable.wheels needs at least as many
            // entries as wheelsModels.
            for (int i = 0; i < wheelsModels.Length; i++)
            {
                steerable.wheels[i].GetWorldPose(out Vector3 position, out Quaternion rotation);
                wheelsModels[i].position = position;
                wheelsModels[i].rotation = rotation;
            }
        }
    }
}
