/*
 * Fills the main grid with every furniture entry as a disabled button, priced at its value with a
 * count of 0. The title shows the interior's item count over the apartment limit.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
	public class FurnitureMenu : InventoryMenu
	{
		[SerializeField]private Text titleText;

		// args[0] == ShItem specific reference
		protected override void FillMainItems(ShItem item)
		{
			var count = myPlayer.CurrentInteriorItemCount();
			titleText.text = $"Furniture ({count}/{manager.apartmentLimit})";
			// Red marks a count above the limit; a count exactly at the limit stays white.
			if (count > manager.apartmentLimit) titleText.color = Color.red;
			else titleText.color = Color.white;
			foreach(var furniture in SceneManager.Instance.furnitureCollection.Values)
			{
				var inventoryItem = new InventoryItem(furniture, 0, furniture.value);
				if (!item || furniture.index == item.index)
				{
					CreateButton(new ItemInfo(manager, contentPanel, inventoryItem, true, furniture.GetSortableName(), ButtonType.Disabled));
				}
			}
		}
	}
}
