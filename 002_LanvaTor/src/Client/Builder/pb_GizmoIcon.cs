using UnityEngine;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// The builder's icon for a map object with nothing visible to click on: without a collider of
    /// its own, the object gets a unit box collider so that it can be picked in the scene.
    /// </summary>
    [pb_EditorComponent]
    public class pb_GizmoIcon : MonoBehaviour
    {
        private void Awake()
        {
            if (!GetComponent<Collider>())
            {
                gameObject.AddComponent<BoxCollider>();
            }
        }
    }
}
