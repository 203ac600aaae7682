/*
 * Captures the next key pressed and binds it to an InputButton. Initialize must supply the menu
 * and the button before Start launches the polling coroutine. On a frame with a new key press, the
 * coroutine scans Util.keyCodes, sets the key, asks the menu to refill and closes the panel.
 */
using UnityEngine;
using LanvaTor.Utility;
using System.Collections;

namespace LanvaTor.Client.UI
{
    public class RemapPanel : SubPanel
    {
        private ControlsMenu controlsMenu;
        private InputButton buttonInput;

        private void Start()
        {
            StartCoroutine(GetInput());
        }

        public void Initialize(ControlsMenu controlsMenu, InputButton buttonInput)
        {
            this.controlsMenu = controlsMenu;
            this.buttonInput = buttonInput;
        }

        private IEnumerator GetInput()
        {
            while (true)
            {
                if (Input.anyKeyDown)
                {
                    foreach (var kc in Util.keyCodes)
                    {
                        // Scanning stops at Mouse0, so codes listed at or after it in
                        // Util.keyCodes are never bound.
                        if (kc == KeyCode.Mouse0) { break; }
                        if (Input.GetKeyDown(kc))
                        {
                            buttonInput.SetKey(kc);
                            controlsMenu.Refill();
                            Cancel();
                        }
                    }
                }
                yield return null;
            }
        }
    }
}
