/*
 * Gives furniture sell and buy actions and limits collecting to the apartment owner. Selling asks
 * the server to remove the entity by ID; buying sends the entity's prefab index and then closes
 * the current menu.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using System.Collections.Generic;
using UnityEngine;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class ClFurniture : ClPlaceable
    {
        public override void RefreshActions()
        {
            base.RefreshActions();
			actions.Add(new Action(ClManager.furnitureButtons.sell, OwnerTest, RemoveAction));
			actions.Add(new Action(ClManager.furnitureButtons.buy, BuyFurnitureTest, BuyFurnitureAction));
		}

        protected override bool CollectTest()
        {
            return base.CollectTest() && OwnerTest();
        }

		protected bool BuyFurnitureTest() 
		{
			// Buying is refused once the player's interior item count reaches the apartment limit,
			// e.g. a limit of 50 with 50 items already placed.
			return ButtonTest() && buttonInfo.myPlayer.CurrentInteriorItemCount() < buttonInfo.manager.apartmentLimit;
		}

		// Must be in and own the apartment
		protected bool OwnerTest()
        {
			// Also fails when clManager is missing; ownership means the entity's place is one of
			// the values in ownedApartments.
			return clManager && clManager.myPlayer.InOwnApartment() && clManager.myPlayer.ownedApartments.ContainsValue(entity.GetPlace());
        }
		
        protected void RemoveAction()
        {
			clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.RemoveEntity, entity.ID);
		}

		protected void BuyFurnitureAction()
		{
			buttonInfo.manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.BuyFurniture, entity.index);
			buttonInfo.manager.clManager.DestroyCurrentMenu();
		}

	}
}
