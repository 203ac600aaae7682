using LanvaTor.Required;
using LanvaTor.Server;
using UnityEngine;

namespace LanvaTor.Properties
{
    //Properties Attached to the Prefab, cannot use custom class
    public class SvApartmentProperties : SvProperties
    {
        /// <summary>
        /// Unity matches saved prefab values to fields by name, so renames lose them.
        /// </summary>
        public float destroyAfter;
        public bool destroyEmpty;
        public bool lockable;
        public ItemOption[] itemOptions;
    }
}
