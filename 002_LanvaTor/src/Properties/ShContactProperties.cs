/*
 * Declares the same fields as ShExplosionProperties: the shared groups through CombativeEntity,
 * including maxStat; a Movable Entity group reduced to positionRB and waterDrag; and a Projectile
 * Entity group with velocity and collectedItem. It matches ShBulletProperties without that class's
 * Damage Entity group.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ShContactProperties : ShProperties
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
