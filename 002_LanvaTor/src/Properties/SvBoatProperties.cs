using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
	//Properties Attached to the Prefab, cannot use custom class
	public class SvBoatProperties : SvProperties
	{
        /// <summary>
        /// Prefab values are stored per field name, and a rename drops them.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;

        public ShReference mountLicense;
        public WaypointType waypointType;
    }
}
