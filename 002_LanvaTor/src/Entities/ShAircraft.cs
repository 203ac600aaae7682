/*
 * Creates, after base initialization, a child "Forward" transform tilted angleOfAttack degrees
 * about local X. Fixed-wing alignment and SvAircraft steering measure against it, and
 * forwardStrength is the torque gain subclasses use to turn toward travel.
 */
using System;
using UnityEngine;
using LanvaTor.Required;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Collections;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class ShAircraft : ShTransport
    {
        [SerializeField]
        protected float forwardStrength;
        [SerializeField]
        protected float angleOfAttack;
        [System.NonSerialized]
        public Transform forwardT;

        public override void Initialize()
        {
            base.Initialize();
            forwardT = Util.AddChild(gameObject, "Forward").transform;
            forwardT.localEulerAngles = new Vector3(angleOfAttack, 0, 0);
        }
    }
}
