using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
	//Properties Attached to the Prefab, cannot use custom class
	public class SvDoorProperties : SvProperties
	{
        /// <summary>
        /// Unity keeps prefab values by field name, so renames lose them.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;
    }
}
