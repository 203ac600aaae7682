using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using System.Collections;
using UnityEngine;

// IE Grenades
namespace LanvaTor.Entities 
{
    /// <summary>
    /// Thrown item such as a grenade, spawned 2 units in front of the owner.
    /// </summary>
    public class ShProjectile : ShUsable
    {
		public ShThrown thrownEntity;

        public override bool CanUse()
        {
			//Make sure we use the final ammo
			return base.CanUse() && owner.AmmoCount(this) > 0;
        }

		public override bool HitCheck(ref RaycastHit hit)
		{
			return true;
		}

        protected override void HitComplete(RaycastHit hit)
        {
			if (manager.isServer)
			{
				//doesn't use RemoveAmmo which is meant for the last ammo given to the inventory.
				if (owner.svPlayer.thrownItems.Count < 20)
				{
					var thrown = manager.svManager.AddNewEntity<ShThrown>(thrownEntity, owner.GetPlace(), owner.GetOrigin() + owner.GetRotationT().forward * 2, owner.originT.rotation, false);
					if (thrown)
					{
						thrown.svThrown.thrower = owner;
						owner.svPlayer.thrownItems.Add(thrown);
						RemoveAmmo(true);
						StartCoroutine(ResetWeapon());
					}
				} else
                {
					owner.svPlayer.Send(SvSendType.Self, Channel.Unsequenced, (byte)SendOpcodes.Notification, $"Throwable limit reached, reconnect to reset");
				}
				
			}
			else if (ammoItem.index == index && renderers != null)
            {
				//For some unexplained reason, they will just be invisible after some time elapses
				//In the meantime, disable renderers after usage as a temporary fix
				foreach(var renderer in renderers)
                {
					renderer.enabled = false;
                }
            }

		}

		IEnumerator ResetWeapon()
        {
			yield return new WaitForSeconds(1.0f);
			// After one second the item is re-equipped if any remain, otherwise the owner goes
			// back to hands.
			if (owner.AmmoCount(this) > 0)
			{
				owner.svPlayer.SvForceEquipable(index);
			}
			else
			{
				owner.svPlayer.SvSetEquipable(manager.hands.index);
			}
		}
    }
}
