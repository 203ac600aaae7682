using LanvaTor.Required;

namespace LanvaTor.Properties
{
    /// <summary>
    /// Component with the common five public fields, destroyAfter through mountLicense; it stores
    /// settings only and declares no methods.
    /// </summary>
    public class SvSeedProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable = false;
        public ItemOption[] itemOptions = null;
        public ShReference mountLicense = null;
    }
}
