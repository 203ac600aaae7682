/*
 * Builds the inspector rows shared by every placed object: an Interior index that reparents the
 * object under one of the scene manager's children, plus Position and Rotation. Each row is a
 * pb_TypeInspector given a getter and a setter. The setters write the Transform and then call
 * pb_Selection.OnExternalUpdate so the selection follows the change. While the selection handle is
 * in use, Update re-reads position and rotation every frame so the fields track the drag.
 * Positions are held within a radius of limit around the world origin.
 */
using LanvaTor.Managers;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// Has interior for where in the heirarchy the object should be
    /// Position and rotation don't need anything special, though.
    /// </summary>
    public class pb_BaseEditor : pb_ComponentEditor
    {
        /// <summary>
        /// Largest allowed distance from the origin. A position beyond it is pulled back to limit -
        /// 1 along the same direction, e.g. (30000,0,0) becomes (19999,0,0).
        /// </summary>
        private const float limit = 20000f;

        protected Transform targetTransform;

        pb_TypeInspector interior_inspector;
        pb_TypeInspector position_inspector;
        pb_TypeInspector rotation_inspector;

        /// <summary>
        /// The button is instantiated from the editor manager's prefab under mTransform, so it
        /// stacks in the vertical layout after any rows created before the call.
        /// </summary>
        public void CreateButton(UnityAction action, string labelText)
        {
            var button = Instantiate(MonoBehaviourSingleton<pb_EditorManager>.Instance.buttonPrefab, mTransform);
            button.onClick.AddListener(action);
            button.GetComponentInChildren<Text>().text = labelText;
        }

        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            targetTransform = target.GetComponent<Transform>();

            // mTransform is assigned by base.InitializeGUI, so these rows can only be created
            // after that call.
            interior_inspector = pb_InspectorResolver.GetInspector(typeof(int));
            position_inspector = pb_InspectorResolver.GetInspector(typeof(Vector3));
            rotation_inspector = pb_InspectorResolver.GetInspector(typeof(Vector3));

            interior_inspector.Initialize("Interior", mTransform, UpdateInterior, OnSetInterior);
            position_inspector.Initialize("Position", mTransform, UpdatePosition, OnSetPosition);
            rotation_inspector.Initialize("Rotation", mTransform, UpdateRotation, OnSetRotation);
        }

        /// <summary>
        /// Only the position and rotation rows are refreshed here; Interior is read once and is not
        /// polled.
        /// </summary>
        private void Update()
        {
            if (MonoBehaviourSingleton<pb_SelectionHandle>.Instance.InUse())
            {
                UpdateTransform();
            }
        }

        public override void UpdateTransform()
        {
            position_inspector.UpdateGUI();
            rotation_inspector.UpdateGUI();
        }

        /// <summary>
        /// The interior is the parent's index among its siblings, so the object must have a parent;
        /// OnSetInterior keeps it under a child of the scene manager.
        /// </summary>
        object UpdateInterior()
        {
            return targetTransform.parent.GetSiblingIndex();
        }

        void OnSetInterior(object value)
        {
            // Negative input becomes 0. SetMinInteriors receives the index before GetChild reads
            // that child.
            var int_value = Mathf.Max(0, (int)value);
            MonoBehaviourSingleton<SceneManager>.Instance.SetMinInteriors(int_value);

            targetTransform.SetParent(MonoBehaviourSingleton<SceneManager>.Instance.mTransform.GetChild(int_value));
            // After the move the current interior is applied again, and the object is then
            // reselected.
            MonoBehaviourSingleton<SceneManager>.Instance.SetInterior(MonoBehaviourSingleton<SceneManager>.Instance.currentInterior);
            pb_Selection.SetSelection(targetTransform.gameObject);
        }

        /// <summary>
        /// Returns true only when it had to clamp, which lets UpdatePosition route the corrected
        /// value through the setter.
        /// </summary>
        private bool LimitPosition()
        {
            if (targetTransform.position.magnitude > limit)
            {
                targetTransform.position = Vector3.ClampMagnitude(targetTransform.position, limit - 1);
                return true;
            }
            return false;
        }

        object UpdatePosition()
        {
            if (LimitPosition())
            {
                // Writing the clamped position back through OnSetPosition makes sure pb_Selection
                // is told about the change.
                OnSetPosition(targetTransform.position);
            }
            return targetTransform.position;
        }

        void OnSetPosition(object value)
        {
            targetTransform.position = (Vector3)value;
            LimitPosition();

            pb_Selection.OnExternalUpdate();
        }

        object UpdateRotation()
        {
            return targetTransform.eulerAngles;
        }

        void OnSetRotation(object value)
        {
            targetTransform.rotation = Quaternion.Euler((Vector3)value);

            pb_Selection.OnExternalUpdate();
        }
    }
}
