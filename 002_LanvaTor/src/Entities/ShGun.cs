/*
 * Implements a magazine-fed hitscan gun. Use runs the base burst loop, in which HitCheck casts one
 * ray per shot along a spread direction picked from a shared table. Each shot then spends a round,
 * raises recoilFactor and kicks the view upward. HandleRecoil decays recoilFactor every fixed
 * step; the factor both widens spread and scales the crosshairs. currentClip counts loaded rounds
 * alongside the inventory total, CanUse refuses while empty or reloading, and ReloadCoroutine
 * refills the clip after a timed wait.
 */
using LanvaTor.Utility.Networking;
using System.Linq;
using System.Collections;
using UnityEngine;
using LanvaTor.Client;
using LanvaTor.Utility;
using LanvaTor.Managers;
using LanvaTor.Server;
using LanvaTor.Utility.Jobs;
using LanvaTor.Collections;
using LanvaTor.Required;
using LanvaTor.Utility.AI;

namespace LanvaTor.Entities {
	public class ShGun : ShWeapon {

		/// <summary>
		/// Spread multiplier: starts at 1, rises with each shot up to 2.5, and decays back toward a
		/// floor of 0.5 or 1.
		/// </summary>
		[System.NonSerialized]
		public float recoilFactor = 1;

		// The shooting inaccuracy of the gun
		[SerializeField]
		protected float accuracy;

		// How hard, long, etc. the recoil on the owner should be
		[SerializeField]
		protected float recoil;

		public int clipSize;

		[System.NonSerialized]
		public int currentClip;
		[System.NonSerialized]
		public bool reloading;

		[SerializeField]
		protected ParticleSystem smokeParticles;
		[SerializeField]
		protected AudioSource clickSound;
		[SerializeField]
		protected AudioSource reloadSound;

        public override void InitializeOnPlayer(ShPlayer player)
        {
            base.InitializeOnPlayer(player);
			if (player.IsSimulated())
			{
				StartCoroutine(HandleRecoil());
				// Simulated owners start with as many rounds as they hold, capped at clipSize,
				// e.g. clipSize 30 with 12 rounds held gives 12.
				currentClip = Mathf.Min(clipSize, player.MyItemCount(ammoItem.index));
			} 
			else
			{
				currentClip = clipSize;
			}
        }

		public override string GetAmmoString()
		{
			// Shows loaded over reserve, e.g. 12 in the clip and 50 in total gives 12/38.
			return currentClip + "/" + (owner.AmmoCount(this) - currentClip);
		}

		Vector3 ShootVector() {
			// The spread comes from manager.randomVector, indexed by ammo count plus burst index
			// rather than a random call, so equal counts give the same direction. E.g. 30 rounds,
			// shot 0 and a table of 64 uses entry 30.
			int seed = owner.AmmoCount(this) + currentBurst;
			var randomVec = manager.randomVector[seed % manager.randomVector.Length];
			var spread = randomVec * accuracy * recoilFactor;
			return owner.originT.TransformDirection(spread.x, spread.y, 1);
		}

        public override bool HitCheck(ref RaycastHit hit)
        {
			if (currentClip <= 0 || currentBurst >= burstSize)
				return false;

			Vector3 vec = ShootVector();

			// Check if the bullet hit anything
			if(Physics.Raycast(owner.originT.position, vec, out hit, range, MaskIndex.allHitscanMask))
            {
				ShMovable entityHit = hit.collider.GetComponentInParent<ShMovable>();

				if (manager.isClient)
				{
					manager.clManager.trailBuffer.Execute(GetPosition(), hit.point, manager.clManager);
				}

				// Hitting the owner's own collider counts as no hit; bullet holes are drawn only
				// on the default layer.
				if(entityHit && entityHit != owner)
				{
					if (manager.isClient)
					{
						manager.clManager.hitEffects[entityHit.GetHitEffect(hit.collider, DamageProperty)].Execute(hit.point, hit.normal);
					}
					return true;
				}
				else if (manager.isClient && hit.transform.gameObject.layer == LayerIndex.defaultLayer)
				{
					// bullet hole
					manager.clManager.debrisBuffer.Execute(hit.point, hit.normal);
				}
			} 
			else if (manager.isClient)
			{
				// Bullet missed
				manager.clManager.trailBuffer.Execute(GetPosition(), GetPosition() + vec * range, manager.clManager);
			}

			return false;
		}

