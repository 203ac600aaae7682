/*
 * Comparison codes: negatives for less, 0 equal, 1 and 2 greater, 3 not equal.
 */
namespace Discord
{
    public enum LobbySearchComparison
    {
        LessThanOrEqual = -2,
        LessThan = -1,
        Equal = 0,
        GreaterThan = 1,
        GreaterThanOrEqual = 2,
        NotEqual = 3,
    }
}
