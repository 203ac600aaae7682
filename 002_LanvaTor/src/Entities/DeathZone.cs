/*
 * A shrinking safe zone. On every physics step the shared part reduces radius at shrinkRate and
 * scales the transform's X and Z to match, and hides its renderers once the radius has passed
 * zero. Every three seconds the server part damages each tracked player whose distance from the
 * zone is greater than the current radius, so as the zone shrinks more players fall outside it.
 * SvDeathZone reads the radius through its deathZone reference, which must be assigned.
 */
using LanvaTor.Collections;
using LanvaTor.Utility.Networking;
using LanvaTor.Required;
using UnityEngine;

namespace LanvaTor.Entities
{
    public class ShDeathZone : ShEntity
    {
        [SerializeField] protected float startRadius;

        [SerializeField] protected float shrinkRate;

        [System.NonSerialized] public float radius;

        protected void OnEnable()
        {
            radius = startRadius;
        }

        protected void FixedUpdate()
        {
            // A step can take radius below zero. The next step then clamps it to zero and hides
            // the renderers. A radius of exactly zero does nothing, so the hiding runs only once.
            if (radius > 0f)
            {
                // For example, with a shrinkRate of 2 and a fixedDeltaTime of 0.02, radius drops
                // by 0.04 per step, so a startRadius of 100 reaches zero after 2500 steps, or 50
                // seconds.
                radius -= Time.fixedDeltaTime * shrinkRate;
                GetPositionT().localScale = new Vector3(radius, mainT.localScale.y, radius);
            }
            else if (radius < 0f)
            {
                radius = 0f;

                if (renderers != null)
                {
                    foreach (var renderer in renderers)
                    {
                        renderer.enabled = false;
                    }
                }
            }
        }
    }


    public class SvDeathZone : SvEntity
    {
        public ShDeathZone deathZone;

        [SerializeField] protected float damageAmount;
        protected override void OnEnable()
        {
            base.OnEnable();

            StartCoroutine(DamageOutside());
        }

        System.Collections.IEnumerator DamageOutside()
        {
            var delay = new WaitForSeconds(3f);
            while (true)
            {
                yield return delay;

                // Uses the zone's subscribers when that list is set, and otherwise falls back to
                // every human entity.
                var collection = subscribers ?? EntityCollections.Humans;

                foreach (var entity in collection)
                {
                    // entity is not inside the safe zone
                    if (this.entity.Distance(entity) > deathZone.radius)
                    {
                        // Once the radius is zero, any player at a nonzero distance is damaged on
                        // every pass.
                        entity.svPlayer.Damage(DamageIndex.Null, damageAmount, null, null);
                    }
                }
            }
        }
    }
}
