using UnityEngine;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// Put on the selected object by pb_Selection: draws the box around its renderers each frame.
    /// </summary>
    [pb_EditorComponent]
    public class pb_SelectionHighlight : MonoBehaviour
    {
        private Bounds bounds;

        private void Awake()
        {
            GenerateBounds();
        }

        /// <summary>
        /// Fits the box to the renderers again, e.g. after the object or its mesh changed. Without
        /// renderers it is a point at the object.
        /// </summary>
        public void GenerateBounds()
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            bounds = (renderers.Length > 0) ? renderers[0].bounds : new Bounds(transform.position, Vector3.zero);
            foreach (Renderer renderer in renderers)
            {
                bounds.Encapsulate(renderer.bounds);
            }
        }

        /// <summary>
        /// The 12 edges: each corner joined to the corners one axis away.
        /// </summary>
        private void Update()
        {
            for (int corner = 0; corner < 8; corner++)
            {
                for (int axis = 1; axis < 8; axis <<= 1)
                {
                    if ((corner & axis) == 0)
                    {
                        Debug.DrawLine(Corner(corner), Corner(corner | axis), Color.yellow);
                    }
                }
            }
        }

        private Vector3 Corner(int corner)
        {
            Vector3 min = bounds.min, max = bounds.max;
            return new Vector3((corner & 1) == 0 ? min.x : max.x, (corner & 2) == 0 ? min.y : max.y, (corner & 4) == 0 ? min.z : max.z);
        }
    }
}
