/*
 * Offers put-on for unequipped buttons and take-off for equipped ones. Putting on sends this
 * wearable's index. Taking off sends the index of the manager's nullWearable entry for this
 * wearable's type.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Entities 
{
	public class ClWearable : ClItem
	{
		[SerializeField]
		protected ShWearable wearable;

		public override void RefreshActions()
		{
			actions.Add(new Action(ClManager.wearableButtons.putOn, PutOnTest, PutOnAction));
			actions.Add(new Action(ClManager.wearableButtons.takeOff, TakeOffTest, TakeOffAction));
			base.RefreshActions();
		}

		protected bool PutOnTest()
		{
			return ButtonTest() && buttonInfo.type == ButtonType.Unequipped;
		}

		protected bool TakeOffTest()
        {
			return ButtonTest() && buttonInfo.type == ButtonType.Equipped;
        }

		protected void PutOnAction()
		{
			buttonInfo.myPlayer.clPlayer.SendWearable(entity.index);
		}

		protected void TakeOffAction()
        {
			buttonInfo.myPlayer.clPlayer.SendWearable(buttonInfo.manager.nullWearable[(int)wearable.type].index);
		}

	}
}
