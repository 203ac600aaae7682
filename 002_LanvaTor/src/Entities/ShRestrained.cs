/*
 * Lets a restrained player break free. Each shot of a use has a 1.5 percent chance of success on
 * the server, and a success frees the owner by ID.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;
using System;

namespace LanvaTor.Entities 
{
    public class ShRestrained : ShUsable
    {
		public ShRestrained otherRestrained;
		public ShRestraint restraint;

		public override bool HitCheck(ref RaycastHit hit)
		{
			return manager.isServer && UnityEngine.Random.value < 0.015f;
		}

		protected override void HitComplete(RaycastHit hit)
		{
			if(manager.isServer)
            {
				owner.svPlayer.SvFree(owner.ID);
			}
		}
	}
}
