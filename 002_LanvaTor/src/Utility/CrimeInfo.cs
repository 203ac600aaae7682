/*
 * Extends ButtonInfo with an ShPlayer and an Offense; the constructor stores both as given,
 * alongside the base manager and the parent RectTransform.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class CrimeInfo : ButtonInfo
    {
        public ShPlayer player;
        public Offense offense;

        public CrimeInfo(ShManager manager, RectTransform parent, ShPlayer player, Offense offense) : base(manager, parent)
        {
            this.player = player;
            this.offense = offense;
        }
    }
}
