/*
 * Extends DestroyExtras: after the base cleanup, it destroys each wheel model object held by
 * clVehicle and clears that array.
 */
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
    public class ShVehicle : ShSteerable
    {
        public ClVehicle clVehicle;

        public override void DestroyExtras()
        {
            base.DestroyExtras();

            foreach(var x in clVehicle.wheelsModels)
                Destroy(x.gameObject);

            clVehicle.wheelsModels = null;
        }
    }
}
