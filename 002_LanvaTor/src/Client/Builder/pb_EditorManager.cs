using System;
using System.Collections.Generic;
using System.IO;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Prefabs;
using LanvaTor.Utility;
using LanvaTor.Utility.Parameters;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// Runs the builder scene: opens the editor of the selected object, gives each placed or loaded
    /// object its gizmos, hides the layers switched off, and saves and opens maps (.bpm) through
    /// the file dialog.
    /// </summary>
    public class pb_EditorManager : MonoBehaviourSingleton<pb_EditorManager>
    {
        // Used by the editors for their buttons.
        public Button buttonPrefab = null;

        /// <summary>
        /// The layers of the layers dialog. An object belongs to the first whose type it has.
        /// </summary>
        [NonSerialized]
        public List<LayerType> layerTypes = new List<LayerType>()
        {
            new LayerType(typeof(Waypoint), "Waypoints"),
            new LayerType(typeof(SplineNode), "Roads"),
            new LayerType(typeof(SpawnLocation), "Spawn Locations"),
            new LayerType(typeof(MapMarker), "Map Markers"),
            new LayerType(typeof(ShTrigger), "Triggers"),
            new LayerType(typeof(ShEntity), "Entities")
        };

        [SerializeField]
        RectTransform inspectorContent = null;

        [SerializeField]
        pb_FileDialog fileDialogPrefab = null;

        [SerializeField]
        pb_LayersDialog layersDialogPrefab = null;

        [SerializeField]
        Button saveButton = null, openButton = null, layersButton = null;

        private pb_ComponentEditor editor;

        protected override void Awake()
        {
            base.Awake();

            pb_Selection.OnSelectionChanged += OnSelectionChanged;
            saveButton.onClick.AddListener(OpenSaveDialog);
            openButton.onClick.AddListener(OpenLoadDialog);
            layersButton.onClick.AddListener(OpenLayersDialog);
        }

        /// <summary>
        /// In Start, so that the scene's SceneManager has woken up.
        /// </summary>
        private void Start()
        {
            MonoBehaviourSingleton<SceneManager>.Instance.AddOnObjectInstantiatedListener(OnObjectInstantiated);
            // A new map starts with its first interior, where placed objects go.
            MonoBehaviourSingleton<SceneManager>.Instance.SetInterior(0);
        }

        private void OnDestroy()
        {
            pb_Selection.OnSelectionChanged -= OnSelectionChanged;
        }

        /// <summary>
        /// Shows or hides every map object by its layer's setting.
        /// </summary>
        public void UpdateActiveVisibility()
        {
            foreach (GameObject go in MonoBehaviourSingleton<SceneManager>.Instance.AllGameObjects())
            {
                UpdateVisibility(go);
            }
        }

        private void UpdateVisibility(GameObject go)
        {
            foreach (LayerType layerType in layerTypes)
            {
                if (go.GetComponent(layerType.type))
                {
                    go.SetActive(layerType.visible);
                    return;
                }
            }
        }

        /// <summary>
        /// A copy of a map object (a placed prefab, a loaded line, a node made by Create Next) may
        /// carry the builder components of its original: they are dropped and made anew.
        /// </summary>
        private void OnObjectInstantiated(GameObject go)
        {
            pb_EditorComponentAttribute.StripEditorComponents(go);

            if (go.GetComponent<Serialized>() is Serialized serialized)
            {
                serialized.AssociateGizmos();
            }
            else
            {
                Util.AddGizmos(go);
            }

            UpdateVisibility(go);
        }

        /// <summary>
        /// Replaces the open editor with the one the object's parameters name.
        /// </summary>
        private void OnSelectionChanged(GameObject selected)
        {
            if (editor)
            {
                Destroy(editor.gameObject);
            }

            if (!selected)
            {
                return;
            }

            Serialized serialized = selected.GetComponent<Serialized>();
            Type editorType = (serialized ? serialized.Parameters : new PrefabParameters(selected)).EditorType;

            var editorObject = new GameObject(editorType.Name, typeof(RectTransform));
            editorObject.transform.SetParent(inspectorContent, false);
            editor = (pb_ComponentEditor)editorObject.AddComponent(editorType);
            editor.InitializeGUI(selected);
        }

        private void OpenSaveDialog()
        {
            pb_FileDialog dialog = Instantiate(fileDialogPrefab);
            dialog.Initialize(SaveMap, "Save", Paths.wildcard + Paths.mapExtension);
            pb_ModalWindow.Initialize(dialog.gameObject, "Save Map");
        }

        private void OpenLoadDialog()
        {
            pb_FileDialog dialog = Instantiate(fileDialogPrefab);
            dialog.Initialize(LoadMap, "Open", Paths.wildcard + Paths.mapExtension);
            pb_ModalWindow.Initialize(dialog.gameObject, "Open Map");
        }

        private void OpenLayersDialog()
        {
            pb_ModalWindow.Initialize(Instantiate(layersDialogPrefab).gameObject, "Layers");
        }

        private void SaveMap(string path)
        {
            if (Path.GetExtension(path) != Paths.mapExtension)
            {
                path += Paths.mapExtension;
            }

            MonoBehaviourSingleton<SceneManager>.Instance.SaveFile(path);
        }

        /// <summary>
        /// The open map is cleared only when the file exists: the file's objects replace it.
        /// </summary>
        private void LoadMap(string path)
        {
            if (File.Exists(path))
            {
                pb_Selection.SetSelection(null);
                MonoBehaviourSingleton<SceneManager>.Instance.Clear();
            }
            MonoBehaviourSingleton<SceneManager>.Instance.ReadLevel(path);
        }
    }
}
