/*
 * Declares ClPhone as a ClUsable subclass that adds no members.
 */
using UnityEngine;

namespace LanvaTor.Entities {
    public class ClPhone : ClUsable
    {
    }
}
