/*
 * Holds the fields of ShUsableProperties followed by placeableEntity and showInHand, on a
 * component derived from the abstract ShProperties. The same list opens ShProcessorProperties,
 * which adds input and output, and ShSeedProperties, which adds growTime.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShPlaceableProperties : ShProperties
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
        /// Stored as an ShReference, like license and ammoItem; this class only holds the value and
        /// resolves nothing.
        /// </summary>
        public ShReference placeableEntity;
        public bool showInHand;
    }
}
