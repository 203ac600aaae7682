/*
 * Data component with destroyAfter, destroyEmpty, lockable and itemOptions; in place of
 * mountLicense it holds a ShReference named ballThrown.
 */
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class SvJailProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty = false;
        public bool lockable;
        public ItemOption[] itemOptions = null;
        public ShReference ballThrown;
    }
}
