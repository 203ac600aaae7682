/*
 * Plain component storing destroyAfter, destroyEmpty, lockable, itemOptions and mountLicense as
 * public fields, with no methods of its own.
 */
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class SvPhoneProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty = false;
        public bool lockable = false;
        public ItemOption[] itemOptions = null;
        public ShReference mountLicense = null;
    }
}
