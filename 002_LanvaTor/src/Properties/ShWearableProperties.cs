/*
 * Adds skinnedMesh, type and protection to the ShItemProperties field list, without the grip,
 * moveSpeed or use fields in between. type is a WearableType and protection is a float, and both
 * are stored unchecked as the prefab sets them.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShWearableProperties : ShProperties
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

        /// <summary>
        /// A SkinnedMeshRenderer from the prefab; it is null when unassigned.
        /// </summary>
        public SkinnedMeshRenderer skinnedMesh;
        public WearableType type;
        public float protection;
    }
}
