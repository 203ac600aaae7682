/*
 * Serialized settings for a fixed-wing entity, grouped from Entity through MovableEntity and then
 * a DynamicEntity group of five strength and angle floats. ShAirplaneProperties declares these
 * same fields and adds a PlaneEntity group.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ShFixedWingProperties : ShProperties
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
        /// <summary>
        /// uprightStrength, liftStrength and turnStrength are added to the two DynamicEntity fields
        /// that ShAircraftProperties and ShHeloProperties also declare.
        /// </summary>
        public float uprightStrength;
        public float liftStrength;
        public float turnStrength;
    }
}
