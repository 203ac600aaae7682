/*
 * Server side of a territory that is always subscription-based and runs one gang war at a time.
 * StartGangWar sets kill limits and a deadline and marks the attacker. The Defend coroutine then
 * polls the kill counters until a limit or the deadline decides the winner. EndGangWar stores the
 * result and clears the attacker. Owner and attacker changes reach subscribed players through
 * SvSetTerritory, and late joiners get them through the activate payload.
 */
using System;
using System.Collections;

using UnityEngine;

using LanvaTor.Required;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Collections;
using LanvaTor.Utility.Networking;

namespace LanvaTor.Entities
{
    public class SvTerritory : SvEntity
    {
        public ShTerritory territory;

        private float endTime;
        [NonSerialized] public int attackerLimit;
        [NonSerialized] public int defenderLimit;
        public float attackTime;
        [NonSerialized] public int attackersKilled;
        [NonSerialized] public int defendersKilled;

        public override void Initialize()
        {
            // Created before base.Initialize so the entity is subscription-based when it first
            // announces itself.
            subscribers = new IDCollection<ShPlayer>();
            // Registers this territory with the manager at its position.
            svManager.SetTerritory(entity.GetPosition(), territory);

            base.Initialize();
        }

        protected override void ActivateParameters()
        {
            if (activateArgs == null)
            {
                // Allocated with 5 slots, so base.ActivateParameters keeps this array and fills
                // only slots 0-2; owner and attacker sit in slots 3 and 4 in the order ClTerritory
                // reads them.
                activateArgs = new object[5];
            }

            activateArgs[3] = (int)territory.ownerIndex;
            activateArgs[4] = (int)territory.attackerIndex;
            base.ActivateParameters();
        }

        public void SvSetTerritory(JobIndex owner, JobIndex attacker)
        {
            territory.ownerIndex = owner;
            territory.attackerIndex = attacker;

            // LocalOthers on a subscription-based entity reaches every other connected player who
            // is subscribed.
            Send(SvSendType.LocalOthers, Channel.Reliable, (byte)SendOpcodes.SetTerritory, entity.ID, (int)owner, (int)attacker);
        }

        public void StartGangWar(JobIndex attackerJob)
        {
            // The manager-wide gangWar flag allows only one war at a time, and later requests are
            // ignored.
            if (!svManager.gangWar)
            {
                svManager.gangWar = true;

                int territories = 0;
                int attackingTerritories = 0;
                foreach (ShTerritory shTerritory in svManager.territories)
                {
                    if (shTerritory.ownerIndex == attackerJob)
                    {
                        attackingTerritories += 1;
                    }
                    territories += 1;
                }

                endTime = Time.time + attackTime;
                attackersKilled = 0;
                defendersKilled = 0;
                // With 8 territories of which the attacker owns 2, attackers must kill 2 + 2 = 4
                // defenders, and defenders must kill ceil(6 * 0.25) = 2 attackers.
                defenderLimit = 2 + attackingTerritories;
                attackerLimit = Mathf.CeilToInt((territories - attackingTerritories) * 0.25f);
                // The owner is kept and only the attacker is set, so clients start flashing.
                SvSetTerritory(territory.ownerIndex, attackerJob);
                StartCoroutine(Defend());
                SendTerritoryStats();
            }
        }

        public void SendTerritoryStats()
        {
            // Sends remaining defender kills, remaining attacker kills, and whole seconds left
            // (the cast truncates 12.7 to 12).
            Send(SvSendType.All, Channel.Reliable, (byte)SendOpcodes.TerritoryStats, defenderLimit - defendersKilled, attackerLimit - attackersKilled, (int)(endTime - Time.time));
        }

        public void EndGangWar(JobIndex owner)
        {
            svManager.gangWar = false;
            SvSetTerritory(owner, JobIndex.Invalid);
        }

        private IEnumerator Defend()
        {
            WaitForSeconds delay = new WaitForSeconds(0.5f);
            while (Time.time < endTime)
            {
                // Attacker kills are checked first, so if both limits are met in the same poll the
                // owner keeps the territory.
                if (attackersKilled >= attackerLimit)
                {
                    EndGangWar(territory.ownerIndex);
                    yield break;
                }

                if (defendersKilled >= defenderLimit)
                {
                    EndGangWar(territory.attackerIndex);
                    yield break;
                }

                // Polls every half second, so a reached limit is noticed up to 0.5 s late.
                yield return delay;
            }

            // When time runs out the owner keeps the territory.
            EndGangWar(territory.ownerIndex);
        }
    }
}
