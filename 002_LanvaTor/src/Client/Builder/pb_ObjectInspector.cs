/*
 * Shows and edits a UnityEngine.Object value in the builder inspector through a button labelled
 * with the current value. A click either registers this inspector for the next scene pick or opens
 * a modal prefab browser that is handed this inspector. OnValueChange stores a new value, passes
 * it to SetValue and relabels the button. OnFocus points the scene camera at the stored object.
 */
using LanvaTor.Utility;
using LanvaTor.Utility.Attributes;
using LanvaTor.Utility.Callbacks;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.Builder
{
    [pb_TypeInspector(typeof(Object))]
    public class pb_ObjectInspector : pb_TypeInspector
    {
        /// <summary>
        /// Last value read or set; OnFocus and RefreshText both use it.
        /// </summary>
        Object value;

        [SerializeField]
        protected bool sceneObject;

        [SerializeField]
        protected GameObject browserPrefab;

        [SerializeField]
        protected Text title, buttonText;

        public override void InitializeGUI()
        {
            title.text = GetName();
        }

        protected override void OnUpdateGUI()
        {
            value = GetValue<Object>();
            RefreshText();
        }

        public void OnClick()
        {
            if (sceneObject)
            {
                // Arms scene selection for this inspector. The button reads "Select Object" until
                // a value arrives and RefreshText runs again.
                pb_Selection.currentObjectInspector = this;
                buttonText.text = "Select Object";
            }
            else
            {
                GameObject prefabBrowser = Instantiate(browserPrefab);
                prefabBrowser.GetComponentInChildren<pb_PrefabBrowser>().objectInspector = this;

                pb_ModalWindow.Initialize(prefabBrowser, "Pick Item");
            }
        }

        public void OnNull()
        {
            // Clearing takes the same path as a pick, so SetValue receives null and the button
            // shows NULL.
            OnValueChange(null);
        }

        public void OnFocus()
        {
            if (sceneObject && value)
            {
                // A stored Component (also from Object-typed getters, e.g. a door's other door)
                // is focused on by its GameObject.
                if (value is Component component) { MonoBehaviourSingleton<pb_SceneCamera>.Instance.Focus(component.gameObject); }
                else MonoBehaviourSingleton<pb_SceneCamera>.Instance.Focus((GameObject)value);
            }
        }

        public bool IsComponent()
        {
            // True when declaringType is Component or derives from it.
            return typeof(Component).IsAssignableFrom(declaringType);
        }

        public virtual void OnValueChange(Object val)
        {
            // For Component types, a picked GameObject is narrowed to its component of
            // declaringType, which is null if it has none. Any other pick leaves the previous
            // value in place, but that value is still sent again.
            if (val && IsComponent())
            {
                GameObject temp = val as GameObject;

                if (temp)
                {
                    value = temp.GetComponent(declaringType);
                }
            }
            else
            {
                value = val;
            }

            SetValue(value);
            RefreshText();
        }

        void RefreshText()
        {
            // Unity's == also treats a destroyed object as null, so a destroyed object shows as
            // NULL too.
            buttonText.text = (value == null) ? "NULL" : value.ToString();
        }
    }
}
