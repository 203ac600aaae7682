/*
 * Prefab data component whose fields match ShMineATProperties and ShThrownProperties exactly: the
 * fields of ShPhysicalProperties followed by velocity and collectedItem. Unity saves public fields
 * by name, so renaming one here without a FormerlySerializedAs attribute drops the value that
 * existing prefabs stored for it.
 */
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Properties
{
	//Properties Attached to the Items Prefab, cannot use custom class
	public class ShMineAPProperties : ShProperties
	{
        public bool hasInventory;
        public bool shop;
        public Transform mainT;

        public int value;
        public Seat[] seats;
        public float viewAngleLimit;
        public Transform exitTransform;
        public ThrownEntity[] thrownEntities;
        public int ammoMax;
        public float fireDelay;
        public AudioSource fireSound;
        public GameObject hideInterior;
        public Transform turretT;
        public Transform barrelT;

        public float maxStat;
        public Rigidbody positionRB;
        public float waterDrag;

        public float velocity;
        public ShReference collectedItem;
    }
}
