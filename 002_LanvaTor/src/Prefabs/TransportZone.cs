/*
 * Base for zones that act on vehicles staying inside a trigger. On the server a subclass effect is
 * applied; on a client, the matching HUD text turns green when the local player is controlling the
 * vehicle. Both sides are throttled by one nextTime, which lets through an event every two
 * seconds.
 */
using LanvaTor.Client.UI;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Parameters;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Prefabs
{
    public abstract class TransportZone : Serialized
    {
        /// <summary>
        /// A single cooldown shared by all vehicles in the zone, not one per vehicle.
        /// </summary>
        private readonly float delay = 2;
        /// <summary>
        /// Pushed two seconds past now on every stay, so it marks the last occupancy plus the
        /// delay.
        /// </summary>
        private float finishTime;
        private float nextTime;
        /// <summary>
        /// Stops a second coroutine from capturing green as the colour to restore.
        /// </summary>
        private bool highlighted;

        protected abstract void ServerEffect(ShTransport transport);
        protected abstract Text GetText(HUD hud);

        public override Parameters Parameters => new PrefabParameters(gameObject);

        protected void OnTriggerStay(Collider other)
        {
            if (!ShManager.gameStarted)
            {
                return;
            }

            // Set for every collider, vehicle or not, which keeps an active highlight alive while
            // anything remains inside.
            finishTime = Time.time + delay;
            ShTransport transport = other.GetComponent<ShTransport>();
            if (transport && Time.time > nextTime)
            {
                nextTime = finishTime;

                if (transport.manager.isServer)
                {
                    ServerEffect(transport);
                }
                else if (!highlighted && transport.ActiveController() && transport.ActiveController().clPlayer.isMain)
                {
                    StartCoroutine(HighlightHUD(GetText(transport.manager.clManager.HUD)));
                }
            }
        }

        private IEnumerator HighlightHUD(Text text)
        {
            highlighted = true;
            Color original = text.color;
            text.color = Color.green;

            // finishTime keeps moving forward while contact continues, so the text stays green
            // until two seconds after the last stay.
            while (Time.time < finishTime)
            {
                yield return null;
            }

            text.color = original;
            highlighted = false;
        }
    }
}
