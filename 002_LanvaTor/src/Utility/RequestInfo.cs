/*
 * Two button-data classes for requests: RequestItemInfo carries only a RequestItem, while
 * RequestInfo pairs a RequestItem with an ShPlayer.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using UnityEngine;

namespace LanvaTor.Utility
{
    public class RequestItemInfo : ButtonInfo
    {
        public RequestItem requestItem;

        public RequestItemInfo(ShManager manager, RectTransform parent, RequestItem requestItem) : base(manager, parent)
        {
            this.requestItem = requestItem;
        }
    }
    /// <summary>
    /// Has the same base data as RequestItemInfo plus a player; the two classes are siblings, not
    /// parent and child.
    /// </summary>
    public class RequestInfo : ButtonInfo
    {
        public ShPlayer player;
        public RequestItem requestItem;

        public RequestInfo(ShManager manager, RectTransform parent, ShPlayer player, RequestItem requestItem) : base(manager, parent)
        {
            this.player = player;
            this.requestItem = requestItem;
        }
    }
}
