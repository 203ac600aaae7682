using UnityEngine;

namespace LanvaTor.Utility
{
    /// <summary>
    /// Debug lines for the builder's gizmos.
    /// </summary>
    public static class GLDebug
    {
        /// <summary>
        /// A line from start to end with a two-stroke head at end, each stroke headLength long and
        /// headAngle degrees off the line.
        /// </summary>
        public static void DrawLineArrow(Vector3 start, Vector3 end, float headLength, float headAngle, Color color)
        {
            Debug.DrawLine(start, end, color);

            var direction = end - start;
            if (direction == Vector3.zero)
            {
                return;
            }

            // Turned from the line's own frame, so the head lies flat whatever the line's slope.
            var lineRotation = Quaternion.LookRotation(direction);
            Debug.DrawLine(end, end + lineRotation * Quaternion.Euler(0f, 180f + headAngle, 0f) * Vector3.forward * headLength, color);
            Debug.DrawLine(end, end + lineRotation * Quaternion.Euler(0f, 180f - headAngle, 0f) * Vector3.forward * headLength, color);
        }
    }
}
