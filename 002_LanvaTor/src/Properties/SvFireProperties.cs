/*
 * Data-only component with the common destroy, lock, item-option and mountLicense fields, plus
 * radius and damageAmount; no methods are declared.
 */
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class SvFireProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty = false;
        public bool lockable = false;
        public ItemOption[] itemOptions = null;
        public ShReference mountLicense = null;
        public float radius;
        public float damageAmount;
    }
}
