/*
 * Server wearable item that adds nothing beyond the base item.
 */
using LanvaTor.Managers;
using LanvaTor.Utility.Networking;
using LanvaTor.Collections;

namespace LanvaTor.Entities
{
    public class SvWearable : SvItem
    {
    }
}
