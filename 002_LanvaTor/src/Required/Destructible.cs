using System;
using UnityEngine;

namespace LanvaTor.Required
{
    /// <summary>
    /// A map prop with a rigidbody (traffic light, lamp post, fence). It is not a networked
    /// entity: each side keeps its own.
    /// </summary>
    public class Destructible : MonoBehaviour
    {
        [NonSerialized] public Transform mainT;
        [NonSerialized] public Rigidbody rb;

        /// <summary>
        /// The server keeps props fixed in place; on a client they are loose bodies that a
        /// vehicle can knock over.
        /// </summary>
        public void Initialize(bool server)
        {
            mainT = transform;
            rb = GetComponent<Rigidbody>();
            rb.isKinematic = server;
        }
    }
}
