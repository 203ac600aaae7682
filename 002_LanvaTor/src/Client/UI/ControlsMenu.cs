using LanvaTor.Utility;
using UnityEngine;

namespace LanvaTor.Client.UI
{
    /// <summary>
    /// One button per input binding. A button's actions remap its key through a RemapPanel or
    /// restore its default; either way the key is saved to PlayerPrefs by InputButton.
    /// </summary>
    public class ControlsMenu : ListMenu
    {
        [SerializeField] private RemapPanel remapPanel;

        private RemapPanel currentRemapPanel;

        public override void FillButtons(params object[] args)
        {
            foreach (var buttonInput in manager.clManager.inputButtons)
            {
                CreateButton(new ControlInfo(manager, contentPanel, buttonInput));
            }
        }

        /// <summary>
        /// Only one panel waits for a key at a time; the panel refills this menu once a key was
        /// pressed.
        /// </summary>
        public void RemapPanel(InputButton buttonInput)
        {
            if (!currentRemapPanel)
            {
                currentRemapPanel = Instantiate(remapPanel, transform, false);
                currentRemapPanel.Initialize(this, buttonInput);
            }
        }
    }
}
