/*
 * Serializable pairing of a ShItem with a ShTransport.
 */
using System;
using LanvaTor.Entities;

namespace LanvaTor.Utility
{
    [Serializable]
    public struct Deployable
    {
        public ShItem item;
        public ShTransport transport;
    }
}
