/*
 * Shared trigger state. Its runtime color, event names, identifier and players-only flag drive the
 * server's enter and exit events.
 */
using LanvaTor.Utility.Parameters;
using UnityEngine;

namespace LanvaTor.Entities
{
    public class ShTrigger : ShScalable
    {
        public override Parameters Parameters => new TriggerParameters(this);

        public ClTrigger clTrigger;

        /// <summary>
        /// Defaults to half-transparent red.
        /// </summary>
        [System.NonSerialized] public Color color = new Color(1f, 0, 0, 0.5f);

        [System.NonSerialized] public string enterEvent;

        [System.NonSerialized] public string exitEvent;

        [System.NonSerialized] public string identifier;

        [System.NonSerialized] public bool playersOnly;
    }
}
