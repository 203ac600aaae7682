/*
 * Wearable item that adds armor and, when it has a skinned mesh, moves that mesh onto the wearing
 * player. On equip the player's armor is recalculated. On clients the mesh is attached to the
 * actor, adjusted for the main player's view and reshaded, after which the item's first child is
 * destroyed on both client and server.
 */
using UnityEngine;
using UnityEngine.Rendering;
using LanvaTor.Managers;
using LanvaTor.Client.UI;
using LanvaTor.Required;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class ShWearable : ShItem
    {
        public SkinnedMeshRenderer skinnedMesh;

        public WearableType type;

        public float protection = 0;

        public override void Initialize()
        {
            Util.GetMesh(gameObject);
            base.Initialize();
        }

        public override void DestroyExtras()
        {
            Animator wearableAnimator;
            // The assignment inside the condition removes the item's own Animator if it has one.
            if (wearableAnimator = GetComponent<Animator>())
                Destroy(wearableAnimator);

            if (skinnedMesh)
                Destroy(GetPositionT().GetChild(0).gameObject);
            base.DestroyExtras();
        }

        public override string GetTooltip()
        {
            // The armor line is added only when protection is positive.
            if (protection > 0)
                return $"{base.GetTooltip()}\nArmor: {protection}";
            return base.GetTooltip();
        }

        public override void InitializeOnPlayer(ShPlayer player)
        {
            base.InitializeOnPlayer(player);
            player.RecalculateArmor();

            if (skinnedMesh)
            {
                if (manager.isClient)
                {
                    player.clPlayer.AssignToActor(skinnedMesh);

                    if (player.clPlayer.isMain)
                    {
                        if (player.clPlayer.IsFirstPerson())
                        {
                            // In first person, face and head wearables only cast shadows, which
                            // keeps them out of the main player's own view.
                            if (type == WearableType.Face || type == WearableType.Head)
                                skinnedMesh.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
                        }
                        skinnedMesh.enabled = !player.Invisible();
                        skinnedMesh.updateWhenOffscreen = true;
                    }
                    // Swaps the mesh's shaders for the one at the current ShaderLevel.
                    Util.ReplaceShader(skinnedMesh, manager.clManager.shaders,
                        manager.clManager.shaders[ClManager.ShaderLevel]);
                }
                Destroy(GetPositionT().GetChild(0).gameObject);
            }

            if (player.IsClientMain())
                manager.clManager.RefreshListMenu<InventoryMenu>();
        }
    }
}
