using LanvaTor.Managers;
using LanvaTor.Utility;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// The mouse in the scene. A left press on a map object selects it (or hands it to a waiting
    /// scene-object inspector); a press on the selected object starts a drag that moves, turns or
    /// scales it by the mouse's travel since the press: moving in the camera's plane, turning
    /// about the vertical, scaling evenly. W, E and R pick the tool, Q the view tool (no drags).
    /// </summary>
    public class pb_SelectionHandle : MonoBehaviourSingleton<pb_SelectionHandle>
    {
        private const float pickDistance = 1000f;

        // Per pixel of mouse travel: units, degrees, and scale factor.
        private const float moveSpeed = .05f;
        private const float rotateSpeed = .5f;
        private const float scaleSpeed = .01f;

        private Tool tool = Tool.Position;

        // The selection's pose and the mouse position at the press; null when no drag is on.
        private pb_Transform start;
        private Vector3 startMouse;

        /// <summary>
        /// True while a drag is on, so that the open editor shows the changing transform.
        /// </summary>
        public bool InUse()
        {
            return start != null;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.W)) tool = Tool.Position;
            else if (Input.GetKeyDown(KeyCode.E)) tool = Tool.Rotate;
            else if (Input.GetKeyDown(KeyCode.R)) tool = Tool.Scale;
            else if (Input.GetKeyDown(KeyCode.Q)) tool = Tool.View;

            GameObject selected = pb_Selection.activeGameObject;

            if (Input.GetMouseButtonDown(0))
            {
                Camera camera = Camera.main;
                if (camera && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, pickDistance))
                {
                    GameObject picked = MapObject(hit.transform);
                    if (picked && picked == selected && tool != Tool.View && !pb_Selection.currentObjectInspector)
                    {
                        start = new pb_Transform(selected.transform);
                        startMouse = Input.mousePosition;
                    }
                    else if (picked)
                    {
                        pb_Selection.SetSelection(picked);
                    }
                }
            }

            if (!selected || !Input.GetMouseButton(0))
            {
                start = null;
            }
            if (start == null)
            {
                return;
            }

            Vector3 travel = Input.mousePosition - startMouse;
            Transform target = selected.transform;
            Transform view = MonoBehaviourSingleton<pb_SceneCamera>.Instance.transform;

            switch (tool)
            {
                case Tool.Position:
                    target.position = start.position + (view.right * travel.x + view.up * travel.y) * moveSpeed;
                    break;
                case Tool.Rotate:
                    target.rotation = Quaternion.Euler(0f, travel.x * rotateSpeed, 0f) * start.rotation;
                    break;
                case Tool.Scale:
                    target.localScale = start.scale * Mathf.Max(.1f, 1f + travel.x * scaleSpeed);
                    break;
            }
            pb_Selection.OnExternalUpdate();
        }

        /// <summary>
        /// The map object a hit belongs to: the ancestor that sits in an interior of the
        /// SceneManager, or null for anything else.
        /// </summary>
        private static GameObject MapObject(Transform hit)
        {
            Transform interiors = MonoBehaviourSingleton<SceneManager>.Instance.mTransform;
            for (Transform t = hit; t.parent; t = t.parent)
            {
                if (t.parent.parent == interiors)
                {
                    return t.gameObject;
                }
            }
            return null;
        }
    }
}
