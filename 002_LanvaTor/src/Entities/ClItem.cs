/*
 * Client-side behaviour for an item shown as an inventory button. It builds the action menu for
 * removing, taking, selling, buying and valuing the item, and passes the chosen amounts to the
 * open InventoryMenu. InitializeButton must run first: it stores the button info, takes the
 * current menu as the InventoryMenu and rebuilds the action list. Each test checks the button type
 * before its action can run. The X variants open an amount panel whose confirm callback reads the
 * entered amount, applies it and closes the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using LanvaTor.Utility;
using LanvaTor.Managers;
using LanvaTor.Client.UI;
using LanvaTor.Utility.Callbacks;
using LanvaTor.Utility.Networking;
using Action = LanvaTor.Utility.Action;

namespace LanvaTor.Entities
{
    public class ClItem : ClMountable
    {
        /// <summary>
        /// Stays null for an item in the world, and becomes non-null once InitializeButton turns
        /// the item into an inventory button.
        /// </summary>
        [NonSerialized]
        public ItemInfo buttonInfo = null;
        /// <summary>
        /// Menu that receives every give and take request, set from the client manager's current
        /// menu.
        /// </summary>
        [NonSerialized]
        public InventoryMenu inventoryMenu;

        #region Physical Virtual
        /// <summary>
        /// Empty overrides, so an item used as a button does no physics and has no on or off state.
        /// </summary>
        public override void RealPhysicsActive(bool setting) { }
        public override void TurnOn() { }
        public override void TurnOff() { }
        #endregion

        #region ActionMenu
        /// <summary>
        /// Each entry pairs a label with a test and an action, and the menu offers only the entries
        /// whose test passes.
        /// </summary>
        public override void RefreshActions()
        {
            actions.Add(new Action(ClManager.itemButtons.removeOne, RemoveTest, RemoveOneAction));
            actions.Add(new Action(ClManager.itemButtons.removeAll, RemoveTest, RemoveAllAction));
            actions.Add(new Action(ClManager.itemButtons.removeX, RemoveTest, RemoveXAction));
            actions.Add(new Action(ClManager.itemButtons.takeOne, TakeTest, TakeOneAction));
            actions.Add(new Action(ClManager.itemButtons.takeAll, TakeTest, TakeAllAction));
            actions.Add(new Action(ClManager.itemButtons.takeX, TakeTest, TakeXAction));
            // Selling reuses the remove actions and buying reuses the take actions, so the button
            // type alone decides which label is shown.
            actions.Add(new Action(ClManager.itemButtons.sellOne, SellTest, RemoveOneAction));
            actions.Add(new Action(ClManager.itemButtons.sellAll, SellTest, RemoveAllAction));
            actions.Add(new Action(ClManager.itemButtons.sellX, SellTest, RemoveXAction));
            actions.Add(new Action(ClManager.itemButtons.buyOne, BuyTest, TakeOneAction));
            actions.Add(new Action(ClManager.itemButtons.buyAll, BuyTest, TakeAllAction));
            actions.Add(new Action(ClManager.itemButtons.buyX, BuyTest, TakeXAction));
            actions.Add(new Action(ClManager.itemButtons.getItemValue, GetItemValueTest, GetItemValueAction));

            base.RefreshActions();
        }

        /// <summary>
        /// Collecting is offered only for items in the world, never for inventory buttons.
        /// </summary>
        protected override bool CollectTest() { return base.CollectTest() && buttonInfo == null; }
        private void GiveAmount(int count)
        {
            inventoryMenu.GiveAmount(entity.index, count);
        }
        private void TakeAmount(int count)
        {
            inventoryMenu.TakeAmount(entity.index, count);
        }
        #endregion

        public void InitializeButton(ItemInfo buttonInfo)
        {
            this.buttonInfo = buttonInfo;
            // The cast throws InvalidCastException if the open menu is not an InventoryMenu, so
            // call this only while an inventory menu is current.
            inventoryMenu = (InventoryMenu)buttonInfo.manager.clManager.currentMenu;

            entity.DestroyExtras();
            // A fresh list is needed because RefreshActions and its overrides only append, and
            // reusing the old list would duplicate entries.
            actions = new List<Action>();
            RefreshActions();
        }

        /// <summary>
        /// Every test below checks this first, so a world item never gets inventory actions.
        /// </summary>
        protected bool ButtonTest() { return buttonInfo != null; }
        /// <summary>
        /// Blocked while the player's trade is locked. TakeTest does the same for the other party's
        /// items.
        /// </summary>
        protected bool RemoveTest() { return ButtonTest() && buttonInfo.type == ButtonType.Mine && !buttonInfo.myPlayer.lockedTrade; }
        protected bool TakeTest() { return ButtonTest() && buttonInfo.type == ButtonType.Others && !buttonInfo.myPlayer.lockedTrade; }
        /// <summary>
        /// The money item can never be sold, bought or valued.
        /// </summary>
        protected bool SellTest() { return ButtonTest() && buttonInfo.invItem.item.index != buttonInfo.manager.money.index && buttonInfo.type == ButtonType.Sellable; }
        protected bool BuyTest() { return ButtonTest() && buttonInfo.invItem.item.index != buttonInfo.manager.money.index && buttonInfo.type == ButtonType.Buyable; }

        protected void RemoveOneAction() { GiveAmount(1); }
        /// <summary>
        /// Gives the whole stack; for example, a count of 12 passes 12.
        /// </summary>
        protected void RemoveAllAction() { GiveAmount(buttonInfo.invItem.count); }
        /// <summary>
        /// Passes RemoveXButton as the callback that runs when the amount panel is confirmed.
        /// </summary>
        protected void RemoveXAction() { inventoryMenu.AmountPanel(RemoveXButton); }
        protected void RemoveXButton()
        {
            GiveAmount(inventoryMenu.GetCurrentAmount());
            inventoryMenu.DestroyAmountPanel();
        }

        protected void TakeOneAction() { TakeAmount(1); }
        protected void TakeAllAction() { TakeAmount(buttonInfo.invItem.count); }
        protected void TakeXAction() { inventoryMenu.AmountPanel(TakeXButton); }
        protected void TakeXButton()
        {
            TakeAmount(inventoryMenu.GetCurrentAmount());
            inventoryMenu.DestroyAmountPanel();
        }

        protected bool GetItemValueTest() { return ButtonTest() && buttonInfo.invItem.item.index != buttonInfo.manager.money.index && buttonInfo.type == ButtonType.Sellable; }
        protected void GetItemValueAction()
        {
            // Sends only the entity index over the reliable channel; the value comes back from the
            // server.
            buttonInfo.manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.GetItemValue, entity.index);
        }
    }
}
