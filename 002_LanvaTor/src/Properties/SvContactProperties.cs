using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
	//Properties Attached to the Prefab, cannot use custom class
	public class SvContactProperties : SvProperties
	{
        /// <summary>
        /// Unity saves these public fields on the prefab by name.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;

        public ShReference mountLicense;

        /// <summary>
        /// A changed name or type loses what prefabs stored here.
        /// </summary>
        public float damage;
        public float range;
        public float primeTime;
    }
}
