/*
 * Runs notebook searches and tag searches, choosing between a server request through RestControle
 * and the local notebook and tag caches in LocalCacheManager. Server hits arrive as JSON, are
 * turned into a NotebookList, and go through OnlineSearchUtilityAsync. That step matches each hit
 * against the local cache, adds notebooks the cache lacks, drops ones pending deletion, and starts
 * a sync when a body must be fetched. Offline notebook search filters a copy of the cached list by
 * title and date ranges. Tag search combines server hits with SearchTagCache, which merges tags by
 * OR or intersects them by AND. Every result is wrapped in SearchResultEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using JsonUtility = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.JsonUtility;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
	/// 検索を制御するクラス
	/// </summary>
    public static class SearchControl
    {
        /// <summary>
        /// ノートブック検索を実行する
        /// </summary>
        /// <param name="condition">検索条件クラス</param>
        /// <returns>検索結果クラス</returns>
        public static SearchResultEntity SearchNotebookAsync(SearchNotebookCondition condition, bool isOnlineSearch)
        {
            // Both a drawer and a binder must be given. Without either, no request or cache lookup
            // happens, and the result is NonePrerequisite with a null list.
            if (condition.DrawerId == null || condition.BinderId == null)
            {
                return new SearchResultEntity(DataControlResultType.NonePrerequisite, null);
            }

            NotebookList searchList;

            // The server is asked only when the machine is online and the caller wants an online
            // search. In every other case the cached notebook list is filtered locally instead.
            if ((Utility.IsOnline()) && (isOnlineSearch))
            {

                RestJsonResultEntity restResult = RestControle.DDC_REST_searchNotebook(condition);

                // Auth and result-count-limit failures come back as result types the caller can
                // react to. Any other non-normal result throws, carrying the server status when
                // the response had one.
                switch (restResult.Result)
                {
                    case RestControle.RestResultType.Normal:
                        break;

                    case RestControle.RestResultType.AuthError:
                        return new SearchResultEntity(DataControlResultType.AuthError, null); // オンラインセッションタイムアウトエラー

                    case RestControle.RestResultType.SearchResultNumLimitError:
                        return new SearchResultEntity(DataControlResultType.SearchResultNumLimitError, null); // 検索結果が上限を超過している

                    default:
                        if (restResult.Status == null)
                        {
                            throw new DDCControlException("WDCE0069");
                        }
                        else
                        {
                            throw new DDCServerException(restResult.Status, "WDCE0069");
                        }
                }

                JsonObject resultData = restResult.ProcResultData;

                // Server hits are not returned directly: passing false to the cache check keeps
                // locally edited notes, and that step may add entries to the cache and start a
                // sync.
                searchList = NotebookList.ValueOf(resultData);

                return OnlineSearchUtilityAsync(searchList, false);
            }
            else
            {
                // オフライン
                if (!LocalCacheManager.IsExistNotebookListCache())
                {
                    // No cached list means nothing to search, reported as Normal with a null list
                    // rather than as an error.
                    return new SearchResultEntity(DataControlResultType.Normal, null);
                }

                NotebookList drawerInfo = LocalCacheManager.GetNotebookList();
                // The cached list records one drawer and one binder; if either differs from the
                // condition, nothing cached can match and the result is again Normal with a null
                // list.
                if (drawerInfo.DDC_nlist_drawerId != condition.DrawerId || drawerInfo.DDC_nlist_binderId != condition.BinderId)
                {
                    return new SearchResultEntity(DataControlResultType.Normal, null);
                }

                // Filtering removes entries from the dictionary returned by
                // GetInternalNotebookData, so it runs on the object from DeepCopy rather than on
                // the cached list itself.
                searchList = drawerInfo.DeepCopy();

                var cacheData = searchList.GetInternalNotebookData();
                // The loop walks this id list rather than cacheData, because entries are removed
                // from cacheData inside the loop.
                var notebookIdList = searchList.DDC_nlist_get_all_notebookIds();

                foreach (var notebookId in notebookIdList)
                {
                    NotebookListData data = cacheData[notebookId];
                    // A notebook is dropped when its title does not contain the search text, which
                    // IndexOf reports as a value below zero. Later filters still run for the same
                    // notebook, so one id may be removed more than once.
                    if (condition.NotebookTitle != null)
                    {
                        if (0 > data.DDC_nlist_notebookTitle.IndexOf(condition.NotebookTitle))
                        {
                            cacheData.Remove(notebookId);
                        }
                    }
                    // Each date range may be open at either end. With only From, dates on or after
                    // it are kept; with only To, dates on or before it are kept; with both, the
                    // inclusive span is kept.
                    if (condition.CreateDateFrom != null && condition.CreateDateTo == null)
                    {
                        var dataDate = DateTime.Parse(data.DDC_nlist_createDate);
                        var conDate = DateTime.Parse(condition.CreateDateFrom);
                        // Both sides are cut to midnight by .Date, so the time of day is ignored.
                        // A notebook created late in the evening of the To day still passes.
                        dataDate = dataDate.Date;
                        conDate = conDate.Date;

                        if (dataDate < conDate)
                        {
                            cacheData.Remove(notebookId);
                        }
                    }
                    else if (condition.CreateDateFrom == null && condition.CreateDateTo != null)
                    {
                        DateTime dataDate = DateTime.Parse(data.DDC_nlist_createDate);
                        DateTime condToDate = DateTime.Parse(condition.CreateDateTo);
                        dataDate = dataDate.Date;
                        condToDate = condToDate.Date;

                        if (dataDate > condToDate)
                        {
                            cacheData.Remove(notebookId);
                        }
                    }
                    else if (condition.CreateDateFrom != null && condition.CreateDateTo != null)
                    {
                        DateTime dataDate = DateTime.Parse(data.DDC_nlist_createDate);
                        DateTime condFromDate = DateTime.Parse(condition.CreateDateFrom);
                        DateTime condToDate = DateTime.Parse(condition.CreateDateTo);
                        dataDate = dataDate.Date;
                        condFromDate = condFromDate.Date;
                        condToDate = condToDate.Date;

                        // Both bounds are inclusive: a notebook created on the From day or the To
                        // day itself is kept.
                        if (dataDate < condFromDate || dataDate > condToDate)
                        {
                            cacheData.Remove(notebookId);
                        }
                    }

                    // Update dates follow the same From/To rules as creation dates, read from
                    // DDC_nlist_updateDate.
                    if (condition.UpdateDateFrom != null && condition.UpdateDateTo == null)
                    {
                        var dataDate = DateTime.Parse(data.DDC_nlist_updateDate);
                        var conDate = DateTime.Parse(condition.UpdateDateFrom);
                        dataDate = dataDate.Date;
                        conDate = conDate.Date;

                        if (dataDate < conDate)
                        {
                            cacheData.Remove(notebookId);
                        }
                    }
                    else if (condition.UpdateDateFrom == null && condition.UpdateDateTo != null)
                    {
                        var dataDate = DateTime.Parse(data.DDC_nlist_updateDate);
                        var conDate = DateTime.Parse(condition.UpdateDateTo);
                        dataDate = dataDate.Date;
                        conDate = conDate.Date;

                        if (dataDate > conDate)
                        {
                            cacheData.Remove(notebookId);
                        }
                    }
                    else if (condition.UpdateDateFrom != null && condition.UpdateDateTo != null)
                    {
                        var dataDate = DateTime.Parse(data.DDC_nlist_updateDate);
                        var conFromDate = DateTime.Parse(condition.UpdateDateFrom);
                        var conToDate = DateTime.Parse(condition.UpdateDateTo);
                        dataDate = dataDate.Date;
                        conFromDate = conFromDate.Date;
                        conToDate = conToDate.Date;

                        if (dataDate < conFromDate || dataDate > conToDate)
                        {
                            cacheData.Remove(notebookId);
                        }
                    }

                    // Reference dates use DDC_nlist_readDate. DateTime.Parse throws
                    // FormatException for any stored or condition value it cannot parse, and that
                    // exception leaves this method.
                    if (condition.ReferenceDateFrom != null && condition.ReferenceDateTo == null)
                    {
                        var dataDate = DateTime.Parse(data.DDC_nlist_readDate);
                        var conDate = DateTime.Parse(condition.ReferenceDateFrom);
                        dataDate = dataDate.Date;
                        conDate = conDate.Date;

                        if (dataDate < conDate)
                        {
                            cacheData.Remove(notebookId);
                        }
                    }
                    else if (condition.ReferenceDateFrom == null && condition.ReferenceDateTo != null)
                    {
                        var dataDate = DateTime.Parse(data.DDC_nlist_readDate);
                        var condDate = DateTime.Parse(condition.ReferenceDateTo);
                        dataDate = dataDate.Date;
                        condDate = condDate.Date;

                        if (dataDate > condDate)
                        {
                            cacheData.Remove(notebookId);
                        }
                    }
                    else if (condition.ReferenceDateFrom != null && condition.ReferenceDateTo != null)
                    {
                        var dataDate = DateTime.Parse(data.DDC_nlist_readDate);
                        var conFromDate = DateTime.Parse(condition.ReferenceDateFrom);
                        var conToDate = DateTime.Parse(condition.ReferenceDateTo);
                        dataDate = dataDate.Date;
                        conFromDate = conFromDate.Date;
                        conToDate = conToDate.Date;

                        if (dataDate < conFromDate || dataDate > conToDate)
                        {
                            cacheData.Remove(notebookId);
                        }
                    }
                }
            }

            // Only the offline path reaches this line, because the online branch has already
            // returned. The entries left in the filtered copy become the result.
            return new SearchResultEntity(DataControlResultType.Normal, new List<NotebookListData>(searchList.GetInternalNotebookData().Values));
        }

        /// <summary>
        /// タグによる検索を実行する
        /// </summary>
        /// <param name="condition">検索条件クラス</param>
        /// <returns>検索結果クラス</returns>
        public static SearchResultEntity SearchTagAsync(SearchTagCondition condition, bool isOfflineMode = false)
        {
            // At least one tag id is required; a null or empty list gives NonePrerequisite with a
            // null list.
            if (condition.TagIdList == null || condition.TagIdList.Count == 0)
            {
                return new SearchResultEntity(DataControlResultType.NonePrerequisite, null);
            }

            // Offline, or when the caller forces offline mode, only the cache is searched, with no
            // status filter for synced notes (false), and the method ends there.
            if (Utility.IsOnline() == false || isOfflineMode == true)
            {
                // オフライン時はキャッシュの中から検索を行なって終了する
                List<NotebookListData> cacheResultList = SearchTagCache(condition, false);
                return new SearchResultEntity(DataControlResultType.Normal, cacheResultList);
            }

            // The request copies the branch, drawer and binder from the caller's condition, but
            // rebuilds the tag list below.
            SearchTagCondition onlineRequestCondition = new SearchTagCondition
            {
                ConditionBranch = condition.ConditionBranch,
                DrawerId = condition.DrawerId,
                BinderId = condition.BinderId
            };

            foreach (string tagId in condition.TagIdList)
            {
                // Ids that Numbering.IsTemporaryId flags are left out of the request; the cache
                // search below still covers them.
                if (!Numbering.IsTemporaryId(tagId))
                {
                    onlineRequestCondition.AddTagList(tagId, true);
                }
            }

            // Starting from Normal with an empty list lets cache hits be appended even when no
            // request is sent.
            SearchResultEntity searchResult = new SearchResultEntity(DataControlResultType.Normal, new List<NotebookListData>());
            bool isSearchTagFromOnlineSuccess = false;

            // If every tag id was temporary, no request is made and isSearchTagFromOnlineSuccess
            // stays false, so the cache search keeps notes of every status.
            if (0 < onlineRequestCondition.TagIdList.Count)
            {
                RestJsonResultEntity restResult = RestControle.DDC_REST_searchTag(onlineRequestCondition);

                // The same error mapping as the notebook search applies, with message code
                // WDCE0068.
                switch (restResult.Result)
                {
                    case RestControle.RestResultType.Normal:
                        break;

                    case RestControle.RestResultType.AuthError:
                        return new SearchResultEntity(DataControlResultType.AuthError, null);

                    case RestControle.RestResultType.SearchResultNumLimitError:
                        return new SearchResultEntity(DataControlResultType.SearchResultNumLimitError, null); // 検索結果が上限を超過している

                    default:
                        if (restResult.Status == null)
                        {
                            throw new DDCControlException("WDCE0068");
                        }
                        else
                        {
                            throw new DDCServerException(restResult.Status, "WDCE0068");
                        }
                }

                JsonObject resultData = restResult.ProcResultData;
                NotebookList searchList = NotebookList.ValueOf(resultData);

                // Passing true drops server hits whose cached status is outside the synced and
                // download statuses. The cache search below is then told to skip exactly those
                // four statuses, so the two lists complement each other.
                searchResult = OnlineSearchUtilityAsync(searchList, true);

                isSearchTagFromOnlineSuccess = true;
            }

            // キャッシュ側で検索
            List<NotebookListData> resultList = SearchTagCache(condition, isSearchTagFromOnlineSuccess);
            // AddResultNotebook skips any notebook the list already Contains, so a notebook found
            // both ways is normally kept once.
            if (0 < resultList.Count)
            {
                searchResult.AddResultNotebook(resultList);
            }

            // 検索タグが1件の場合は、タグ一覧のIndexを更新する
            if (1 == condition.TagIdList.Count)
            {
                // With exactly one tag, the tag list index is reset from the final notebook list;
                // with several tags it is left as it was.
                TagControl.ResetTagListIndexAsync(searchResult.resultNotebookList, condition.TagIdList[0]);
            }

            return searchResult;
        }

        /// <summary>
        /// オンライン検索結果をローカルキャッシュと照合する
        /// </summary>
        /// <param name="searchList">オンライン検索結果</param>
        /// <param name="isIgnoreLocalEditNote">trueの場合は、ローカル編集中のノートを検索結果に含めない</param>
        /// <returns>検索結果クラス</returns>
        private static SearchResultEntity OnlineSearchUtilityAsync(NotebookList searchList, bool isIgnoreLocalEditNote)
        {
            // Without a current user no cache can be matched, so the result is UnknownUserId with
            // a null list.
            UserSettingEntity setting = UserSettingManager.GetCurrentUser();
            if (setting == null)
            {
                return new SearchResultEntity(DataControlResultType.UnknownUserId, null);
            }
            StorageFolder userCacheDir = CacheDirectoryAccesor.GetUserCacheDirAsync(setting.UserId);
            StorageFolder drawerDir = CacheDirectoryAccesor.GetDrawersDirAsync(userCacheDir, LocalCacheManager.DrawerId);            

            // Server hits are matched only against an existing notebook list cache; without one,
            // the result is NoneNotebookCache with a null list.
            if (!LocalCacheManager.IsExistNotebookListCache())
            {
                return new SearchResultEntity(DataControlResultType.NoneNotebookCache, null);
            }

            // The internal data of this fresh NotebookList collects the kept entries; only its
            // Values are returned, not the NotebookList itself.
            NotebookList result = new NotebookList();
            var cacheData = result.GetInternalNotebookData();
            Exception exception = null;
            // Set when any kept notebook still needs its body downloaded; it decides whether a
            // sync is started after the loop.
            bool isRequestDetailInfo = false;

            // 最新または設定された検索条件で絞込みを行った後のノートブックの一覧情報
            foreach (var notebook in searchList.GetInternalNotebookData().Values)
            {
                NotebookListData localCacheData = null;

                // 更新ロックを取得できた場合は、ローカルキャッシュと照合する
                if (LocalCacheManager.GetUpdateNoteListData(notebook.DDC_nlist_notebookId, ref localCacheData))
                {
                    try
                    {
                        // A notebook the cache lacks is added from the server data, marked
                        // Unsynchronized and flagged as having no body, so a later sync fetches
                        // it.
                        if (localCacheData == null)
                        {
                            // 一時オブジェクトを取得する
                            localCacheData = searchList.DDC_nlist_get_notebook(notebook.DDC_nlist_notebookId);
                            localCacheData.SetStatus(NotebookSyncStatus.Unsynchronized);
                            // 本文をダウンロードフラグをFalseにする
                            localCacheData.DDC_nlist_isCompleteDownloadDetail = false;
                            LocalCacheManager.AddNotebookListData(localCacheData);

                            cacheData.Add(notebook.DDC_nlist_notebookId, localCacheData);
                            isRequestDetailInfo = true;
                            // A continue inside the try still runs the finally block, so the lock
                            // is released on this path and on every other one.
                            continue;
                        }

                        // 削除待ち/削除中の場合は、検索結果に含めない
                        switch (localCacheData.DDC_nlist_status)
                        {
                            // Notes waiting for deletion or under deletion are left out of the
                            // result.
                            case NotebookSyncStatus.WaitDelete:
                            case NotebookSyncStatus.UnderDelete:
                                continue;

                            default:
                                // 編集中の場合は、ローカル編集中のノートを取得する場合は、下記case以下の処理を行う。
                                // ローカル編集中のノートを取得しない場合は、検索結果に含めない。
                                if (isIgnoreLocalEditNote)
                                {
                                    continue;
                                }
                                goto case NotebookSyncStatus.Synchronized;

                            case NotebookSyncStatus.Synchronized:
                            case NotebookSyncStatus.Unsynchronized:
                            case NotebookSyncStatus.WaitDownload:
                            case NotebookSyncStatus.UnderDownload:
                                cacheData.Add(notebook.DDC_nlist_notebookId, localCacheData);

                                // 本文ダウンロードが未完了
                                if (!localCacheData.DDC_nlist_isCompleteDownloadDetail)
                                {
                                    isRequestDetailInfo = true;
                                    continue;
                                }

                                // ローカルキャッシュ上の更新日時とオンラインの更新日時を比較する
                                DateTime serverSyncDate = DateTime.Parse(notebook.DDC_nlist_syncDate);
                                DateTime localSyncDate = DateTime.Parse(localCacheData.DDC_nlist_syncDate);

                                // オンラインのほうが新しい場合は、ローカルキャッシュの本文キャッシュが古いとみなし
                                // 最新の本文情報を取得しに行く
                                if (localSyncDate < serverSyncDate)
                                {
                                    localCacheData.DDC_nlist_isCompleteDownloadDetail = false;
                                    isRequestDetailInfo = true;
                                }
                                break;

                        }

                    }
                    catch (Exception e)
                    {
                        // The first exception stops the loop. The save and the possible sync below
                        // still run before it is rethrown, wrapped in DDCControlException.
                        exception = e;
                        break;
                    }
                    finally
                    {
                        // ロックを廃棄
                        LocalCacheManager.ReleaseNotebookListUpdate(notebook.DDC_nlist_notebookId);
                    }
                }
                else
                {
                    // ロックを取得できない場合は、キャッシュ上の情報をそのまま結果に含める
                    localCacheData = LocalCacheManager.GetNoteListData(notebook.DDC_nlist_notebookId);
                    if (localCacheData != null)
                    {
                        cacheData.Add(notebook.DDC_nlist_notebookId, localCacheData);
                    }
                }
            }

            try
            {
                // The list is saved even after a failure, since entries may already have been
                // added or changed above. Any error from the save is swallowed.
                LocalCacheManager.SaveNotebookListAsync();
            }
            catch { }

            // A sync starts only when some body is needed, the machine is still online, and a
            // non-empty auth key exists.
            if (isRequestDetailInfo && Utility.IsOnline() && (SessionEntity.AuthKey != null && 0 < SessionEntity.AuthKey.Length))
            {
                SynchronizationControl.StartSaveSyncAsync();
            }

            if (exception != null)
            {
                throw new DDCControlException("WDCE0113", exception);
            }
            // Each kept notebook is returned as the object held in the cache, except newly added
            // ones, which are the objects taken from searchList.
            return new SearchResultEntity(DataControlResultType.Normal, new List<NotebookListData>(cacheData.Values));
        }

        /// <summary>
        /// キャッシュ内からタグ検索を行う
        /// </summary>
        /// <param name="condition">検索条件クラス</param>
        /// <param name="isIgnoreSyncNote">trueの場合は、同期中のノートについては検索結果に含めない</param>
        /// <returns>検索結果</returns>
        private static List<NotebookListData> SearchTagCache(SearchTagCondition condition, bool isIgnoreSyncNote)
        {
            // resultCachePanel is the running result. someUseNotebookList collects, for AND, the
            // notebooks of the first tag that turn out to lack a later tag.
            List<NotebookListData> resultCachePanel = new List<NotebookListData>();
            List<NotebookListData> someUseNotebookList = new List<NotebookListData>();
            // True only while the first tag in the list is processed; AND uses it to seed the
            // result.
            bool isFirstTagCheck = true;

            foreach (var tagId in condition.TagIdList)
            {
                // A tag matches when its id equals the searched id or its DDC_tlist_temporaryTagId
                // Contains it. Tags waiting for deletion or under deletion never match, and only
                // the first match is used.
                IEnumerable<TagListData> includeTagList =
                    LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(
                        (TagListData item) =>
                        {
                            if (item.DDC_tlist_tagId == tagId ||
                                item.DDC_tlist_temporaryTagId.Contains(tagId))
                            {
                                if (item.DDC_tlist_status != TagSyncStatus.WaitDelete &&
                                    item.DDC_tlist_status != TagSyncStatus.UnderDelete)
                                {
                                    return true;
                                }
                            }
                            return false;
                        });

                List<TagUseNoteData> noteDataList = null;
                if (0 < includeTagList.Count())
                {
                    var includeTag = includeTagList.ToArray()[0];

                    noteDataList = new List<TagUseNoteData>(includeTag.DDC_tlist_get_TagUseNoteDataList());
                }

                // A tag with no notes ends an AND search at once with an empty list. For OR that
                // tag is just skipped.
                if (noteDataList == null || noteDataList.Count == 0)
                {
                    if (condition.ConditionBranch == TagSearchCondBranchType.OrCondition)
                    {
                        // ORの場合は、所属するノートが無くても別タグは検索する必要がある
                        isFirstTagCheck = false;
                        continue;
                    }
                    else
                    {
                        return new List<NotebookListData>(0);
                    }
                }
                
                foreach (var noteData in noteDataList)
                {
                    NotebookListData listData = LocalCacheManager.GetNoteListData(noteData.NotebookId);

                    if (listData != null)
                    {
                        // Deleting notes are always skipped. The four synced and download statuses
                        // are skipped only when isIgnoreSyncNote is set, and any other status
                        // always passes.
                        switch (listData.DDC_nlist_status)
                        {
                            // 削除中または削除予約中のノートはタグ検索では返却しない
                            case NotebookSyncStatus.WaitDelete:
                            case NotebookSyncStatus.UnderDelete:
                                continue;

                            // ローカル上で編集中のノートは戻り値に含めない。（サーバー送信中の場合は、返却に含める）
                            case NotebookSyncStatus.Synchronized:
                            case NotebookSyncStatus.Unsynchronized:
                            case NotebookSyncStatus.WaitDownload:
                            case NotebookSyncStatus.UnderDownload:
                                if (isIgnoreSyncNote)
                                {
                                    continue;
                                }
                                break;
                        }

                        // Duplicates are detected by notebook id, not by object.
                        bool isExistsSameNote = resultCachePanel.Exists(value => value.DDC_nlist_notebookId == listData.DDC_nlist_notebookId);

                        if (condition.ConditionBranch == TagSearchCondBranchType.OrCondition)
                        {
                            // ORの場合は、単純に重複無しで結果に格納していく。
                            if (!isExistsSameNote) resultCachePanel.Add(listData);
                        }
                        else
                        {
                            // ANDの場合は、最初のタグの結果を格納する
                            if (isFirstTagCheck)
                            {
                                // For AND only the first tag adds notebooks; later tags can only
                                // take them away.
                                resultCachePanel.Add(listData);
                            }
                        }
                    }
                }
                // ANDの場合は、以降のタグを持たない結果のノートを記録する
                if (!isFirstTagCheck && condition.ConditionBranch == TagSearchCondBranchType.AndCondition)
                {
                    // Example: the first tag gives A, B and C, and the second tag lists A and C. B
                    // is recorded here and removed after the loop, leaving A and C.
                    someUseNotebookList.AddRange(resultCachePanel.Where(target => !noteDataList.Exists(noteData => noteData.NotebookId == target.DDC_nlist_notebookId)));
                }
                isFirstTagCheck = false;
            } 
        
            // ANDで結果にのみ含まれていたノートブックを排除していく
            if (condition.ConditionBranch == TagSearchCondBranchType.AndCondition && (0 < someUseNotebookList.Count))
            {
                // The recorded entries are the same objects taken from resultCachePanel, so
                // Contains finds each of them and every one is removed.
                resultCachePanel.RemoveAll(target => someUseNotebookList.Contains(target));
            }

            return resultCachePanel;
        }
    }

    /// <summary>
    /// Pairs a result type with a notebook list. Every non-Normal result built in this file has a
    /// null list, as does the offline notebook search when the cache is missing or belongs to
    /// another drawer or binder.
    /// </summary>
    public class SearchResultEntity
    {
        /// <summary>
        /// 処理結果
        /// </summary>
        private DataControlResultType _Result;

        private List<NotebookListData> _ResultNotebookList;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="result">処理結果</param>
        /// <param name="notebookList">検索結果のノートブック一覧</param>
        public SearchResultEntity(DataControlResultType result, List<NotebookListData> notebookList)
        {
            _Result = result;
            _ResultNotebookList = notebookList;
        }

        /// <summary>
        /// 処理結果
        /// </summary>
        public DataControlResultType Result
        {
            get { return _Result; }
        }

        public List<NotebookListData> resultNotebookList
        {
            get { return this._ResultNotebookList; }
        }

        /// <summary>
        /// Appends each given notebook the list does not already Contain. Both the stored list and
        /// the argument must be non-null, or the loop throws.
        /// </summary>
        public void AddResultNotebook(List<NotebookListData> notebookList)
        {
            foreach (var notebook in notebookList)
            {
                if (!this._ResultNotebookList.Contains(notebook))
                {
                    this._ResultNotebookList.Add(notebook);
                }
            }
        }
    }
}
