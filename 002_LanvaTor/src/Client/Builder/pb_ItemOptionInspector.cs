/*
 * Edits an ItemOption value in the builder inspector. The inherited object button picks an item
 * GameObject, and the picked object's name becomes itemName. Three input fields edit the minimum
 * count, maximum count and chance. Every edit passes the whole ItemOption to SetValue, so
 * OnUpdateGUI must load it before any handler runs.
 */
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.Builder
{
    [pb_TypeInspector(typeof(ItemOption))]
    public class pb_ItemOptionInspector : pb_ObjectInspector
    {
        /// <summary>
        /// Value being edited. Each handler changes one member and then passes the whole value to
        /// SetValue.
        /// </summary>
        ItemOption itemValue;

        [SerializeField]
        protected InputField min, max, chance;

        public override void InitializeGUI()
        {
            base.InitializeGUI();

            // onEndEdit fires when editing finishes, not on each keystroke, so a partly typed
            // number is not parsed.
            min.onEndEdit.AddListener(OnValueChangeMin);
            max.onEndEdit.AddListener(OnValueChangeMax);
            chance.onEndEdit.AddListener(OnValueChangeChance);
        }

        protected override void OnUpdateGUI()
        {
            itemValue = GetValue<ItemOption>();
            RefreshText();
        }

        public override void OnValueChange(Object val)
        {
            GameObject itemObject = val as GameObject;

            if (itemObject)
            {
                // Only the name of the picked object is stored. A null pick or one that is not a
                // GameObject clears the name.
                itemValue.itemName = itemObject.name;
            }
            else
            {
                itemValue.itemName = "";
            }

            SetValue(itemValue);
            RefreshText();
        }

        public void OnValueChangeMin(string val)
        {
            itemValue.minCount = Util.TryParseInt(val);
            SetValue(itemValue);
        }

        public void OnValueChangeMax(string val)
        {
            itemValue.maxCount = Util.TryParseInt(val);
            SetValue(itemValue);
        }

        public void OnValueChangeChance(string val)
        {
            itemValue.chance = Util.TryParseFloat(val);
            SetValue(itemValue);
        }

        /// <summary>
        /// Replaces the whole option at once and redraws the name and all three fields.
        /// </summary>
        public void OnValueChange(ItemOption val)
        {
            itemValue = val;
            SetValue(itemValue);
            RefreshText();
        }

        void RefreshText()
        {
            buttonText.text = itemValue.itemName;
            min.text = Util.ToStringSafe(itemValue.minCount);
            max.text = Util.ToStringSafe(itemValue.maxCount);
            chance.text = Util.ToStringSafe(itemValue.chance);
        }
    }
}
