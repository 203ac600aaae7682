/*
 * Keeps the same fields as ShShieldProperties plus lightSource, with their values saved in the
 * prefab rather than set in code here. The two classes share no base other than ShProperties, so a
 * field added to one has to be added to the other by hand.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShLightProperties : ShProperties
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

        public Light lightSource;
    }
}
