/*
 * Extends the prefab editor with a float Boost row tied to SpeedBoostZone.boost. A zone therefore
 * shows Interior, Position, Rotation, Scale and Boost.
 */
using LanvaTor.Prefabs;
using LanvaTor.Utility.Callbacks;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
    public class pb_SpeedBoostZoneEditor : pb_PrefabEditor
    {
        SpeedBoostZone _speedBoostZone;

        pb_TypeInspector boost_inspector;

        /// <summary>
        /// Called immediately following GameObject instantiation.
        /// This is called only once when the pb_Inspector is created.
        /// </summary>
        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            _speedBoostZone = target.GetComponent<SpeedBoostZone>();

            boost_inspector = pb_InspectorResolver.GetInspector(typeof(float));
            boost_inspector.Initialize("Boost", mTransform, GetBoost, OnSetBoost);
        }

        object GetBoost()
        {
            return _speedBoostZone.boost;
        }

        void OnSetBoost(object value)
        {
            // The boxed value must be exactly a float; a boxed double or int would throw on this
            // unboxing cast.
            _speedBoostZone.boost = (float)value;
        }
    }
}