        public override void Use()
        {
            base.Use();
			if (manager.isServer)
			{
				foreach (ShPlayer shPlayer in owner.svPlayer.GetLocalInRange<ShPlayer>(20))
				{
					// On the server, non-human players within 20 units who are restrained and not
					// law enforcement switch to fleeing.
					if (!shPlayer.isHuman && shPlayer.svPlayer.currentState.index == StateIndex.Restrained && shPlayer.job.info.groupIndex != GroupIndex.LawEnforcement)
					{
						shPlayer.svPlayer.SetState(StateIndex.Flee);
					}
				}
			} 
			else if (smokeParticles) 
			{
				smokeParticles.Play(false);
			}
			if(owner.IsSimulated())
            {
				RemoveAmmo(false);

				float recoilDelta;
				if (owner.stance.index == StanceIndex.Crouch)
				{
					//crouching
					recoilDelta = recoil * 0.5f;
				}
				else
				{
					recoilDelta = recoil;
				}

				recoilFactor = Mathf.Min(recoilFactor + recoilDelta, 2.5f);
				// The kick is 10 degrees per unit of recoil but never tilts the view to within 1
				// degree of straight up. E.g. recoil 0.3 while standing gives 3 degrees, cut to
				// 1.5 if the view is 2.5 degrees from up; crouching halves the recoil used.
				var recoilDegrees = Mathf.Min(10 * recoilDelta, Vector3.Angle(owner.GetRotationT().forward, owner.GetPositionT().up) - 1);
				owner.GetRotationT().Rotate(Vector3.right, -recoilDegrees, Space.Self);
			}
        }

		IEnumerator HandleRecoil()
		{
			var delay = new WaitForFixedUpdate();
			while (!owner.IsDead())
			{
				float lowest;
				// Walking while unmounted lets spread settle to 0.5, otherwise to 1. Above the
				// floor it falls by fixedDeltaTime each step, one unit per second, so 2.5 returns
				// to 1 in 1.5 seconds.
				if (!owner.curMount && owner.mode == MoveMode.Walk)
				{
					lowest = 0.5f;
				}
				else
				{
					lowest = 1;
				}
				
				if (recoilFactor > lowest)
				{
					if (manager.isClient)
					{
						manager.clManager.HUD.ScaleCrosshairs(recoilFactor);
					}
					recoilFactor -= Time.fixedDeltaTime;
				} else if (recoilFactor < lowest)
				{
					recoilFactor = lowest;
					if (manager.isClient)
					{
						manager.clManager.HUD.ScaleCrosshairs(recoilFactor);
					}
				}

				yield return delay;
			}
		}

        public override void UpdateInfo(int delta)
        {
			currentClip = Mathf.Clamp(currentClip + delta, 0, clipSize);
            base.UpdateInfo(delta);
        }


         public bool CanReload()
        {
			// Reloading needs a clip that is not full and more rounds in total than are loaded.
			return !reloading && currentClip < clipSize && owner.AmmoCount(this) > currentClip;
        }

		public void ReloadStart()
		{
			StartCoroutine(ReloadCoroutine());
		}

		protected void OnEnable()
        {
            reloading = false;
        }

		IEnumerator ReloadCoroutine()
		{	
			owner.CancelZoom();

			reloading = true;

			//Animation if client
			if (manager.isClient)
			{
				owner.clPlayer.animator.SetTrigger("reload");
				reloadSound.Play();
			}

			var delay = new WaitForFixedUpdate();
			// The wait is twice the owner's switch time and ends early if IsUp turns false.
			var endTime = Time.time + owner.switchTime * 2;
			while (Time.time < endTime && owner.IsUp())
			{
				yield return delay;
			}
			reloading = false;



			//Update the clip and ammo count
			if (owner.IsSimulated())
			{
				// myCount is the spare rounds beyond the clip, clipCount the empty slots. E.g.
				// clipSize 30, clip 12 and 50 in total gives spare 30 (clamped) and empty 18, so
				// 18 load; with 20 in total, spare 8 loads 8.
				int myCount = Mathf.Clamp(owner.MyItemCount(ammoItem.index) - currentClip, 0, clipSize);
				int clipCount = clipSize - currentClip;
				int load = Mathf.Min(myCount, clipCount);
				currentClip += load;
			}

			if (owner.IsClientMain())
            {
                manager.clManager.HUD.UpdateAmmo();
			}
		}

        public override bool CanUse()
        {
			//if can use and has ammo
			if (base.CanUse() && currentClip > 0 && !reloading)
			{
				return true;
			}
			else //There has been a short circuit and we are at risk of firing without ammo, send an update
			{
				if (manager.isServer)
				{
					// A refused use on the server resends the owner's ammo count to that owner
					// with ShowGunInfo.
					owner.svPlayer.Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.ShowGunInfo, owner.AmmoCount(this));
				}
			}
			// An empty clip throttles dry firing: the server only moves nextUsableTime, scaled by
			// serverFudge, while the main client also plays the click.
			if(currentClip == 0 && Time.time > nextUsableTime)
            {
				if (manager.isServer)
                {
					nextUsableTime = Time.time + owner.clickTime * serverFudge;
				}
				else if (owner.clPlayer.isMain)
                {
					nextUsableTime = Time.time + owner.clickTime;
					clickSound.Play();
				}
			}

			return false;
        }

        public override bool CanZoom()
        {
			return !reloading && base.CanZoom();
        }

        public override void DestroyExtras()
        {
            if(smokeParticles)
            {
				Destroy(smokeParticles.gameObject);
				smokeParticles = null;
            }
        }
    }
}
