using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
	//Properties Attached to the Prefab, cannot use custom class
	public class SvAircraftProperties : SvProperties
	{
        /// <summary>
        /// Unity saves each of these on the prefab by field name, and a rename loses the stored
        /// value.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;

        public ShReference mountLicense;
        public WaypointType waypointType;
    }
}
