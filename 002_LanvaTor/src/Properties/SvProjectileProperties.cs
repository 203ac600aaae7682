/*
 * Common five fields with no initializers, so references start null and numbers zero; data only.
 */
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class SvProjectileProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;
        public ShReference mountLicense;
    }
}
