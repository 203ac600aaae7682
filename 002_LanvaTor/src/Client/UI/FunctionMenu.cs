/*
 * Unity component that replaces the string shown by its inspector-assigned UI Text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    public class FunctionMenu : MonoBehaviour
    {
        [SerializeField]
        private Text text;

        public void SetText(string text)
        {
            // The this prefix separates the field from the same-named parameter.
            this.text.text = text;
        }
    }
}
