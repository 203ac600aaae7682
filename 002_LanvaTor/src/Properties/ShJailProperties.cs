using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShJailProperties : ShProperties
	{
        /// <summary>
        /// Unity keeps prefab values by field name, so renaming one loses them.
        /// </summary>
        public bool hasInventory;
        public bool shop;
        public Transform mainT;

        public int value;
    }
}
