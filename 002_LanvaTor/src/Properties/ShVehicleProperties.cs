/*
 * Matches ShSteerableProperties and ShWheeledProperties field for field. The wheel data pairs a
 * WheelCollider array with steeringCount, an int that the class does not tie to the array length,
 * so it can be set larger than the number of wheels held.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShVehicleProperties : ShProperties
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

        public byte state;
        
        /// <summary>
        /// WheelCollider components from the prefab; an element left empty is null.
        /// </summary>
        public WheelCollider[] wheels;
        public int steeringCount;
        public float maxSteeringAngle;
        public float minSteeringAngle;
        public float engineFactor;
        public float brakeFactor;
    }
}
