/*
 * Holds the weight label and the panel that InventoryMenu fills with the player's items.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
	public class MyInventory : MonoBehaviour
	{
        public Text weightText;
        public RectTransform myInventoryPanel;
    }
}
