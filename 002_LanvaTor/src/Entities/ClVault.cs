/*
 * Client side of a vault: it adds the bomb action and turns each state sent by the server into the
 * shared door pose, the bomb model and sounds. ClActivateEntity applies the state silently, while
 * ClSetVault with newAction set also plays the explosion.
 */
using UnityEngine;

using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClVault : ClEntity
    {
        [SerializeField]
        protected ShVault vault = null;

        [SerializeField]
        protected MeshRenderer bomb = null;
        [SerializeField]
        protected AudioSource alarmSound = null;
        [SerializeField]
        protected AudioSource beepSound = null;
        [SerializeField]
        protected AudioSource bombSound = null;
        [SerializeField]
        protected ParticleSystem explosionParticles = null;

        public override void RefreshActions()
        {
            actions.Add(new Action(ClManager.vaultButtons.bomb, BombTest, BombAction));

            base.RefreshActions();
        }

        /// <summary>
        /// The vault state byte is read after the base class's fields, so it must come last in the
        /// activation data.
        /// </summary>
        public override void ClActivateEntity(MyReader reader)
        {
            base.ClActivateEntity(reader);

            // newAction is false, so a vault that is already open shows its alarm but does not
            // replay the explosion.
            ClSetVault(reader.ReadByte(), false);
        }

        /// <summary>
        /// Each state fixes which sounds play. Locked silences everything, Bombing keeps only the
        /// beep, and Open keeps only the alarm. Play and Stop are guarded so a repeated state does
        /// not restart a sound.
        /// </summary>
        public void ClSetVault(byte vaultState, bool newAction)
        {
            vault.SetVault(vaultState);

            switch (vault.vaultState)
            {
                case VaultState.Locked:
                    bomb.enabled = false;
                    if (beepSound.isPlaying)
                    {
                        beepSound.Stop();
                    }
                    if (alarmSound.isPlaying)
                    {
                        alarmSound.Stop();
                    }
                    break;
                case VaultState.Bombing:
                    bomb.enabled = true;
                    if (!beepSound.isPlaying)
                    {
                        beepSound.Play();
                    }
                    if (alarmSound.isPlaying)
                    {
                        alarmSound.Stop();
                    }
                    break;
                case VaultState.Open:
                    bomb.enabled = false;
                    if (newAction)
                    {
                        explosionParticles.Play(false);
                        bombSound.Play();
                    }
                    if (beepSound.isPlaying)
                    {
                        beepSound.Stop();
                    }
                    if (!alarmSound.isPlaying)
                    {
                        alarmSound.Play();
                    }
                    break;
            }
        }

        // Actions
        protected bool BombTest()
        {
            // Bombing is offered only on a locked vault, and only when the local player holds the
            // bomb item.
            return vault.vaultState == VaultState.Locked && clManager.myPlayer.HasItem(entity.manager.bomb.index);
        }

        protected void BombAction()
        {
            // Only asks the server to start the bomb action with the vault id; the state change
            // comes back through ClSetVault.
            clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.ProgressAction, ProgressIndex.Bomb, vault.ID);
        }
    }
}
