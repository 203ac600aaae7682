using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LanvaTor.API;
using LanvaTor.Collections;
using LanvaTor.Managers;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.AI;
using LanvaTor.Utility.Jobs;
using LanvaTor.Utility.Networking;
using Events = LanvaTor.API.Events;

namespace LanvaTor.Entities
{
    /// <summary>
    /// Jobs, ranks and rewards; crimes, the wanted level, restraints and jail.
    /// </summary>
    public partial class SvPlayer
    {
        const int maxWantedLevel = 5;
        const int experiencePerRank = 10;

        private bool jobSet;
        private bool restricted;
        private float jailEndTime;
        private bool serving;

        #region Jobs
        /// <summary>
        /// Leaves the old job (optionally handing back its rank items) and takes the new one; with
        /// giveItems the player gets what it lacks of its rank's items, and an NPC puts on their
        /// clothes and takes up their weapon.
        /// </summary>
        public void SvSetJob(Job job, bool giveItems, bool removeItems)
        {
            if (job == null) return;

            LeaveJob(removeItems);

            player.job = job;
            jobSet = true;
            if (player.isHuman)
                job.info.count++;
            job.SetJobServer();

            if (giveItems)
                GiveRankItems();

            Send(SvSendType.All, Channel.Reliable, (byte)SendOpcodes.SetJob, player.ID, (int)job.jobIndex);
        }

        private void LeaveJob(bool removeItems = false)
        {
            if (!jobSet) return;

            Job job = player.job;
            jobSet = false;
            job.RemoveJobServer();
            if (player.isHuman)
                job.info.count--;

            if (removeItems && job.info.rankItems != null)
            {
                foreach (RankItems rank in job.info.rankItems)
                {
                    if (rank.items == null) continue;
                    foreach (InventoryItem invItem in rank.items)
                    {
                        if (invItem.item)
                            player.TransferItem(DeltaInv.RemoveFromMe, invItem.item.index, invItem.count, true);
                    }
                }
                CheckHeldItems();
            }
        }

        private void GiveRankItems()
        {
            RankItems[] rankItems = player.job.info.rankItems;
            if (rankItems == null || rankItems.Length == 0) return;

            int rank = Mathf.Clamp(player.isHuman ? jobRank : player.spawnJobRank, 0, rankItems.Length - 1);
            if (rankItems[rank].items == null) return;

            foreach (InventoryItem invItem in rankItems[rank].items)
            {
                if (!invItem.item) continue;

                int missing = invItem.count - player.MyItemCount(invItem.item.index);
                if (missing > 0)
                    player.TransferItem(DeltaInv.AddToMe, invItem.item.index, missing, true);

                if (!player.isHuman)
                {
                    if (invItem.item is ShWearable)
                        SvSetWearable(invItem.item.index);
                    else if (invItem.item is ShWeapon)
                        SvSetEquipable(invItem.item.index);
                }
            }
        }

        /// <summary>
        /// Hired by an NPC of the job: not from jail, not into law enforcement while wanted, not
        /// into a full job.
        /// </summary>
        public void SvGetJob(int employerID)
        {
            ShPlayer employer = EntityCollections.FindByID<ShPlayer>(employerID);
            if (!employer || employer.isHuman || !InRange(employer))
                return;

            Job job = player.jobs[employer.job.jobIndex];
            if (job == player.job)
            {
                SendGameMessage("Already a " + job.info.jobName);
                return;
            }
            if (player.job is Prisoner)
            {
                SendGameMessage("Not while in jail");
                return;
            }
            if (job.info.groupIndex == GroupIndex.LawEnforcement && player.wantedLevel > 0)
            {
                SendGameMessage("Wanted players cannot join law enforcement");
                return;
            }
            if (job.info.maxCount > 0 && job.info.count >= job.info.maxCount)
            {
                SendGameMessage(job.info.jobName + " positions are full");
                return;
            }

            jobRank = 0;
            experience = 0;
            SvSetJob(job, true, true);
        }

