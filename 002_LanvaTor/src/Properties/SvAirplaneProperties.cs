using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
	//Properties Attached to the Prefab, cannot use custom class
	public class SvAirplaneProperties : SvProperties
	{
        /// <summary>
        /// Prefab values are tied to these field names. Renaming or retyping a field drops them.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;

        public ShReference mountLicense;
        public WaypointType waypointType;
    }
}
