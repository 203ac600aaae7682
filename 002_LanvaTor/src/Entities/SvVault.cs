/*
 * Server side of a vault. Setting Bombing starts a timer that opens it after bombTimer seconds,
 * with explosion damage, and locks it again 120 seconds later. Each change is sent to the other
 * nearby clients.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using LanvaTor.Utility;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class SvVault : SvEntity
    {
        public ShVault vault;
        public float bombTimer;

        /// <summary>
        /// Puts the state in slot 3 of the activation arguments, creating a four-slot array if
        /// there is none, before the base class runs.
        /// </summary>
        protected override void ActivateParameters()
        {
            if (activateArgs == null)
            {
                activateArgs = new object[4];
            }

            activateArgs[3] = vault.vaultState; //Activate Message

            base.ActivateParameters();
        }

        public void SvSetVault(byte setting)
        {
            vault.SetVault(setting);
            switch(setting)
            {
                case VaultState.Bombing:
                    StartCoroutine(BombVault());
                    break;
                case VaultState.Open:
                    ExplosionDamage(12f, 400f, null);
                    break;
            }

            // Sent after the local state is applied, including the changes made by the timer
            // coroutine.
            Send(SvSendType.LocalOthers, Channel.Reliable, (byte)SendOpcodes.SetVault, vault.ID, setting);
        }

        private IEnumerator BombVault()
        {
            yield return new WaitForSeconds(bombTimer);

            SvSetVault(VaultState.Open);

            yield return new WaitForSeconds(120f);

            SvSetVault(VaultState.Locked);
        }
    }
}
