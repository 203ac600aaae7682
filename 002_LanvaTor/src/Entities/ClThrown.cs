/*
 * On destruction, spawns the configured effect prefab at the entity's position, rotation and
 * parent, removes that copy after 5 seconds, and then runs the base destruction.
 */
using UnityEngine;
using UnityEngine.Audio;
using LanvaTor.API;
using LanvaTor.Required;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClThrown : ClPhysical
    {
        [SerializeField]
        protected EffectPrefab effectOnDestroy;

        public override void Destroy()
        {
            if(effectOnDestroy != EffectPrefab.None)
            Destroy(Instantiate(clManager.effectPrefabs[(int)effectOnDestroy], entity.GetPosition(), entity.GetRotation(), entity.GetParent()), 5);

            base.Destroy();
        }
    }
}
