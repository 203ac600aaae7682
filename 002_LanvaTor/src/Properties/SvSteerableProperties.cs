using LanvaTor.Required;

namespace LanvaTor.Properties
{
    /// <summary>
    /// Holds the common five public fields plus a waypointType; none of its fields has an
    /// initializer besides the null references.
    /// </summary>
    public class SvSteerableProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions = null;
        public ShReference mountLicense = null;
        public WaypointType waypointType;
    }
}
