/*
 * A spreading fire. The server part keeps the manager's fireCount up to date as fires are enabled
 * and destroyed. At intervals, it casts a ray in a random direction from six units above itself
 * and, on a hit, spawns another fire prefab at the hit point in the same place. Because it derives
 * from SvDamage, each fire also damages nearby players and is removed underwater.
 */
using UnityEngine;

namespace LanvaTor.Entities
{
    public class ShFire : ShDamage
    {
    }

    public class SvFire : SvDamage
    {
        protected override void OnEnable()
        {
            base.OnEnable();

            svManager.fireCount++;

            StartCoroutine(SpawnFires());
        }

        public override void Destroy()
        {
            // The guard keeps the shared count from dropping below zero.
            if(svManager.fireCount > 0)
            {
                svManager.fireCount--;
            }

            base.Destroy();
        }

        private System.Collections.IEnumerator SpawnFires()
        {
            // The delay is fixed when the coroutine starts. For example, a fire enabled while
            // three fires already exist raises the count to 4 and then spreads every 9 seconds, so
            // fires that start later spread more slowly.
            var delay = new WaitForSeconds(svManager.fireCount + 5f);
            while (true)
            {
                yield return delay;

                // The ray is up to 12 units long and tested against the default mask. A miss
                // spawns nothing for that interval.
                if (Physics.Raycast(entity.GetPosition() + Vector3.up * 6f, Random.onUnitSphere, out var hit, 12f,
                        Utility.MaskIndex.defaultMask))
                {
                    svManager.AddNewEntity(svManager.firePrefab, entity.GetPlace(), hit.point, Quaternion.identity,
                        false);
                }
            }
        }
    }
}