        /// <summary>
        /// Quit at an NPC of one's own job.
        /// </summary>
        public void SvQuitJob(int employerID)
        {
            ShPlayer employer = EntityCollections.FindByID<ShPlayer>(employerID);
            if (!employer || employer.isHuman || !InRange(employer) || employer.job.jobIndex != player.job.jobIndex)
                return;
            if (player.job.jobIndex == JobIndex.Citizen || player.job is Prisoner)
                return;

            SvResetJob(true);
        }

        /// <summary>
        /// Back to the default job (Citizen), from rank 0.
        /// </summary>
        public void SvResetJob(bool removeItems)
        {
            jobRank = 0;
            experience = 0;
            SvSetJob(player.jobs[JobIndex.Citizen], true, removeItems);
        }

        public void SvRemoveJob(int playerID)
        {
            if (!CheckPermission(PermissionRemoveJob)) return;
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (!target || target == player) return;

            target.svPlayer.SvResetJob(true);
            target.svPlayer.SendGameMessage("Job removed by " + player.username);
        }

        /// <summary>
        /// Pay and experience for the job's work; enough experience raises the rank (10 per rank
        /// step), which brings the new rank's items.
        /// </summary>
        public void Reward(int experiencePoints, int money)
        {
            if (!player.isHuman) return;

            GameSourceHandler.Call(Events.Player.OnReward, player, experiencePoints, money);
            if (money > 0)
                player.TransferMoney(DeltaInv.AddToMe, money, true);

            experience += experiencePoints;
            int needed = (jobRank + 1) * experiencePerRank;
            RankItems[] rankItems = player.job.info.rankItems;
            if (experience >= needed && rankItems != null && jobRank < rankItems.Length - 1)
            {
                experience -= needed;
                jobRank++;
                GiveRankItems();
                SendGameMessage("Promoted to rank " + (jobRank + 1));
            }
        }

        /// <summary>
        /// A delivery job's target receives its package.
        /// </summary>
        public void SvDeliverItem(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (!target || !InRange(target) || !(player.job is RandomTargetJob job) || job.targetPlayer != target)
                return;

            job.ResetTarget();
            int[] payScale = svManager.payScale;
            Reward(1, payScale != null && payScale.Length > 0 ? payScale[Mathf.Min(jobRank, payScale.Length - 1)] : 0);
        }
        #endregion

        #region Crime
        /// <summary>
        /// The victim is the witness: Known while alive, Killed when dead. The offense remembers
        /// what the offender wore.
        /// </summary>
        public void SvAddCrime(byte crimeIndex, ShPlayer victim)
        {
            if (crimeIndex == CrimeIndex.Null || crimeIndex >= Crime.crimes.Length)
                return;

            byte witnessType = !victim ? WitnessType.Unknown : victim.IsDead() ? WitnessType.Killed : WitnessType.Known;
            player.offenses.Add(new Offense(crimeIndex, Time.time, victim, witnessType, WornIndices()));
            GameSourceHandler.Call(Events.Player.OnCrime, player, crimeIndex, victim);

            UpdateWanted();
            SendOffenses(player, false);
        }

        private List<int> WornIndices()
        {
            return player.curWearables.Where(x => x).Select(x => x.index).ToList();
        }

        /// <summary>
        /// Once a second: an offense is disguised while the offender lacks something it wore,
        /// and leaves the record after its adjusted expiration.
        /// </summary>
        private void UpdateOffenses()
        {
            if (player.offenses.Count == 0) return;

            List<int> worn = WornIndices();
            bool changed = false;
            for (int i = player.offenses.Count - 1; i >= 0; i--)
            {
                Offense offense = player.offenses[i];
                bool disguised = offense.wearables != null && offense.wearables.Any(x => !worn.Contains(x));
                if (offense.disguised != disguised)
                {
                    offense.disguised = disguised;
                    changed = true;
                }
                if (Time.time - offense.commitTime > offense.AdjustedExpiration())
                {
                    player.offenses.RemoveAt(i);
                    changed = true;
                }
            }

            if (changed)
            {
                UpdateWanted();
                SendOffenses(player, false);
            }
        }

