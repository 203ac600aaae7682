/*
 * Server-side remote detonator. Every use counts as a hit, and completing it destroys each item
 * the owner has thrown whose index matches the configured charge.
 */
using System.Collections.Generic;
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Required;
using LanvaTor.Managers;
using LanvaTor.API;
using LanvaTor.Entities;

namespace LanvaTor.Entities
{
    public class ShDetonator : ShUsable
    {
        /// <summary>
        /// Template whose index picks which thrown items this detonator sets off.
        /// </summary>
        [SerializeField]
        protected ShExplosion charge;
        /// <summary>
        /// No raycast is needed, so HitComplete always runs after a use.
        /// </summary>
        public override bool HitCheck(ref RaycastHit hit)
        {
            return true;
        }

        protected override void HitComplete(RaycastHit hit)
        {
            if (manager.isServer)
            {
                List<ShThrown> toDetonate = new List<ShThrown>();

                foreach (var item in owner.svPlayer.thrownItems)
                {
                    if (item.index == charge.index)
                    {
                        toDetonate.Add(item);
                    }
                }

                // Do after as destroying changes list
                foreach (var item in toDetonate)
                {
                    // Unity's null check skips any item that is already destroyed.
                    if (item)
                        item.Destroy();
                }
            }
        }
    }
}
