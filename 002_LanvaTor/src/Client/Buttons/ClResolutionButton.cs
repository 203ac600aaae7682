/*
 * Resolution list button. Initialize casts its info to ResolutionInfo, writes the width, height,
 * refresh rate and fullscreen flag into labels, and disables the button when all four match the
 * current screen. Its one action applies the width, height and fullscreen flag. If a settings menu
 * is open, it then starts that menu's delayed refill coroutine on this button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Client.UI;
using Action = LanvaTor.Utility.Action;

namespace LanvaTor.Client.Buttons
{
    #region Buttons
    /// <summary>
    /// Label set for the resolution button's single action.
    /// </summary>
    public class ResolutionButtonButtons : ActionableButtons
    {
        public Translation setResolution;
    }
    #endregion

    public class ClResolutionButton : ClButton
    {
        [SerializeField]
        private Text widthLabel;

        [SerializeField]
        private Text heightLabel;

        [SerializeField]
        private Text refreshLabel;

        [SerializeField]
        private Text fullscreenLabel;

        ResolutionInfo resolutionInfo;


        public override void RefreshActions()
        {
           actions.Add(new Action(ClManager.resolutionButtonButtons.setResolution, null, SetResolutionAction));
        }

        // Initialize variables
        public override void Initialize(ButtonInfo buttonInfo)
        {
            base.Initialize(buttonInfo);

            resolutionInfo = (ResolutionInfo)buttonInfo;

            widthLabel.text = resolutionInfo.width.ToString();
            heightLabel.text = resolutionInfo.height.ToString();
            refreshLabel.text = resolutionInfo.refreshRate.ToString();
            fullscreenLabel.text = resolutionInfo.fullscreen.ToString();

            // The button is disabled only when width, height, refresh rate and fullscreen all
            // match. For example, 1920x1080 at 60 windowed stays selectable while the screen runs
            // 1920x1080 at 60 fullscreen.
            if (resolutionInfo.width == Screen.width && resolutionInfo.height == Screen.height)
            {
                if (resolutionInfo.refreshRate == Screen.currentResolution.refreshRate && resolutionInfo.fullscreen == Screen.fullScreen)
                {
                    button.interactable = false;
                }
            }
        }

        /// <summary>
        /// The refill is started after SetResolution, so the list is rebuilt against the new screen
        /// state.
        /// </summary>
        protected void SetResolutionAction()
        {
            Screen.SetResolution(resolutionInfo.width, resolutionInfo.height, resolutionInfo.fullscreen);
            // The pattern match together with Unity's truthiness check skips the refill when the
            // current menu is not a settings menu or has been destroyed.
            if (resolutionInfo.manager.clManager.currentMenu is SettingsMenu settingsMenu && settingsMenu)
                StartCoroutine(settingsMenu.DelayedRefill());
        }

    }

}
