/*
 * Marks MonoBehaviour classes as editor-only. Its static helper disables and destroys every
 * component on a GameObject whose class carries the attribute, including subclasses of a marked
 * class, because the attribute is looked up with inheritance.
 */
using System;
using UnityEngine;
using System.Reflection;

namespace LanvaTor.Client.Builder
{
	/// <summary>
	/// Classes with this attribute will be removed prior to building runtime prefabs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class pb_EditorComponentAttribute : Attribute
	{
        public static void StripEditorComponents(GameObject target)
        {
            foreach (var mb in target.GetComponents<MonoBehaviour>())
            {
                if (Attribute.GetCustomAttribute(mb.GetType(), typeof(pb_EditorComponentAttribute)) != null)
                {
                    // Destroy takes effect only at the end of the frame, so the component is
                    // disabled first so that it stops receiving updates in the meantime.
                    mb.enabled = false;
                    UnityEngine.Object.Destroy(mb);
                }
            }           
        }
	}
}
