/*
 * Has the same field list as ShMineAPProperties: the fields of ShPhysicalProperties plus velocity
 * and collectedItem. The two classes are related only through the abstract ShProperties base, so a
 * GetComponent lookup for one type will not find the other, even though their data is identical.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShMineATProperties : ShProperties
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
