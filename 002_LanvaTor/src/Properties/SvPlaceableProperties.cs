/*
 * Component with only the shared destroyAfter, destroyEmpty, lockable, itemOptions and
 * mountLicense fields; it stores data and declares no methods.
 */
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class SvPlaceableProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable = false;
        public ItemOption[] itemOptions = null;
        public ShReference mountLicense = null;
    }
}
