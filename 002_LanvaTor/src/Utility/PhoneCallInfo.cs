/*
 * Extends ButtonInfo with a PhoneCall, which the constructor stores as given, alongside the base
 * manager and parent.
 */
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class PhoneCallInfo : ButtonInfo
    {
        public PhoneCall phoneCall;

        public PhoneCallInfo(ShManager manager, RectTransform parent, PhoneCall phoneCall) : base(manager, parent)
        {
            this.phoneCall = phoneCall;
        }
    }
}
