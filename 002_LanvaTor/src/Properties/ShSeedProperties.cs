/*
 * Carries the fields of ShPlaceableProperties plus growTime, so it matches ShProcessorProperties
 * except that this float replaces the input and output arrays. No field is validated, and a
 * growTime of 0 is stored as it is.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShSeedProperties : ShProperties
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

        public ShReference placeableEntity;
        public bool showInHand;
        /// <summary>
        /// A float in whatever time unit the reading code assumes; nothing here converts or bounds
        /// it.
        /// </summary>
        public float growTime;
    }
}
