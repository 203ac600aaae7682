/*
 * Two data-only components with identical public fields: the common destroy, lock, item-option and
 * mountLicense set, plus floats damage, range and primeTime.
 */
using LanvaTor.Required;

namespace LanvaTor.Properties
{
    public class SvMineAPProperties : SvProperties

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

    /// <summary>
    /// Field-for-field copy of SvMineAPProperties; only the class name differs.
    /// </summary>
    public class SvMineATProperties : SvProperties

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
