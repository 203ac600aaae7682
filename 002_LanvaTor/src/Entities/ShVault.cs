/*
 * Holds the vault state shared by client and server, and moves the door to match it.
 */
using System;
using UnityEngine;

using LanvaTor.Managers;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class ShVault : ShEntity
    {
        [NonSerialized]
        public byte vaultState = VaultState.Locked;

        public ClVault clVault;
        public SvVault svVault;

        [SerializeField]
        protected Transform vaultTransform = null;

        /// <summary>
        /// Open moves the door to local position (1, 0, -1), turned 90 degrees about X; any other
        /// state puts it back at the origin with no rotation.
        /// </summary>
        public void SetVault(byte newState)
        {
            vaultState = newState;

            if (newState == VaultState.Open)
            {
                vaultTransform.localPosition = Vector3.right - Vector3.forward;
                vaultTransform.localRotation = Quaternion.Euler(90, 0, 0);
            }
            else
            {
                vaultTransform.localPosition = Vector3.zero;
                vaultTransform.localRotation = Quaternion.identity;
            }
        }
    }
}
