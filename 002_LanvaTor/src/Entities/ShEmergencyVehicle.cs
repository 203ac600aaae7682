/*
 * Holds the siren flag shared with the client and server parts, and clears it whenever the vehicle
 * spawns. DestroyExtras destroys the client's police light object and nulls that reference before
 * the base cleanup.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ShEmergencyVehicle : ShVehicle
    {
        public ClEmergencyVehicle clEmergencyVehicle;
        public SvEmergencyVehicle svEmergencyVehicle;
        [NonSerialized]
        public bool siren;

        public override void Spawn(Vector3 position, Quaternion rotation, Transform placeT)
        {
            base.Spawn(position, rotation, placeT);

            siren = false;
        }

        public override void DestroyExtras()
        {
            Destroy(clEmergencyVehicle.policeLightsObject);
            clEmergencyVehicle.policeLightsObject = null;

            base.DestroyExtras();
        }
    }
}
