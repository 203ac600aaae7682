/*
 * A node in a directed waypoint graph: each waypoint holds its own outgoing neighbour list and
 * answers position, distance and random next-step queries over it. It also draws arrows to its
 * neighbours in its material colour and checks that list before saving. The component runs in edit
 * mode as well.
 */
using LanvaTor.Client.Builder;
using LanvaTor.Required;
using LanvaTor.Utility;
using LanvaTor.Utility.Parameters;
using System.Collections.Generic;
using UnityEngine;

namespace LanvaTor.Prefabs
{
    [ExecuteInEditMode]
    public class Waypoint : Serialized
    {
        public List<Waypoint> neighbors;
        public WaypointType waypointType;

        [SerializeField]
        private Transform mTransform;
        private MeshRenderer meshRenderer;

        /// <summary>
        /// Falls back to GetComponent and caches the result when the serialized mTransform is
        /// unset.
        /// </summary>
        public Transform Transform()
        {
            if (!mTransform)
            {
                mTransform = GetComponent<Transform>();
            }
            return mTransform;
        }

        public Vector3 Position()
        {
            return Transform().position;
        }

        /// <summary>
        /// Points from this waypoint toward other.
        /// </summary>
        public Vector3 Delta(Waypoint other)
        {
            return other.Position() - Transform().position;
        }

        public float Distance(Waypoint other)
        {
            return Delta(other).magnitude;
        }

        public override void AssociateGizmos()
        {
            gameObject.AddComponent<pb_GizmoWaypoint>();
        }

        public override Parameters Parameters => new WaypointParameters(this);

        public override bool SendInitial => false;

        /// <summary>
        /// Looks up and caches the renderer on first use; the colour is read from its shared
        /// material.
        /// </summary>
        public Color LineColor()
        {
            if (meshRenderer == null)
            {
                meshRenderer = GetComponent<MeshRenderer>();
            }

            return meshRenderer.sharedMaterial.color;
        }

        /// <summary>
        /// Returns itself when it has no neighbours, so a caller walking the graph stays in place
        /// instead of getting null.
        /// </summary>
        public Waypoint GetRandomNeighbor()
        {
            if (neighbors.Count > 0)
            {
                return neighbors.GetRandom();
            }
            else
            {
                return this;
            }

        }

        /// <summary>
        /// Silently skips destroyed or null neighbours; CheckSave is where those get reported.
        /// </summary>
        public void DrawLine()
        {
            Color color = LineColor();
            foreach (Waypoint waypoint in neighbors)
            {
                if (waypoint)
                {
                    GLDebug.DrawLineArrow(Position(), waypoint.Position(), 2f, 20f, color);
                }
            }
        }

        /// <summary>
        /// Logs an empty neighbour list, or only the first null neighbour before stopping.
        /// </summary>
        public override void CheckSave()
        {
            if (neighbors.Count == 0)
            {
                Debug.LogError($"[BLDR] {name} has 0 neighbors {transform.position} Int: {transform.parent.GetSiblingIndex()}");
            }
            else
            {
                foreach (Waypoint waypoint in neighbors)
                {
                    if (!waypoint)
                    {
                        Debug.LogError("[BLDR] " + name + " has a null neighbor");
                        return;
                    }
                }
            }
        }
    }
}
