/*
 * Bends a source mesh along a cubic Bézier curve that runs from this node to the next, forming one
 * segment of a chain linked through previous and next. Awake caches the source vertices and
 * normals. Compute maps each vertex's z across the segment to a curve parameter, places the
 * vertex's x/y cross-section at that point on the curve, and writes the result to the node's
 * filter and collider. Update reruns Compute on this node and on the previous one whenever this
 * node's transform changes, since both segments end here.
 */
using LanvaTor.Client.Builder;
using LanvaTor.Utility.Parameters;
using System.Collections.Generic;
using UnityEngine;

namespace LanvaTor.Prefabs
{
    public class SplineNode : Serialized
    {
        /// <summary>
        /// The curve and rotations are read from this transform, and the bent vertices are
        /// expressed in its local space.
        /// </summary>
        public Transform mTransform;
        public SplineNode previous;
        public SplineNode next;

        [SerializeField]
        private Mesh mesh;
        [SerializeField]
        private MeshFilter meshFilter;
        [SerializeField]
        private MeshCollider meshCollider;
        private Mesh source;
        private Mesh result;
        private readonly List<Vertex> vertices = new List<Vertex>();

        public override Parameters Parameters => new SplineNodeParameters(this);

        /// <summary>
        /// The source mesh needs one normal per vertex, indexed in step with the positions.
        /// </summary>
        private void Awake()
        {
            result = new Mesh();
            source = mesh;
            int index = 0;
            foreach (Vector3 position in source.vertices)
            {
                Vertex vertex = new Vertex()
                {
                    position = position,
                    normal = source.normals[index++]
                };
                vertices.Add(vertex);
            }
        }

        public override void CheckSave()
        {
            // Logs a node linked to neither neighbour, since such a node can neither start nor end
            // a segment.
            if (!previous && !next)
            {
                Debug.LogError($"[BLDR] {name} missing previous & next node references {transform.position} Int: {transform.parent.GetSiblingIndex()}");
            }
        }

        public override void AssociateGizmos()
        {
            gameObject.AddComponent<pb_GizmoIcon>();
        }

        /// <summary>
        /// With no next node the segment has no end, so the mesh and collider are cleared. The
        /// source z extent must be nonzero, because t divides by it.
        /// </summary>
        public void Compute()
        {
            if (next == null)
            {
                meshFilter.sharedMesh = null;
                meshCollider.sharedMesh = null;
                return;
            }

            int vertexCount = source.vertices.Length;

            float min = float.MaxValue;
            float max = float.MinValue;

            foreach (Vertex data in this.vertices)
            {
                Vector3 position = data.position;

                max = Mathf.Max(max, position.z);
                min = Mathf.Min(min, position.z);
            }

            float range = Mathf.Abs(max - min);
            List<Vector3> vertices = new List<Vector3>(vertexCount);
            List<Vector3> normals = new List<Vector3>(vertexCount);

            foreach (Vertex data in this.vertices)
            {
                Vector3 position = data.position;
                Vector3 normal = data.normal;

                // Maps the mesh's lowest z to t = 0 and its highest to t = 1; with z running from
                // -2 to 2, a vertex at z = 1 gets t = 0.75.
                float t = Mathf.Abs(position.z - min) / range;

                GetInfo(t, out Vector3 center, out Quaternion rotation, out Vector2 scale);

                // The zero z scale flattens the vertex onto its cross-section plane, because its
                // place along the segment is already carried by t.
                position = Vector3.Scale(position, new Vector3(scale.x, scale.y, 0));
                position = new Vector3(position.x, position.y, position.z);

                // Built in world space from the curve, then converted into mTransform's local
                // space; normals use InverseTransformVector, so they are rotated and scaled but
                // not moved.
                vertices.Add(mTransform.InverseTransformPoint((rotation * position) + center));
                normals.Add(mTransform.InverseTransformVector(rotation * normal));
            }

            result.vertices = vertices.ToArray();
            result.normals = normals.ToArray();
            // Triangles and UVs come from the source unchanged; only positions and normals bend.
            result.uv = source.uv;
            result.triangles = source.triangles;
            result.RecalculateBounds();

            meshFilter.sharedMesh = result;
            meshCollider.sharedMesh = result;
            pb_SelectionHighlight highlight = GetComponent<pb_SelectionHighlight>();
            if (highlight)
            {
                highlight.GenerateBounds();
            }
        }

        private void Update()
        {
            if (mTransform.hasChanged)
            {
                // Clamps each scale axis to at least 0.1, so the cross-section and the
                // control-point reach never collapse to zero.
                mTransform.localScale = new Vector3(Mathf.Max(mTransform.localScale.x, 0.1f), Mathf.Max(mTransform.localScale.y, 0.1f), Mathf.Max(mTransform.localScale.z, 0.1f));
                Compute();
                // The previous node's segment ends at this node, so it must be rebuilt as well.
                if (previous)
                {
                    previous.Compute();
                }
                mTransform.hasChanged = false;
            }
        }

        /// <summary>
        /// Cubic Bézier whose control points reach 5 × scale.z along each node's forward axis, out
        /// from this node and in toward next; next must be set. t1 and t2 hold (1 − t) and its
        /// square, and t3 holds t squared.
        /// </summary>
        public void GetInfo(float t, out Vector3 position, out Quaternion rotation, out Vector2 scale)
        {
            float t1 = 1f - t;
            float t2 = t1 * t1;
            float t3 = t * t;

            Vector3 p0 = mTransform.position;
            Vector3 p1 = mTransform.position + mTransform.forward * transform.localScale.z * 5;
            Vector3 p2 = next.mTransform.position - next.mTransform.forward * next.transform.localScale.z * 5;
            Vector3 p3 = next.mTransform.position;

            // Gives p0 at t = 0 and p3 at t = 1; at t = 0.5 the point is (p0 + 3p1 + 3p2 + p3) /
            // 8.
            position = (t2 * t1 * p0) + (3f * t2 * t * p1) + (3f * t1 * t3 * p2) + (t3 * t * p3);
            Vector3 tangent = 3f * t2 * (p1 - p0) + 6f * t1 * t * (p2 - p1) + 3f * t3 * (p3 - p2);
            // Facing along the derivative keeps the cross-section perpendicular to the curve, and
            // the up vector blends between the two nodes. At t = 0 the tangent is 3(p1 − p0),
            // which is this node's own forward.
            rotation = Quaternion.LookRotation(tangent, Vector3.Lerp(mTransform.up, next.mTransform.up, t));

            // Converting Vector3 to Vector2 keeps only the x and y scale.
            scale = Vector2.Lerp(mTransform.localScale, next.mTransform.localScale, t);
        }

        private struct Vertex
        {
            public Vector3 position;
            public Vector3 normal;
        }
    }
}
