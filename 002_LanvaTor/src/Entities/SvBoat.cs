/*
 * Runs the shared MoveSimple steering after base MoveTo, and limits navigation to the water mask.
 */
using UnityEngine;
using LanvaTor.Utility;

namespace LanvaTor.Entities
{
    public class SvBoat : SvTransport
    {
        protected override void MoveTo(Vector3 next, Vector3 nextNext)
        {
            base.MoveTo(next, nextNext);
            MoveSimple(next, nextNext);
        }

        public override int GetNavMask
        {
            get { return NavMaskIndex.waterMask; }
        }
    }
}
