/*
 * A server-side hazard that repeatedly damages players near it. When enabled, it starts a
 * coroutine that wakes every second, damages each ShPlayer that GetLocalInRange finds within
 * radius by damageAmount, and then destroys its own entity if it is underwater.
 */
using LanvaTor.Required;
using UnityEngine;

namespace LanvaTor.Entities
{
    public class ShDamage : ShDestroyable
    {
    }

    public class SvDamage : SvDestroyable
    {
        [SerializeField] protected float radius;

        [SerializeField] protected float damageAmount;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Unity stops an object's coroutines when it is disabled or destroyed, which is what
            // ends the endless loop below.
            StartCoroutine(DamageInside());
        }

        System.Collections.IEnumerator DamageInside()
        {
            var delay = new WaitForSeconds(1f);
            while (true)
            {
                // The wait comes first, so the first damage lands one second after enabling. The
                // same WaitForSeconds is reused on every pass.
                yield return delay;

                var collection = GetLocalInRange<ShPlayer>(radius);

                foreach (var player in collection)
                {
                    player.svMovable.Damage(DamageIndex.Null, damageAmount, null, null);
                }

                if (entity.IsUnderwater())
                {
                    entity.Destroy();
                }
            }
        }
    }
}
