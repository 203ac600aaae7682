using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    //Properties Attached to the Items Prefab, cannot use custom class
    public class ShSafeProperties : ShProperties
    {
        /// <summary>
        /// Unity saves these by field name, and renaming one loses the prefab value.
        /// </summary>
        public bool hasInventory;
        public bool shop;
        public Transform mainT;

        public int value;
    }
}
