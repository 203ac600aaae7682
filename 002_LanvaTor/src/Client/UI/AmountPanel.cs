/*
 * Sub-panel exposing an OK button and input field for other code.
 */
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    public class AmountPanel : SubPanel
    {
        public Button okayButton;
        public InputField inputField;
    }
}
