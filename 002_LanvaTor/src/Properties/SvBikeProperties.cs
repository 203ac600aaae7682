using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
	//Properties Attached to the Prefab, cannot use custom class
	public class SvBikeProperties : SvProperties
	{
        /// <summary>
        /// Unity saves each public field on the prefab under its name, so renaming one loses it.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;

        public ShReference mountLicense;
        public WaypointType waypointType;
    }
}
