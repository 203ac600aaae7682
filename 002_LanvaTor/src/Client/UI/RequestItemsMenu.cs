/*
 * Lists every request item held by the manager, adding one RequestItemInfo button per entry to the
 * content panel.
 */
using LanvaTor.Entities;
using LanvaTor.Utility;

namespace LanvaTor.Client.UI
{
    public class RequestItemsMenu : ListMenu
    {
        public override void FillButtons(params object[] args)
        {
            foreach (RequestItem request in manager.requestItems)
            {
                CreateButton(new RequestItemInfo(manager, contentPanel, request));
            }
        }
    }
}
