/*
 * Client-side trigger whose color arrives after the scale in its entity data. The color is applied
 * to a per-trigger material copy, which is destroyed along with the trigger.
 */
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Entities
{
    public class ClTrigger : ClScalable
    {
        [SerializeField] protected ShTrigger trigger;

        [SerializeField] protected MeshRenderer meshRenderer;

        private Material material;

        public void SetColor(Color color)
        {
            // Reading meshRenderer.material creates a copy on first use, so color changes affect
            // only this trigger.
            if (!material)
            {
                material = meshRenderer.material;
                meshRenderer.sharedMaterial = material;
            }

            trigger.color = color;
            material.EnableKeyword("_Color");
            material.SetColor("_Color", trigger.color);
        }

        public override void Destroy()
        {
            base.Destroy();

            // The copied material is not freed with the renderer, so it is destroyed here.
            if (material)
                Destroy(material);
        }

        public override void ClEntityData(MyReader reader)
        {
            base.ClEntityData(reader);
            SetColor(reader.ReadColor());
        }
    }
}
