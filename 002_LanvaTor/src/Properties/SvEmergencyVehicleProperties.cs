using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
	//Properties Attached to the Prefab, cannot use custom class
	public class SvEmergencyVehicleProperties : SvProperties
	{
        /// <summary>
        /// Each field is saved on the prefab under its name. Renaming or retyping one loses the
        /// stored value.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;

        public ShReference mountLicense;
        public WaypointType waypointType;
    }
}
