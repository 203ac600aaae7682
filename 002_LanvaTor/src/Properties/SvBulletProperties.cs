using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
	//Properties Attached to the Prefab, cannot use custom class
	public class SvBulletProperties : SvProperties
	{
        /// <summary>
        /// Unity keeps prefab values by field name, so renaming one loses the stored value.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;

        public ShReference mountLicense;
    }
}
