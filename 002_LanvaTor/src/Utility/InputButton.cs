/*
 * Describes one bindable input action. functionName doubles as its PlayerPrefs key, and the bound
 * KeyCode is saved there as an int.
 */
using System.Collections.Generic;
using UnityEngine;
using LanvaTor.Required;

namespace LanvaTor.Utility
{
    public sealed class InputButton
    {
        public InputType index;
        public string functionName;
        public KeyCode key;
        public bool repeat;
        public bool editable;

        public InputButton(InputType index, string functionName, bool repeat, bool editable)
        {
            this.index = index;
            this.functionName = functionName;
            this.repeat = repeat;
            this.editable = editable;
        }

        #region Key

        /// <summary>
        /// Reads only the saved value and leaves the key field untouched. Returns false with
        /// KeyCode.None when nothing is saved.
        /// </summary>
        public bool GetPrefKey(out KeyCode key)
        {
            if (PlayerPrefs.HasKey(functionName))
            {
                key = (KeyCode)PlayerPrefs.GetInt(functionName);
                return true;
            }
            key = KeyCode.None;
            return false;
        }

        public void SetKey(KeyCode key)
        {
            this.key = key;
            PlayerPrefs.SetInt(functionName, (int)key);
        }

        /// <summary>
        /// Uses KeyCode.None when defaultMap has no entry for index, and saves that choice too.
        /// </summary>
        public void SetDefault(Dictionary<InputType, KeyCode> defaultMap)
        {
            if (defaultMap.TryGetValue(index, out KeyCode defaultKey))
            {
                key = defaultKey;
            }
            else
            {
                key = KeyCode.None;
            }
            PlayerPrefs.SetInt(functionName, (int)key);
        }
        #endregion
    }
}
