namespace LanvaTor.Utility
{
    /// <summary>
    /// Fixed places of every map: place 0 is the outside world, where players spawn.
    /// </summary>
    public static class PlaceIndex
    {
        public const int SpawnPeninsula = 0;
    }
}
