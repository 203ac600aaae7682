using LanvaTor.Prefabs;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// The builder's gizmo for a waypoint: an arrow to each neighbour, drawn every frame.
    /// </summary>
    [pb_EditorComponent]
    public class pb_GizmoWaypoint : MonoBehaviour
    {
        private Waypoint waypoint;

        private void Awake()
        {
            waypoint = GetComponent<Waypoint>();
        }

        private void Update()
        {
            waypoint.DrawLine();
        }
    }
}