        /// <summary>
        /// One level per started minute of jail time on the record, at most 5.
        /// </summary>
        private void UpdateWanted()
        {
            float sentence = player.offenses.Sum(x => x.GetCrime().jailtime);
            int level = Mathf.Min(maxWantedLevel, Mathf.CeilToInt(sentence / 60f));
            if (level == player.wantedLevel) return;

            player.wantedLevel = level;
            player.wantedNormalized = level / (float)maxWantedLevel;
            Send(SvSendType.All, Channel.Reliable, (byte)SendOpcodes.WantedLevel, player.ID, level);
        }

        /// <summary>
        /// A player's record for this client: per offense its crime index, age in seconds, the
        /// witness's ID (0 none), witness type and disguised flag (11 bytes); show opens the crime
        /// menu on it.
        /// </summary>
        private void SendOffenses(ShPlayer of, bool show)
        {
            const int size = Sizes.Byte + Sizes.Time + Sizes.ID + Sizes.Byte + Sizes.Byte;
            var bytes = new byte[of.offenses.Count * size];
            int i = 0;
            foreach (Offense offense in of.offenses)
            {
                bytes[i] = offense.crimeIndex;
                MyConverter.GetBytes(Time.time - offense.commitTime).CopyTo(bytes, i + 1);
                MyConverter.GetBytes(offense.witness ? offense.witness.ID : 0).CopyTo(bytes, i + 5);
                bytes[i + 9] = offense.witnessType;
                bytes[i + 10] = offense.disguised ? (byte)1 : (byte)0;
                i += size;
            }
            Send(SvSendType.Self, Channel.Reliable, (byte)SendOpcodes.Offenses, new object[] { of.ID, bytes, show });
        }

        public void SvShowCrimes(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (target && (target == player || InRange(target)))
                SendOffenses(target, true);
        }

        public void SendMurderedMessage(ShPlayer murderer)
        {
            SendGameMessage("Murdered by " + (murderer.username ?? murderer.name));
        }

        /// <summary>
        /// Pointing a weapon at someone: an NPC freezes, a human is told; threatening an
        /// innocent is intimidation unless done by law enforcement.
        /// </summary>
        public void SvHandsUp(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (!target || target == player || !InRange(target, searchRange * 0.25f) || !(player.curEquipable is ShWeapon) || !target.IsMobile())
                return;

            if (target.isHuman)
                target.svPlayer.SendGameMessage(player.username + ": Hands up!");
            else
                target.svPlayer.SetState(StateIndex.Freeze);

            if (target.wantedLevel == 0 && player.job.info.groupIndex != GroupIndex.LawEnforcement)
                SvAddCrime(CrimeIndex.Intimidation, target);
        }

        /// <summary>
        /// Law enforcement only: an intoxicated player is charged.
        /// </summary>
        public void SvDrugTest(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (!target || target == player || !InRange(target) || player.job.info.groupIndex != GroupIndex.LawEnforcement)
                return;

            if (target.effects[EffectIndex.Intoxicated].active)
            {
                target.svPlayer.SvAddCrime(CrimeIndex.Intoxication, player);
                SendGameMessage(target.username + " tested positive");
            }
            else
            {
                SendGameMessage(target.username + " tested negative");
            }
        }
        #endregion

        #region Restraints and jail
        /// <summary>
        /// The restrained item takes the hands; the player leaves its mount and any inventory.
        /// </summary>
        public void Restrain(ShRestrained restrained)
        {
            if (!restrained || player.IsDead()) return;

            SvDismount();
            SvStopInventory(true);
            restricted = false;
            SvForceEquipable(restrained.index);

            if (player.isHuman)
                SendGameMessage("You are restrained");
            else
                SetState(StateIndex.Restrained);
        }

        /// <summary>
        /// Admin: restrains with the handcuffs' restrained item.
        /// </summary>
        public void SvRestrain(int playerID)
        {
            if (!CheckPermission(PermissionRestrain)) return;
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (!target || target == player || target.IsRestrained()) return;

            target.svPlayer.Restrain(RestrainedFor(player.manager.handcuffs));
        }

        private static ShRestrained RestrainedFor(ShRestraint restraint)
        {
            foreach (ShEntity entity in SceneManager.Instance.entityCollection.Values)
            {
                if (entity is ShRestrained restrained && restrained.restraint && restrained.restraint.index == restraint.index)
                    return restrained;
            }
            return null;
        }

