/*
 * Serialized settings for a gun item: shared groups through CombativeEntity without maxStat, the
 * item groups through RangedItem, and a GunItem group. It carries two damage-related fields, the
 * DamageItem damageIndex and the GunItem damage float; both are declared here, and nothing in the
 * class relates one to the other.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ShGunProperties : ShProperties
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

        //ItemReference
        public string itemName;

        //RestictedItem
        public bool needItem;
        public bool illegal;
        public ShReference license;

        //TransportableItem
        public float weight;
        public Grip grip;
        public float moveSpeed;

        //EquipableItem
        public ShReference ammoItem;
        /// <summary>
        /// burstSize is a byte, so it ranges from 0 to 255.
        /// </summary>
        public byte burstSize;
        public float useDelay;
        public bool fireAnimation;
        public AudioSource useSound;

        //DamageItem
        public DamageIndex damageIndex;

        //RangedItem
        public float range;
        public ParticleSystem flashParticles;

        //GunItem
        public float damage;
        public float accuracy;
        public float recoil;
        /// <summary>
        /// clipSize is an int, separate from ammoMax in the CombativeEntity group.
        /// </summary>
        public int clipSize;
        public ParticleSystem smokeParticles;
        public AudioSource clickSound;
        public AudioSource reloadSound;
    }
}
