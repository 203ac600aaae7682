/*
 * Sets a Texture2D value by loading a PNG file from disk. OnClick opens a file dialog filtered to
 * *.png inside a modal window, and the chosen path returns through OnSelect. OnValueChange then
 * loads the texture, passes it to SetValue and shows the texture's name on the button. The texture
 * held in value is destroyed before it is replaced, whether it was loaded here or read by
 * OnUpdateGUI.
 */
using LanvaTor.Utility;
using LanvaTor.Utility.Attributes;
using LanvaTor.Utility.Restricted;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.Builder
{
    [pb_TypeInspector(typeof(Texture2D))]
    public class pb_TextureInspector : pb_TypeInspector
    {
        [SerializeField]
        pb_FileDialog dialogPrefab;

        Texture2D value;

        [SerializeField]
        protected Text title, buttonText;

        [SerializeField]
        protected Button button;

        public override void InitializeGUI()
        {
            title.text = GetName();
        }

        protected override void OnUpdateGUI()
        {
            value = GetValue<Texture2D>();
            RefreshText();
        }

        public void OnClick()
        {
            pb_FileDialog newDialog = Instantiate(dialogPrefab);
            // The same filter feeds both the dialog and the window title, for example "Load PNG
            // Heightmap (*.png)".
            string filter = "*.png";
            newDialog.Initialize(OnSelect, "Select", filter);
            pb_ModalWindow.Initialize(newDialog.gameObject, string.Format("Load PNG Heightmap ({0})", filter));
        }

        void OnSelect(string path)
        {
            OnValueChange(path);
        }

        public void OnNull()
        {
            OnValueChange(null);
        }

        public bool IsComponent()
        {
            return typeof(Component).IsAssignableFrom(declaringType);
        }

        /// <summary>
        /// Runs before every replacement, including clearing. Unity's Destroy takes effect at the
        /// end of the frame.
        /// </summary>
        void DestroyTexture()
        {
            if (value != null)
            {
                Destroy(value);
                value = null;
            }
        }

        public void OnValueChange(string val)
        {
            DestroyTexture();

            // A null or empty path, as sent by OnNull, clears the value without loading anything.
            if (string.IsNullOrEmpty(val))
            {
                value = null;
            }
            else
            {
                value = Restricted.LoadPNG(val);
            }

            SetValue(value);
            RefreshText();
        }

        void RefreshText()
        {
            buttonText.text = (value == null) ? "NULL" : value.name;
        }
    }
}
