/*
 * Displays one Steam Workshop item and forwards its button clicks to the SteamMain singleton.
 * Initialize stores the item and calls Refresh, which writes the name, cleaned description and
 * counts, and shows each "active" button when the matching state (favourited, subscribed, voted
 * up) is set. Start wires each button pair so the plain button adds and the active one removes.
 * FixedUpdate shows download progress while the item reports one. Every optional widget is checked
 * for null, so prefabs may leave any of them out.
 */
using LanvaTor.Steam;
using LanvaTor.Utility;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.UI
{
    public class WorkshopItemNode : MonoBehaviour
    {
        [SerializeField]
        private Text textName = null;
        [SerializeField]
        private Text textDescription = null;

        [SerializeField]
        private Text textVotesUp = null;
        [SerializeField]
        private Button btnVotesUp = null;
        [SerializeField]
        private Button btnVotesUpActive = null;

        [SerializeField]
        private Text textFavorites = null;
        [SerializeField]
        private Button btnFavorites = null;
        [SerializeField]
        private Button btnFavoritesActive = null;

        [SerializeField]
        private Text textSubscriptions = null;
        [SerializeField]
        private Button btnSubscriptions = null;
        [SerializeField]
        private Button btnSubscriptionsActive = null;

        [SerializeField]
        private Text textDownloadProgress = null;

        public RawImage image;

        /// <summary>
        /// Not serialized, so Initialize must set it before the first FixedUpdate, which reads it
        /// unguarded.
        /// </summary>
        [System.NonSerialized]
        public WorkshopItem item;

        public void Initialize(WorkshopItem item)
        {
            this.item = item;

            Refresh();
        }

        /// <summary>
        /// The click handlers ignore clicks while no item is set; SteamMain receives the whole
        /// node, not just the item.
        /// </summary>
        private void Subscribe()
        {
            if (item != null)
                MonoBehaviourSingleton<SteamMain>.Instance.Subscribe(this);
        }

        private void Unsubscribe()
        {
            if (item != null)
                MonoBehaviourSingleton<SteamMain>.Instance.Unsubscribe(this);
        }

        private void AddFavorite()
        {
            if (item != null)
                MonoBehaviourSingleton<SteamMain>.Instance.AddFavorite(this);
        }

        private void RemovedFavorite()
        {
            if (item != null)
                MonoBehaviourSingleton<SteamMain>.Instance.RemoveFavorite(this);
        }

        private void VoteUp()
        {
            if (item != null)
                MonoBehaviourSingleton<SteamMain>.Instance.Vote(this, true);
        }

        private void VoteSkip()
        {
            if (item != null)
                MonoBehaviourSingleton<SteamMain>.Instance.Vote(this, false);
        }

        /// <summary>
        /// Repaints from the item's current values; callers run it again after the item changes.
        /// </summary>
        public void Refresh()
        {
            if (textName != null)
                textName.text = item.Name;

            if (textDescription != null)
            {
                // Bracketed markup is removed from the item itself, so later refreshes see the
                // stripped text; "[b]Big map[/b] v2" becomes "Big map v2".
                item.Description = Regex.Replace(item.Description, @"\[[^]]+\]", "");
                // Runs that begin with http and last up to the next whitespace are removed only
                // from the shown text, then the ends are trimmed.
                textDescription.text = Regex.Replace(item.Description, @"http[^\s]+", "").Trim();
            }

            if (textVotesUp != null)
                textVotesUp.text = item.VotesUp.ToString();

            if (textFavorites != null)
                textFavorites.text = item.Favorites.ToString();

            if (textSubscriptions != null)
                textSubscriptions.text = item.Subscriptions.ToString();

            // The active button overlays the plain one, so showing it both marks the state and
            // offers the undo click.
            if (btnFavorites != null && btnFavoritesActive != null)
                btnFavoritesActive.gameObject.SetActive(item.IsFavorited);

            if (btnSubscriptions != null && btnSubscriptionsActive != null)
                btnSubscriptionsActive.gameObject.SetActive(item.IsSubscribed);

            if (btnVotesUp != null && btnVotesUpActive != null)
                btnVotesUpActive.gameObject.SetActive(item.IsVotedUp);
        }

        /// <summary>
        /// A pair is wired only when both of its buttons exist, matching the checks in Refresh.
        /// </summary>
        private void Start()
        {
            if (btnFavorites != null && btnFavoritesActive != null)
            {
                btnFavorites.onClick.AddListener(AddFavorite);
                btnFavoritesActive.onClick.AddListener(RemovedFavorite);
            }

            if (btnSubscriptions != null && btnSubscriptionsActive != null)
            {
                btnSubscriptions.onClick.AddListener(Subscribe);
                btnSubscriptionsActive.onClick.AddListener(Unsubscribe);
            }

            if (btnVotesUp != null && btnVotesUpActive != null)
            {
                btnVotesUp.onClick.AddListener(VoteUp);
                // Sends a vote of false through SteamMain.
                btnVotesUpActive.onClick.AddListener(VoteSkip);
            }
        }

        /// <summary>
        /// The node owns the texture shown in image and frees it with itself.
        /// </summary>
        private void OnDestroy()
        {
            if (image != null)
                Destroy(image.texture);
        }

        private void FixedUpdate()
        {
            // Progress shows only while the item is downloading and reports a value; otherwise the
            // label is hidden.
            if (item.IsDownloading() && item.DownloadProgress(out float progress))
            {
                textDownloadProgress.enabled = true;
                // Truncated to a whole number, so 42.7 shows as 42%.
                textDownloadProgress.text = (int)progress + "%";
            }
            else
            {
                textDownloadProgress.enabled = false;
            }
        }
    }
}
