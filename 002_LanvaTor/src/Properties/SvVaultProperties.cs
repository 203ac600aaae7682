using LanvaTor.Required;

namespace LanvaTor.Properties
{
    /// <summary>
    /// Holds destroyAfter, destroyEmpty, lockable, itemOptions and a float bombTimer; it has no
    /// mountLicense field and no methods.
    /// </summary>
    public class SvVaultProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty = false;
        public bool lockable;
        public ItemOption[] itemOptions = null;
        public float bombTimer;
    }
}
