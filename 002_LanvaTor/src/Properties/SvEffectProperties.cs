using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
	//Properties Attached to the Prefab, cannot use custom class
	public class SvEffectProperties : SvProperties
	{
        /// <summary>
        /// Unity saves these on the prefab by field name.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;

        public ShReference mountLicense;

        /// <summary>
        /// As a byte, the index holds only 0 to 255.
        /// </summary>
        public byte effectIndex;
        public float radius;
    }
}
