/*
 * Has the same fields as ShMineAPProperties and ShMineATProperties: the ShPhysicalProperties set
 * plus velocity and collectedItem. The values live in the prefab, and renaming a field without
 * FormerlySerializedAs loses what existing prefabs stored for it.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShThrownProperties : ShProperties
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

        public float velocity;
        public ShReference collectedItem;
    }
}
