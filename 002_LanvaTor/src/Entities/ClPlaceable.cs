/*
 * Shows a placement ghost for the local player. UpdateBlueprint clones the placeable's entity and
 * strips its colliders. Every frame it then moves the clone to the aim point and tints it with the
 * good or bad material, depending on whether placement is allowed there. isGood remembers the
 * current tint, so materials are swapped only when that verdict changes. OnDestroy removes the
 * ghost.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using System.Collections;
using UnityEngine;
using LanvaTor.Utility.AI;
using LanvaTor.Client;

namespace LanvaTor.Entities 
{
    // This class is for placing items in the world
    public class ClPlaceable : ClUsable
    {
		[SerializeField]
		protected ShPlaceable placeable;

		protected ShEntity blueprint;
		protected MeshRenderer[] blueprintRenderers;

		protected bool isGood;

        protected void OnDestroy()
        {
			if(blueprint)
            {
				Destroy(blueprint.gameObject);
				blueprint = null;
            }
        }

		protected void SetMaterial(bool good)
        {
			isGood = good;
			Material material;
			if (good)
            {
				material = clManager.goodMaterial;
			}
			else
            {
				material = clManager.badMaterial;
			}
			foreach (MeshRenderer mr in blueprintRenderers)
			{
				// sharedMaterials returns a copy, so every slot is overwritten in the copy and the
				// array is assigned back.
				Material[] materials = mr.sharedMaterials;
				for (int i = 0; i < materials.Length; i++)
				{
					materials[i] = material;
				}
				mr.sharedMaterials = materials;
			}
		}

        public IEnumerator UpdateBlueprint()
        {
			blueprint = Instantiate(placeable.placeableEntity);
			// Colliders are disabled at once because Destroy only takes effect at the end of the
			// frame.
			foreach(Collider coll in blueprint.GetComponentsInChildren<Collider>())
            {
				coll.enabled = false;
				Destroy(coll);
            }
			blueprintRenderers = blueprint.GetComponentsInChildren<MeshRenderer>();
			SetMaterial(true);

			while (true)
			{
				if(placeable.UpdateHitPoint())
                {
					blueprint.SetPosition(placeable.hitPoint.point);
					// Faces the ghost back toward the player, the same rotation the server uses
					// when it spawns the placed entity.
					blueprint.SetRotation(Quaternion.LookRotation(-placeable.owner.GetPositionT().forward));
					
					HandleRenderer(true);
				}
				else
				{
					HandleRenderer(false);
				}
				yield return new WaitForEndOfFrame();
			}
		}

		protected void HandleRenderer(bool draw)
        {
			if(draw)
            {
				if (placeable.CanPlace())
				{
					if (!isGood)
					{
						SetMaterial(true);
					}
				}
				else
				{
					if (isGood)
					{
						SetMaterial(false);
					}
				}
				foreach (MeshRenderer mr in blueprintRenderers)
				{
					mr.enabled = true;
				}
			}
            else
            {
				foreach (MeshRenderer mr in blueprintRenderers)
				{
					mr.enabled = false;
				}
			}
        }
    }
}
