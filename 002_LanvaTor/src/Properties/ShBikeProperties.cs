/*
 * Serialized settings for a bike-type entity, grouped by comments from Entity through
 * MovableEntity and ending in a BikeEntity group. The class has no methods, and all of these
 * groups are declared in the class itself.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ShBikeProperties : ShProperties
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

        //BikeEntity
        public float engineFactor;
        public float brakeFactor;
        public float leanForce;
        public float airControl;
        /// <summary>
        /// kickStand holds a single Collider reference; left unassigned in the Inspector it is
        /// null.
        /// </summary>
        public Collider kickStand;
    }
}
