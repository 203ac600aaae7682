/*
 * Extends the ShItemProperties field list with grip, moveSpeed and ammoItem and stops there,
 * before the burstSize and use fields of ShUsableProperties. ShLightProperties repeats this exact
 * list and adds lightSource.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShShieldProperties : ShProperties
	{
        public bool hasInventory;
        public bool shop;
        public Transform mainT;

        public int value;
        public Seat[] seats;
        public float viewAngleLimit;
        public Transform exitTransform;
        public ThrownEntity[] thrownEntities;
        public int ammoMax;
        public float fireDelay;
        public AudioSource fireSound;
        public GameObject hideInterior;
        public Transform turretT;
        public Transform barrelT;

        public string itemName;
        public bool needItem;
        public bool illegal;
        public ShReference license;
        public float weight;

        public Grip grip;
        /// <summary>
        /// Defaults to 0 when a prefab leaves it unset.
        /// </summary>
        public float moveSpeed;
        public ShReference ammoItem;
    }
}
