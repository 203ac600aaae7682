/*
 * Serializable pair of a rotor hub transform and an axis vector.
 */
using System;
using UnityEngine;

namespace LanvaTor.Required
{
    [Serializable]
    public struct Rotor
    {
        public Transform rotorHubT;
        public Vector3 axis;
    }
}
