/*
 * Adds a neighbours list field and a "Create Next" button to a waypoint editor. CreateNext spawns
 * a copy of this waypoint 5 units ahead in the same interior. It then appends the copy to this
 * waypoint's neighbours list and selects it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using LanvaTor.Prefabs;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;
using LanvaTor.Managers;

namespace LanvaTor.Client.Builder
{
    public class pb_WaypointEditor : pb_BaseEditor
    {
        private Waypoint _waypoint;

        private pb_TypeInspector neighbors_inspector;

        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            _waypoint = target.GetComponent<Waypoint>();

            neighbors_inspector = pb_InspectorResolver.GetInspector(typeof(IList));
            neighbors_inspector.Initialize("Neighbors", mTransform, new MyCallbackReturnObject(GetNeighbors), OnSetNeighbors, null, null);
            CreateButton(CreateNext, "Create Next");
        }

        private object GetNeighbors() => _waypoint.neighbors;
        private void OnSetNeighbors(object value) 
        {
            // The inspector value must be a List<Waypoint>. Any other IList throws
            // InvalidCastException.
            _waypoint.neighbors = (List<Waypoint>)value;
        }

        void CreateNext()
        {
            // Unlike spline nodes, the copy is placed with identity rotation, 0.5 × 10 = 5 units
            // along this waypoint's forward axis.
            var instance = MonoBehaviourSingleton<SceneManager>.Instance.Instantiate(_waypoint.gameObject,
                _waypoint.GetChildIndex().interiorIndex, _waypoint.Position() + (_waypoint.Transform().forward * .5f * 10), 
                Quaternion.identity);

            var wp = instance.GetComponent<Waypoint>();
            // This is the waypoint's own list, so Add changes it in place and the setter stores
            // the same reference back.
            var neighbors = _waypoint.neighbors;
            neighbors.Add(wp);
            OnSetNeighbors(neighbors);

            // Only this waypoint gains a link here; the new waypoint is selected so the user can
            // keep extending from it.
            pb_Selection.SetSelection(instance);
        }
    }
}
