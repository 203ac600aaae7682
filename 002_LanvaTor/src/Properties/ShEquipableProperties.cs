/*
 * Serialized settings for an equipable item: shared groups through CombativeEntity without
 * maxStat, then ItemReference, RestictedItem, TransportableItem and EquipableItem groups. Its
 * EquipableItem group holds only ammoItem; the Extinguisher, Furniture, Gun, Healer and Hitscan
 * classes extend that group with burstSize, useDelay, fireAnimation and useSound.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ShEquipableProperties : ShProperties
    {
        //Entity
        public bool hasInventory;

        //GameEntity
        public bool shop;

        //ActiveEntity
        public Transform mainT;
        public int value;
        public Seat[] seats;
        public float viewAngleLimit;
        public Transform exitTransform;

        //CombativeEntity
        public ThrownEntity[] thrownEntities;
        public int ammoMax;
        public float fireDelay;
        public AudioSource fireSound;
        public GameObject hideInterior;
        public Transform turretT;
        public Transform barrelT;

        //ItemReference
        public string itemName;

        //RestictedItem
        public bool needItem;
        public bool illegal;
        public ShReference license;

        //TransportableItem
        public float weight;
        public Grip grip;
        public float moveSpeed;

        //EquipableItem
        public ShReference ammoItem;
    }
}
