using LanvaTor.Utility.Callbacks;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// The builder's selected object. A change is told through OnSelectionChanged (the editor
    /// manager opens the object's editor) and shown by a pb_SelectionHighlight on the object.
    /// </summary>
    public static class pb_Selection
    {
        /// <summary>
        /// A scene-object inspector waiting for a pick. The next object selected goes to it instead,
        /// and the selection stays as it was.
        /// </summary>
        public static pb_ObjectInspector currentObjectInspector;

        public static event MyCallback<GameObject> OnSelectionChanged;

        private static GameObject selected;
        private static pb_SelectionHighlight highlight;

        /// <summary>
        /// Null when nothing is selected or the selected object was destroyed.
        /// </summary>
        public static GameObject activeGameObject
        {
            get { return selected ? selected : null; }
        }

        /// <summary>
        /// Selects go (null clears the selection), or hands it to a waiting inspector.
        /// </summary>
        public static void SetSelection(GameObject go)
        {
            if (go && currentObjectInspector)
            {
                pb_ObjectInspector inspector = currentObjectInspector;
                currentObjectInspector = null;
                inspector.OnValueChange(go);
                return;
            }

            currentObjectInspector = null;

            if (highlight)
            {
                Object.Destroy(highlight);
            }
            selected = go;
            highlight = go ? go.AddComponent<pb_SelectionHighlight>() : null;

            OnSelectionChanged?.Invoke(activeGameObject);
        }

        /// <summary>
        /// The selected object was moved, turned or scaled (by an editor field or the handle): its
        /// highlight is fitted again.
        /// </summary>
        public static void OnExternalUpdate()
        {
            if (highlight)
            {
                highlight.GenerateBounds();
            }
        }
    }
}
