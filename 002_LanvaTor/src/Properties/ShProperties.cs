using UnityEngine;

namespace LanvaTor.Properties
{
    //Base to extend from, do not inherit in mods
    public abstract class ShProperties : MonoBehaviour
    {
        
    }
}
