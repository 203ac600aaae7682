/*
 * A modal grid browser over ResourceDB. FillBrowser clears the grid and gathers items, either by
 * searching all assets or by listing one folder's children. It then runs LoadPath as a coroutine
 * on the SceneManager singleton, which makes a button per folder or loaded asset. The buttons call
 * FillBrowser again to navigate, and they read objectInspector and horizontalPlane when an asset
 * is picked. Only folder browsing changes currentPrefabPath, so clearing a search returns to the
 * last browsed folder.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;
using LanvaTor.Utility.ResourceDB;
using LanvaTor.Managers;
using LanvaTor.Required;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// Quick and dirty WYSIWYG modal dialog for browsing/instantiating/injecting scene assets at runtime.
    /// </summary>
    public class pb_PrefabBrowser : MonoBehaviour
	{
        /// <summary>
        /// When this is set, clicking an asset hands it to this inspector instead of placing it in
        /// the scene.
        /// </summary>
        [NonSerialized]
        public pb_ObjectInspector objectInspector;

        public pb_PrefabBrowserItemButton gridButtonPrefab = null;

        [SerializeField]
        Button upButton = null;
		[SerializeField]
		Text pathText = null;
		[SerializeField]
		InputField searchInput = null;
		[SerializeField]
		Transform mTransform = null;

		[NonSerialized]
        public string currentPrefabPath = "";
        /// <summary>
        /// This is the y = 0 plane. Item buttons fall back to it for placement when the camera ray
        /// hits no collider.
        /// </summary>
        [NonSerialized]
        public Plane horizontalPlane = new Plane(Vector3.up, 0f);

        void Start()
        {			
			FillBrowser("", false);
        }

        public void OpenParentDirectory()
        {
            // For example, "Props/Chairs" becomes "Props", and a top-level "Props" becomes "",
            // which is the root.
            var parent = Path.GetDirectoryName(currentPrefabPath);
            FillBrowser(parent, false);
        }

		public void NullSearch()
		{
			searchInput.text = "";
			FillBrowser(currentPrefabPath, false);
		}

		public void EditSearch()
		{
			// A blank or whitespace-only query counts as clearing the search.
			if (string.IsNullOrWhiteSpace(searchInput.text))
			{
				NullSearch();
				return;
			}

			FillBrowser(searchInput.text, true);
		}

		public void FillBrowser(string searchText, bool search)
        {
			// Destroy is deferred, so the old buttons stay in the hierarchy until the end of the
			// frame.
			for (int i = mTransform.childCount - 1; i >= 0; i--)
			{
				Destroy(mTransform.GetChild(i).gameObject);
			}

            IEnumerable<ResourceItem> items;

            if (search)
            {
                items = ResourceDB.Instance.GetAllAssets(searchText);
                // This stops a fill that is still running so that its items do not land in the new
                // grid. It also stops every other coroutine running on that SceneManager.
                MonoBehaviourSingleton<SceneManager>.Instance.StopAllCoroutines();
                MonoBehaviourSingleton<SceneManager>.Instance.StartCoroutine(LoadPath(items, mTransform));

                // Search results are not a folder, so there is nothing to go up from.
                upButton.interactable = false;
                pathText.text = searchText;
            }
            else
            {
                currentPrefabPath = searchText;
                items = ResourceDB.Instance.GetFolder(currentPrefabPath).GetChildren("", ResourceItem.Type.Unknown, false);
                MonoBehaviourSingleton<SceneManager>.Instance.StopAllCoroutines();
                MonoBehaviourSingleton<SceneManager>.Instance.StartCoroutine(LoadPath(items, mTransform));

                // The up button is enabled only below the root, which is the empty path.
                upButton.interactable = !string.IsNullOrWhiteSpace(currentPrefabPath);
                pathText.text = currentPrefabPath;
            }
        }

        public IEnumerator LoadPath(IEnumerable<ResourceItem> items, Transform parent)
        {
            foreach (var item in items)
            { 
                // Yielding before each item spreads the loading across frames, one item per frame.
                yield return null;

                if (item.type == ResourceItem.Type.Folder)
                {
                    // A folder is shown as a placeholder GameObject named after it and tagged, so
                    // the button can tell folders from assets. It is parented under the grid so
                    // the next FillBrowser destroys it along with the buttons.
                    var folder = new GameObject(item.name);
                    folder.transform.SetParent(mTransform);
                    folder.tag = ObjectTag.folderTag;
                    InitializeButton(folder, parent);             
                }
                else if (item.type == ResourceItem.Type.Asset)
                {
                    // An asset that fails to load at runtime is skipped, and no button is made for
                    // it.
                    var asset = item.LoadRuntime();
                    if (asset)
                    {
                        InitializeButton(asset, parent);
                    }
                }
            }
        }

        /// <summary>
        /// The button is parented to the given transform, and it gets this browser so it can
        /// navigate and place assets.
        /// </summary>
        private void InitializeButton(GameObject obj, Transform parent)
        {
            var instance = Instantiate(gridButtonPrefab, parent);
            instance.Initialize(this, obj);
        }
    }
}
