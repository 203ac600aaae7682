/*
 * Action menu for a single actionable target: it sets the target and position first, because the
 * shared initialisation reads the target.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Managers;
using UnityEngine;

namespace LanvaTor.Client.UI
{
    public class ButtonActionMenu : ActionMenu
    {
        public void InitializeButtonActionMenu(ShManager manager, ClActionable target, Vector2 anchoredPosition)
        {
            this.target = target;
            rectTransform.anchoredPosition = anchoredPosition;
            InitializeActionMenu(manager);
        }
    }
}
