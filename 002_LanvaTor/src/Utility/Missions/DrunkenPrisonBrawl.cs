/*
 * Prison brawl variant. After the base places everyone in a random jail and sends the count, every
 * participant is also made intoxicated.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;

namespace LanvaTor.Utility.Missions
{
    public class DrunkenPrisonBrawl : PrisonBrawl
    {
        public DrunkenPrisonBrawl(ShManager manager, byte index, string name) : base(manager, index, name) { }

        public override void EnterMission()
        {
            base.EnterMission();
            foreach (ShPlayer player in manager.svManager.missionPlayers)
            {
                // Starts the Intoxicated effect on every participant.
                player.StartEffect(EffectIndex.Intoxicated);
            }
        }
    }
}
