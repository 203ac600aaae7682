/*
 * Provides list-menu buttons for the client UI. ClButton keeps the ButtonInfo it was built from
 * and the current ListMenu. ShowActionMenu asks the client manager to show an action menu for its
 * target. ClControlButton shows one key binding and offers remap and reset-to-default actions.
 * ClCrimeButton shows one offense with its times, witness and disguise state, and can report
 * elapsed and remaining time as game messages.
 */
using LanvaTor.Client.UI;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.Buttons
{
    public class ClButton : ClActionable
    {
        [SerializeField]
        protected Button button;

        public RectTransform buttonTransform;

        protected ListMenu currentMenu;
        protected ButtonInfo buttonInfo;

        public virtual void Initialize(ButtonInfo buttonInfo)
        {
            this.buttonInfo = buttonInfo;
            // Because the cast uses "as", currentMenu is null when the current menu is not a
            // ListMenu.
            currentMenu = buttonInfo.manager.clManager.currentMenu as ListMenu;
            // buttonInfo and currentMenu are set before the base setup runs.
            Initialize();
        }

        /// <summary>
        /// Subclasses can override this so the action menu acts on an actionable other than this
        /// button.
        /// </summary>
        protected virtual ClActionable GetTargetActionable()
        {
            return this;
        }

        public void ShowActionMenu()
        {
            buttonInfo.manager.clManager.ButtonActionMenu(GetTargetActionable());
        }
    }

    public class ControlButtonButtons : ActionableButtons
    {
        public Translation remap, setDefault;
    }

    public class ClControlButton : ClButton
    {
        ControlInfo controlInfo;

        [SerializeField]
        Text functionLabel, keyLabel;

        public override void RefreshActions()
        {
            actions.Add(new Utility.Action(ClManager.controlButtonButtons.remap, null, RemapAction));
            actions.Add(new Utility.Action(ClManager.controlButtonButtons.setDefault, null, SetDefaultAction));
        }

        public override void Initialize(ButtonInfo buttonInfo)
        {
            base.Initialize(buttonInfo);

            // Throws InvalidCastException if the ButtonInfo is not a ControlInfo; the base setup
            // has already run by then.
            controlInfo = (ControlInfo)buttonInfo;

            functionLabel.text = controlInfo.buttonInput.functionName;
            keyLabel.text = controlInfo.buttonInput.key.ToString();

            // A binding that is not editable still shows its labels, but its button cannot be
            // clicked.
            if (!controlInfo.buttonInput.editable)
            {
                button.interactable = false;
            }
        }

        /// <summary>
        /// Assumes the current menu is a ControlsMenu; the cast throws otherwise.
        /// </summary>
        protected void RemapAction()
        {
            ((LanvaTor.Client.UI.ControlsMenu)buttonInfo.manager.clManager.currentMenu).RemapPanel(controlInfo.buttonInput);
        }

        /// <summary>
        /// Restores the binding from the manager's default map, then has the ControlsMenu refill so
        /// the change shows.
        /// </summary>
        protected void SetDefaultAction()
        {
            ((ControlInfo)buttonInfo).buttonInput.SetDefault(buttonInfo.manager.clManager.defaultMap);
            ((ControlsMenu)buttonInfo.manager.clManager.currentMenu).Refill();
        }
    }

    public class CrimeButtonButtons : ActionableButtons
    {
        public Translation viewDetails;
    }

    public class ClCrimeButton : ClButton
    {
        [SerializeField]
        Text crimeLabel, expirationLabel, jailtimeLabel, witnessLabel, disguisedLabel;

        [System.NonSerialized]
        public CrimeInfo crimeInfo;

        public override void RefreshActions()
        {
            actions.Add(new Utility.Action(ClManager.crimeButtonButtons.viewDetails, null, ViewDetailsAction));
        }

        public override void Initialize(ButtonInfo buttonInfo)
        {
            base.Initialize(buttonInfo);

            crimeInfo = (CrimeInfo)buttonInfo;

            Offense offense = crimeInfo.offense;
            Crime crime = offense.GetCrime();

            crimeLabel.text = crime.crimeName;

            // Only the Minutes and Seconds parts are shown. 125 s gives 2 and 5, and because
            // Minutes wraps at an hour, 3725 s also gives 2 and 5.
            System.TimeSpan t = System.TimeSpan.FromSeconds(offense.AdjustedExpiration());
            expirationLabel.text = string.Format(Util.timeFormat, t.Minutes, t.Seconds);

            t = System.TimeSpan.FromSeconds(crime.jailtime);
            jailtimeLabel.text = string.Format(Util.timeFormat, t.Minutes, t.Seconds);

            // A killed witness takes priority over a named one. With neither, the label keeps its
            // previous text.
            if (offense.witnessType == WitnessType.Killed)
            {
                witnessLabel.text = "Killed";
            }
            else if (offense.witness)
            {
                witnessLabel.text = offense.witness.username;
            }

            if (offense.disguised)
            {
                disguisedLabel.text = "Yes";
            }
            else
            {
                disguisedLabel.text = "No";
            }
        }

        protected void ViewDetailsAction()
        {
            Offense offense = crimeInfo.offense;

            // Seconds elapsed since the offense, measured on Time.time.
            float timeDifference = UnityEngine.Time.time - offense.commitTime;
            System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(timeDifference);
            // TotalMinutes is cast to int, so minutes do not wrap here: 3725 s gives 62 and 5.
            string s = string.Format(Util.timeFormat, (int)timeSpan.TotalMinutes, timeSpan.Seconds);

            buttonInfo.manager.clManager.ShowGameMessage("Commited " + s + " ago");

            // Remaining time is the adjusted expiration minus the elapsed time. An expiration of
            // 300 with 120 elapsed gives 180 s, shown as 3 and 0.
            timeSpan = System.TimeSpan.FromSeconds(offense.AdjustedExpiration() - timeDifference);
            s = string.Format(Util.timeFormat, (int)timeSpan.TotalMinutes, timeSpan.Seconds);
            buttonInfo.manager.clManager.ShowGameMessage("Expires in " + s);
        }
    }
}
