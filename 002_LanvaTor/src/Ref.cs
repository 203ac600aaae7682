/*
 * Declares serializable reference types that carry only an entity name, with empty subclasses for
 * the Sh, Cl and Sv prefixes. It also declares client property classes derived from ClProperties
 * that hold public fields for sounds, transforms, effects and tuning values, one class per entity
 * kind. The classes contain no logic, only grouped fields, and many of them repeat the same field
 * set.
 */
using LanvaTor.Utility;
using System;
using UnityEngine;

namespace LanvaTor
{
    namespace Required
    {
        /// <summary>
        /// Base of the three reference subclasses; entityName is the only data, and since the
        /// subclasses add no fields they differ only in type.
        /// </summary>
        [Serializable]
        public class Reference
        {
            public string entityName;
        }

        [Serializable]
        public class ShReference : Reference
        {
        }

        [Serializable]
        public class ClReference : Reference
        {
        }

        [Serializable]
        public class SvReference : Reference
        {
        }
    }
}
namespace LanvaTor.Properties
{
    /// <summary>
    /// Same field set as ClAirplaneProperties, ClFixedWingProperties and ClHeloProperties: horn,
    /// collision and engine sounds, collision clips, engine transform, light object, gear count and
    /// ratio, and rotors.
    /// </summary>
    public class ClAircraftProperties : ClProperties
    {
        public AudioSource horn, collisionSource, engineSound;
        public AudioClip[] collisionClips;
        public Transform engineTransform;
        public GameObject lightsObject;
        public int gears;
        public float gearRatio;
        public Required.Rotor[] rotors;
    }
    public class ClAirplaneProperties : ClProperties
    {
        public AudioSource horn, collisionSource, engineSound;
        public AudioClip[] collisionClips;
        public Transform engineTransform;
        public GameObject lightsObject;
        public int gears;
        public float gearRatio;
        public Required.Rotor[] rotors;
    }
    /// <summary>
    /// No fields of its own, like the ATM, death zone, door and entity classes, so only what
    /// ClProperties declares applies.
    /// </summary>
    public class ClApartmentProperties : ClProperties
    {
    }
    public class ClATMProperties : ClProperties
    {
    }
    /// <summary>
    /// Same fields as ClBoatProperties plus a skidSound.
    /// </summary>
    public class ClBikeProperties : ClProperties
    {
        public AudioSource horn, collisionSource, engineSound, skidSound;
        public AudioClip[] collisionClips;
        public Transform engineTransform;
        public GameObject lightsObject;
        public int gears;
        public float gearRatio;
    }
    /// <summary>
    /// The aircraft field set without rotors.
    /// </summary>
    public class ClBoatProperties : ClProperties
    {
        public AudioSource horn, collisionSource, engineSound;
        public AudioClip[] collisionClips;
        public Transform engineTransform;
        public GameObject lightsObject;
        public int gears;
        public float gearRatio;
    }
    /// <summary>
    /// Shares its fields with ClContactProperties, ClEffectProperties and ClExplosionProperties:
    /// horn, collision source and clips, and an EffectPrefab named for use on destroy.
    /// </summary>
    public class ClBulletProperties : ClProperties
    {
        public AudioSource horn, collisionSource;
        public AudioClip[] collisionClips;
        public Required.EffectPrefab effectOnDestroy;
    }
    /// <summary>
    /// The horn, zoomFactor and zoomT set here is repeated by the detonator, equipable,
    /// extinguisher, furniture, gun and healer classes.
    /// </summary>
    public class ClConsumableProperties : ClProperties
    {
        public AudioSource horn;
        public float zoomFactor;
        public Transform zoomT;
    }
    public class ClContactProperties : ClProperties
    {
        public AudioSource horn, collisionSource;
        public AudioClip[] collisionClips;
        public Required.EffectPrefab effectOnDestroy;
    }
    /// <summary>
    /// Horn only, as in ClDestroyableProperties and ClFireProperties.
    /// </summary>
    public class ClDamageProperties : ClProperties
    {
        public AudioSource horn;
    }
    public class ClDeathZoneProperties : ClProperties
    {
    }
    public class ClDestroyableProperties : ClProperties
    {
        public AudioSource horn;
    }
    public class ClDetonatorProperties : ClProperties
    {
        public AudioSource horn;
        public float zoomFactor;
        public Transform zoomT;
    }
    public class ClDoorProperties : ClProperties
    {
    }
    public class ClEffectProperties : ClProperties
    {
        public AudioSource horn, collisionSource;
        public AudioClip[] collisionClips;
        public Required.EffectPrefab effectOnDestroy;
    }
    public class ClEntityProperties : ClProperties
    {
    }
    public class ClEquipableProperties : ClProperties
    {
        public AudioSource horn;
        public float zoomFactor;
        public Transform zoomT;
    }
    public class ClExplosionProperties : ClProperties
    {
        public AudioSource horn, collisionSource;
        public AudioClip[] collisionClips;
        public Required.EffectPrefab effectOnDestroy;
    }
    public class ClExtinguisherProperties : ClProperties
    {
        public AudioSource horn;
        public float zoomFactor;
        public Transform zoomT;
    }
    public class ClFireProperties : ClProperties
    {
        public AudioSource horn;
    }
    public class ClFixedWingProperties : ClProperties
    {
        public AudioSource horn, collisionSource, engineSound;
        public AudioClip[] collisionClips;
        public Transform engineTransform;
        public GameObject lightsObject;
        public int gears;
        public float gearRatio;
        public Required.Rotor[] rotors;
    }
    public class ClFurnitureProperties : ClProperties
    {
        public AudioSource horn;
        public float zoomFactor;
        public Transform zoomT;
    }
    public class ClGunProperties : ClProperties
    {
        public AudioSource horn;
        public float zoomFactor;
        public Transform zoomT;
    }
    public class ClHealerProperties : ClProperties
    {
        public AudioSource horn;
        public float zoomFactor;
        public Transform zoomT;
    }
    public class ClHeloProperties : ClProperties
    {
        public AudioSource horn, collisionSource, engineSound;
        public AudioClip[] collisionClips;
        public Transform engineTransform;
        public GameObject lightsObject;
        public int gears;
        public float gearRatio;
        public Required.Rotor[] rotors;
    }

}
