/*
 * Builds the vehicle's buy, lock, unlock, lockpick and repair buttons and sends the chosen request
 * to the server; each button's test reads the shared ShTransport's state, owner and health. State
 * bytes and health updates from the server are mirrored here, and health toggles smoke and fire
 * effects parented under engineTransform. TurnOn starts the engine sound and lights, plus a
 * coroutine that calls MoveOn every frame while the vehicle is alive and has an active controller.
 * MoveOn turns speed into a smoothed RPM that drives sound volume and pitch, and subclasses extend
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanvaTor.API;
using LanvaTor.Client.Buttons;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class TransportButtons : ActionableButtons
    {
        public Translation buy, dolock, unlock, lockpick, repair;
    }
    public class ClTransport : ClMovable
    {
        [SerializeField]
        protected ShTransport transport;
        public Transform engineTransform;
        public GameObject lightsObject;
        public AudioSource engineSound;
        [SerializeField]
        protected int gears = 1;
        [SerializeField]
        protected float gearRatio = 2;
        [System.NonSerialized]
        public GameObject smokeObject, fireObject;
        /// <summary>
        /// Smoothed engine RPM: reset to 0 when the engine sound starts, moved toward a target by
        /// MoveOn, and read by ClAircraft to spin rotors.
        /// </summary>
        protected float currentRPM;

        public override void RefreshActions()
        {
            actions.Add(new Action(ClManager.transportButtons.buy, BuyEntityTest, BuyEntityAction));
            actions.Add(new Action(ClManager.transportButtons.dolock, LockTest, LockAction));
            actions.Add(new Action(ClManager.transportButtons.unlock, UnlockTest, UnlockAction));
            actions.Add(new Action(ClManager.transportButtons.lockpick, LockpickTest, LockpickAction));
            actions.Add(new Action(ClManager.transportButtons.repair, RepairTest, RepairAction));
            base.RefreshActions();
        }

        public void ClTransportState(byte state)
        {
            transport.state = state;
        }

		protected override bool BuyEntityTest() => transport.state == EntityState.ForSale;
		protected void BuyEntityAction()
		{
			clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.BuyTransport, entity.ID);
		}

		protected bool LockTest() => transport.state == EntityState.Unlocked && transport.owner == clManager.myPlayer;
		protected void LockAction()
		{
			// The trailing bool selects the direction: true here requests locking, and false in
			// UnlockAction requests unlocking.
			clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TransportState, entity.ID, true);
		}

		protected bool UnlockTest() => transport.state == EntityState.Locked && transport.owner == clManager.myPlayer;
		protected void UnlockAction()
		{
			clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.TransportState, entity.ID, false);
		}

		/// <summary>
		/// Lockpicking is offered only when the vehicle is not unlocked, belongs to someone else
		/// and has no active controller, and the local player is unrestrained and carries the
		/// lockpick item.
		/// </summary>
		protected bool LockpickTest() => transport.state != EntityState.Unlocked && transport.owner != clManager.myPlayer && !transport.ActiveController() && !clManager.myPlayer.IsRestrained() && clManager.myPlayer.HasItem(transport.manager.lockpick.index);
		protected void LockpickAction()
		{
			clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.ProgressAction, ProgressIndex.Lockpick, entity.ID);
		}

		protected bool RepairTest() => !transport.IsDead() && transport.health < transport.maxStat && clManager.myPlayer.HasItem(transport.manager.toolkit.index);
		protected void RepairAction()
		{
			clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.ProgressAction, ProgressIndex.Repair, entity.ID);
		}

		public void Explode()
		{
            // The BoomBig effect is spawned at the vehicle and removed after 5 seconds.
            Destroy(
                    Instantiate(clManager.effectPrefabs[(int)EffectPrefab.BoomBig]
                    , entity.GetPosition()
                    , entity.GetRotation()
                    , entity.GetParent())
                , 5);
		}

		/// <summary>
		/// The effects start hidden under engineTransform; ClUpdateHealth toggles them without null
		/// checks, so they must be created here first.
		/// </summary>
		public override void Initialize()
        {
            smokeObject = Instantiate(clManager.effectPrefabs[(int)EffectPrefab.SmokeEffect], engineTransform, false);
            smokeObject.SetActive(false);
            fireObject = Instantiate(clManager.effectPrefabs[(int)EffectPrefab.FireEffect], engineTransform, false);
            fireObject.SetActive(false);
            base.Initialize();
        }

        public bool PlayerControlled()
        {
            return transport.ActiveController() == clManager.myPlayer;
        }

        /// <summary>
        /// Example with maxStat 100: health 40 shows smoke, health 60 hides it, and a dead vehicle
        /// hides smoke and shows fire.
        /// </summary>
        public override void ClUpdateHealth(float newHealth, bool activate)
        {
            base.ClUpdateHealth(newHealth, activate);
            if (!movable.IsDead())
            {
                if (newHealth < movable.maxStat * 0.5f && !smokeObject.activeSelf)
                {
                    smokeObject.SetActive(true);
                }
                else if (newHealth >= movable.maxStat * 0.5f && smokeObject.activeSelf)
                {
                    smokeObject.SetActive(false);
                }
                fireObject.SetActive(false);
            }
            else
            {
                smokeObject.SetActive(false);
                fireObject.SetActive(true);
            }
        }

        /// <summary>
        /// The state byte follows the base class's fields in the message, so it must be read after
        /// base.ClActivateEntity; the engine runs only if someone is driving.
        /// </summary>
        public override void ClActivateEntity(MyReader reader)
        {
            base.ClActivateEntity(reader);
            transport.state = reader.ReadByte();
            if (transport.ActiveController())
            {
                TurnOn();
            }
            else
            {
                TurnOff();
            }
        }

        public override void TurnOn()
        {
            if (!engineSound.isPlaying)
            {
                engineSound.Play();
                // RPM restarts from 0 only when the sound was stopped, so repeated TurnOn calls do
                // not drop the pitch.
                currentRPM = 0;
            }
            if (lightsObject && !lightsObject.activeSelf)
            {
                lightsObject.SetActive(true);
            }
            // The coroutine exits by itself once the vehicle dies or loses its controller; TurnOff
            // does not stop it.
            StartCoroutine(TurnOnCoroutine());
        }

        public override void TurnOff()
        {
            if (engineSound.isPlaying)
            {
                engineSound.Stop();
            }
            if (lightsObject && lightsObject.activeSelf)
            {
                lightsObject.SetActive(false);
            }
        }

        IEnumerator TurnOnCoroutine()
        {
            while (!transport.IsDead() && transport.ActiveController())
            {
                MoveOn();
                yield return null;
            }
        }

        /// <summary>
        /// prog is speed as a fraction of maxSpeed, and newRPM climbs from 1 to 1 + gearRatio
        /// across each gear's band. Example with gears 4 and gearRatio 2: prog 0.5 gives gear 2 and
        /// RPM 3; prog 0.51 gives gear 3 and RPM about 2.36, so the pitch drops at each shift.
        /// </summary>
        public virtual void MoveOn()
        {
            float prog = Mathf.Abs(transport.forwardVelocity / transport.maxSpeed);
            float gear = Mathf.Max(1, Mathf.Ceil(prog * gears));
            float newRPM = 1 + gearRatio * (prog / (gear / gears));
            currentRPM += (newRPM - currentRPM) * Time.deltaTime;
            engineSound.volume = currentRPM / gearRatio;
            engineSound.pitch = currentRPM;
        }
    }
}
