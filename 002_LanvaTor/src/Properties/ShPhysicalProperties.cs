/*
 * Extends the ShMountableProperties field block with maxStat, positionRB and waterDrag. This set
 * is copied at the head of the mine, thrown and movable property classes. positionRB is a
 * Rigidbody reference saved in the prefab, and it is null when nothing is assigned.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShPhysicalProperties : ShProperties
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

        public float maxStat;
        public Rigidbody positionRB;
        public float waterDrag;
    }
}
