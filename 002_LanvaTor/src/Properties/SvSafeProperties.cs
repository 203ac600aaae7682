using LanvaTor.Required;

namespace LanvaTor.Properties
{
    /// <summary>
    /// Data component with destroyAfter, destroyEmpty, lockable and itemOptions only; unlike most
    /// siblings, it has no mountLicense.
    /// </summary>
    public class SvSafeProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty = false;
        public bool lockable;
        public ItemOption[] itemOptions = null;
    }
}
