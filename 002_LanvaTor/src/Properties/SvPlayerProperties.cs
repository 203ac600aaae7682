/*
 * Data component with the common five fields, a waypointType, and a stop flag that starts false;
 * it declares no methods.
 */
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class SvPlayerProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty = false;
        public bool lockable;
        public ItemOption[] itemOptions = null;
        public ShReference mountLicense = null;
        public WaypointType waypointType;
        public bool stop = false;
    }
}
