using LanvaTor.Required;

namespace LanvaTor.Properties
{
    /// <summary>
    /// Holds destroyAfter, destroyEmpty, lockable and itemOptions, plus a float attackTime; it has
    /// no mountLicense and no methods.
    /// </summary>
    public class SvTerritoryProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty = false;
        public bool lockable;
        public ItemOption[] itemOptions = null;
        public float attackTime;
    }
}
