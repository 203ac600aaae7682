// Stands in for Steamworks.NET (SteamAPI, SteamUtils, SteamUser, SteamUGC, CallResult and the types they use), the
// members the game calls. No Steam client runs here: SteamAPI.Init succeeds for one local user (SteamUser gives no
// id and signs no one in) and the workshop is the folder SteamWorkshop under the persistent folder:
//   Items/<id>/item.json   an item: title, description, whether the user favourited it or voted it up
//   Items/<id>/content/    the content folder as last submitted; Items/<id>/preview<ext> its preview
//   Installed/<id>/        a subscribed item, installed: a copy of its content
// Every item is the local user's own (published) and its statistics count that user only (0 or 1). A call is done
// at once; its CallResult is called at the next RunCallbacks. Nothing downloads: SubscribeItem installs the item.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Steamworks
{
    public static class SteamAPI
    {
        static ulong lastCall;
        static Dictionary<ulong, object> answers = new Dictionary<ulong, object>();
        internal static readonly Dictionary<ulong, Action<object>> waiting = new Dictionary<ulong, Action<object>>();

        public static bool Init()
        {
            return true;
        }

        public static void RunCallbacks()
        {
            // calls made by a callback are answered at the next run
            var done = answers;
            answers = new Dictionary<ulong, object>();
            foreach (var answer in done)
            {
                if (waiting.Remove(answer.Key, out var callback))
                    callback(answer.Value);
            }
        }

        public static void Shutdown()
        {
            // nothing was started
        }

        // A new call; its answer (null: none to give) goes to its CallResult at the next RunCallbacks.
        internal static SteamAPICall_t Call(object answer = null)
        {
            lastCall++;
            if (answer != null)
                answers[lastCall] = answer;
            return new SteamAPICall_t(lastCall);
        }
    }

    public static class SteamUtils
    {
        /// <summary>
        /// Here the app id is always 0; Steam gives the id of the game that is running.
        /// </summary>
        public static AppId_t GetAppID() => new AppId_t(0);
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => CSteamID.Nil;
    }

    public static class SteamUGC
    {
        // Steam's results per query page
        const int pageSize = 50;

        // item.json; id and installed are not stored
        class Item
        {
            public string title = "", description = "";
            public bool favorited, votedUp;
            [JsonIgnore] public ulong id;
            [JsonIgnore] public bool installed;
        }

        class Update
        {
            public ulong id;
            public string title, description, content, preview;
        }

        static readonly Dictionary<ulong, List<Item>> queries = new Dictionary<ulong, List<Item>>();
        static readonly Dictionary<ulong, (EUserUGCList? list, uint page)> unsent = new Dictionary<ulong, (EUserUGCList?, uint)>();
        static readonly Dictionary<ulong, Update> updates = new Dictionary<ulong, Update>();
        static ulong lastHandle;

        static string Root => Path.Combine(Application.persistentDataPath, "SteamWorkshop");
        static string ItemFolder(ulong id) => Path.Combine(Root, "Items", id.ToString());
        static string InstallFolder(ulong id) => Path.Combine(Root, "Installed", id.ToString());

        static IEnumerable<ulong> Ids(string folder)
        {
            if (!Directory.Exists(folder))
                return Enumerable.Empty<ulong>();
            return Directory.GetDirectories(folder).Select(d => ulong.TryParse(Path.GetFileName(d), out var id) ? id : 0).Where(id => id != 0).OrderBy(id => id);
        }

        static Item Read(ulong id)
        {
            var file = Path.Combine(ItemFolder(id), "item.json");
            if (!File.Exists(file))
                return null;
            var item = JsonConvert.DeserializeObject<Item>(File.ReadAllText(file));
            item.id = id;
            item.installed = Directory.Exists(InstallFolder(id));
            return item;
        }

        static void Write(Item item)
        {
            Directory.CreateDirectory(ItemFolder(item.id));
            File.WriteAllText(Path.Combine(ItemFolder(item.id), "item.json"), JsonConvert.SerializeObject(item));
        }

        // Replaces the folder to with a copy of the folder from.
        static void Copy(string from, string to)
        {
            if (Directory.Exists(to))
                Directory.Delete(to, true);
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public static uint GetNumSubscribedItems() => (uint)Ids(Path.Combine(Root, "Installed")).Count();

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            var ids = Ids(Path.Combine(Root, "Installed")).Take((int)Math.Min(cMaxEntries, pvecPublishedFileID.Length)).ToArray();
            for (var i = 0; i < ids.Length; i++)
                pvecPublishedFileID[i] = new PublishedFileId_t(ids[i]);
            return (uint)ids.Length;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            // cchFolderSize is ignored, so the full path comes back however long it is, where
            // Steam cuts it to that many characters. The time stamp is the install folder's last
            // write here, not the item's last update.
            pchFolder = InstallFolder(nPublishedFileID.m_PublishedFileId);
            punSizeOnDisk = 0;
            punTimeStamp = 0;
            if (!Directory.Exists(pchFolder))
            {
                pchFolder = null;
                return false;
            }
            punSizeOnDisk = (ulong)Directory.GetFiles(pchFolder, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            punTimeStamp = (uint)new DateTimeOffset(Directory.GetLastWriteTimeUtc(pchFolder)).ToUnixTimeSeconds();
            return true;
        }

        public static uint GetItemState(PublishedFileId_t nPublishedFileID)
        {
            if (!Directory.Exists(InstallFolder(nPublishedFileID.m_PublishedFileId)))
                return (uint)EItemState.k_EItemStateNone;
            return (uint)(EItemState.k_EItemStateSubscribed | EItemState.k_EItemStateInstalled);
        }

        public static bool GetItemDownloadInfo(PublishedFileId_t nPublishedFileID, out ulong punBytesDownloaded, out ulong punBytesTotal)
        {
            // nothing downloads
            punBytesDownloaded = 0;
            punBytesTotal = 0;
            return false;
        }

        /// <summary>
        /// Here the query type, matching type and app ids are ignored; only the page is kept.
        /// </summary>
        public static UGCQueryHandle_t CreateQueryAllUGCRequest(EUGCQuery eQueryType, EUGCMatchingUGCType eMatchingeMatchingUGCTypeFileType, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            unsent[++lastHandle] = (null, unPage);
            return new UGCQueryHandle_t(lastHandle);
        }

        public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType, EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            // The account, matching type, sort order and app ids are ignored here. Any account
            // therefore sees the local user's lists, and the Published list holds every item.
            unsent[++lastHandle] = (eListType, unPage);
            return new UGCQueryHandle_t(lastHandle);
        }

        // One page of the items: all of them ranked by up votes, a user's list newest first.
        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
        {
            if (!unsent.Remove(handle.m_UGCQueryHandle, out var query))
                return SteamAPICall_t.Invalid;
            var items = Ids(Path.Combine(Root, "Items")).Select(Read).Where(item => item != null && query.list switch
            {
                EUserUGCList.k_EUserUGCList_VotedOn => item.votedUp,
                EUserUGCList.k_EUserUGCList_Favorited => item.favorited,
                EUserUGCList.k_EUserUGCList_Subscribed => item.installed,
                _ => true
            });
            // Ranking by vote here only puts up-voted items (at most one vote each) ahead of the
            // rest. Within each group the sort is stable, so items keep their ascending id order:
            // ids 1, 2, 3 with only 2 voted up come back as 2, 1, 3. A user's list goes by id,
            // highest first, for creation order.
            items = query.list == null ? items.OrderByDescending(item => item.votedUp) : items.OrderByDescending(item => item.id);
            var page = items.Skip((int)(query.page - 1) * pageSize).Take(pageSize).ToList();
            queries[handle.m_UGCQueryHandle] = page;
            return SteamAPI.Call(new SteamUGCQueryCompleted_t { m_handle = handle, m_eResult = EResult.k_EResultOK, m_unNumResultsReturned = (uint)page.Count });
        }

        static Item Result(UGCQueryHandle_t handle, uint index)
        {
            return queries.TryGetValue(handle.m_UGCQueryHandle, out var page) && index < page.Count ? page[(int)index] : null;
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            var item = Result(handle, index);
            pDetails = item == null ? default : new SteamUGCDetails_t
            {
                m_nPublishedFileId = new PublishedFileId_t(item.id),
                m_rgchTitle = item.title,
                m_rgchDescription = item.description,
                m_unVotesUp = item.votedUp ? 1u : 0
            };
            return item != null;
        }

        public static bool GetQueryUGCStatistic(UGCQueryHandle_t handle, uint index, EItemStatistic eStatType, out ulong pStatValue)
        {
            var item = Result(handle, index);
            // Any statistic other than NumFavorites reads as subscriptions here: 1 when installed,
            // else 0. Kinds that Steam counts apart all give this same value.
            pStatValue = item != null && (eStatType == EItemStatistic.k_EItemStatistic_NumFavorites ? item.favorited : item.installed) ? 1u : 0;
            return item != null;
        }

        /// <summary>
        /// Only a sent query is released. A handle that was created but never sent gives false here
        /// and stays in unsent, where Steam releases any valid handle.
        /// </summary>
        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) => queries.Remove(handle.m_UGCQueryHandle);

        public static SteamAPICall_t SubscribeItem(PublishedFileId_t nPublishedFileID)
        {
            var content = Path.Combine(ItemFolder(nPublishedFileID.m_PublishedFileId), "content");
            if (!Directory.Exists(content))
                return SteamAPICall_t.Invalid;
            Copy(content, InstallFolder(nPublishedFileID.m_PublishedFileId));
            // No answer is stored, so a CallResult set on this call is never called, where Steam
            // sends a RemoteStorageSubscribePublishedFileResult_t. The same holds for
            // UnsubscribeItem.
            return SteamAPI.Call();
        }

        public static SteamAPICall_t UnsubscribeItem(PublishedFileId_t nPublishedFileID)
        {
            var folder = InstallFolder(nPublishedFileID.m_PublishedFileId);
            if (!Directory.Exists(folder))
                return SteamAPICall_t.Invalid;
            Directory.Delete(folder, true);
            return SteamAPI.Call();
        }

        public static SteamAPICall_t AddItemToFavorites(AppId_t nAppId, PublishedFileId_t nPublishedFileID) => Change(nPublishedFileID, item => item.favorited = true);
        public static SteamAPICall_t RemoveItemFromFavorites(AppId_t nAppId, PublishedFileId_t nPublishedFileID) => Change(nPublishedFileID, item => item.favorited = false);
        // a vote down leaves no up vote; down votes are not counted
        public static SteamAPICall_t SetUserItemVote(PublishedFileId_t nPublishedFileID, bool bVoteUp) => Change(nPublishedFileID, item => item.votedUp = bVoteUp);

        static SteamAPICall_t Change(PublishedFileId_t id, Action<Item> change)
        {
            var item = Read(id.m_PublishedFileId);
            if (item == null)
                return SteamAPICall_t.Invalid;
            change(item);
            Write(item);
            // Favourites and votes answer nothing either, so a CallResult set on them never fires,
            // where Steam sends a result for each.
            return SteamAPI.Call();
        }

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            // Ids here count up from one past the highest item folder (1 in an empty workshop)
            // instead of being given by Steam. The app id and file type are ignored.
            var item = new Item { id = Ids(Path.Combine(Root, "Items")).LastOrDefault() + 1 };
            Write(item);
            return SteamAPI.Call(new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(item.id) });
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            updates[++lastHandle] = new Update { id = nPublishedFileID.m_PublishedFileId };
            return new UGCUpdateHandle_t(lastHandle);
        }

        /// <summary>
        /// These setters check nothing: any length and any path is taken, where Steam refuses a
        /// title or description over its limits.
        /// </summary>
        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) => Set(handle, update => update.title = pchTitle);
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) => Set(handle, update => update.description = pchDescription);
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) => Set(handle, update => update.content = pszContentFolder);
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) => Set(handle, update => update.preview = pszPreviewFile);

        static bool Set(UGCUpdateHandle_t handle, Action<Update> set)
        {
            if (!updates.TryGetValue(handle.m_UGCUpdateHandle, out var update))
                return false;
            set(update);
            return true;
        }

        // Stores what the update set (what it did not set stays); an installed item gets the new content too.
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            if (!updates.Remove(handle.m_UGCUpdateHandle, out var update))
                return SteamAPICall_t.Invalid;
            var item = Read(update.id);
            if (item == null)
                return SteamAPI.Call(new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultFileNotFound, m_nPublishedFileId = new PublishedFileId_t(update.id) });

            item.title = update.title ?? item.title;
            item.description = update.description ?? item.description;
            Write(item);
            var folder = ItemFolder(item.id);
            if (update.content != null)
            {
                // A content folder or preview file that is not there throws here, after the title
                // and description are already written, where Steam reports the failure in the
                // call's result. The change note is dropped.
                Copy(update.content, Path.Combine(folder, "content"));
                if (item.installed)
                    Copy(update.content, InstallFolder(item.id));
            }
            if (update.preview != null)
            {
                foreach (var old in Directory.GetFiles(folder, "preview.*"))
                    File.Delete(old);
                File.Copy(update.preview, Path.Combine(folder, "preview" + Path.GetExtension(update.preview)));
            }
            return SteamAPI.Call(new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(item.id) });
        }
    }

    /// <summary>
    /// Calls back when Steam answers the call it was Set to: at the next SteamAPI.RunCallbacks.
    /// </summary>
    public sealed class CallResult<CallbackType>
    {
        public delegate void APIDispatchDelegate(CallbackType param, bool bIOFailure);

        APIDispatchDelegate func;

        public static CallResult<CallbackType> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<CallbackType> { func = func };
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
                this.func = func;
            // Setting again adds a second wait and leaves the earlier call waiting too, so both
            // can call func, where Steamworks.NET's Set drops the earlier call. bIOFailure is
            // always false here.
            SteamAPI.waiting[hAPICall.m_SteamAPICall] = answer => this.func?.Invoke((CallbackType)answer, false);
        }
    }

    public struct SteamUGCQueryCompleted_t
    {
        public UGCQueryHandle_t m_handle;
        public EResult m_eResult;
        public uint m_unNumResultsReturned;
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public string m_rgchTitle;
        public string m_rgchDescription;
        public uint m_unVotesUp;
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFileNotFound = 9
    }

    public enum EUserUGCList
    {
        k_EUserUGCList_Published = 0,
        k_EUserUGCList_VotedOn = 1,
        k_EUserUGCList_Favorited = 5,
        k_EUserUGCList_Subscribed = 6
    }

    public enum EUGCQuery
    {
        k_EUGCQuery_RankedByVote = 0
    }

    public enum EUGCMatchingUGCType
    {
        k_EUGCMatchingUGCType_Items = 0
    }

    public enum EUserUGCListSortOrder
    {
        k_EUserUGCListSortOrder_CreationOrderDesc = 0
    }

    public enum EItemState
    {
        k_EItemStateNone = 0,
        k_EItemStateSubscribed = 1,
        k_EItemStateInstalled = 4,
        k_EItemStateDownloading = 16
    }

    public enum EItemStatistic
    {
        k_EItemStatistic_NumSubscriptions = 0,
        k_EItemStatistic_NumFavorites = 1
    }

    public enum EWorkshopFileType
    {
        k_EWorkshopFileTypeCommunity = 0
    }

    public struct CSteamID
    {
        public static readonly CSteamID Nil = new CSteamID();
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public AccountID_t GetAccountID() => new AccountID_t((uint)(m_SteamID & 0xFFFFFFFF));

        public override string ToString() => m_SteamID.ToString();
    }

    public struct AccountID_t
    {
        public uint m_AccountID;

        public AccountID_t(uint value)
        {
            m_AccountID = value;
        }
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;

        public PublishedFileId_t(ulong value)
        {
            m_PublishedFileId = value;
        }
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }
    }

    public struct UGCQueryHandle_t
    {
        public static readonly UGCQueryHandle_t Invalid = new UGCQueryHandle_t(0xffffffffffffffff);
        public ulong m_UGCQueryHandle;

        public UGCQueryHandle_t(ulong value)
        {
            m_UGCQueryHandle = value;
        }
    }

    public struct UGCUpdateHandle_t
    {
        public static readonly UGCUpdateHandle_t Invalid = new UGCUpdateHandle_t(0xffffffffffffffff);
        public ulong m_UGCUpdateHandle;

        public UGCUpdateHandle_t(ulong value)
        {
            m_UGCUpdateHandle = value;
        }
    }
}
