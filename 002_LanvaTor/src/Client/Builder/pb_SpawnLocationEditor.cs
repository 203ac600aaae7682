/*
 * Adds a Name row to the base transform editor that reads and writes a SpawnLocation's
 * locationName. Unlike the map marker editor, it updates no visible label.
 */
using LanvaTor.Prefabs;
using LanvaTor.Utility.Callbacks;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
    public class pb_SpawnLocationEditor : pb_BaseEditor
    {
        SpawnLocation _spawnLocation;

        pb_TypeInspector name_inspector;

        /// <summary>
        /// Called immediately following GameObject instantiation.
        /// This is called only once when the pb_Inspector is created.
        /// </summary>
        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            _spawnLocation = target.GetComponent<SpawnLocation>();

            name_inspector = pb_InspectorResolver.GetInspector(typeof(string));
            name_inspector.Initialize("Name", mTransform, GetName, OnSetName);
        }

        object GetName()
        {
            return _spawnLocation.locationName;
        }

        void OnSetName(object value)
        {
            // The cast requires the string inspector to return a string; a null reference is
            // stored as null.
            _spawnLocation.locationName = (string)value;
        }
    }
}
