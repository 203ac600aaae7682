/*
 * Prefab component that stores values set in the Inspector and has no behaviour. It holds the
 * fourteen-field block that opens ShMountableProperties, followed by itemName, needItem, illegal,
 * license and weight. It derives directly from ShProperties, so a call to
 * GetComponent<ShItemProperties> does not return the Sh classes that repeat these fields.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShItemProperties : ShProperties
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
    }
}
