using LanvaTor.Steam;

namespace LanvaTor.Client.UI
{
    /// <summary>
    /// One workshop entry as a Steam query returned it. SteamMain updates the flags and counts
    /// when the player acts on it.
    /// </summary>
    public class WorkshopItem
    {
        public readonly ulong id;
        public string Name;
        public string Description;
        public uint VotesUp;
        public ulong Favorites;
        public ulong Subscriptions;
        public bool IsFavorited;
        public bool IsSubscribed;
        public bool IsVotedUp;

        public WorkshopItem(ulong id, string name, string description, uint votesUp)
        {
            this.id = id;
            Name = name;
            Description = description;
            VotesUp = votesUp;
        }

        public bool IsDownloading()
        {
            return SteamMain.Instance.IsDownloading(id);
        }

        /// <summary>
        /// Progress in percent; false while Steam has no download info for the item.
        /// </summary>
        public bool DownloadProgress(out float progress)
        {
            return SteamMain.Instance.DownloadProgress(id, out progress);
        }
    }
}
