/*
 * Connects the game to Steam and its workshop. Awake starts the API and reads the app id, Update
 * pumps Steam callbacks every frame, and OnDestroy shuts the API down. SteamFileArray lists the
 * files of installed subscribed items. Query, Upload and SubmitUpdate send asynchronous requests
 * whose answers arrive through CallResult objects kept in fields; their lambdas run only while
 * Update keeps calling RunCallbacks. The subscribe, favorite and vote actions change the shown
 * WorkshopItem at once rather than waiting for Steam to confirm.
 */
using LanvaTor.Client.UI;
using LanvaTor.Utility;
using Newtonsoft.Json;
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LanvaTor.Steam
{
    /// <summary>
    /// The game's front to Steam: starts the API, lists the files of installed workshop items and
    /// runs the workshop queries and actions. While Steam is not running, initialized stays false
    /// and nothing else is asked of it.
    /// </summary>
    public class SteamMain : MonoBehaviourSingleton<SteamMain>
    {
        [NonSerialized] public bool initialized;

        /// <summary>
        /// Set only when SteamAPI.Init succeeds; every query, creation and update passes it as both
        /// the creator and consumer app.
        /// </summary>
        private AppId_t appID;
        /// <summary>
        /// Each pending request's CallResult is held in a field so it stays referenced until Steam
        /// answers; a new request of the same kind replaces the stored one.
        /// </summary>
        private CallResult<SteamUGCQueryCompleted_t> queryResult;
        private CallResult<CreateItemResult_t> createResult;
        private CallResult<SubmitItemUpdateResult_t> submitResult;

        /// <summary>
        /// Maps each per-user list type to Steam's list enum; QueryType.All has no entry because
        /// Query handles it on a separate branch before any lookup.
        /// </summary>
        private static readonly Dictionary<QueryType, EUserUGCList> userLists = new Dictionary<QueryType, EUserUGCList>
        {
            { QueryType.Favorite, EUserUGCList.k_EUserUGCList_Favorited },
            { QueryType.Voted, EUserUGCList.k_EUserUGCList_VotedOn },
            { QueryType.Subscribed, EUserUGCList.k_EUserUGCList_Subscribed },
            { QueryType.Published, EUserUGCList.k_EUserUGCList_Published }
        };

        /// <summary>
        /// Kept in info.json beside the files of a workshop folder; id stays 0 until the first
        /// upload created the item.
        /// </summary>
        private class WorkshopInfo
        {
            public ulong id;
            public string title;
            public string description;
        }

        protected override bool DontDestroy => true;

        protected override void Awake()
        {
            base.Awake();
            // Init returns false when the Steam client is not running, and every public member
            // then checks this flag before calling Steam.
            initialized = SteamAPI.Init();
            if (initialized)
            {
                appID = SteamUtils.GetAppID();
            }
            Debug.Log("[STEAM] Steam initialized: " + initialized);
        }

        private void Update()
        {
            if (initialized)
            {
                // Dispatches finished asynchronous calls; without this per-frame call no
                // CallResult lambda in this class would ever run.
                SteamAPI.RunCallbacks();
            }
        }

        private void OnDestroy()
        {
            if (initialized)
            {
                SteamAPI.Shutdown();
                // Cleared so IsDownloading, DownloadProgress and SteamFileArray fall back to their
                // empty answers after shutdown.
                initialized = false;
            }
        }

        /// <summary>
        /// Every file of every installed subscribed item, except the info and icon files that only
        /// describe the item.
        /// </summary>
        public List<string> SteamFileArray()
        {
            var files = new List<string>();
            if (!initialized)
            {
                return files;
            }

            // The array is sized from the subscribed count, and the same length is passed on so
            // Steam fills at most that many ids.
            var ids = new PublishedFileId_t[SteamUGC.GetNumSubscribedItems()];
            SteamUGC.GetSubscribedItems(ids, (uint)ids.Length);
            foreach (var id in ids)
            {
                // Items that are subscribed but not yet installed fail GetItemInstallInfo and are
                // skipped; Paths.maxPath bounds the folder string Steam returns.
                if (SteamUGC.GetItemInstallInfo(id, out _, out string folder, Paths.maxPath, out _) && Directory.Exists(folder))
                {
                    // Only files directly in the item folder are taken, because GetFiles does not
                    // descend into subfolders.
                    foreach (var file in Directory.GetFiles(folder))
                    {
                        var name = Path.GetFileName(file);
                        if (name != Paths.workshopInfo && name != Paths.iconFile)
                        {
                            files.Add(file);
                        }
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Asks Steam for one page of items; callback gets them once the answer arrives.
        /// </summary>
        public void Query(QueryType type, uint page, Action<List<WorkshopItem>> callback)
        {
            UGCQueryHandle_t handle;
            if (type == QueryType.All)
            {
                // Browsing all items ranks them by votes, while the user-list branch below sorts
                // by creation date, newest first.
                handle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByVote, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, appID, appID, page);
            }
            else
            {
                // userLists[type] throws for any type missing from the map, so every non-All
                // QueryType needs an entry there.
                handle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), userLists[type], EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items,
                    EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderDesc, appID, appID, page);
            }

            queryResult = CallResult<SteamUGCQueryCompleted_t>.Create((result, failure) =>
            {
                var items = new List<WorkshopItem>();
                // On failure the callback still runs, with an empty list, so callers always get an
                // answer.
                if (!failure && result.m_eResult == EResult.k_EResultOK)
                {
                    for (uint i = 0; i < result.m_unNumResultsReturned; i++)
                    {
                        if (SteamUGC.GetQueryUGCResult(result.m_handle, i, out SteamUGCDetails_t details))
                        {
                            var item = new WorkshopItem(details.m_nPublishedFileId.m_PublishedFileId, details.m_rgchTitle, details.m_rgchDescription, details.m_unVotesUp)
                            {
                                IsSubscribed = (SteamUGC.GetItemState(details.m_nPublishedFileId) & (uint)EItemState.k_EItemStateSubscribed) != 0,
                                IsFavorited = type == QueryType.Favorite,
                                IsVotedUp = type == QueryType.Voted
                            };
                            SteamUGC.GetQueryUGCStatistic(result.m_handle, i, EItemStatistic.k_EItemStatistic_NumFavorites, out item.Favorites);
                            SteamUGC.GetQueryUGCStatistic(result.m_handle, i, EItemStatistic.k_EItemStatistic_NumSubscriptions, out item.Subscriptions);
                            items.Add(item);
                        }
                    }
                }
                else
                {
                    Debug.LogError("[STEAM] Workshop query failed: " + result.m_eResult);
                }
                // The query handle is released on both the success and failure paths, before the
                // callback runs.
                SteamUGC.ReleaseQueryUGCRequest(handle);
                callback(items);
            });
            // The lambda must be registered before Set binds it to the call handle that
            // SendQueryUGCRequest returns.
            queryResult.Set(SteamUGC.SendQueryUGCRequest(handle));
        }

        public void Subscribe(WorkshopItemNode node)
        {
            SteamUGC.SubscribeItem(new PublishedFileId_t(node.item.id));
            // Local counts change straight away and are not rolled back if Steam later rejects the
            // request; Refresh redraws the node.
            node.item.IsSubscribed = true;
            node.item.Subscriptions++;
            node.Refresh();
        }

        public void Unsubscribe(WorkshopItemNode node)
        {
            SteamUGC.UnsubscribeItem(new PublishedFileId_t(node.item.id));
            node.item.IsSubscribed = false;
            node.item.Subscriptions--;
            node.Refresh();
        }

        public void AddFavorite(WorkshopItemNode node)
        {
            SteamUGC.AddItemToFavorites(appID, new PublishedFileId_t(node.item.id));
            node.item.IsFavorited = true;
            node.item.Favorites++;
            node.Refresh();
        }

        public void RemoveFavorite(WorkshopItemNode node)
        {
            SteamUGC.RemoveItemFromFavorites(appID, new PublishedFileId_t(node.item.id));
            node.item.IsFavorited = false;
            node.item.Favorites--;
            node.Refresh();
        }

        /// <summary>
        /// voteUp false takes an earlier up vote back.
        /// </summary>
        public void Vote(WorkshopItemNode node, bool voteUp)
        {
            SteamUGC.SetUserItemVote(new PublishedFileId_t(node.item.id), voteUp);
            // Counts change only when the vote state flips: voting up an item already voted up
            // sends the call again but leaves VotesUp unchanged, and false on a voted item lowers
            // it by one.
            if (node.item.IsVotedUp != voteUp)
            {
                node.item.IsVotedUp = voteUp;
                if (voteUp) node.item.VotesUp++;
                else node.item.VotesUp--;
            }
            node.Refresh();
        }

        public bool IsDownloading(ulong id)
        {
            return initialized && (SteamUGC.GetItemState(new PublishedFileId_t(id)) & (uint)EItemState.k_EItemStateDownloading) != 0;
        }

        public bool DownloadProgress(ulong id, out float progress)
        {
            progress = 0;
            // The total > 0 check avoids dividing by zero before Steam knows the size; for example
            // 512 of 2048 bytes gives 25, a percentage from 0 to 100 and not a fraction.
            if (initialized && SteamUGC.GetItemDownloadInfo(new PublishedFileId_t(id), out ulong downloaded, out ulong total) && total > 0)
            {
                progress = downloaded * 100f / total;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uploads a workshop folder: creates the item on its first upload (the new id is written
        /// back to its info.json), then submits the title, description, files and icon. report
        /// gets the outcome.
        /// </summary>
        public void Upload(string folder, string changeNote, Action<string> report)
        {
            var infoPath = Path.Combine(folder, Paths.workshopInfo);
            if (!File.Exists(infoPath))
            {
                report("Missing " + Paths.workshopInfo + " in " + folder);
                return;
            }

            var info = JsonConvert.DeserializeObject<WorkshopInfo>(File.ReadAllText(infoPath));
            // A nonzero id means the item already exists, so the creation step is skipped and only
            // an update is sent.
            if (info.id != 0)
            {
                SubmitUpdate(folder, info, changeNote, report);
                return;
            }

            createResult = CallResult<CreateItemResult_t>.Create((result, failure) =>
            {
                if (failure || result.m_eResult != EResult.k_EResultOK)
                {
                    report("Workshop item not created: " + result.m_eResult);
                    return;
                }
                // The new id is written back to info.json before submitting, so a later Upload of
                // the same folder updates this item instead of creating another.
                info.id = result.m_nPublishedFileId.m_PublishedFileId;
                File.WriteAllText(infoPath, JsonConvert.SerializeObject(info));
                SubmitUpdate(folder, info, changeNote, report);
            });
            createResult.Set(SteamUGC.CreateItem(appID, EWorkshopFileType.k_EWorkshopFileTypeCommunity));
        }

        private void SubmitUpdate(string folder, WorkshopInfo info, string changeNote, Action<string> report)
        {
            // The title and description come from info.json, and the whole folder becomes the item
            // content, info and icon files included.
            var handle = SteamUGC.StartItemUpdate(appID, new PublishedFileId_t(info.id));
            SteamUGC.SetItemTitle(handle, info.title);
            SteamUGC.SetItemDescription(handle, info.description);
            SteamUGC.SetItemContent(handle, folder);
            var iconPath = Path.Combine(folder, Paths.iconFile);
            // The icon is optional; without it the update is sent with no preview image.
            if (File.Exists(iconPath))
            {
                SteamUGC.SetItemPreview(handle, iconPath);
            }

            submitResult = CallResult<SubmitItemUpdateResult_t>.Create((result, failure) =>
            {
                // report is called exactly once per submit, with either a success text naming the
                // title or the Steam result code.
                report(!failure && result.m_eResult == EResult.k_EResultOK ? "Uploaded " + info.title : "Upload failed: " + result.m_eResult);
            });
            submitResult.Set(SteamUGC.SubmitItemUpdate(handle, changeNote));
        }
    }
}
