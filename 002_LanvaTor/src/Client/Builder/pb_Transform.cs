using UnityEngine;

namespace LanvaTor.Client.Builder
{
    /// <summary>
    /// A transform's pose at one moment (what MyCallbackTransform hands on). The selection handle
    /// keeps the selection's pose from the start of a drag in one.
    /// </summary>
    public class pb_Transform
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;

        public pb_Transform(Transform transform)
        {
            position = transform.position;
            rotation = transform.rotation;
            scale = transform.localScale;
        }
    }
}
