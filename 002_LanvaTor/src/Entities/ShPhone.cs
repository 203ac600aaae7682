using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Entities
{
	public class ShPhone : ShUsable {
		
		/// <summary>
		/// The server always accepts use; clients open the phone only when no menu is already open.
		/// </summary>
		public override bool HitCheck(ref RaycastHit hit)
		{
			if(manager.isServer)
			{
				return true;
			}

			//return false if we have a menu open, otherwise true.
			return manager.clManager.currentMenu == null;
		}

		protected override void HitComplete(RaycastHit hit)
		{
			if (owner.IsClientMain())
			{
				manager.clManager.ShowPhoneMenu();
			}
		}
	}
}
