/*
 * Client-side inventory behaviour for equipable items: it adds bind and unbind entries to the item
 * action menu and can briefly hide the item's renderers after it appears. Binding puts the item
 * into the first equipment slot that holds the manager's hands entry. Unbinding puts hands back
 * into every slot that holds this item. Both go through the local player's ChangeEquipment and
 * then refill the inventory menu. The tests and actions rely on buttonInfo and inventoryMenu,
 * which ClItem.InitializeButton sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using LanvaTor.Utility;
using LanvaTor.Managers;
using LanvaTor.Utility.Callbacks;
using Action = LanvaTor.Utility.Action;

namespace LanvaTor.Entities
{
    public class ClEquipable : ClItem
    {
        /// <summary>
        /// Shared-side counterpart whose owner, renderers and index drive the render delay and the
        /// bind logic.
        /// </summary>
        [SerializeField]
        protected ShEquipable equipable;
        public float zoomFactor;

        /// <summary>
        /// ShEquipable.DestroyExtras destroys this transform's game object and sets the field back
        /// to null.
        /// </summary>
        public Transform zoomT;

        /// <summary>
        /// Bind and unbind are added before the base entries, so they come first in the action list
        /// that InitializeButton has just cleared.
        /// </summary>
        public override void RefreshActions()
        {
            actions.Add(new Action(ClManager.equipableButtons.bind, BindTest, BindAction));
            actions.Add(new Action(ClManager.equipableButtons.unbind, UnbindTest, UnbindAction));

            base.RefreshActions();
        }

        // Brief delay for server snapshot before trying to render
        public void StartDelayRender()
        {
            StartCoroutine(DelayRender());
        }
        // Brief delay for server snapshot before trying to render
        private IEnumerator DelayRender()
        {
            // Nothing is hidden when the owner is invisible or there are no renderers, so the
            // coroutine then ends at once.
            if (!equipable.owner.Invisible() && equipable.renderers != null)
            {
                foreach (var r in equipable.renderers)
                {
                    r.enabled = false;
                }

                // The renderers stay disabled for 0.1 seconds of scaled game time.
                yield return new WaitForSeconds(0.1f);

                foreach (var r in equipable.renderers)
                {
                    r.enabled = true;
                }
            }
        }

        /// <summary>
        /// Only offered for items shown as unequipped.
        /// </summary>
        protected bool BindTest()
        {
            return ButtonTest() && buttonInfo.type == ButtonType.Unequipped;
        }

        /// <summary>
        /// The hands entry itself is never offered for unbinding, because it is what fills empty
        /// slots.
        /// </summary>
        protected bool UnbindTest()
        {
            return ButtonTest() && buttonInfo.type == ButtonType.Equipped && buttonInfo.invItem.item.index != buttonInfo.manager.hands.index;
        }

        /// <summary>
        /// Every slot that matches this item is reset, so an item bound to two slots is cleared
        /// from both.
        /// </summary>
        protected void UnbindAction()
        {
            ShEquipable[] equipables = buttonInfo.myPlayer.clPlayer.equipable;
            for (int slot = 0; slot < equipables.Length; slot++)
            {
                if (equipables[slot].index == entity.index)
                {
                    buttonInfo.myPlayer.clPlayer.ChangeEquipment(slot, buttonInfo.myPlayer.manager.hands);
                }
            }
            inventoryMenu.Refill();
        }

        /// <summary>
        /// Does nothing unless the player owns the item. Example: slots [hands, X, this] give
        /// [this, X, hands], so the item moves to the first free slot. Slots [this, hands] stay
        /// unchanged, because the item is already bound before any hands slot is reached. With no
        /// hands slot and no existing binding, the message is shown and the menu is not refilled.
        /// </summary>
        protected void BindAction()
        {
            if (buttonInfo.myPlayer.HasItem(equipable.index))
            {
                bool foundHands = false;
                int slot = 0;
                foreach (ShEquipable item in buttonInfo.myPlayer.clPlayer.equipable)
                {
                    if (!foundHands && item.index == buttonInfo.manager.hands.index)
                    {
                        buttonInfo.myPlayer.clPlayer.ChangeEquipment(slot, ShManager.GetEntity<ShEquipable>(entity.index));
                        foundHands = true;
                    }
                    else if (item.index == equipable.index)
                    {
                        // A later slot that still holds this item after it was placed earlier is
                        // reset to hands, so the item stays in one slot. If the item is found
                        // first, later hands slots are skipped.
                        if (foundHands)
                            buttonInfo.myPlayer.clPlayer.ChangeEquipment(slot, buttonInfo.manager.hands); // set hands as this takes the filled one
                        else
                            foundHands = true;
                    }

                    slot++;
                }

                if (!foundHands)
                {
                    buttonInfo.manager.clManager.ShowGameMessage("Please unbind an item first");
                    return;
                }

                inventoryMenu.Refill();
            }
        }
    }
}
