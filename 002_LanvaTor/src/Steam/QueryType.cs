/*
 * Names Steam query kinds; All is set to 0 and the rest follow from it.
 */
namespace LanvaTor.Steam
{
    public enum QueryType
    {
        All = 0,
        Favorite,
        Voted,
        Subscribed,
        Published
    }
}
