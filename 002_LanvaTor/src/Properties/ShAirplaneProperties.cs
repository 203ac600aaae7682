/*
 * Serialized settings for an airplane-type entity, grouped by comments from Entity up to
 * PlaneEntity. It declares the same fields as ShFixedWingProperties, in the class itself rather
 * than through inheritance, and adds wheelsParent and thrustStrength under PlaneEntity.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ShAirplaneProperties : ShProperties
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
        public float uprightStrength;
        public float liftStrength;
        public float turnStrength;

        //PlaneEntity
        public GameObject wheelsParent;
        /// <summary>
        /// Like the DynamicEntity strength floats, thrustStrength has no initializer and starts at
        /// 0.
        /// </summary>
        public float thrustStrength;
    }
}
