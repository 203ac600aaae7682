/*
 * Component data set through the Inspector: a horn AudioSource, a zoomFactor float and a zoomT
 * transform.
 */
using UnityEngine;

namespace LanvaTor.Properties
{
    public class ClRestrainedProperties : ClProperties
    {
        public AudioSource horn;
        public float zoomFactor;
        public Transform zoomT;
    }
}
