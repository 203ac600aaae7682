/*
 * Lists one button per phone call held by the manager; arguments are ignored.
 */
using LanvaTor.Utility;

namespace LanvaTor.Client.UI
{
	public class PhoneMenu : ListMenu
	{
		public override void FillButtons(params object[] args)
		{
            foreach(var phoneCall in manager.phoneCalls)
            {
                CreateButton(new PhoneCallInfo(manager, contentPanel, phoneCall));
            }
		}
	}
}
