/*
 * Adds a process action ahead of the furniture actions. It is offered only for entities lying in
 * the world and asks the server to run the Process progress action on this entity's ID.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using UnityEngine;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities {
	public class ClProcessor : ClFurniture
    {
		public override void RefreshActions()
		{
			actions.Add(new Action(ClManager.processorButtons.process, ProcessTest, ProcessAction));
			base.RefreshActions();
		}

		// only when on the ground
		protected bool ProcessTest()
        {
			return entity.isWorldEntity;
        }
		
        protected void ProcessAction()
        {
			clManager.SendToServer(Channel.Reliable, (byte)ReceiveOpcodes.ProgressAction, ProgressIndex.Process, entity.ID);
		}

	}
}
