using LanvaTor.Required;

namespace LanvaTor.Properties
{
    /// <summary>
    /// Four public fields: destroyAfter, destroyEmpty, lockable and itemOptions; unlike most
    /// siblings, it has no mountLicense.
    /// </summary>
    public class SvTriggerProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty = false;
        public bool lockable;
        public ItemOption[] itemOptions = null;
    }
}
