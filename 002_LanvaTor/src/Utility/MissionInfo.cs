/*
 * Extends ButtonInfo with a Mission, which the constructor stores alongside the base manager and
 * parent.
 */
using LanvaTor.Managers;
using LanvaTor.Utility.Missions;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class MissionInfo : ButtonInfo
    {
        public Mission mission;

        public MissionInfo(ShManager manager, RectTransform parent, Mission mission) : base(manager, parent)
        {
            this.mission = mission;
        }
    }
}
