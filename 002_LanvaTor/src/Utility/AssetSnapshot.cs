/*
 * Renders small thumbnail images of prefabs with a lazily built camera, saves them as PNG files
 * and loads them back as textures. Render clones an asset at the origin, gives Standard materials
 * an outline shader, aims the camera at the combined bounds, and reads the image back from a
 * temporary render texture. It then switches UnlitOutline shaders back and destroys the clone.
 * UpdateSnapshots renders each prefab under Prefab/ that has no file yet, then calls Cleanup,
 * which destroys the camera object and turns fog back on.
 */
using UnityEngine;

namespace LanvaTor.Utility
{
    public static class AssetSnapshot
    {
        const int dimensions = 128;

        static GameObject _previewObject;
        static Camera _previewCamera;

        /// <summary>
        /// The camera's culling mask int.MinValue is 0x80000000, which is bit 31 alone, so it only
        /// sees objects moved to this layer.
        /// </summary>
        const int previewLayer = 31;

        public static Camera previewCamera
        {
            get
            {
                // Unity's null check is also true after Cleanup destroys the object, so the camera
                // is rebuilt on next use. Building it turns scene fog off, and only Cleanup turns
                // it back on.
                if (_previewCamera == null)
                {
                    RenderSettings.fog = false;

                    _previewObject = new GameObject("PreviewCamera")
                    {
                        layer = previewLayer
                    };

                    Light light = _previewObject.AddComponent<Light>();

                    light.type = LightType.Directional;

                    _previewCamera = _previewObject.AddComponent<Camera>();
                    _previewCamera.renderingPath = RenderingPath.DeferredShading;
                    _previewCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
                    _previewCamera.fieldOfView = 30f;
                    _previewCamera.farClipPlane = 5000f;
                    _previewCamera.cullingMask = int.MinValue;
                    // Render places the camera at -distance along this forward vector, so it looks
                    // back at the origin from above at 45 degrees.
                    _previewCamera.transform.localRotation = Quaternion.Euler(45f, 135f, 0f);
                }

                return _previewCamera;
            }
        }

        public static void Cleanup()
        {
            if (_previewObject)
            {
                Object.Destroy(_previewObject);
                // Destroy takes effect at the end of the frame; clearing the field makes the next
                // access build a fresh camera.
                _previewCamera = null;
            }

            RenderSettings.fog = true;
        }

        public static Texture2D Render(GameObject asset)
        {
            Texture2D texture = null;
            // Assets with no Renderer anywhere are never cloned and yield null.
            if (asset.GetComponentInChildren<Renderer>())
            {
                GameObject gameObject = Object.Instantiate(asset, Vector3.zero, Quaternion.identity);
                gameObject.transform.localScale = Vector3.one;
                Util.GetMesh(gameObject);

                Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
                // Starting from a real renderer's bounds keeps the origin out of the union; a
                // default Bounds would include it.
                Bounds bounds = renderers[0].bounds;
                foreach (Renderer renderer in renderers)
                {
                    foreach (Material material in renderer.sharedMaterials)
                    {
                        // sharedMaterials are the assets' own materials, so this shader change
                        // affects every user of them until the loop below switches them back.
                        if (material && material.shader.name == "Standard")
                        {
                            material.shader = Util.outlineShader;
                            material.SetFloat("_LineThickness", 0.005f);
                            material.SetColor("_LineColor", Color.black);
                        }
                    }
                    bounds.Encapsulate(renderer.bounds);
                }

                // If the combined bounds have zero size, nothing is rendered and null is returned,
                // but shaders are still switched back and the clone destroyed.
                if (bounds.extents != Vector3.zero)
                {
                    // Moving by -center puts the bounds' middle at the origin, where the camera is
                    // aimed.
                    gameObject.transform.position = -bounds.center;
                    foreach (Transform transform in gameObject.GetComponentsInChildren<Transform>())
                    {
                        transform.gameObject.layer = previewLayer;
                    }

                    float distance = Util.CalcMinDistanceToBounds(previewCamera, bounds);
                    previewCamera.transform.position = -distance * previewCamera.transform.forward;

                    RenderTexture renderTexture = RenderTexture.GetTemporary(dimensions, dimensions, 32);
                    previewCamera.targetTexture = renderTexture;
                    // ReadPixels copies from RenderTexture.active, so this must be set before the
                    // read.
                    RenderTexture.active = renderTexture;
                    BPLogger.LogVerbose("[SM] [" + asset.name + "] Rendering snapshot.. If you see an error after this message, please contact the developers.");
                    previewCamera.Render();

                    texture = new Texture2D(dimensions, dimensions);
                    texture.ReadPixels(new Rect(0f, 0f, renderTexture.width, renderTexture.height), 0, 0);
                    texture.Apply();

                    RenderTexture.active = null;
                    previewCamera.targetTexture = null;
                    RenderTexture.ReleaseTemporary(renderTexture);
                    renderTexture = null;
                }

                foreach (Renderer renderer in renderers)
                {
                    foreach (Material material in renderer.sharedMaterials)
                    {
                        if (material && material.shader.name == "UnlitOutline")
                        {
                            material.shader = Util.standardShader;
                        }
                    }
                }

                // Destroy is deferred to the end of the frame, so deactivating first keeps the
                // clone out of any later rendering in the same frame.
                gameObject.SetActive(false);
                Object.Destroy(gameObject);
                gameObject = null;
            }
            return texture;
        }

        public static void UpdateSnapshots()
        {
            foreach (GameObject asset in Resources.LoadAll<GameObject>("Prefab/"))
            {
                string absoluteCustomSnapshot = Paths.absolutePrefabSnapshotsPath + Util.SnapshotName(asset);
                // Files that already exist are never re-rendered; deleting one makes the next call
                // rebuild it.
                if (!System.IO.File.Exists(absoluteCustomSnapshot))
                {
                    Texture2D texture = Render(asset);
                    if (texture)
                    {
                        System.IO.File.WriteAllBytes(absoluteCustomSnapshot, texture.EncodeToPNG());
                    }
                    // Frees each texture once it is encoded, so textures don't build up over the
                    // loop.
                    Object.DestroyImmediate(texture);
                }
            }

            Cleanup();
        }

        public static Texture2D GetSnapshot(this GameObject g)
        {
            string path;
            // Objects the scene manager lists as custom by prefab index read from the custom
            // snapshot folder; all others read from the prefab folder.
            if (MonoBehaviourSingleton<LanvaTor.Managers.SceneManager>.Instance.customObjects.ContainsKey(Util.GetPrefabIndex(g)))
            {
                path = Paths.absoluteCustomSnapshotsPath + Util.SnapshotName(g);
            }
            else
            {
                path = Paths.absolutePrefabSnapshotsPath + Util.SnapshotName(g);
            }
            if (System.IO.File.Exists(path))
            {
                byte[] bytes = System.IO.File.ReadAllBytes(path);
                if (bytes != null)
                {
                    // The 2×2 size is only a placeholder; LoadImage resizes the texture to the
                    // PNG's own size.
                    Texture2D texture = new Texture2D(2, 2);
                    texture.LoadImage(bytes);
                    return texture;
                }
            }
            return null;
        }
    }
}
