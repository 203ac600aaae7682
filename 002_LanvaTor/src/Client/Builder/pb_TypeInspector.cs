using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LanvaTor.Utility.Callbacks;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// One row of an editor: shows a value and writes back what the user enters. The value goes
    /// through the getter and setter the editor gave, or else through the field or property member
    /// of target. Subclasses come with a view and draw their own widgets; this base builds a plain
    /// row for the types no view claims (see pb_InspectorResolver).
    /// </summary>
    public class pb_TypeInspector : MonoBehaviour
    {
        /// <summary>
        /// The type the inspector was resolved for. pb_InspectorResolver sets it.
        /// </summary>
        [NonSerialized]
        public Type declaringType;

        private string memberName;
        private MyCallbackReturnObject getter;
        private MyCallback<object> setter;
        private object target;
        private MemberInfo member;

        // The plain row: a text field (the size for lists), or a toggle for bools.
        private InputField valueInput;
        private Toggle valueToggle;
        private readonly List<pb_TypeInspector> elements = new List<pb_TypeInspector>();

        /// <summary>
        /// Editors pass a getter and a setter with target and member null. With no getter or setter,
        /// member (a FieldInfo or PropertyInfo of target) is read or written instead, and a null name
        /// takes the member's.
        /// </summary>
        public void Initialize(string name, RectTransform parent, MyCallbackReturnObject getter, MyCallback<object> setter, object target = null, MemberInfo member = null)
        {
            memberName = name ?? member?.Name;
            this.getter = getter;
            this.setter = setter;
            this.target = target;
            this.member = member;

            transform.SetParent(parent, false);
            InitializeGUI();
            UpdateGUI();
        }

        protected string GetName()
        {
            return memberName;
        }

        /// <summary>
        /// Shows the stored value again, e.g. after the object was moved by the handle.
        /// </summary>
        public void UpdateGUI()
        {
            OnUpdateGUI();
        }

        /// <summary>
        /// The stored value as T, or T's default when it is null or of another type.
        /// </summary>
        protected T GetValue<T>()
        {
            object value;
            if (getter != null)
            {
                value = getter();
            }
            else
            {
                value = (member is FieldInfo field) ? field.GetValue(target) : ((PropertyInfo)member).GetValue(target);
            }
            return (value is T t) ? t : default;
        }

        protected void SetValue(object value)
        {
            if (setter != null)
            {
                setter(value);
            }
            else if (member is FieldInfo field)
            {
                field.SetValue(target, value);
            }
            else
            {
                ((PropertyInfo)member).SetValue(target, value);
            }
        }

        /// <summary>
        /// Called once, when the inspector is initialized. The base builds a title and one widget
        /// as children of this row.
        /// </summary>
        public virtual void InitializeGUI()
        {
            AddWidget<Text>("Title").text = GetName();

            if (IsList())
            {
                valueInput = AddWidget<InputField>("Size");
                valueInput.onEndEdit.AddListener(OnSizeChange);
            }
            else if (declaringType == typeof(bool))
            {
                valueToggle = AddWidget<Toggle>("Value");
                valueToggle.onValueChanged.AddListener(OnToggleChange);
            }
            else
            {
                valueInput = AddWidget<InputField>("Value");
                valueInput.onEndEdit.AddListener(OnTextChange);
            }
        }

        protected virtual void OnUpdateGUI()
        {
            if (IsList())
            {
                UpdateElements();
            }
            else if (valueToggle)
            {
                valueToggle.isOn = GetValue<bool>();
            }
            else
            {
                valueInput.text = Format(GetValue<object>());
            }
        }

        private bool IsList()
        {
            return typeof(IList).IsAssignableFrom(declaringType);
        }

        private T AddWidget<T>(string name) where T : Component
        {
            var widget = new GameObject(name, typeof(RectTransform));
            widget.transform.SetParent(transform, false);
            return widget.AddComponent<T>();
        }

        private void OnToggleChange(bool value)
        {
            // Showing the stored value sets isOn too; only a real change is written.
            if (value != GetValue<bool>())
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Text that does not read as the type is refused and the stored value shown again.
        /// </summary>
        private void OnTextChange(string text)
        {
            object value;
            try
            {
                value = Parse(text);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException || e is InvalidCastException)
            {
                Debug.LogWarning("[BLDR] \"" + text + "\" is not a " + declaringType.Name);
                UpdateGUI();
                return;
            }

            SetValue(value);
            // The setter may correct the value (e.g. a position limit), so it is read back.
            UpdateGUI();
        }

        /// <summary>
        /// Vectors and colours are written as "x, y, z" and "r, g, b[, a]"; anything else as its
        /// invariant-culture text.
        /// </summary>
        private object Parse(string text)
        {
            if (declaringType == typeof(Vector3) || declaringType == typeof(Color))
            {
                float[] f = Array.ConvertAll(text.Split(','), s => float.Parse(s, CultureInfo.InvariantCulture));
                if (declaringType == typeof(Vector3))
                {
                    return new Vector3(f[0], f[1], f[2]);
                }
                return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f);
            }
            return Convert.ChangeType(text, declaringType, CultureInfo.InvariantCulture);
        }

        private static string Format(object value)
        {
            if (value is Vector3 v)
            {
                return Join(v.x, v.y, v.z);
            }
            if (value is Color c)
            {
                return Join(c.r, c.g, c.b, c.a);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string Join(params float[] values)
        {
            return string.Join(", ", values.Select(x => x.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// A list shows its size and one inspector per element, each writing its element back and
        /// then the whole list through SetValue.
        /// </summary>
        private void UpdateElements()
        {
            foreach (pb_TypeInspector element in elements)
            {
                Destroy(element.gameObject);
            }
            elements.Clear();

            IList list = GetValue<IList>();
            valueInput.text = (list == null) ? "0" : list.Count.ToString();
            if (list == null)
            {
                return;
            }

            Type elementType = list.GetType().GetGenericArguments()[0];
            // Components in a list are other map objects (saved by their child index), so they are
            // picked in the scene: the second Object inspector, as for a door's Other Door.
            int index = typeof(Component).IsAssignableFrom(elementType) ? 1 : 0;

            for (int i = 0; i < list.Count; i++)
            {
                int k = i;
                pb_TypeInspector element = pb_InspectorResolver.GetInspector(elementType, index);
                element.Initialize("Element " + k, (RectTransform)transform, () => list[k], value =>
                {
                    list[k] = value;
                    SetValue(list);
                });
                elements.Add(element);
            }
        }

        /// <summary>
        /// Cuts the list from its end or adds empty elements (default values) until it has the size
        /// typed.
        /// </summary>
        private void OnSizeChange(string text)
        {
            IList list = GetValue<IList>();
            if (list != null && int.TryParse(text, out int size))
            {
                Type elementType = list.GetType().GetGenericArguments()[0];
                while (list.Count > Mathf.Max(0, size))
                {
                    list.RemoveAt(list.Count - 1);
                }
                while (list.Count < size)
                {
                    list.Add(elementType.IsValueType ? Activator.CreateInstance(elementType) : null);
                }
                SetValue(list);
            }
            UpdateGUI();
        }
    }
}
