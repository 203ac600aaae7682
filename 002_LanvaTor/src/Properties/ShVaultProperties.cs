using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShVaultProperties : ShProperties
	{
        /// <summary>
        /// Prefab values are matched by field name, so renames drop them.
        /// </summary>
        public bool hasInventory;
        public bool shop;
        public Transform mainT;

        public int value;

        /// <summary>
        /// If this is left unassigned, it compares equal to null under Unity's check.
        /// </summary>
        public Transform vaultTransform;
    }
}
