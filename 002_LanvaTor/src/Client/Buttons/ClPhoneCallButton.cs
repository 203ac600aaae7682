/*
 * Phone call button. Initialize casts its info to PhoneCallInfo and labels the button with the
 * name of the job the call targets, and its one action sends the call.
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
    /// Label set for the phone call button's single action.
    /// </summary>
    public class PhoneCallButtonButtons : ActionableButtons
    {
        public Translation call;
    }
    #endregion

    public class ClPhoneCallButton : ClButton
    {
        [SerializeField]
        private Text phoneCallLabel;

        [NonSerialized]
        public PhoneCallInfo phoneCallInfo;

        public override void RefreshActions()
        {
           actions.Add(new Action(ClManager.phoneCallButtonButtons.call, null, CallAction));
        }

        // Initialize variables
        public override void Initialize(ButtonInfo buttonInfo)
        {
            base.Initialize(buttonInfo);

            phoneCallInfo = (PhoneCallInfo)buttonInfo;

            // The call's jobIndex, cast to int, selects the entry in the manager's jobInfo table
            // whose jobName is shown.
            phoneCallLabel.text = phoneCallInfo.manager.jobInfo[(int)phoneCallInfo.phoneCall.jobIndex].jobName;
        }

        /// <summary>
        /// Leaves the sending to the call object itself.
        /// </summary>
        protected void CallAction()
        {
            phoneCallInfo.phoneCall.SendCall();
        }

    }
}
