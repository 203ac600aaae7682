/*
 * Declares SvProcessor, a SvFurniture subclass that adds no members.
 */
using LanvaTor.Utility.Networking;
using LanvaTor.Managers;
using LanvaTor.Collections;

namespace LanvaTor.Entities
{
    public class SvProcessor : SvFurniture
    {
    }
}
