// Stand-in for Steamworks.NET (SteamUGC and its workshop types): the stand-in client's account has
// no subscribed workshop items, so nothing is installed, downloaded or returned by detail queries.
using System;
using System.Collections.Generic;

namespace Steamworks {
  public struct PublishedFileId_t : IEquatable<PublishedFileId_t> {
    public ulong m_PublishedFileId;

    public PublishedFileId_t(ulong value) {
      m_PublishedFileId = value;
    }

    public static bool operator ==(PublishedFileId_t x, PublishedFileId_t y) {
      return x.m_PublishedFileId == y.m_PublishedFileId;
    }

    public static bool operator !=(PublishedFileId_t x, PublishedFileId_t y) {
      return !(x == y);
    }

    public bool Equals(PublishedFileId_t other) {
      return m_PublishedFileId == other.m_PublishedFileId;
    }

    public override bool Equals(object other) {
      return other is PublishedFileId_t && this == (PublishedFileId_t)other;
    }

    public override int GetHashCode() {
      return m_PublishedFileId.GetHashCode();
    }

    public override string ToString() {
      return m_PublishedFileId.ToString();
    }
  }

  public struct UGCQueryHandle_t {
    public ulong m_UGCQueryHandle;

    public UGCQueryHandle_t(ulong value) {
      m_UGCQueryHandle = value;
    }
  }

  public struct SteamUGCDetails_t {
    public string m_rgchTitle;
    public string m_rgchDescription;
  }

  public struct SteamUGCQueryCompleted_t {
    public UGCQueryHandle_t m_handle;
    public EResult m_eResult;
    public uint m_unNumResultsReturned;
  }

  [Flags]
  public enum EItemState {
    k_EItemStateNone = 0,
    k_EItemStateSubscribed = 1,
    k_EItemStateInstalled = 4,
    k_EItemStateNeedsUpdate = 8,
    k_EItemStateDownloading = 16,
  }

  public static class SteamUGC {
    // The account's subscriptions: none in the stand-in client.
    private static readonly List<PublishedFileId_t> s_Subscribed = new List<PublishedFileId_t>();
    // Open detail queries: the items of each request that the client knows (its subscriptions).
    private static readonly Dictionary<ulong, List<PublishedFileId_t>> s_Queries = new Dictionary<ulong, List<PublishedFileId_t>>();
    private static ulong s_LastQuery;

    public static uint GetNumSubscribedItems() {
      return (uint)s_Subscribed.Count;
    }

    public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) {
      int count = Math.Min(s_Subscribed.Count, (int)cMaxEntries);
      s_Subscribed.CopyTo(0, pvecPublishedFileID, 0, count);
      return (uint)count;
    }

    public static uint GetItemState(PublishedFileId_t nPublishedFileID) {
      // No item is installed or downloading; a subscription would only be flagged as such.
      return (uint)(s_Subscribed.Contains(nPublishedFileID) ? EItemState.k_EItemStateSubscribed : EItemState.k_EItemStateNone);
    }

    /// <summary>
    /// Only installed items have a folder, and the stand-in client installs none.
    /// </summary>
    public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp) {
      punSizeOnDisk = 0;
      pchFolder = null;
      punTimeStamp = 0;
      return (GetItemState(nPublishedFileID) & (uint)EItemState.k_EItemStateInstalled) != 0;
    }

    /// <summary>
    /// Only downloading items have download info, and the stand-in client downloads none.
    /// </summary>
    public static bool GetItemDownloadInfo(PublishedFileId_t nPublishedFileID, out ulong punBytesDownloaded, out ulong punBytesTotal) {
      punBytesDownloaded = 0;
      punBytesTotal = 0;
      return (GetItemState(nPublishedFileID) & (uint)EItemState.k_EItemStateDownloading) != 0;
    }

    public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) {
      List<PublishedFileId_t> found = new List<PublishedFileId_t>();
      for (int i = 0; i < unNumPublishedFileIDs; i++) {
        if (s_Subscribed.Contains(pvecPublishedFileID[i]))
          found.Add(pvecPublishedFileID[i]);
      }
      s_Queries[++s_LastQuery] = found;
      return new UGCQueryHandle_t(s_LastQuery);
    }

    public static bool SetReturnKeyValueTags(UGCQueryHandle_t handle, bool bReturnKeyValueTags) {
      return IsQuery(handle);
    }

    /// <summary>
    /// The result comes as a SteamUGCQueryCompleted_t call result on the next RunCallbacks.
    /// </summary>
    public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle) {
      if (!IsQuery(handle))
        return new SteamAPICall_t(0);
      return CallbackQueue.PostCall(new SteamUGCQueryCompleted_t {
        m_handle = handle,
        m_eResult = EResult.k_EResultOK,
        m_unNumResultsReturned = (uint)s_Queries[handle.m_UGCQueryHandle].Count
      });
    }

    /// <summary>
    /// The client knows no titles, descriptions or tags: a known item comes back with empty text.
    /// </summary>
    public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails) {
      pDetails = new SteamUGCDetails_t { m_rgchTitle = string.Empty, m_rgchDescription = string.Empty };
      return IsQuery(handle) && index < s_Queries[handle.m_UGCQueryHandle].Count;
    }

    public static uint GetQueryUGCNumKeyValueTags(UGCQueryHandle_t handle, uint index) {
      return 0;
    }

    public static bool GetQueryUGCKeyValueTag(UGCQueryHandle_t handle, uint index, uint keyValueTagIndex, out string pchKey, uint cchKeySize, out string pchValue, uint cchValueSize) {
      pchKey = null;
      pchValue = null;
      return keyValueTagIndex < GetQueryUGCNumKeyValueTags(handle, index);
    }

    public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) {
      return s_Queries.Remove(handle.m_UGCQueryHandle);
    }

    private static bool IsQuery(UGCQueryHandle_t handle) {
      if (s_Queries.ContainsKey(handle.m_UGCQueryHandle))
        return true;
      SteamClient.Warn("SteamUGC: unknown query handle " + handle.m_UGCQueryHandle);
      return false;
    }
  }
}
