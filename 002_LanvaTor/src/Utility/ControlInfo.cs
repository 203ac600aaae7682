/*
 * Extends ButtonInfo with an InputButton; the constructor never sets the function field, so it
 * stays null until assigned separately.
 */
using LanvaTor.Managers;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class ControlInfo : ButtonInfo
    {
        public string function;
        public InputButton buttonInput;

        public ControlInfo(ShManager manager, RectTransform parent, InputButton buttonInput) : base(manager, parent)
        {
            this.buttonInput = buttonInput;
        }
    }
}
