using System;
using System.Collections.Generic;
using System.Linq;
using LanvaTor.Utility.Attributes;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// Finds the inspector for a type among the inspector views in Resources/Builder/Inspectors,
    /// by the pb_TypeInspectorAttribute on each view's inspector class.
    /// </summary>
    public static class pb_InspectorResolver
    {
        private const string inspectorsPath = "Builder/Inspectors";

        /// <summary>
        /// Returns a new inspector for type: from the views made for exactly that type, else from
        /// those made for a base of it (an Object view serves any component). Several views may
        /// serve one type: index picks one in file-name order (for Object, 0 picks from the prefab
        /// browser and 1 from the scene), the last when index is past the end. A type no view
        /// serves (int, float, bool, Vector3, Color, lists) gets the plain pb_TypeInspector row.
        /// </summary>
        public static pb_TypeInspector GetInspector(Type type, int index = 0)
        {
            pb_TypeInspector[] views = Resources.LoadAll<pb_TypeInspector>(inspectorsPath);

            List<pb_TypeInspector> found = views.Where(v => EditedTypes(v).Contains(type)).ToList();
            if (found.Count == 0)
            {
                found = views.Where(v => EditedTypes(v).Any(t => t.IsAssignableFrom(type))).ToList();
            }

            pb_TypeInspector inspector;
            if (found.Count > 0)
            {
                inspector = UnityEngine.Object.Instantiate(found[Mathf.Clamp(index, 0, found.Count - 1)]);
            }
            else
            {
                inspector = new GameObject(type.Name + " Inspector", typeof(RectTransform)).AddComponent<pb_TypeInspector>();
            }

            inspector.declaringType = type;
            return inspector;
        }

        private static IEnumerable<Type> EditedTypes(pb_TypeInspector view)
        {
            return view.GetType().GetCustomAttributes(typeof(pb_TypeInspectorAttribute), false).Select(a => ((pb_TypeInspectorAttribute)a).type);
        }
    }
}
