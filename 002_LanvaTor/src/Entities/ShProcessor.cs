/*
 * Converts items for a player. ProcessTest checks that every input is held in the required count
 * and notifies the player of the first shortfall. Process removes all inputs and then adds all
 * outputs without checking, so ProcessTest must pass first. Inputs whose prefab lookup yields no
 * item are skipped by the test.
 */
using LanvaTor.Utility.Networking;
using LanvaTor.Entities;
using UnityEngine;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class ShProcessor : ShFurniture
    {
		[SerializeField]
		protected InventoryStruct[] input;
		[SerializeField]
		protected InventoryStruct[] output;

		public bool ProcessTest(ShPlayer player)
		{
			foreach (var item in input)
			{
				var itemProperties = ShManager.GetEntity<ShItem>(Util.GetPrefabIndex(item.itemName));
				if (itemProperties && player.MyItemCount(itemProperties.index) < item.count)
				{
					player.svPlayer.Send(SvSendType.Self, Channel.Unsequenced, (byte)SendOpcodes.Notification, "Don't have enough " + itemProperties.itemName);
					return false;
				}
			}
			return true;
		}

		public void Process(ShPlayer player)
		{

			foreach (var item in input)
			{
				player.TransferItem(DeltaInv.RemoveFromMe, Util.GetPrefabIndex(item.itemName), item.count, true);
			}

			foreach (var item in output)
			{
				player.TransferItem(DeltaInv.AddToMe, Util.GetPrefabIndex(item.itemName), item.count, true);
			}

		}

	}
}
