using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
	//Properties Attached to the Prefab, cannot use custom class
	public class SvDeathZoneProperties : SvProperties
	{
        /// <summary>
        /// Prefab values are matched to these fields by name, so renaming one loses them.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;

        public float damageAmount;
    }
}
