/*
 * Wheeled transports follow a path by running the base MoveTo and then MoveSimple, which turns the
 * next two path points into throttle and steering input.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using LanvaTor.API;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using LanvaTor.Collections;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class SvWheeled : SvTransport
    {   
        protected override void MoveTo(Vector3 next, Vector3 nextNext)
        {
            base.MoveTo(next, nextNext);

            MoveSimple(next, nextNext);
        } 
    }
}
