using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShScalableProperties : ShProperties
	{
        /// <summary>
        /// Prefab values are tied to these field names, and a rename drops them.
        /// </summary>
        public bool hasInventory;
        public bool shop;
        public Transform mainT;

        public int value;
    }
}
