/*
 * Empty abstract Unity component that every property class here inherits.
 */
using LanvaTor.Required;
using UnityEngine;

namespace LanvaTor.Properties
{ 
    public abstract class SvProperties : MonoBehaviour
    {
        
    }
}
