/*
 * Declares SvItem, a SvMountable subclass that adds no members.
 */
using LanvaTor.Managers;
using LanvaTor.Collections;

namespace LanvaTor.Entities
{
    public class SvItem : SvMountable
    {
    }
}
