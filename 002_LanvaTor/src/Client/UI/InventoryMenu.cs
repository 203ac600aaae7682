/*
 * Base for inventory screens with two grids: the main contentPanel, filled by a subclass through
 * FillMainItems, and an instantiated MyInventory panel holding the local player's items.
 * Initialize creates that panel and registers both grids before calling the base, which runs
 * FillButtons and needs myInventory. Passing an ShItem to Refill rebuilds only that item's buttons
 * in both grids. One amount panel at a time collects a number for give or take actions. CloseMenu
 * tells the server the inventory session ended.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Collections;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
	public abstract class InventoryMenu : ListMenu
	{
        [SerializeField]private MyInventory myInventoryPrefab;
        [SerializeField]private AmountPanel amountPanel;
        [SerializeField]private ButtonType myButtonType;

		protected ShPlayer myPlayer;
		protected MyInventory myInventory;
        private AmountPanel currentAmountPanel;
		protected List<GridLayoutGroup> gridLayoutGroups = new List<GridLayoutGroup>();

		// args[0] == ShItem specific reference
		protected abstract void FillMainItems(ShItem item);

		/// <summary>
		/// Keeps cells square and sized to each grid's width: a width of 400, 4 columns and 10
		/// spacing give 400/4 - 10 = 90 by 90 cells. Unity calls this when the RectTransform
		/// changes size.
		/// </summary>
		protected void OnRectTransformDimensionsChange() {
			foreach(var grid in gridLayoutGroups)
			{
				var width = ((RectTransform)grid.transform).rect.width / grid.constraintCount - grid.spacing.x;
				grid.cellSize = new Vector2(width, width);
			}
		}

        /// <summary>
        /// Empty hooks for subclasses; this class never calls them.
        /// </summary>
        public virtual void GiveAmount(int index, int amount) { }

        public virtual void TakeAmount(int index, int amount) { }

        public override void ClearButtons(params object[] args)
        {
            // args[0] = ShItem the item to clear at your inventory

            ShItem item;
            if (args.Length > 0)
            {
                // An argument that is not an ShItem becomes null, so every button is cleared.
                item = args[0] as ShItem;
            }
            else
            {
                item = null;
            }

            for (int i = buttonList.Count - 1; i >= 0; i--)
            {
                var button = buttonList[i];

                if (item)
                {
                    // With an item given, only item buttons for that item index are destroyed; all
                    // others stay.
                    if (!(button is ClItemButton itemElement) || itemElement.itemInfo.invItem.item.index != item.index)
                    {
                        continue;
                    }
                }

                Destroy(button.gameObject);
                buttonList.RemoveAt(i);
            }
        }

        public void UpdateWeightText()
        {
            myInventory.weightText.text = myPlayer.weight + "/" + myPlayer.weightLimit + "kg";
            if (myPlayer.weight > myPlayer.weightLimit) myInventory.weightText.color = Color.red;
            else myInventory.weightText.color = Color.white;
        }

        public override void FillButtons(params object[] args)
        {
            // args[0] = ShItem the item to fill at your inventory

            ShItem item;

            if (args.Length > 0)
            {
                item = args[0] as ShItem;
            }
            else
            {
                item = null;
            }

            UpdateWeightText();

			foreach (var invItem in myPlayer.myItems)
			{
				// The dictionary key is compared with item.index to select one item's entry.
				if (!item || invItem.Key == item.index)
				{
					CreateButton(new ItemInfo(manager, myInventory.myInventoryPanel, invItem.Value, false, invItem.Value.item.GetSortableName(), myButtonType));
				}
			}

			// The same filter, or null for all items, is passed on to the subclass's main grid.
			FillMainItems(item);
        }

        public override void Initialize(ShManager manager, params object[] args)
		{
			myPlayer = manager.clManager.myPlayer;
			myInventory = Instantiate(myInventoryPrefab, transform, false);

			gridLayoutGroups.Add(contentPanel.GetComponent<GridLayoutGroup>());
			gridLayoutGroups.Add(myInventory.myInventoryPanel.GetComponent<GridLayoutGroup>());

			// Sizes the cells right after both grids are registered.
			OnRectTransformDimensionsChange();

			base.Initialize(manager, args);
		}

        public void AmountPanel(UnityAction action)
        {
            // If a panel is already open, the new action is not attached and the open panel keeps
            // its first listener.
            if (!currentAmountPanel)
            {
                currentAmountPanel = Instantiate(amountPanel, transform, false);
                currentAmountPanel.okayButton.onClick.AddListener(action);
            }
        }

        public int GetCurrentAmount()
        {
            // Returns 0 when no amount panel is open.
            if (currentAmountPanel)
            {
                return Util.TryParseInt(currentAmountPanel.inputField.text);
            }
            else
            {
                return 0;
            }
        }

        public override void DestroyMenu()
		{
			base.DestroyMenu();

			// Clears the other entity's item and trade lists after the menu is gone, if there is
			// another entity.
			if (myPlayer.otherEntity)
			{
				myPlayer.otherEntity.myItems.Clear();
                myPlayer.otherEntity.tradeItems.Clear();
            }
		}

        public override void CloseMenu()
        {
            // Only CloseMenu tells the server; a direct DestroyMenu sends no StopInventory
            // packet.
            manager.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.StopInventory);
            base.CloseMenu();
        }

        public void DestroyAmountPanel()
        {
            if (currentAmountPanel)
            {
                Destroy(currentAmountPanel.gameObject);
                currentAmountPanel = null;
            }
        }
    }
}
