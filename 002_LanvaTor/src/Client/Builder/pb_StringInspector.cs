/*
 * Binds a string value to an input field in the builder inspector. OnUpdateGUI copies the value
 * into the field, showing null as empty. Each finished edit is written back through SetValue.
 */
using LanvaTor.Utility;
using LanvaTor.Utility.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.Builder
{
    [pb_TypeInspector(typeof(string))]
    public class pb_StringInspector : pb_TypeInspector
    {
        string value;

        [SerializeField]
        protected Text title;

        [SerializeField]
        protected InputField input;

        public override void InitializeGUI()
        {
            title.text = GetName();
            input.onEndEdit.AddListener(OnValueChange);
        }

        protected override void OnUpdateGUI()
        {
            value = GetValue<string>();
            input.text = (value != null) ? value.ToString() : "";
        }

        public void OnValueChange(string val)
        {
            value = val;
            SetValue(value);
        }
    }
}
