/*
 * Has the same fields as ShDamageProperties and ShFireProperties, ending at the CombativeEntity
 * group with maxStat; it has no movement or item fields.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ShDestroyableProperties : ShProperties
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
        /// <summary>
        /// maxStat is a float with no initializer, so it starts at 0.
        /// </summary>
        public float maxStat;
    }
}
