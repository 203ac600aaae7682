/*
 * Declares SvFurniture, a SvPlaceable subclass that adds no members.
 */
using LanvaTor.Utility.Networking;
using LanvaTor.Managers;
using LanvaTor.Collections;
using LanvaTor.Required;

namespace LanvaTor.Entities
{
    public class SvFurniture : SvPlaceable
    {
    }
}
