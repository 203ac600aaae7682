/*
 * Has the same fields as ShContactProperties: groups through CombativeEntity with maxStat, a
 * two-field Movable Entity group and a Projectile Entity group. Unlike ShBulletProperties, it has
 * no damage field.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ShExplosionProperties : ShProperties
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

        //Movable Entity
        public Rigidbody positionRB;
        public float waterDrag;

        //Projectile Entity
        public float velocity;
        public ShReference collectedItem;
    }
}
