using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShTerritoryProperties : ShProperties
	{
        public bool hasInventory;
        public bool shop;
        public Transform mainT;

        /// <summary>
        /// This is declared before value, unlike the other classes. Order only affects the
        /// inspector, since saved values match by name.
        /// </summary>
        public JobIndex ownerIndex;
        public int value;
    }
}
