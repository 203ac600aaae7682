/*
 * Serialized settings for a helicopter entity: shared groups through MovableEntity, a
 * DynamicEntity group with only forwardStrength and angleOfAttack, and a HelicopterEntity group.
 * Its fields match ShAircraftProperties apart from the added rotorCollider and cyclicStrength.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ShHeloProperties : ShProperties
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
        /// A byte, so state is limited to 0 through 255.
        /// </summary>
        public byte state;
        public WheelCollider[] wheels;
        public int steeringCount;
        public float maxSteeringAngle;
        public float minSteeringAngle;

        //DynamicEntity
        public float forwardStrength;
        public float angleOfAttack;

        //HelicopterEntity
        public BoxCollider rotorCollider;
        /// <summary>
        /// cyclicStrength is a float that starts at 0 when no value is set.
        /// </summary>
        public float cyclicStrength;
    }
}
