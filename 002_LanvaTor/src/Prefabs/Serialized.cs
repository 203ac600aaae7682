/*
 * Base for placeable prefab components. It supplies default parameters, an initial-send flag,
 * gizmo setup and a save-time check hook for subclasses to override.
 */
using LanvaTor.Utility;
using LanvaTor.Utility.Parameters;
using UnityEngine;

namespace LanvaTor.Prefabs
{
    public class Serialized : MonoBehaviour
    {
        public virtual bool SendInitial => true;
        public virtual Parameters Parameters => new Parameters(gameObject);

        public ChildIndex GetChildIndex()
        {
            // Needs a parent; pairs the parent's sibling index with this object's own.
            return new ChildIndex(transform.parent.GetSiblingIndex(), transform.GetSiblingIndex());
        }

        public virtual void AssociateGizmos()
        {
            Util.AddGizmos(gameObject);
        }

        public virtual void CheckSave()
        {
        }
    }
}
