/*
 * Declares the shared and server ATM entity types, which add nothing to their ShEntity and
 * SvEntity bases.
 */
namespace LanvaTor.Entities
{
    public class ShATM : ShEntity
    {
    }

    public class SvATM : SvEntity
    {
    }
}
