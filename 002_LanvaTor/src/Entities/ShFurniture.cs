/*
 * Restricts furniture placement to the owner's own apartment, showing the refusal message only on
 * the local main client. On the server it switches the owner back to hands before the base
 * placement runs.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility;
using UnityEngine;

namespace LanvaTor.Entities 
{
    public class ShFurniture : ShPlaceable
    {
		public override bool HitCheck(ref RaycastHit hit)
		{
			if(!owner.InOwnApartment())
            {
				if(owner.IsClientMain())
                {
					manager.clManager.ShowGameMessage("Must place in your apartment");
                }
				return false;
			}
			return base.HitCheck(ref hit);

		}

        protected override void HitComplete(RaycastHit hit)
        {
			if(manager.isServer)
            {
				owner.svPlayer.SvSetEquipable(manager.hands.index);
			}
			base.HitComplete(hit);
        }
    }
}
