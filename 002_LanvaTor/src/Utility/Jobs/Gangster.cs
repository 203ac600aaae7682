using LanvaTor.Entities;
using LanvaTor.Required;

namespace LanvaTor.Utility.Jobs
{
    /// <summary>
    /// A gang member. Killing a member of the gang that owns the territory opens a gang war for the
    /// killer's gang; during the war the kills between the two gangs there are counted.
    /// </summary>
    public class Gangster : Job
    {
        public override void OnKillPlayer(ShPlayer victim)
        {
            base.OnKillPlayer(victim);

            if (!victim.IsOutside() || !(victim.job is Gangster))
            {
                return;
            }

            var territory = player.manager.svManager.GetTerritory(victim.GetPosition());
            if (!territory)
            {
                return;
            }

            var victimGang = victim.job.jobIndex;
            var svTerritory = territory.svTerritory;
            if (territory.attackerIndex == JobIndex.Invalid)
            {
                if (victimGang == territory.ownerIndex && jobIndex != territory.ownerIndex)
                {
                    svTerritory.StartGangWar(jobIndex);
                }
            }
            else if (victimGang == territory.attackerIndex && jobIndex == territory.ownerIndex)
            {
                svTerritory.attackersKilled++;
                svTerritory.SendTerritoryStats();
            }
            else if (victimGang == territory.ownerIndex && jobIndex == territory.attackerIndex)
            {
                svTerritory.defendersKilled++;
                svTerritory.SendTerritoryStats();
            }
        }
    }
}
