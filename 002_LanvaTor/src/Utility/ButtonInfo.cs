/*
 * Base data for UI buttons, holding a ShManager and a parent RectTransform; the constructor stores
 * both as passed.
 */
using LanvaTor.Managers;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class ButtonInfo
    {
        public ShManager manager;
        public RectTransform parent;

        public ButtonInfo(ShManager manager, RectTransform parent)
        {
            this.manager = manager;
            this.parent = parent;
        }
    }
}
