using System;

namespace LanvaTor.Utility.Attributes
{
    /// <summary>
    /// Names the type a pb_TypeInspector edits. pb_InspectorResolver reads it from each inspector
    /// view; a subclass does not inherit its base's type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class pb_TypeInspectorAttribute : Attribute
    {
        public readonly Type type;

        public pb_TypeInspectorAttribute(Type type)
        {
            this.type = type;
        }
    }
}
