/*
 * Serialized settings for an emergency-vehicle entity: the shared groups through MovableEntity,
 * then a CarEntity group with engineFactor and brakeFactor. The class holds values only and has no
 * methods.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ShEmergencyVehicleProperties : ShProperties
    {
        //Entity
        public bool hasInventory;

        //GameEntity
        public bool shop;

        //ActiveEntity
        public Transform mainT;
        public int value;
        public Seat[] seats;
        public float viewAngleLimit;
        public Transform exitTransform;

        //CombativeEntity
        public ThrownEntity[] thrownEntities;
        public int ammoMax;
        public float fireDelay;
        public AudioSource fireSound;
        public GameObject hideInterior;
        public Transform turretT;
        public Transform barrelT;
        public float maxStat;

        //MovableEntity
        public Rigidbody positionRB;
        public float waterDrag;
        public float maxSpeed;
        /// <summary>
        /// A byte, so state holds only values 0 to 255.
        /// </summary>
        public byte state;
        public WheelCollider[] wheels;
        public int steeringCount;
        public float maxSteeringAngle;
        public float minSteeringAngle;

        //CarEntity
        public float engineFactor;
        /// <summary>
        /// brakeFactor, like engineFactor, starts at 0 until a value is assigned.
        /// </summary>
        public float brakeFactor;
    }
}
