/*
 * Seeds can be placed only on grass-tagged surfaces. On the server their entity spawns through a
 * delayed add after growTime rather than at once, and unlike the base they are not recorded in
 * placedItem.
 */
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Entities 
{
    public class ShSeed : ShPlaceable
    {
		[SerializeField]
		protected float growTime;

        public override bool CanPlace()
        {
			return base.CanPlace() && hitPoint.transform.CompareTag(Required.ObjectTag.grassTag);
		}

        protected override void HitComplete(RaycastHit hit)
        {
			if (ServerPlacement())
			{
				manager.svManager.AddNewEntityDelay(placeableEntity, owner.GetPlace(), hit.point, Quaternion.LookRotation(-owner.GetPositionT().forward), false, growTime);
				RemoveAmmo(true);
			}
		}
    }
}
