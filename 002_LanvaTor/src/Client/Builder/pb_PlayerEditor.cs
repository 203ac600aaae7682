/*
 * Adds a Stop checkbox to the entity editor, bound to ShPlayer.svPlayer.stop. Player objects
 * therefore show Interior, Position, Rotation, Inventory when they have one, and Stop.
 */
using LanvaTor.Entities;
using LanvaTor.Utility.Callbacks;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
    public class pb_PlayerEditor : pb_EntityEditor
    {
        ShPlayer _player;

        pb_TypeInspector stop_inspector;

        /// <summary>
        /// Called immediately following GameObject instantiation.
        /// This is called only once when the pb_Inspector is created.
        /// </summary>
        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            _player = target.GetComponent<ShPlayer>();

            stop_inspector = pb_InspectorResolver.GetInspector(typeof(bool));
            stop_inspector.Initialize("Stop", mTransform, UpdateStop, OnSetStop);
        }

        object UpdateStop()
        {
            return _player.svPlayer.stop;
        }

        void OnSetStop(object value)
        {
            // The value is unboxed as bool, so the bool inspector must return a boxed bool.
            _player.svPlayer.stop = (bool)value;
        }
    }
}
