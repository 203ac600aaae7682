/*
 * Holds the ShUsableProperties fields plus a single thrownEntity reference, which is the only
 * field that sets it apart. It also keeps the thrownEntities array of ThrownEntity values from the
 * copied block, which is a separate field with a different type.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShProjectileProperties : ShProperties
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
        public float moveSpeed;
        public ShReference ammoItem;
        public byte burstSize;
        public float useDelay;
        public bool fireAnimation;

        public AudioSource useSound;

        /// <summary>
        /// This is a single ShReference, unlike the ThrownEntity[] thrownEntities field above; the
        /// two are independent, and neither is filled from the other here.
        /// </summary>
        public ShReference thrownEntity;
    }
}
