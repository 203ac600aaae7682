/*
 * Base class for every builder inspector panel. InitializeGUI adds a vertical layout to the panel
 * so that inspector rows stack top to bottom, and caches its RectTransform in mTransform for
 * subclasses to parent rows to.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.Builder
{
    public abstract class pb_ComponentEditor : MonoBehaviour
    {
        private const int PADDING = 2;

        protected RectTransform mTransform;

        /// <summary>
        /// Empty here; subclasses override it to refresh their transform-bound rows.
        /// </summary>
        public virtual void UpdateTransform() { }

        /// <summary>
        /// Called immediately following GameObject instantiation.
        /// This is called only once when the pb_Inspector is created.
        /// </summary>
        public virtual void InitializeGUI(GameObject target)
        {
            var group = gameObject.AddComponent<VerticalLayoutGroup>();
            group.padding = new RectOffset(PADDING, PADDING, PADDING, PADDING);
            group.spacing = PADDING;
            group.childForceExpandWidth = true;
            group.childForceExpandHeight = false;

            mTransform = GetComponent<RectTransform>();
        }
    }
}
