/*
 * Entity-level settings plus a DeathZone group with startRadius and shrinkRate floats, both 0
 * until assigned.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ShDeathZoneProperties : ShProperties
    {
        //Entity
        public bool hasInventory;

        //GameEntity
        public bool shop;

        //ActiveEntity
        public Transform mainT;
        public int value;

        //DeathZone Entity
        public float startRadius;
        public float shrinkRate;
    }
}
