/*
 * Server-side extinguisher hitscan that only hits objects tagged as fire. Each hit damages the
 * fire by a fixed effectiveness value, and a Firefighter owner gets a reward.
 */
using UnityEngine;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Utility.Networking;
using LanvaTor.Utility.Jobs;

namespace LanvaTor.Entities
{
    public class ShExtinguisher : ShHitscan
    {
        [SerializeField]
        protected float effectiveness;

        public override bool HitCheck(ref RaycastHit hit)
        {
            // The base sphere cast must hit first, and the hit transform must carry the fire tag.
            return base.HitCheck(ref hit) && hit.transform.CompareTag(ObjectTag.fireTag);
        }

        public override void HitEffect(ShDestroyable hitTarget, ShPlayer source, Collider collider)
        {
            // Uses the Null damage type with no attacker or collider, so the hit is tied to no
            // player.
            hitTarget.svDestroyable.Damage(DamageIndex.Null, effectiveness, null, null);

            if(owner.job is Firefighter)
                owner.svPlayer.Reward(1, 25);
        }
    }
}
