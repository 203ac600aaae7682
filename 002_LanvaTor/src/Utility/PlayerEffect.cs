/*
 * A timed effect whose maxTime is serialized; active and expire are NonSerialized and start as
 * false and zero.
 */
using UnityEngine;

namespace LanvaTor.Utility
{
    [System.Serializable]
    public class PlayerEffect
    {
        public float maxTime;

        [System.NonSerialized] public bool active;

        [System.NonSerialized] public float expire;

        public PlayerEffect(float maxTime)
        {
            this.maxTime = maxTime;
        }
    }
}
