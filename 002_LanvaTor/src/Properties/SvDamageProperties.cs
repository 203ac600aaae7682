using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
	//Properties Attached to the Prefab, cannot use custom class
	public class SvDamageProperties : SvProperties
	{
        /// <summary>
        /// Each public field is saved on the prefab under its name.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        /// <summary>
        /// A rename discards the saved value.
        /// </summary>
        public bool lockable;
        public ItemOption[] itemOptions;

        public ShReference mountLicense;

        public float radius;
        public float damageAmount;
    }
}
