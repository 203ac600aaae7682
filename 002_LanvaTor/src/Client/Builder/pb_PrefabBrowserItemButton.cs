/*
 * A grid button for one browser entry. Initialize stores the entry and its browser, then sets the
 * label and a thumbnail: a folder icon for folder placeholders, otherwise a snapshot of the asset
 * or an empty icon. On click it either opens the folder, hands the asset to the browser's object
 * inspector, or spawns it in the current interior at a point found from the main camera's view.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;
using LanvaTor.Managers;
using LanvaTor.Required;

namespace LanvaTor.Client.Builder
{
    public class pb_PrefabBrowserItemButton : Button
    {
        private GameObject asset;
        private pb_PrefabBrowser prefabBrowser;
        private RawImage rawImage = null;
        private Texture loadedSnapshot = null;

        protected override void Start()
        {
            base.Start();
            onClick.AddListener(Clicked);
        }

        /// <summary>
        /// Only the snapshot is destroyed, because this button owns it. The folder and empty icons
        /// come from the shared builtin cache and are left alone.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (loadedSnapshot)
			{
				Destroy(loadedSnapshot);
                loadedSnapshot = null;
                rawImage.texture = null;
			}
        }

        public void Initialize(pb_PrefabBrowser prefabBrowser, GameObject asset)
        {
            this.asset = asset;
            this.prefabBrowser = prefabBrowser;
            GetComponentInChildren<Text>().text = asset.name;
             
            rawImage = GetComponentInChildren<RawImage>();

            // Folder placeholders are recognized by their tag, not by type.
            if (asset.CompareTag(ObjectTag.folderTag))
            {
                rawImage.texture = pb_BuiltinResource.GetResource<Texture2D>(pb_BuiltinResource.icon_FolderIcon);
                rawImage.transform.localScale = Vector3.one * .5f;
            }
            else
            {
                // The snapshot texture belongs to this button and is released in OnDestroy.
                loadedSnapshot = AssetSnapshot.GetSnapshot(asset);
                rawImage.texture = loadedSnapshot;

                // When no snapshot exists, the empty icon is shown at half scale like the folder
                // icon.
                if (!loadedSnapshot)
                {
                    rawImage.texture = pb_BuiltinResource.GetResource<Texture2D>(pb_BuiltinResource.icon_EmptyIcon);
                    rawImage.transform.localScale = Vector3.one * .5f;
                }
            }    
        }

        private void Clicked()
        {
            // open folder
            if (asset.CompareTag(ObjectTag.folderTag))
            {
                // For example, "Props" and "Chairs" are joined with the platform's path separator
                // into the child folder's path.
                prefabBrowser.FillBrowser(Path.Combine(prefabBrowser.currentPrefabPath, asset.name), false);
                return;
            }

            if (prefabBrowser.objectInspector) // attempt to reference
			{
				prefabBrowser.objectInspector.OnValueChange(asset);
				MonoBehaviourSingleton<pb_ModalWindow>.Instance.Hide();
                return;
			}

            var camera = Camera.main;
            // The ray starts at the camera and runs along its forward axis, so placement does not
            // depend on where the pointer was.
            var clickRay = new Ray(camera.transform.position, camera.transform.forward);

            Vector3 point;

            // Placement tries three cases in order: a collider within 500 units, snapped at 0.01;
            // then the y = 0 plane, which misses if the camera looks level or upward; then a point
            // 10 units ahead, snapped at 1.
            if (Physics.Raycast(clickRay, out RaycastHit hit, 500f))
            {
                point = pb_Snap.Snap(hit.point, 0.01F);
            }
            else if (prefabBrowser.horizontalPlane.Raycast(clickRay, out float t))
            {
                point = pb_Snap.Snap(clickRay.GetPoint(t), 0.01F);
            }
            else
            {
                // place it 10 meters from camera
                point = pb_Snap.Snap(clickRay.GetPoint(10f), 1F);
            }

            var instance = MonoBehaviourSingleton<SceneManager>.Instance.Instantiate(asset, MonoBehaviourSingleton<SceneManager>.Instance.currentInterior, point, Quaternion.identity);
            pb_Selection.SetSelection(instance);

            // The camera focuses only when the selection actually took the new instance.
            if (pb_Selection.activeGameObject == instance)
                MonoBehaviourSingleton<pb_SceneCamera>.Instance.Focus(instance);
        }
    }
}
