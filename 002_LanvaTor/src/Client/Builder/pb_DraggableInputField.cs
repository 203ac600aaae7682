/*
 * Adds value scrubbing to a numeric InputField. A right-button drag starts by reading the shown
 * text as a float. Each drag event then adds a tenth of the larger pointer axis, rewrites the text
 * and submits it. Ending the drag stops scrubbing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LanvaTor.Utility;

namespace LanvaTor.Client.Builder
{
    public class pb_DraggableInputField : InputField
    {
        private bool isDraggingValue;
        private float value;

        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (contentType == ContentType.IntegerNumber || contentType == ContentType.DecimalNumber)
            {
                if (IsInteractable() && eventData.button == PointerEventData.InputButton.Right)
                {
                    // The start value comes from the displayed text component, so it matches what
                    // the user currently sees.
                    value = m_TextComponent.text.TryParseFloat();

                    isDraggingValue = true;
                }
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (isDraggingValue)
            {
                var deltaX = eventData.delta.x;
                var deltaY = eventData.delta.y;

                // The axis with the larger magnitude wins. A delta of (3, -1) adds 0.3, and a
                // delta of (2, -5) subtracts 0.5.
                value += ((Mathf.Abs(deltaX) > Mathf.Abs(deltaY) ? deltaX : deltaY) * .1F);

                // The integer mode floors the float, so 2.7 shows "2" and -0.3 shows "-1". The
                // float keeps its fraction between events.
                text = contentType == ContentType.DecimalNumber ? value.ToString("F") : Mathf.FloorToInt(value).ToStringSafe();
                SendOnSubmit();
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            isDraggingValue = false;
        }

        /// <summary>
        /// Keeps digit characters only. Every other character, including '-' and '.', maps to '\0'.
        /// </summary>
        public char ValidatePositiveIntegers(string text, int charIndex, char addedChar)
        {
            if (addedChar >= '0' && addedChar <= '9')
                return addedChar;

            return '\0';
        }
    }
}
