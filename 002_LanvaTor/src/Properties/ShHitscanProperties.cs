/*
 * Serialized settings for a hitscan item: shared groups through CombativeEntity without maxStat,
 * then the ItemReference, RestictedItem, TransportableItem, EquipableItem, DamageItem and
 * RangedItem groups. ShExtinguisherProperties, ShGunProperties and ShHealerProperties declare this
 * same field set, and each adds one more group.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class ShHitscanProperties : ShProperties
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
        /// <summary>
        /// flashParticles is a ParticleSystem reference; range, beside it, is a float that starts
        /// at 0.
        /// </summary>
        public ParticleSystem flashParticles;
    }
}
