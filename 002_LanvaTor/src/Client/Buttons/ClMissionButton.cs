/*
 * Mission list button. Initialize casts its info to MissionInfo and shows the mission's name. Its
 * one action, labelled with the manager's startVote translation, starts a vote on that mission.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Entities;
using Action = LanvaTor.Utility.Action;

namespace LanvaTor.Client.Buttons
{
    #region Buttons
    /// <summary>
    /// Label set for the mission button's single action.
    /// </summary>
    public class MissionButtonButtons : ActionableButtons
    {
        public Translation startVote;
    }
    #endregion

    public class ClMissionButton : ClButton
    {
        [SerializeField]
        private Text missionLabel;

        [NonSerialized]
        public MissionInfo missionInfo;

        public override void RefreshActions()
        {
           // Passes null as the test, unlike the player button's permission-gated actions.
           actions.Add(new Action(ClManager.missionButtonButtons.startVote, null, StartVoteAction));
        }

        // Initialize variables
        public override void Initialize(ButtonInfo buttonInfo)
        {
            base.Initialize(buttonInfo);

            missionInfo = (MissionInfo)buttonInfo;

            missionLabel.text = missionInfo.mission.name;
        }

        /// <summary>
        /// Forwards to the mission itself; the button holds no vote state.
        /// </summary>
        protected void StartVoteAction()
        {
            missionInfo.mission.StartVote();
        }

    }
}
