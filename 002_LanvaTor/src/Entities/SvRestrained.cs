/*
 * Declares SvRestrained, a SvUsable subclass that adds no members.
 */
using LanvaTor.Managers;
using LanvaTor.Collections;

namespace LanvaTor.Entities 
{
    public class SvRestrained : SvUsable
    {
	}
}
