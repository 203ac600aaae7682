/*
 * Adds a Name row to the base transform editor that edits a MapMarker's locationName.
 */
using LanvaTor.Prefabs;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.Builder
{
    public class pb_MapMarkerEditor : pb_BaseEditor
    {
        MapMarker _mapMarker;

        pb_TypeInspector name_inspector;

        /// <summary>
        /// Called immediately following GameObject instantiation.
        /// This is called only once when the pb_Inspector is created.
        /// </summary>
        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            _mapMarker = target.GetComponent<MapMarker>();

            name_inspector = pb_InspectorResolver.GetInspector(typeof(string));
            name_inspector.Initialize("Name", mTransform, GetName, OnSetName);
        }

        object GetName()
        {
            return _mapMarker.locationName;
        }

        void OnSetName(object value)
        {
            _mapMarker.locationName = (string)value;
            // The name is also copied into the Text component on the marker's own GameObject so
            // the visible label matches. This line requires that such a Text component exists.
            _mapMarker.GetComponent<Text>().text = _mapMarker.locationName;
        }
    }
}
