using LanvaTor.Utility;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// The builder's camera (it sits on the main camera).
    /// </summary>
    public class pb_SceneCamera : MonoBehaviourSingleton<pb_SceneCamera>
    {
        private const float minDistance = 5f;

        /// <summary>
        /// Keeps the view direction and moves back from the centre of the object's renderers until
        /// they fit: twice their radius away, at least minDistance.
        /// </summary>
        public void Focus(GameObject target)
        {
            Renderer[] renderers = target.GetComponentsInChildren<Renderer>();
            Bounds bounds = (renderers.Length > 0) ? renderers[0].bounds : new Bounds(target.transform.position, Vector3.zero);
            foreach (Renderer renderer in renderers)
            {
                bounds.Encapsulate(renderer.bounds);
            }

            float distance = Mathf.Max(bounds.extents.magnitude * 2f, minDistance);
            transform.position = bounds.center - transform.forward * distance;
        }
    }
}
