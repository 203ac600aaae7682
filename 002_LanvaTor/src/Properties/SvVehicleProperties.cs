using LanvaTor.Required;

namespace LanvaTor.Properties
{
    /// <summary>
    /// Data-only component with the five shared public fields plus a waypointType of type
    /// WaypointType; it runs no logic of its own.
    /// </summary>
    public class SvVehicleProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty = false;
        public bool lockable;
        public ItemOption[] itemOptions = null;
        public ShReference mountLicense = null;
        public WaypointType waypointType;
    }
}
