/*
 * Lists the local player's incoming requests as RequestInfo buttons, each built from the
 * requesting player (the key) and the requested item (the value).
 */
using System.Collections.Generic;
using LanvaTor.Entities;
using LanvaTor.Utility;

namespace LanvaTor.Client.UI
{
    public class RequestsMenu : ListMenu
    {
        public override void FillButtons(params object[] args)
        {
            foreach (KeyValuePair<ShPlayer, RequestItem> request in manager.clManager.myPlayer.requests)
            {
                CreateButton(new RequestInfo(manager, contentPanel, request.Key, request.Value));
            }
        }
    }
}
