/*
 * Carries the fields of ShPhysicalProperties plus maxSpeed, and these fields form the opening of
 * ShSteerableProperties, ShVehicleProperties and ShWheeledProperties. Values come from the prefab,
 * and a field never set there keeps its default, such as 0 for maxSpeed.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShMovableProperties : ShProperties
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

        public float maxSpeed;
    }
}
