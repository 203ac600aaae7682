/*
 * Button data for one display mode, made of width, height, refresh rate and a fullscreen flag,
 * each stored as given on top of the base manager and parent.
 */
using LanvaTor.Managers;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class ResolutionInfo : ButtonInfo
    {
        public int width;
        public int height;
        public int refreshRate;
        public bool fullscreen;

        public ResolutionInfo(ShManager manager, RectTransform parent, int width, int height, int refreshRate, bool fullscreen) : base(manager, parent)
        {
            this.width = width;
            this.height = height;
            this.refreshRate = refreshRate;
            this.fullscreen = fullscreen;
        }
    }
}
