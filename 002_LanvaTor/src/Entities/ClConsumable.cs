/*
 * Adds a consume entry to the action list, offered only for unequipped inventory buttons, which
 * asks the server over the reliable channel to consume the item by its index.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using UnityEngine;

namespace LanvaTor.Entities
{
    public class ClConsumable : ClPlaceable
    {
		public override void RefreshActions()
		{
			actions.Add(new Action(ClManager.consumableButtons.consume, ConsumeTest, ConsumeAction));
			base.RefreshActions();
		}

		public bool ConsumeTest()
		{
			return ButtonTest() && buttonInfo.type == ButtonType.Unequipped;
		}

		public void ConsumeAction()
		{
			buttonInfo.myPlayer.clPlayer.clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.Consume, buttonInfo.invItem.item.index);
		}
	}
}
