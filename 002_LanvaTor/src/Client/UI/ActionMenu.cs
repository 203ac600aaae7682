/*
 * Base menu that fills its RectTransform with one button per available action, selects the first
 * one, and closes itself through the client manager. It closes when the selection leaves it, when
 * Submit, Use1 or Use2 is pressed, or when its target is destroyed. Subclasses change the entries
 * by overriding FillAllActions.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace LanvaTor.Client.UI
{
    public abstract class ActionMenu : MonoBehaviour
    {
        [SerializeField]
        private ActionButton actionPrefab = null;
        [SerializeField]
        protected RectTransform rectTransform = null;

        [System.NonSerialized]
        public Buttons.ClActionable target;

        GameObject selected;
        protected ShManager manager;

        protected void CreateAction(string actionName, UnityAction actionMethod)
        {
            ActionButton newActionButton = Instantiate(actionPrefab, rectTransform, false);
            newActionButton.Initialize(manager, actionMethod, actionName);
        }

        /// <summary>
        /// The manager must be set before FillAllActions runs, because CreateAction passes it to
        /// each button. With no buttons nothing is selected, and the first Update closes the menu.
        /// </summary>
        public void InitializeActionMenu(ShManager manager)
        {
            this.manager = manager;
            FillAllActions();

            if (rectTransform.childCount > 0)
            {
                if (target)
                {
                    StartCoroutine(CheckTargetActions());
                }

                selected = rectTransform.GetChild(0).gameObject;
                manager.clManager.eventSystem.SetSelectedGameObject(selected);
            }
        }

        /// <summary>
        /// An action gets a button only if it has no test or its test returns true; null actions
        /// are skipped.
        /// </summary>
        protected virtual void FillAllActions()
        {
            if (target && target.actions != null)
            {
                foreach (Action action in target.actions)
                {
                    if (action != null)
                    {
                        if (action.testMethod?.Invoke() ?? true)
                        {
                            CreateAction(action.translation.Text(), () => action.actionMethod?.Invoke());
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Checks the selection from the previous frame before reading the current one, so
        /// selecting something outside the menu closes it one frame later.
        /// </summary>
        protected void Update()
        {
            if (selected)
            {
                if (selected.transform.parent != transform)
                {
                    manager.clManager.DestroyActionMenu();
                }
                else if (manager.clManager.GetButtonDown(InputType.Submit) || manager.clManager.GetButtonDown(InputType.Use1) || manager.clManager.GetButtonDown(InputType.Use2))
                {
                    // Submits the selected button first, so its action runs before the menu is
                    // closed.
                    ExecuteEvents.Execute(selected, new BaseEventData(manager.clManager.eventSystem), ExecuteEvents.submitHandler);
                    manager.clManager.DestroyActionMenu();
                }
            }
            else
            {
                manager.clManager.DestroyActionMenu();
            }

            selected = manager.clManager.eventSystem.currentSelectedGameObject;
        }

        /// <summary>
        /// Waits a frame at a time until Unity reports the target destroyed, then closes the menu.
        /// </summary>
        protected System.Collections.IEnumerator CheckTargetActions()
        {
            do
            {
                yield return null;
            }
            while (target);

            manager.clManager.DestroyActionMenu();
        }
    }
}
