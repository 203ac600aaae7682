/*
 * Adds the siren state to the activation data. ClearPath is a coroutine that runs every 0.25
 * seconds while the siren stays on. Each time, it casts a ray 50 units ahead of the controlled
 * vehicle and tells an AI driver of any transport hit to pull over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.AI;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class SvEmergencyVehicle : SvVehicle
    {
        const byte pullOverState = StateIndex.PullOver;

        public ShEmergencyVehicle emergencyVehicle;

        protected override void ActivateParameters()
        {
            if (activateArgs == null)
            {
                activateArgs = new object[11];
            }
            // This override allocates before the base calls, so the array is sized for slot 10.
            // The base overrides allocate only when the array is still null.
            activateArgs[10] = emergencyVehicle.siren;

            base.ActivateParameters();
        }

        public IEnumerator ClearPath()
        {
            WaitForSeconds delay = new WaitForSeconds(0.25f);
            // The loop ends at the first check after the siren turns off.
            while (emergencyVehicle.siren)
            {
                if (transport.ActiveController() && Physics.Raycast(emergencyVehicle.GetPositionT().TransformPoint(transport.frontOffset), emergencyVehicle.GetPositionT().forward, out RaycastHit hit, 50, MaskIndex.physicalMask))
                {
                    if (hit.collider.GetComponent<ShTransport>() is ShTransport collidedTransport)
                    {
                        ShPlayer targetPlayer = collidedTransport.ActiveController();
                        // Only switches non-human drivers that have no target and are not already
                        // pulling over, so repeated hits do not restart that state.
                        if(targetPlayer && !targetPlayer.isHuman && !targetPlayer.svPlayer.targetEntity && targetPlayer.svPlayer.currentState.index != pullOverState)
                            targetPlayer.svPlayer.SetState(pullOverState);
                    }
                }

                yield return delay;
            }
        }
    }
}
