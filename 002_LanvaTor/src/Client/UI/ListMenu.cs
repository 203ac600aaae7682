/*
 * Base for menus that show a list of buttons cloned from one prefab and tracked in buttonList.
 * Refill clears and then fills with the same arguments, so subclasses that read args[0] can
 * rebuild a single entry. Initialize fills with no arguments, which means the full list.
 */
using LanvaTor.Client.Buttons;
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using System.Collections.Generic;
using UnityEngine;

namespace LanvaTor.Client.UI
{
    public abstract class ListMenu : Menu
    {
        [SerializeField] protected RectTransform contentPanel;
        [SerializeField] protected ClButton button;

        protected List<ClButton> buttonList = new List<ClButton>();

        public abstract void FillButtons(params object[] args);

        public void CreateButton(ButtonInfo buttonInfo)
        {
            // Each button goes under the parent named by its ButtonInfo, which need not be
            // contentPanel.
            var button = Instantiate(this.button, buttonInfo.parent, false);
            buttonList.Add(button);

            button.Initialize(buttonInfo);
        }

        public void Refill(params object[] args)
        {
            ClearButtons(args);
            FillButtons(args);
        }

        public virtual void ClearButtons(params object[] args)
        {
            foreach (var button in buttonList)
            {
                Destroy(button.gameObject);
            }

            buttonList.Clear();
        }

        public override void Initialize(ShManager manager, params object[] args)
        {
            base.Initialize(manager, args);
            FillButtons();
        }
    }
}
