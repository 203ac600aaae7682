/*
 * Client side of a territory: it tints the territory sprite with the owner job's colour, shows
 * gang-war messages, and flashes between owner and attacker colours while an attack runs.
 * ClActivateEntity reads the initial state, and ClSetTerritory applies every later change.
 * ClSetTerritory writes the new owner and attacker into the shared ShTerritory at its end.
 * FlashColors polls that shared attackerIndex to know when to stop.
 */
using UnityEngine;

using LanvaTor.Required;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;
using System.Collections;

namespace LanvaTor.Entities
{
    public class ClTerritory : ClEntity
    {
        [SerializeField] protected ShTerritory territory;
        [SerializeField] protected SpriteRenderer sprite;

        public override void ClActivateEntity(MyReader reader)
        {
            base.ClActivateEntity(reader);
            // Reads owner then attacker, the same order SvTerritory puts them after the base
            // activate values; newAction false suppresses the announcement messages on first
            // activation.
            ClSetTerritory((JobIndex)reader.ReadInt32(), (JobIndex)reader.ReadInt32(), false);
        }

        public void ClSetTerritory(JobIndex ownerJobIndex, JobIndex attackerJobIndex, bool newAction)
        {
            Color ownerColor = territory.manager.jobInfo[(int)ownerJobIndex].jobColor;
            sprite.color = new Color(ownerColor.r, ownerColor.g, ownerColor.b, 0.25f);

			// A negative attacker index means no attack is running, so only the plain 25%-alpha
			// owner tint remains.
			if (attackerJobIndex >= 0)
			{
				if (newAction)
				{
					clManager.ShowGameMessage(territory.manager.jobInfo[(int)attackerJobIndex].jobName + " attacking " + territory.manager.jobInfo[(int)ownerJobIndex].jobName + " territory - Check Map (Default: M)");
					if (clManager.myPlayer.job is Utility.Jobs.Gangster)
					{
						if (clManager.myPlayer.job.jobIndex == attackerJobIndex)
						{
							clManager.ShowGameMessage("Help your gang attack!");
						}
						else if (clManager.myPlayer.job.jobIndex == ownerJobIndex)
						{
							clManager.ShowGameMessage("Help your gang defend!");
						}
					}
				}

				StartCoroutine(FlashColors());

			}
			else if (newAction)
			{
				// territory.ownerIndex still holds the previous owner here, because it is
				// overwritten only at the end of the method, so this compares old and new owner to
				// choose defended or took.
				if (territory.ownerIndex == ownerJobIndex)
				{
					clManager.ShowGameMessage(territory.manager.jobInfo[(int)ownerJobIndex].jobName + " defended their territory");
				}
				else
				{
					clManager.ShowGameMessage(territory.manager.jobInfo[(int)ownerJobIndex].jobName + " took a territory from " + territory.manager.jobInfo[(int)territory.ownerIndex].jobName);
				}
			}

			territory.ownerIndex = ownerJobIndex;
			territory.attackerIndex = attackerJobIndex;
		}

		private IEnumerator FlashColors()
		{
			yield return null;

			WaitForFixedUpdate delay = new WaitForFixedUpdate();

			Color ownerColor = entity.manager.jobInfo[(int)territory.ownerIndex].jobColor;
			ownerColor = new Color(ownerColor.r, ownerColor.g, ownerColor.b, 0.25f);
			Color attackerColor = entity.manager.jobInfo[(int)territory.attackerIndex].jobColor;
			attackerColor = new Color(attackerColor.r, attackerColor.g, attackerColor.b, 0.25f);
			while (territory.attackerIndex >= 0)
			{
				// The fractional part of Time.time runs 0 to 1 each second (12.25 gives 0.25), so
				// the tint ramps from owner to attacker colour and snaps back once per second
				// until the attacker index turns negative.
				sprite.color = Color.Lerp(ownerColor, attackerColor, Time.time - Mathf.Floor(Time.time));
				yield return delay;
			}
		}
    }
}
