/*
 * Serializable seat made of a position transform and a stance index.
 */
using System;
using UnityEngine;

namespace LanvaTor.Required
{
    [Serializable]
    public struct Seat
    {
        public Transform seatPositionT;
        public StanceIndex stanceIndex;
    }
}
