/*
 * Base-level settings only: hasInventory and shop flags, mainT and an integer value, the same
 * fields as ShATMProperties.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ShEntityProperties : ShProperties
    {
        //Entity
        public bool hasInventory;

        //GameEntity
        public bool shop;

        //ActiveEntity
        public Transform mainT;
        public int value;
    }
}
