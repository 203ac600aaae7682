/*
 * Server-side restraint hitscan that works only on players who are not yet restrained. A hit uses
 * ammo and restrains the target. Hitting law enforcement with no wanted level adds an Obstruction
 * crime to the owner, and an AI Police owner sends other targets straight to a random jail.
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
    public class ShRestraint : ShHitscan
    {
        [SerializeField]
        protected ShRestrained restrained;

        public override bool HitCheck(ref RaycastHit hit)
        {
            if (base.HitCheck(ref hit))
            {
                ShPlayer player = hit.collider.GetComponentInParent<ShPlayer>();
                // Only living targets are checked later, so this test rejects anything that is not
                // a player or is already restrained.
                return player && !player.IsRestrained();
            }

            return false;
        }

        public override void HitEffect(ShDestroyable hitTarget, ShPlayer source, Collider collider)
        {
            ShPlayer player = hitTarget as ShPlayer;
            if (!player || player.IsDead())
                return;

            // Ammo is spent before the restraint is applied.
            RemoveAmmo(true);

            player.svPlayer.Restrain(restrained);

            // The else branch runs only when the crime rule does not apply, so an AI officer
            // restraining a law enforcement player with no wanted level does not send them to
            // jail.
            if (player.job.info.groupIndex == GroupIndex.LawEnforcement && player.wantedLevel == 0)
                owner.svPlayer.SvAddCrime(CrimeIndex.Obstruction, player);
            else if (!owner.isHuman && owner.job is Police)
                player.svPlayer.SvSendToJail(Util.GetRandom(manager.jails));
        }
    }
}
