using UnityEngine;

namespace LanvaTor.Client.Builder
{
    public static class pb_Snap
    {
        /// <summary>
        /// Rounds each axis to the nearest multiple of snapValue, e.g. (1.234, 0, 2.5) with 0.01
        /// gives (1.23, 0, 2.5). A snapValue of 0 or less leaves the value as it is.
        /// </summary>
        public static Vector3 Snap(Vector3 value, float snapValue)
        {
            return new Vector3(Snap(value.x, snapValue), Snap(value.y, snapValue), Snap(value.z, snapValue));
        }

        private static float Snap(float value, float snapValue)
        {
            return (snapValue > 0f) ? Mathf.Round(value / snapValue) * snapValue : value;
        }
    }
}
