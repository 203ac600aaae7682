/*
 * Same fields as ShDoorProperties: hasInventory and shop flags, mainT, an integer value and a
 * spawnPoint transform.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ShApartmentProperties : ShProperties
    {
        //Entity
        public bool hasInventory;

        //GameEntity
        public bool shop;

        //ActiveEntity
        public Transform mainT;
        public int value;
        public Transform spawnPoint;
    }
}
