/*
 * Provides the use cycle for equipables. Use resets the burst counter and calls HitCheck, then
 * HitComplete, once per burst shot, and subclasses override those two. nextUsableTime gates the
 * next use through CanUse.
 */
using LanvaTor.Utility.Networking;
using LanvaTor.Entities;
using System;
using UnityEngine;
using LanvaTor.Managers;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
	//This class is for anything placeable, throwable, or fireable.
	public class ShUsable : ShEquipable {

		public byte burstSize = 1;
		[System.NonSerialized]
		public byte currentBurst;

		[SerializeField]
		protected float useDelay = 1;
		[SerializeField]
		protected bool fireAnimation = true;

		protected float nextUsableTime;
		[SerializeField]
		protected AudioSource useSound;

		public override void Use()
		{
			RaycastHit hit = new RaycastHit();
			currentBurst = 0;
			// HitCheck sees currentBurst rise from 0 to burstSize-1; e.g. burstSize 3 runs three
			// checks.
			while (currentBurst < burstSize)
			{

				if (HitCheck(ref hit))
				{
					HitComplete(hit);
				}

				currentBurst += 1;
			}

			if (manager.isServer)
			{
				// The server delay is stretched by serverFudge; the client uses the plain delay
				// and plays the sound and fire animation.
				nextUsableTime = Time.time + useDelay * serverFudge;
			} 
			else
			{
				nextUsableTime = Time.time + useDelay;
				useSound.Play();
				if (fireAnimation)
				{
					owner.clPlayer.animator.SetTrigger("fire");
				}
			}
		}

		protected virtual void HitComplete(RaycastHit hit)
		{

		}

		// This method gets called to see if you hit something. Returns 'false' by default
		public virtual bool HitCheck(ref RaycastHit hit)
		{
			return false;
		}

		public override bool CanUse()
		{
			return Time.time > nextUsableTime && !owner.switching && !(owner.mode == MoveMode.Swim);
		}

		protected void RemoveAmmo(bool dispatch)
        {
			// Items without ammoItem spend nothing; otherwise one unit leaves the inventory and
			// UpdateInfo(-1) runs.
			if(ammoItem)
            {
				owner.TransferItem(DeltaInv.RemoveFromMe, ammoItem.index, 1, dispatch);
				UpdateInfo(-1);
			}
		}

		public override void UpdateInfo(int delta)
        {
            if(manager.isClient)
            {
                manager.clManager.HUD.UpdateAmmo();
            }
        }

    }
}