        private void Unrestrain()
        {
            restricted = false;
            if (player.IsRestrained())
                SvForceEquipable(player.manager.hands.index);
        }

        /// <summary>
        /// Breaking free oneself, or freeing someone near by. Freeing a wanted player is
        /// obstruction unless done by law enforcement.
        /// </summary>
        public void SvFree(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (!target || !target.IsRestrained())
                return;

            if (target != player)
            {
                if (!player.IsMobile() || !InRange(target, useRange))
                    return;
                if (target.wantedLevel > 0 && player.job.info.groupIndex != GroupIndex.LawEnforcement)
                    SvAddCrime(CrimeIndex.Obstruction, null);
            }

            target.svPlayer.Unrestrain();
            if (!target.isHuman)
                target.svPlayer.ResetAI();
        }

        /// <summary>
        /// A restrained player's other restraint (e.g. hands behind the back) and back.
        /// </summary>
        public void SvRestrict(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (target && target != player && InRange(target) && !target.svPlayer.restricted && target.svPlayer.SwapRestraint())
                target.svPlayer.restricted = true;
        }

        public void SvUnrestrict(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (target && target != player && InRange(target) && target.svPlayer.restricted && target.svPlayer.SwapRestraint())
                target.svPlayer.restricted = false;
        }

        private bool SwapRestraint()
        {
            if (!(player.curEquipable is ShRestrained restrained) || !restrained.otherRestrained)
                return false;

            SvForceEquipable(restrained.otherRestrained.index);
            return true;
        }

        /// <summary>
        /// Law enforcement takes a restrained, wanted player near by to a jail of the map, and is
        /// paid the fines of its record.
        /// </summary>
        public void SvPlaceInJail(int playerID)
        {
            ShPlayer target = EntityCollections.FindByID<ShPlayer>(playerID);
            if (!target || target == player || !target.IsRestrained() || !InRange(target) || player.job.info.groupIndex != GroupIndex.LawEnforcement)
                return;
            if (target.offenses.Count == 0)
            {
                SendGameMessage(target.username + " has no crimes");
                return;
            }
            if (player.manager.jails.Count == 0)
                return;

            int fines = target.offenses.Sum(x => x.GetCrime().fine);
            int crimes = target.offenses.Count;
            target.svPlayer.SvSendToJail(player.manager.jails.GetRandom());
            Reward(crimes, fines);
        }

        /// <summary>
        /// The record's jail time is served as a Prisoner at the jail; the record is cleared.
        /// Without crimes the player is only freed.
        /// </summary>
        public void SvSendToJail(ShJail jail)
        {
            if (!jail) return;

            float sentence = player.offenses.Sum(x => x.GetCrime().jailtime);
            Unrestrain();
            if (sentence <= 0f) return;

            player.offenses.Clear();
            UpdateWanted();
            SendOffenses(player, false);

            SvDismount();
            SvSetJob(player.jobs[JobIndex.Prisoner], true, true);
            SvReset(jail.GetPosition(), jail.GetRotation(), jail.GetPlaceIndex());
            StartJail(sentence);
        }

        private void StartJail(float seconds)
        {
            jailEndTime = Time.time + seconds;
            SendGameMessage("Jailed for " + Mathf.CeilToInt(seconds) + " seconds");
            if (!serving)
                StartCoroutine(ServeSentence());
        }

        /// <summary>
        /// Released at a spawn location when the time is up; an escape (no longer Prisoner) ends
        /// the sentence without release.
        /// </summary>
        private IEnumerator ServeSentence()
        {
            serving = true;
            WaitForSeconds delay = new WaitForSeconds(1f);
            while (Time.time < jailEndTime && player.job is Prisoner)
                yield return delay;

            serving = false;
            if (!(player.job is Prisoner)) yield break;

            SvResetJob(true);
            if (svManager.spawnLocations.Count > 0)
            {
                Transform spawn = svManager.spawnLocations.GetRandom().transform;
                SvReset(spawn.position, spawn.rotation, spawn.parent.GetSiblingIndex());
            }
            SendGameMessage("Released from jail");
        }
        #endregion
    }
}
