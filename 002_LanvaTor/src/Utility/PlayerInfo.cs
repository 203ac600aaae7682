/*
 * Extends ButtonInfo with an ShPlayer, which the constructor stores as given, alongside the base
 * manager and parent RectTransform.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class PlayerInfo : ButtonInfo
    {
        public ShPlayer player;

        public PlayerInfo(ShManager manager, RectTransform parent, ShPlayer player) : base(manager, parent)
        {
            this.player = player;
        }
    }
}
