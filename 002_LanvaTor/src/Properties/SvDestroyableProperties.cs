using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
	//Properties Attached to the Prefab, cannot use custom class
	public class SvDestroyableProperties : SvProperties
	{
        /// <summary>
        /// Unity stores these on the prefab by field name, and renames lose the values.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;

        public ShReference mountLicense;
    }
}
