/*
 * Server-side healer hitscan that works only on living players. If canRevive is set, a knocked-out
 * target is made to recover, and any other target takes 1 damage and is not healed. After that, a
 * target below maxStat is healed by healAmount, which uses up ammo. A Paramedic owner gets
 * separate rewards for reviving and for healing.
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
    public class ShHealer : ShHitscan
    {
        public bool canRevive = false;
        public float healAmount;

        public override bool HitCheck(ref RaycastHit hit)
        {
            // Only hits whose collider belongs to a player pass.
            return base.HitCheck(ref hit) && hit.collider.GetComponentInParent<ShPlayer>();
        }

        public override void HitEffect(ShDestroyable hitTarget, ShPlayer source, Collider collider)
        {
            ShPlayer player = hitTarget as ShPlayer;
            // Dead players are skipped entirely, so they can be neither revived nor healed.
            if (player && !player.IsDead())
            {
                if (canRevive)
                {
                    if (player.GetStanceIndex() == StanceIndex.KnockedOut)
                    {
                        // Recovery runs as a coroutine on the target, not on the healer.
                        player.StartCoroutine(player.svPlayer.Recover());

                        if(owner.job is Paramedic)
                            owner.svPlayer.Reward(3, 250);
                    }
                    else
                    {
                        // A revive-capable healer used on a target that is not knocked out deals 1
                        // damage of its own type and returns before any healing.
                        player.svPlayer.Damage(DamageProperty, 1, owner, collider);
                        return;
                    }
                }

                // A player already at full health gets no heal, uses no ammo and gives no reward.
                if (player.health < player.maxStat)
                {
                    player.svPlayer.Heal(healAmount);
                    RemoveAmmo(true);

                    if (owner.job is Paramedic)
                        owner.svPlayer.Reward(2, 100);
                }
            }
        }
    }
}
