/*
 * Component carrying the shared destroy, lock, item-option and mountLicense fields, plus floats
 * damage, range and primeTime; it holds only data.
 */
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class SvExplosionProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable = false;
        public ItemOption[] itemOptions = null;
        public ShReference mountLicense = null;
        public float damage;
        public float range;
        public float primeTime;
    }
}
