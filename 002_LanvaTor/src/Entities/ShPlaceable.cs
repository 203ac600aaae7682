/*
 * Places an inventory item into the world. UpdateHitPoint raycasts 10 units from the owner's view
 * and CanPlace tests that spot. On the server, HitComplete spawns placeableEntity there facing the
 * player and spends one item. InitializeOnPlayer caches the entity's box collider size and starts
 * the ghost preview for the main client.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using UnityEngine;

namespace LanvaTor.Entities {
    public class ShPlaceable : ShUsable
    {
		public ClPlaceable clPlaceable;

		[System.NonSerialized]
		public RaycastHit hitPoint;

		public ShEntity placeableEntity;

		[SerializeField]
		protected bool showInHand;

		protected Vector3 colliderCenter;
		protected Vector3 colliderExtents;

		// Returns true on successful hit of a place able area
		public bool UpdateHitPoint()
		{
			return Physics.Raycast(owner.originT.position, owner.originT.forward, out hitPoint, 10, MaskIndex.defaultMask);
		}

		// Returns true on successful hit of a place able area
		public virtual bool CanPlace()
		{
			// The box check mirrors the collider center's x and z because the entity spawns facing
			// back toward the player. A hit normal with y at or below -0.1, such as a ceiling, is
			// rejected.
			return UpdateHitPoint() && !Physics.CheckBox(hitPoint.point + owner.GetPositionT().TransformVector(-colliderCenter.x, colliderCenter.y, -colliderCenter.z), colliderExtents, Quaternion.LookRotation(-owner.GetPositionT().forward), MaskIndex.defaultMask) && hitPoint.normal.y > -0.1f;
		}

		public override void InitializeOnPlayer(ShPlayer player)
        {
			if(!placeableEntity)
            {
				placeableEntity = ShManager.GetEntity(index);
			}

			BoxCollider coll = placeableEntity.GetComponent<BoxCollider>();
			colliderCenter = coll.center;
			// CheckBox takes half extents, so 0.45 of the full size shrinks the box to 90 percent;
			// a size of 2 gives 0.9. placeableEntity must carry a BoxCollider.
			colliderExtents = coll.size * 0.45f;
			base.InitializeOnPlayer(player);
			if(manager.isClient)
            {
				if(!showInHand && renderers != null)
				{
					foreach (var mr in renderers)
					{
						Destroy(mr);
					}
					renderers = null;
				}
				if (player.clPlayer.isMain)
				{
					StartCoroutine(clPlaceable.UpdateBlueprint());
				}
			}
        }

		public override bool HitCheck(ref RaycastHit hit)
		{
			var res = UpdateHitPoint() && CanPlace();
			hit = hitPoint;
			if (owner.IsClientMain() && !res)
			{
				manager.clManager.ShowGameMessage("Not a suitable area");
			}
			return res;
		}

		// Instantiate the placeable entity
		protected override void HitComplete(RaycastHit hit)
		{
			if (ServerPlacement())
			{
				manager.svManager.placedItem.Add(owner);
				manager.svManager.AddNewEntity<ShEntity>(placeableEntity, owner.GetPlace(), hit.point, Quaternion.LookRotation(-owner.GetPositionT().forward), false);
				RemoveAmmo(true);
			}
		}

		protected bool ServerPlacement()
        {
			// Outside the owner's apartment only the placed-item limit applies; inside, the
			// interior item count must also be below apartmentLimit.
			return manager.isServer && !manager.svManager.placedItem.OverLimit(owner) && (!owner.InOwnApartment() || owner.CurrentInteriorItemCount() < manager.apartmentLimit);
		}

	}
}
