/*
 * Lists one button per mission in the manager. Arguments are ignored, so every refill rebuilds the
 * full list.
 */
using LanvaTor.Utility;
using LanvaTor.Utility.Missions;

namespace LanvaTor.Client.UI
{
	public class MissionsMenu : ListMenu
	{
        public override void FillButtons(params object[] args)
        {
            foreach (var mission in manager.missions)
            {
                CreateButton(new MissionInfo(manager, contentPanel, mission));
            }
        }
    }
}
