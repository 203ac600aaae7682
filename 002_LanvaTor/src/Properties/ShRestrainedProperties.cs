/*
 * Prefab data that matches ShUsableProperties with one extra ShReference, otherRestrained. Like
 * the other property classes it only stores values. It has no Awake or other Unity callbacks, so
 * nothing is computed or checked when the component loads.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShRestrainedProperties : ShProperties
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
        /// Set on the prefab; this class does not detect a missing value.
        /// </summary>
        public ShReference otherRestrained;
    }
}
