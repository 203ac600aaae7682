/*
 * Holds serialized settings in comment-labelled groups running from Entity through GameEntity,
 * ActiveEntity, CombativeEntity and MovableEntity to DynamicEntity. It has no methods, so every
 * value comes from the Inspector or from code that writes the public fields; with no initializers,
 * numbers start at 0, flags at false and references at null.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ShAircraftProperties : ShProperties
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
        /// A byte, so state holds only 0 to 255; it starts at 0 when nothing is assigned.
        /// </summary>
        public byte state;
        public WheelCollider[] wheels;
        public int steeringCount;
        public float maxSteeringAngle;
        public float minSteeringAngle;
        
        //DynamicEntity
        public float forwardStrength;
        public float angleOfAttack;
    }
}
