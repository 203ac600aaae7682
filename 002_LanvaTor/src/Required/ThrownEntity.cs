/*
 * Serializable thrown-entity entry: a name, a start transform and a particle system.
 */
using System;
using UnityEngine;

namespace LanvaTor.Required
{
    [Serializable]
    public struct ThrownEntity
    {
        public string thrownName;
        public Transform startPositionT;
        public ParticleSystem particles;
    }
}
