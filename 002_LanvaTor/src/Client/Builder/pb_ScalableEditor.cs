/*
 * Adds a Scale row for entities, refreshed alongside position and rotation during handle drags. It
 * repeats the prefab editor's scale logic on the entity side of the class tree, and the door
 * editor builds on it.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Callbacks;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
    public class pb_ScalableEditor : pb_EntityEditor
    {
        pb_TypeInspector scale_inspector;

        /// <summary>
        /// Called immediately following GameObject instantiation.
        /// This is called only once when the pb_Inspector is created.
        /// </summary>
        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            scale_inspector = pb_InspectorResolver.GetInspector(typeof(Vector3));
            scale_inspector.Initialize("Scale", mTransform, UpdateScale, OnSetScale);
        }

        /// <summary>
        /// Because the overrides chain, a door or apartment refreshes position, rotation and scale
        /// through this single call.
        /// </summary>
        public override void UpdateTransform()
        {
            base.UpdateTransform();
            scale_inspector.UpdateGUI();
        }

        object UpdateScale()
        {
            return targetTransform.localScale;
        }

        void OnSetScale(object value)
        {
            // This sets local scale, so the parent's scale still multiplies the result in world
            // space.
            targetTransform.localScale = (Vector3)value;
            pb_Selection.OnExternalUpdate();
        }
    }
}
