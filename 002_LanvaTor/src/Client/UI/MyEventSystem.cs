/*
 * Event system that adds Tab and Shift+Tab focus cycling to Unity's standard selection handling.
 * Tab moves to the selected control's right navigation neighbour, and Shift+Tab moves to its left
 * neighbour. At either end it wraps to the opposite extreme. A text field that receives focus this
 * way is also opened for typing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace LanvaTor.Client.UI
{
    internal class MyEventSystem : EventSystem
    {
        protected override void Update()
        {
            base.Update();
            if (currentSelectedGameObject == null || !Input.GetKeyDown(KeyCode.Tab))
            { return; }
            var selectable = currentSelectedGameObject.GetComponent<Selectable>();
            if (selectable == null)
            { return; }

            var shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            // Uses the Selectable navigation links, so the Tab order follows the layout's right
            // and left neighbours.
            var target = shift ? selectable.FindSelectableOnLeft() : selectable.FindSelectableOnRight();
            if (target == null) // Need to wrap away
            {
                // Wrapping walks as far as it can in the opposite direction, so Tab past the
                // rightmost control lands on the leftmost.
                target = selectable;
                if (shift)
                {
                    while (target.FindSelectableOnRight() is Selectable newTarget)
                    {
                        target = newTarget;
                    }
                }
                else
                {
                    while (target.FindSelectableOnLeft() is Selectable newTarget)
                    {
                        target = newTarget;
                    }
                }
            }
            // A simulated click activates an InputField's editing caret, which selection alone
            // does not do.
            target.GetComponent<InputField>()?.OnPointerClick(new PointerEventData(this));
            SetSelectedGameObject(target.gameObject);
        }
    }
}
