using LanvaTor.Required;

namespace LanvaTor.Properties
{
    /// <summary>
    /// Holds just destroyAfter, destroyEmpty, lockable and itemOptions as public data; there is no
    /// mountLicense field here.
    /// </summary>
    public class SvScalableProperties : SvProperties

    {
        public float destroyAfter;
        public bool destroyEmpty = false;
        public bool lockable = false;
        public ItemOption[] itemOptions = null;
    }
}
