/*
 * Builds the player's own action menu around the target's actions. Entries come in this order:
 * dismount or deploy, the target's actions, furniture when in the player's own apartment, requests
 * for a Mayor, then equipment and crimes, which are always present.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Jobs;
using UnityEngine.Events;

namespace LanvaTor.Client.UI
{
    public class EntityActionMenu : ActionMenu
    {
        protected override void FillAllActions()
        {
            // At most one of these is added, and dismount is preferred when both tests pass.
            if (manager.clManager.myPlayer.clPlayer.DismountTest())
            {
                CreateAction(ClManager.actionMenuButtons.dismount.Text(), manager.clManager.myPlayer.clPlayer.DismountAction);
            }
            else if (manager.clManager.myPlayer.clPlayer.DeployTest())
            {
                CreateAction(ClManager.actionMenuButtons.deploy.Text(), manager.clManager.myPlayer.clPlayer.DeployAction);
            }

            base.FillAllActions();

            if (manager.clManager.myPlayer.InOwnApartment())
            {
                CreateAction(ClManager.actionMenuButtons.buyFurniture.Text(), ShowFurnitureInventory);
            }

            if (manager.clManager.myPlayer.job is Mayor)
            {
                CreateAction(ClManager.actionMenuButtons.requestsMenu.Text(), ShowRequestsMenu);
            }

            CreateAction(ClManager.actionMenuButtons.equipment.Text(), ShowEquipmentInventory);
            CreateAction(ClManager.actionMenuButtons.myCrimes.Text(), ShowCrimeMenu);
        }

        /// <summary>
        /// With no target, the menu still offers the player's own entries; the base class skips
        /// target actions when the target is unset.
        /// </summary>
        public void InitializeEntityActionMenu(ShManager manager, ShEntity target)
        {
            if (target)
            {
                this.target = target.clEntity;
            }

            InitializeActionMenu(manager);
        }

        protected void ShowEquipmentInventory()
        {
            manager.clManager.ShowEquipmentInventory();
        }

        protected void ShowFurnitureInventory()
        {
            manager.clManager.ShowFurnitureInventory();
        }

        protected void ShowCrimeMenu()
        {
            // Opens the crime menu for the local player, not for the target.
            manager.clManager.ShowCrimeMenu(manager.clManager.myPlayer);
        }

        protected void ShowRequestsMenu()
        {
            manager.clManager.ShowRequestsMenu();
        }
    }
}
