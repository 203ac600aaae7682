/*
 * Adds Other Door and Key object-reference rows to the scalable editor, reading and writing the
 * ShDoor's svDoor links. Each setter takes the GameObject the inspector hands back and stores its
 * ShDoor or ShItem component. The link is cleared when no GameObject is given.
 */
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Utility.Callbacks;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
    public class pb_DoorEditor : pb_ScalableEditor
    {
        ShDoor _door;

        pb_TypeInspector other_inspector;
        pb_TypeInspector key_inspector;

        /// <summary>
        /// Called immediately following GameObject instantiation.
        /// This is called only once when the pb_Inspector is created.
        /// </summary>
        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            _door = target.GetComponent<ShDoor>();

            // Both rows use the Object inspector. They differ only in the trailing argument, which
            // is 1 for the door link and 0 for the key.
            other_inspector = pb_InspectorResolver.GetInspector(typeof(Object), 1);
            key_inspector = pb_InspectorResolver.GetInspector(typeof(Object), 0);

            other_inspector.Initialize("Other Door", mTransform, UpdateOther, OnSetOther);
            key_inspector.Initialize("Key", mTransform, UpdateKey, OnSetKey);
        }

        object UpdateOther()
        {
            return _door.svDoor.other;
        }

        void OnSetOther(object value)
        {
            // A null value or one that is not a GameObject clears the link. A GameObject without
            // an ShDoor also stores null, because GetComponent finds nothing.
            var gameObject = value as GameObject;
            if (gameObject != null)
            {
                _door.svDoor.other = gameObject.GetComponent<ShDoor>();
                return;
            }
            _door.svDoor.other = null;
        }

        object UpdateKey()
        {
            return _door.svDoor.key;
        }

        void OnSetKey(object value)
        {
            var gameObject = value as GameObject;
            if (gameObject != null)
            {
                _door.svDoor.key = gameObject.GetComponent<ShItem>();
                return;
            }
            _door.svDoor.key = null;
        }
    }
}
