using LanvaTor.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// The builder's one dialog window: shows one content object (a prefab browser, a file dialog,
    /// the layers) under a title. The component stays on an active object and shows or hides the
    /// window panel, so the singleton is found while the window is closed.
    /// </summary>
    public class pb_ModalWindow : MonoBehaviourSingleton<pb_ModalWindow>
    {
        [SerializeField]
        GameObject window = null;

        [SerializeField]
        Text title = null;

        [SerializeField]
        Transform content = null;

        [SerializeField]
        Button closeButton = null;

        protected override void Awake()
        {
            base.Awake();
            closeButton.onClick.AddListener(Hide);
        }

        /// <summary>
        /// Shows content under title, in place of what the window held.
        /// </summary>
        public static void Initialize(GameObject content, string title)
        {
            MonoBehaviourSingleton<pb_ModalWindow>.Instance.Show(content, title);
        }

        private void Show(GameObject newContent, string titleText)
        {
            ClearContent();
            newContent.transform.SetParent(content, false);
            title.text = titleText;
            window.SetActive(true);
        }

        /// <summary>
        /// Closes the window and destroys its content.
        /// </summary>
        public void Hide()
        {
            ClearContent();
            window.SetActive(false);
        }

        private void ClearContent()
        {
            foreach (Transform child in content)
            {
                Destroy(child.gameObject);
            }
        }
    }
}
