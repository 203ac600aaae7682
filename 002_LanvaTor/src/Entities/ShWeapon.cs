/*
 * Counts a hitscan hit only when the collider belongs to a ShMovable, playing its hit effect on
 * clients. A hit applies damage with this weapon's damage property unless the target is already
 * dead.
 */
using LanvaTor.Utility.Networking;
using UnityEngine;
using LanvaTor.Managers;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
	public class ShWeapon : ShHitscan
	{
		// Damage done on a direct hit
		public float damage;

        public override bool HitCheck(ref RaycastHit hit)
        {
			if(base.HitCheck(ref hit))
            {
				ShMovable entityHit = hit.collider.GetComponentInParent<ShMovable>();
				if(entityHit)
                {
					if (manager.isClient)
					{
						manager.clManager.hitEffects[entityHit.GetHitEffect(hit.collider, DamageProperty)].Execute(hit.point, hit.normal);
					}
					return true;
				}
			}

			return false;
		}

        public override void HitEffect(ShDestroyable hitTarget, ShPlayer source, Collider collider)
        {
			if (!hitTarget.IsDead())
			{
				hitTarget.svDestroyable.Damage(DamageProperty, damage, owner, collider);
			}
		}
    }
}
