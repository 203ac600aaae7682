/*
 * Component holding only the common five public fields, destroyAfter through mountLicense; it adds
 * no methods to its base class.
 */
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class SvLightProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty = false;
        public bool lockable;
        public ItemOption[] itemOptions = null;
        public ShReference mountLicense = null;
    }
}
