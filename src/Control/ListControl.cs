/*
 * Synchronizes the locally cached notebook list and tag list with the server, and fills in each
 * notebook's display details such as thumbnail, memo summary, note kind and attachment size.
 * GetNotebookListAsync fetches the server notebook list and reconciles each cached entry by its
 * sync status. It then adds new server entries, saves the cache and, when asked, walks the sorted
 * list calling DownloadListDetailAsync for entries that need details. GetTagListAsync reconciles
 * tags the same way, then makes sure the system tags exist and, on a user's first run, the
 * favorite tag. A cached entry is edited only between a successful GetUpdate…Data call and the
 * matching Release…Update call in a finally block. The public Update helpers write derived view
 * fields onto a NotebookListData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using System.Drawing;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control {
    /// <summary>
    /// Holds no state of its own. All shared state lives in LocalCacheManager, SessionEntity and
    /// the user settings, and callers see the effects of these methods through those.
    /// </summary>
    public static class ListControl {

        /// <summary>
        /// Returns UnknownUserId when no user is current, and NoneNotebookCache when offline with
        /// no cache. Returns Normal when offline with a cache or after a sync, and AuthError from
        /// the list request or a detail request. Other REST failures throw DDCServerException or
        /// DDCControlException. When isDetailDownload is true, it also downloads details, copies
        /// server syncDate values and marks the list initialized. When false, it only reconciles
        /// the list.
        /// </summary>
        public static DataControlResultType GetNotebookListAsync(bool isDetailDownload) {
            // ユーザ情報の取得
            UserSettingEntity settingData = UserSettingManager.GetCurrentUser();
            // A null current user ends the call before any cache load, because the user id is
            // needed to resolve the cache directories below.
            if (settingData == null) {
                return DataControlResultType.UnknownUserId;
            }

            // ユーザキャッシュの存在確認
            if (!LocalCacheManager.IsExistNotebookListCache()) {
                // キャッシュの作成
                LocalCacheManager.LoadNotebookListAsync();
            }

            // キャッシュのクローンを作成
            NotebookList cacheClone = null;
            // The deep copy keeps the list as it was before this sync. The detail loop later
            // compares each entry's syncDate with this snapshot to decide whether its details are
            // already current. The copy stays null when no list could be loaded, and that makes
            // every candidate entry download its details.
            NotebookList cacheTmp = LocalCacheManager.GetNotebookList();
            if (cacheTmp != null) {
                cacheClone = cacheTmp.DeepCopy();
            }

            // 現在のドロワーID、バインダーIDを取得
            String drawerId = LocalCacheManager.DrawerId;
            // Drawer and binder ids are read once. They are used for every REST call and directory
            // lookup in this sync, so all notebooks here share the same drawer and binder.
            String binderId = LocalCacheManager.BinderId;

            // 各ディレクトリを取得
            StorageFolder userDir = CacheDirectoryAccesor.GetUserCacheDirAsync(settingData.UserId);
            // drawersDir is the parent of every notebook's cache folder. The deletions and
            // GetNoteDirAsync calls below all resolve their paths under it.
            StorageFolder drawersDir = CacheDirectoryAccesor.GetDrawersDirAsync(userDir, drawerId);

            // オンラインモードのチェック
            if (!Utility.IsOnline()) {
                // 未同期状態で通信異常時
                if (!LocalCacheManager.IsExistNotebookListCache()) {
                    // 通信状態不正
                    return DataControlResultType.NoneNotebookCache;
                } else {
                    // キャッシュを表示
                    return DataControlResultType.Normal;
                }
            }

            // ノートブック一覧の取得、DDC同期
            RestJsonResultEntity result = RestControle.DDC_REST_getNotebookList(drawerId, binderId);
            // Only Normal continues. AuthError becomes a result the caller can handle. Every other
            // REST result, whether listed here or not, throws with this step's code, and carries
            // the server status when one came back.
            switch (result.Result) {
            case RestControle.RestResultType.Normal:
                break;
            case RestControle.RestResultType.AuthError:
                return DataControlResultType.AuthError;
            case RestControle.RestResultType.NoneRegistServiceError:
            case RestControle.RestResultType.NoneTarget:
            case RestControle.RestResultType.NoneDrawer:
            case RestControle.RestResultType.NoneBinder:
            default:
                if (result.Status != null) {
                    throw new DDCServerException(result.Status, "WDCE0041");
                } else {
                    throw new DDCControlException("WDCE0041");
                }
            }
            // The parsed server list is used two ways: as the lookup for reconciling cached
            // entries, and as the source of entries to add.
            NotebookList svList = NotebookList.ValueOf(result.ProcResultData);

            // Checked again after the REST call. When no cache exists, the server list becomes the
            // cache as it is, and the per-entry reconciliation is skipped.
            if(!LocalCacheManager.IsExistNotebookListCache()){
                // キャッシュにデータを反映(初期化)
                LocalCacheManager.InitNotebookListCache(svList);
            } else {
                // サーバーにないノートブックを削除 および サーバーにあるデータをキャッシュに保存・反映
                ICollection<String> cacheIdList = LocalCacheManager.GetNotebookIdList();
                // Each cached id is looked up in the server list. svDetailData is null when the
                // server no longer has that notebook, and that null drives the removal branches
                // below.
                foreach (String cacheNotebookId in cacheIdList) {
                    // サーバーからノートブック詳細情報の存在確認
                    NotebookListData svDetailData = svList.DDC_nlist_get_notebook(cacheNotebookId);
                    NotebookListData cacheData = null;
                    // GetUpdateNoteListData acts as a per-entry lock. When it returns false, the
                    // entry is left untouched for this sync. When it returns true, the finally
                    // block releases the entry, including on continue and on exceptions.
                    if (LocalCacheManager.GetUpdateNoteListData(cacheNotebookId, ref cacheData)) {
                        try {
                            // 一時IDの場合はスルーする
                            if (Numbering.IsTemporaryId(cacheNotebookId)) {
                                continue;
                            }

                            // D&D処理によりキャッシュ側が位置情報更新、更にファイルリストの情報が登録された場合は取得処理をスキップする
                            NotebookSyncStatus status = cacheData.DDC_nlist_status;
                            // This is the status from before this sync. The later title update
                            // checks this captured value, not a status changed inside the switch.
                            switch (status) {
                            case NotebookSyncStatus.Unsynchronized:
                            // Entries never synchronized or waiting for download are removed only
                            // when the server lacks them. Otherwise their status stays, and the
                            // field copy after the switch refreshes them.
                            case NotebookSyncStatus.WaitDownload:
                                // サーバーになければ削除(キャッシュと紐付けているサムネイル、カバーは削除しない)
                                if (svDetailData == null) {
                                    // サーバーに存在しない場合
                                    // ノートブックに係るタグと紐付けを削除する(紐付けられたキャッシュファイルは削除しない)
                                    TagControl.RemoveTagListIndexMultiAsync(cacheNotebookId, true);

                                    try {
                                        CacheDirectoryAccesor.DeleteNoteCacheAsync(drawersDir, cacheNotebookId);
                                    } catch {
                                        //キャッシュ削除異常は無視
                                    }
                                    LocalCacheManager.RemoveNotebookListData(cacheNotebookId);
                                }
                                break;

                            case NotebookSyncStatus.Synchronized:
                                if (svDetailData == null) {
                                    // サーバーに存在しない場合
                                    // ノートブックに係るタグと紐付けを削除する(紐付けられたキャッシュファイルは削除しない)
                                    TagControl.RemoveTagListIndexMultiAsync(cacheNotebookId, true);
                                    try {
                                        CacheDirectoryAccesor.DeleteNoteCacheAsync(drawersDir, cacheNotebookId);
                                    } catch {
                                        //キャッシュ削除異常は無視
                                    }
                                    LocalCacheManager.RemoveNotebookListData(cacheNotebookId);
                                } else {
                                    // サーバー側の更新日時をキャッシュデータと比較、
                                    // 未同期に戻す処理を行う
                                    DateTime svUpdateDateTime = DateTime.Parse(svDetailData.DDC_nlist_syncDate);
                                    DateTime cacheUpdateDateTime = DateTime.Parse(cacheData.DDC_nlist_syncDate);
                                    if (cacheUpdateDateTime < svUpdateDateTime) {
                                        cacheData.SetStatus(NotebookSyncStatus.Unsynchronized);
                                        // 明細データの取得が行われていない期間、更に短時間で更新されていた場合、
                                        // WDCSサーバーの処理上で日時のみ履歴にないバージョンが指定される事があり
                                        // 情報不足による明細取得失敗でもキャッシュに詳細取得完了にフラグ変更となる
                                        cacheData.DDC_nlist_isCompleteDownloadDetail = false;

                                        //情報未取得の場合は画像取得フラグオフとする
                                        cacheData.DDC_nlist_isNeedAttDownload = false; //情報未取得の場合は画像取得フラグオフとする
                                    }else if(cacheUpdateDateTime == svUpdateDateTime){
                                        // Equal dates only restate Synchronized, but that still
                                        // goes through SetStatus.
                                        cacheData.SetStatus(NotebookSyncStatus.Synchronized);
                                    }
                                }
                                break;

                            case NotebookSyncStatus.WaitDelete:
                                // A notebook deleted locally and already gone from the server is
                                // purged from the cache the same way as the other states.
                                if (svDetailData == null) {
                                    // サーバーに存在しない場合
                                    // ローカルで削除操作を行ったノートブックに存在しない場合はそのままとし、
                                    // 他端末により更新が行われた場合は未同期に戻す。
                                    TagControl.RemoveTagListIndexMultiAsync(cacheNotebookId, true);
                                    try {
                                        CacheDirectoryAccesor.DeleteNoteCacheAsync(drawersDir, cacheNotebookId);
                                    } catch {
                                        //キャッシュ削除異常は無視
                                    }
                                    LocalCacheManager.RemoveNotebookListData(cacheNotebookId);
                                } else {
                                    // サーバー側にあるノートブックとの更新日付を比較し、
                                    // キャッシュ側が新しいものは削除操作を継続する
                                    // 削除操作後の端末からサーバー同期ボタンで取得を行うが削除操作の元データであるため判定が同じになることは削除操作の継続
                                    DateTime svUpdateDateTime = DateTime.Parse(svDetailData.DDC_nlist_syncDate);
                                    DateTime cacheUpdateDateTime = DateTime.Parse(cacheData.DDC_nlist_syncDate);
                                    // Equal dates mean the server still holds the version that was
                                    // deleted locally, so the pending delete stays. A newer server
                                    // date means the notebook changed after the local delete: its
                                    // cache files and tag links are dropped, and the entry returns
                                    // to Unsynchronized to be downloaded again. An older server
                                    // date changes nothing.
                                    if (cacheUpdateDateTime == svUpdateDateTime) {
                                        // サーバーの情報が最新の場合は現状のまま
                                        cacheData.SetStatus(NotebookSyncStatus.WaitDelete);
                                    } else if (cacheUpdateDateTime < svUpdateDateTime) {
                                        // サーバーの情報のほうが最新の場合
                                        // 他端末により更新が行われたものは未同期とする
                                        // 情報の更新
                                        TagControl.RemoveTagListIndexMultiAsync(cacheNotebookId, true);
                                        try {
                                            CacheDirectoryAccesor.DeleteNoteCacheAsync(drawersDir, cacheNotebookId);
                                        } catch {
                                            //キャッシュ削除異常は無視
                                        }
                                        cacheData.SetStatus(NotebookSyncStatus.Unsynchronized);
                                    }
                                }
                                break;

                            case NotebookSyncStatus.WaitUpdate:
                                // A pending local update keeps its status. The server title is not
                                // copied for this state afterward, so a local rename is not
                                // overwritten.
                                cacheData.SetStatus(NotebookSyncStatus.WaitUpdate);
                                break;

                            default:
                                break;
                            }

                            // キャッシュデータを最新データにする
                            if (svDetailData != null) {
                                // The title comes from the server unless the entry was WaitUpdate
                                // before this sync. Page count and both dates are always taken
                                // from the server.
                                if (status != NotebookSyncStatus.WaitUpdate) {
                                    // タイトル(未更新の場合)
                                    cacheData.DDC_nlist_notebookTitle = svDetailData.DDC_nlist_notebookTitle;
                                }
                                // ページ数
                                cacheData.DDC_nlist_pageCount = svDetailData.DDC_nlist_pageCount;
                                // 作成日
                                cacheData.DDC_nlist_createDate = svDetailData.DDC_nlist_createDate;
                                // 更新日
                                cacheData.DDC_nlist_updateDate = svDetailData.DDC_nlist_updateDate;

                                //常に既読にする。
                                if (cacheData.DDC_nlist_readDate== null || cacheData.DDC_nlist_readDate.Length == 0)
                                {
                                    cacheData.DDC_nlist_readDate = svDetailData.DDC_nlist_readDate;
                                }

                                // syncDate is copied only when details are downloaded in this same
                                // call. Otherwise the older date stays, so a later detail sync
                                // still finds the cache behind the server and fetches the details.
                                if(isDetailDownload) {
                                    //明細取得が出来ていない場合には最終同期日が同じになるようにする
                                    cacheData.DDC_nlist_syncDate = svDetailData.DDC_nlist_syncDate;
                                }
                                // UI変更通知
                                cacheData.NotifyViewDataChange();
                            }
                        } finally {
                            // 参照中解除
                            LocalCacheManager.ReleaseNotebookListUpdate(cacheNotebookId);
                        }
                    }
                }

                // ディレクトリにないキャッシュデータを格納
                foreach (String notebookId in svList.DDC_nlist_get_all_notebookIds()){
                    // Server notebooks that are missing from the cache are added as
                    // Unsynchronized, which makes them candidates for the detail loop below.
                    if (!(LocalCacheManager.ContainsNotebookListData(notebookId))) {
                        NotebookListData notebookListData = svList.DDC_nlist_get_notebook(notebookId);
                        notebookListData.SetStatus(NotebookSyncStatus.Unsynchronized);
                        LocalCacheManager.AddNotebookListData(notebookListData);
                    }
                }
            }
            //一覧取得時にキャッシュ保存を行う。
            LocalCacheManager.SaveNotebookListAsync();

            //詳細情報取得処理
            {
                if (isDetailDownload) {
                    Exception downloadException = null;
                    // Any exception from sorting or downloading is captured, so the list can be
                    // saved once before the exception is rethrown.
                    try {
                        // ソート
                        IEnumerable<NotebookListData> sortResult = NotebookControl.SortNoteList(SessionEntity.SortingKey, LocalCacheManager.GetNotebookList().GetInternalNotebookData().Values.ToList());

                        // Details are fetched in the order given by SessionEntity.SortingKey, over
                        // every entry now in the cache.
                        foreach (NotebookListData data in sortResult) {
                            if (data != null) {
                                // A stop request during synchronization returns Normal at once.
                                // Remaining entries stay without details, and the list is not
                                // marked initialized.
                                if (SynchronizationControl.IsRuntime && SynchronizationControl.IsStopInstruction) {
                                    return DataControlResultType.Normal;
                                }

                                // サーバーデータと比較し、詳細データに変更があったものは取得処理を行う
                                // 未取得、操作時間の不一致・未実行
                                if (NotebookSyncStatus.Unsynchronized == data.DDC_nlist_status || NotebookSyncStatus.WaitDownload == data.DDC_nlist_status || !(data.DDC_nlist_isCompleteDownloadDetail)) {
                                    bool isDownload = false;
                                    // isDownload matters only for Unsynchronized entries. It is
                                    // true with no snapshot, with incomplete details, with no
                                    // snapshot entry, or when the snapshot syncDate is older.
                                    // Example: snapshot 10:00 and current 10:05 downloads; both at
                                    // 10:05 skips the entry as already downloaded.
                                    if (cacheClone == null) {
                                        isDownload = true;
                                    } else if (!(data.DDC_nlist_isCompleteDownloadDetail)) {
                                        //ノートブック詳細の取得が失敗したノートすべてに対して、取得再実施が必要
                                        //更新日付の比較だと、取得がスキップされてしまう
                                        isDownload = true;
                                    } else {
                                        NotebookListData cloneData = cacheClone.DDC_nlist_get_notebook(data.DDC_nlist_notebookId);
                                        if (cloneData == null) {
                                            isDownload = true;
                                        } else {
                                            DateTime svUpdateTime = DateTime.Parse(data.DDC_nlist_syncDate);
                                            DateTime cacheUpdateTime = DateTime.Parse(cloneData.DDC_nlist_syncDate);
                                            if (cacheUpdateTime < svUpdateTime) {
                                                isDownload = true;
                                            } else {
                                                // 既にダウンロード済み
                                                isDownload = false;
                                            }
                                        }
                                    }

                                    //削除操作待ちの場合はダウンロードを行えないので除外する
                                    if ((NotebookSyncStatus.Unsynchronized != data.DDC_nlist_status) || isDownload) {
                                        // On a first sync with no snapshot, or once the list has
                                        // been initialized, the notebook's cache folder is cleared
                                        // and a fresh thumbnail name is assigned.
                                        // DownloadListDetailAsync then fetches a new thumbnail. A
                                        // loaded snapshot that is not yet initialized keeps the
                                        // existing cache files.
                                        if (cacheClone == null || cacheClone.DDC_nlist_isInitialized) {
                                            //サムネイルキャッシュを削除する
                                            //起動時の更新処理に変更
                                            CacheDirectoryAccesor.DeleteNoteCacheAsync(drawersDir, data.DDC_nlist_notebookId);
                                            String newThumbnail = CacheDirectoryAccesor.CreateThumbnailFileName();
                                            data.DDC_nlist_thumbnailName = newThumbnail;
                                        }

                                        // 詳細情報の取得
                                        StorageFolder noteCacheDir = CacheDirectoryAccesor.GetNoteDirAsync(drawersDir, data.DDC_nlist_notebookId);
                                        DataControlResultType detailResult = DownloadListDetailAsync(drawerId, binderId, data.DDC_nlist_notebookId, noteCacheDir);
                                        // UpdateThreadConflict skips the notebook for this round.
                                        // Normal saves the list after each notebook and ignores
                                        // save errors. NoneNotebookCache marks the entry
                                        // WaitDelete. Any other result, such as AuthError, ends
                                        // the whole sync and is returned unchanged.
                                        switch (detailResult) {
                                        case DataControlResultType.UpdateThreadConflict:
                                            // 参照スレッド競合発生時は一覧更新をスキップ
                                            break;
                                        case DataControlResultType.Normal:
                                            try {
                                                // キャッシュへの保存
                                                LocalCacheManager.SaveNotebookListAsync();
                                            } catch {
                                                //キャッシュ破損時は無視し押下時に入力チェックを行い処理を止める。
                                            }
                                            break;
                                        case DataControlResultType.NoneNotebookCache:
                                            //サーバー上に存在していない時はWaitDelete
                                            NotebookListData cacheData = null;
                                            // DownloadListDetailAsync has already released the
                                            // entry, so it is locked again before its status
                                            // changes. If the lock cannot be taken, the status
                                            // stays as it is.
                                            if (LocalCacheManager.GetUpdateNoteListData(data.DDC_nlist_notebookId, ref cacheData)) {
                                                try {
                                                    cacheData.SetStatus(NotebookSyncStatus.WaitDelete);
                                                } finally {
                                                    // 参照中解除
                                                    LocalCacheManager.ReleaseNotebookListUpdate(data.DDC_nlist_notebookId);
                                                }
                                            }

                                            break;

                                        default:
                                            return detailResult;
                                        }

                                    }
                                }
                            }
                        }
                    } catch (Exception ex) {
                        downloadException = ex;
                    }

                    // On failure, the list is saved once more, ignoring save errors, so progress
                    // made before the exception is kept. Then the captured exception is thrown
                    // again.
                    if (downloadException != null) {
                        try {
                            // キャッシュの保存
                            LocalCacheManager.SaveNotebookListAsync();
                        } catch {
                            //保存処理は無視する
                        }

                        //例外を再度発生する
                        throw downloadException;
                    }

                    //詳細取得が完了で同期時の条件完了とする
                    //完了したタイミングで保存を行うようにする。
                    try {
                        // isInitialized is set only after the loop ends with no stop request and
                        // no error. A snapshot that carries this flag enables the cache-clearing
                        // step in later detail syncs.
                        LocalCacheManager.GetNotebookList().DDC_nlist_isInitialized = true;
                    } catch {
                        //保存仕方ない
                    }
                    // This save is outside any try. If it throws, the exception reaches the caller
                    // after the initialized flag has already been set in memory.
                    LocalCacheManager.SaveNotebookListAsync();
                }

                // Reached when details were downloaded or not requested. The offline and error
                // paths returned earlier.
                return DataControlResultType.Normal;
            }
        }

        // TAG詳細情報の取得
        public static DataControlResultType GetTagListAsync() {
            // ユーザクラスの取得
            UserSettingEntity user = UserSettingManager.GetCurrentUser();
            // Returns UnknownUserId with no user, Normal offline or after a sync, and AuthError
            // from the tag request. A non-Normal system-tag creation result is also returned.
            // Other failures throw. A null user ends the call before any cache or REST work.
            if (user == null) {
                return DataControlResultType.UnknownUserId;
            }
            // キャッシュの作成
            if (!LocalCacheManager.IsExistTagListCache()) {
                // Loads the tag list only when it is not already cached. If nothing can be loaded,
                // the existence check below still fails, and the offline branch builds a new list.
                LocalCacheManager.LoadTaglistAsync();
            }

            // The favorite tag is identified by this text alone, both offline and online, so the
            // favorite flag is set and cleared by comparing tag text.
            String favoriteTagText = DDCCode.GetFavoriteTagText();

            // オンラインモードのチェック
            if (!Utility.IsOnline()) {
                // Offline, the server is never called. Local data is only seeded where it is
                // missing, saved when isSave records a change, and Normal is returned.
                bool isSave = false;
                // 未同期状態で通信異常時
                if (!LocalCacheManager.IsExistTagListCache()) {
                    // With no cache at all, an empty list is registered. Every system tag is then
                    // created locally as WaitRegist, flagged as a system tag and recorded in the
                    // session under its new id.
                    TagList taglistData = new TagList();
                    LocalCacheManager.InitTagListCache(taglistData); // 初期リストの作成
                    //システムタグの作成を行う
                    foreach (String systemTag in DDCCode.SystemTagList) {
                        TagListData newData = TagControl.CreateNewTagAsync(systemTag);
                        newData.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;
                        newData.DDC_tlist_IsSystemTag = true;

                        //システムタグに登録する
                        SessionEntity.AddSystemTag(systemTag, newData.DDC_tlist_tagId);
                    }
                    isSave = true;
                }

                //初回ユーザーログイン時にお気に入りタグがなければ追加する
                if (user != null && !user.IsInitializedDefaultTag) {
                    TagList tagList = LocalCacheManager.GetTagList();
                    IEnumerable<String> result = tagList.GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == favoriteTagText).Select(item => item.DDC_tlist_tagId);
                    // When tags with the favorite text exist, the first match is used. A pending
                    // delete on it is cancelled by setting Synchronized, and it is flagged as
                    // favorite. Otherwise a new favorite tag is created locally as WaitRegist.
                    if (0 < result.Count()) {
                        String[] tagIds = result.ToArray();

                        //お気に入りタグに対して処理を行う
                        TagListData favoriteTagData = tagList.DDC_tlist_get_tag(tagIds[0]);
                        if (DDCCode.TagSyncStatus.WaitDelete == favoriteTagData.DDC_tlist_status) {
                            favoriteTagData.DDC_tlist_status = DDCCode.TagSyncStatus.Synchronized;
                        }
                        favoriteTagData.DDC_tlist_isFavoriteTag = true;

                        isSave = true;
                    } else {
                        TagListData newTag = TagControl.CreateNewTagAsync(favoriteTagText);
                        if (newTag != null) {
                            //ローカル最新データとして新規追加する
                            newTag.DDC_tlist_isFavoriteTag = true;
                            newTag.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;
                            isSave = true;
                        }
                    }
                    user.IsInitializedDefaultTag = true;
                    //ユーザー情報の保存
                    try {
                        // Errors saving the user settings are swallowed. The flag is then set only
                        // in memory and may not be there on the next load.
                        UserSettingManager.SaveAsync(user);
                    } catch {

                    }
                }

                if (isSave) {
                    // キャッシュの保存
                    LocalCacheManager.SaveTaglistAsync();
                }
                return DataControlResultType.Normal;
            }

            // タグの全件取得、DDC同期
            RestJsonResultEntity restResult = RestControle.DDC_REST_getAllTagList();
            // Same policy as the notebook list: Normal continues, AuthError is returned, and
            // anything else throws with this step's code.
            switch (restResult.Result) {
            case RestControle.RestResultType.Normal:
                break;
            case RestControle.RestResultType.AuthError:
                return DataControlResultType.AuthError;
            case RestControle.RestResultType.ParamError:
            default:
                if (restResult.Status != null) {
                    throw new DDCServerException(restResult.Status, "WDCE0063");
                } else {
                    throw new DDCControlException("WDCE0063");
                }
            }
            // The parsed server tag list is the lookup for reconciling cached tags and the source
            // of tags to add.
            TagList svTagData = TagList.ValueOf(restResult.ProcResultData);

            // On a first sync with no cache, every server tag is marked Synchronized, and the
            // server list becomes the cache.
            if (!LocalCacheManager.IsExistTagListCache()) {
                // キャッシュにタグデータを反映
                foreach (String tagId in svTagData.DDC_tlist_all_get_tagIds()) {
                    TagListData svTaglistData = svTagData.DDC_tlist_get_tag(tagId);
                    svTaglistData.DDC_tlist_status = DDCCode.TagSyncStatus.Synchronized;
                }
                LocalCacheManager.InitTagListCache(svTagData);
            } else {
                ICollection<String> cacheTagIdList = LocalCacheManager.GetTagIdList();
                // Each cached tag is locked with GetUpdateTagListData and released in the finally
                // block. A tag whose lock cannot be taken is left as it is for this sync.
                foreach (String cacheTagId in cacheTagIdList) {
                    // サーバーからタグ詳細情報の存在確認
                    TagListData svTaglistData = svTagData.DDC_tlist_get_tag(cacheTagId);
                    TagListData cacheData = null;
                    if (LocalCacheManager.GetUpdateTagListData(cacheTagId, ref cacheData)) {
                        try {
                            DDCCode.TagSyncStatus status = cacheData.DDC_tlist_status;

                            switch (status) {
                            // A locally created tag whose text matches a server tag is merged into
                            // that server tag. Its temporary ids and note links move to the server
                            // entry, and the local entry is removed. With no match, it stays
                            // WaitRegist. Example: a local temporary tag "A" and a server tag "A"
                            // leave only the server tag, which carries the local notes.
                            case DDCCode.TagSyncStatus.WaitRegist:
                                // サーバー側の未同期のデータと同じタグが存在している場合はサーバー側に存在しているIDでのノートに対応する操作として変更する
                                IEnumerable<TagListData> registResult = svTagData.GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == cacheData.DDC_tlist_tagText);
                                if (0 != registResult.Count()) {
                                    TagListData addData = registResult.ToList()[0];
                                    foreach (String tempTagId in cacheData.DDC_tlist_temporaryTagId) {
                                        addData.DDC_tlist_add_temporaryTagId(tempTagId);
                                    }
                                    // キャッシュ側のUseNote情報を引き継ぐ
                                    foreach (TagUseNoteData noteData in cacheData.DDC_tlist_get_TagUseNoteDataList()) {
                                        addData.DDC_tlist_add_TagUseNoteData(noteData);
                                    }

                                    // 一時IDのデータは削除(ステータスがWaitRegistの場合の一時IDをすべて別IDに置き換えた後に削除している)
                                    LocalCacheManager.RemoveTagListData(cacheTagId);
                                }

                                break;

                            case DDCCode.TagSyncStatus.Synchronized:
                                // A Synchronized tag missing from the server is removed. One still
                                // on the server takes the server's dates and text. The favorite
                                // flag follows the text: it is set when the server text is the
                                // favorite text, and cleared when only the old local text was.
                                if (svTaglistData == null) {
                                    // サーバーに存在しない場合
                                    LocalCacheManager.RemoveTagListData(cacheTagId);
                                } else {
                                    // サーバー側の更新日時をキャッシュデータと比較
                                    // 同期ステータスの変更とタグ名情報のみ
                                    cacheData.DDC_tlist_status = DDCCode.TagSyncStatus.Synchronized;
                                    cacheData.DDC_tlist_createDate = svTaglistData.DDC_tlist_createDate;
                                    cacheData.DDC_tlist_updateDate = svTaglistData.DDC_tlist_updateDate;
                                    //お気に入り属性変更
                                    if (favoriteTagText == svTaglistData.DDC_tlist_tagText) {
                                        cacheData.DDC_tlist_isFavoriteTag = true;
                                    } else if (favoriteTagText == cacheData.DDC_tlist_tagText) {
                                        cacheData.DDC_tlist_isFavoriteTag = false;
                                    }

                                    // The text is overwritten after the favorite check, so that
                                    // check can still compare against the old local text.
                                    cacheData.DDC_tlist_tagText = svTaglistData.DDC_tlist_tagText; // サーバの値で常に上書き(サーバ状態が同期中のため)
                                }
                                break;

                            case DDCCode.TagSyncStatus.WaitDelete:
                                // A pending delete finishes once the server no longer has the tag.
                                // While the server still has it, the tag stays WaitDelete.
                                if (svTaglistData == null) {
                                    // サーバーに存在しない場合、削除完了
                                    LocalCacheManager.RemoveTagListData(cacheTagId);
                                }
                                break;

                            case DDCCode.TagSyncStatus.WaitUpdate:
                                // A locally edited tag whose id is gone from the server. addResult
                                // holds server tags with the same text, and deleteResult holds
                                // local tags with that text in WaitDelete or UnderDelete.
                                if (svTaglistData == null) {
                                    //変更途中のタグがある場合
                                    //同名のタグが最新一覧にある場合は同名のタグの統合操作や新規追加不要とし
                                    //別のIDで追加されていた場合は、未同期のデータにもとづき追加操作の状態にする。
                                    IEnumerable<TagListData> addResult = svTagData.GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == cacheData.DDC_tlist_tagText);
                                    IEnumerable<TagListData> deleteResult = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == cacheData.DDC_tlist_tagText && item.DDC_tlist_tagId != cacheData.DDC_tlist_tagText && (DDCCode.TagSyncStatus.WaitDelete == item.DDC_tlist_status || DDCCode.TagSyncStatus.UnderDelete == item.DDC_tlist_status));
                                    // When no server tag has the same text, or one does but a
                                    // same-text local tag is pending deletion, the tag is given a
                                    // new temporary id and set to WaitRegist. With no temporary id
                                    // available, the entry stays unchanged. Otherwise its note
                                    // links are merged into the first same-text server tag, and
                                    // the local entry is removed.
                                    if (0 == addResult.Count() || (0 < addResult.Count() && 0 < deleteResult.Count())) {
                                        //サーバーに存在しない場合
                                        //ローカル側で削除操作を行ったタグに存在しない場合はそのままとし、
                                        //他端末により更新が行われた場合は未同期に戻す。
                                        String tempTagId = Numbering.GetTemporaryTagID();
                                        if (tempTagId != null) {
                                            // The entry is removed under its old id before the id
                                            // changes, then added back under the temporary id,
                                            // because removal from the cache goes by id.
                                            LocalCacheManager.RemoveTagListData(cacheTagId);
                                            cacheData.DDC_tlist_tagId = tempTagId;
                                            cacheData.DDC_tlist_add_temporaryTagId(tempTagId);
                                            cacheData.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;
                                            //データはキャッシュに格納
                                            LocalCacheManager.AddTagListData(cacheData);
                                        }
                                    } else {
                                        // Only the first same-text server tag receives the note
                                        // links of the removed local entry.
                                        TagListData addData = addResult.ToArray()[0];
                                        foreach (TagUseNoteData noteData in cacheData.DDC_tlist_get_TagUseNoteDataList()) {
                                            addData.DDC_tlist_add_TagUseNoteData(noteData);
                                        }
                                        //一時保存していたデータは削除する
                                        //一時IDで保存されていたデータは一覧に含まれないため、上書き処理は何もしない
                                        LocalCacheManager.RemoveTagListData(cacheTagId);
                                    }
                                } else {
                                    //同名のタグが最新一覧にある場合は変更対象、別のIDで追加されていた場合は削除対象
                                    IEnumerable<TagListData> addResult = svTagData.GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == cacheData.DDC_tlist_tagText);
                                    IEnumerable<TagListData> deleteResult = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == cacheData.DDC_tlist_tagText && item.DDC_tlist_tagId != cacheData.DDC_tlist_tagText && (DDCCode.TagSyncStatus.WaitDelete == item.DDC_tlist_status || DDCCode.TagSyncStatus.UnderDelete == item.DDC_tlist_status));
                                    // addResult is non-empty inside this branch, so the update
                                    // runs only when deleteResult is empty. The tag then returns
                                    // to Synchronized with the server's dates and text. Otherwise
                                    // it stays WaitUpdate.
                                    if (0 != addResult.Count()) {
                                        if (0 >= addResult.Count() || 0 >= deleteResult.Count()) {
                                            //編集操作でローカル操作のものが未反映の場合は無視し変更操作として登録する
                                            //サーバーとタグ名を合わせること、タグ名の重複を禁止していることで同名変更を防ぐ
                                            cacheData.DDC_tlist_status = DDCCode.TagSyncStatus.Synchronized;
                                            cacheData.DDC_tlist_createDate = svTaglistData.DDC_tlist_createDate;
                                            cacheData.DDC_tlist_updateDate = svTaglistData.DDC_tlist_updateDate;
                                            //お気に入り属性変更
                                            if (favoriteTagText == svTaglistData.DDC_tlist_tagText) {
                                                cacheData.DDC_tlist_isFavoriteTag = true;
                                            } else if (favoriteTagText == cacheData.DDC_tlist_tagText) {
                                                cacheData.DDC_tlist_isFavoriteTag = false;
                                            }

                                            cacheData.DDC_tlist_tagText = svTaglistData.DDC_tlist_tagText; // サーバの値で常に上書き(サーバ状態が同期中のため)
                                        }
                                    }
                                }
                                break;
                            }
                        } finally {
                            // 参照中解除
                            LocalCacheManager.ReleaseTagListUpdate(cacheTagId);
                        }
                    }
                }

                // ディレクトリにないキャッシュデータを格納
                foreach (String tagId in svTagData.DDC_tlist_all_get_tagIds()) {
                    // Server tags not yet cached are added as Synchronized. These can include
                    // server entries that just absorbed merged local data.
                    if (!(LocalCacheManager.ContainsTagListData(tagId))) {
                        TagListData tlistData = svTagData.DDC_tlist_get_tag(tagId);
                        tlistData.DDC_tlist_status = DDCCode.TagSyncStatus.Synchronized;
                        LocalCacheManager.AddTagListData(tlistData);
                    }
                }
            }

            // System tags are checked after reconciliation against the current cached list. An
            // existing tag with a system text is flagged and recorded in the session. A missing
            // one is created on the server.
            TagList currentTagList = LocalCacheManager.GetTagList();
            foreach (String systemTagText in DDCCode.SystemTagList) {
                //システムタグと一致するデータ（タグ名が一致しするもの）が存在する
                IEnumerable<TagListData> existItems = currentTagList.GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == systemTagText);
                if (0 < existItems.Count()) {
                    TagListData[] items = existItems.ToArray();
                    // Only the first tag with a given system text is flagged, because the loop
                    // breaks after one item.
                    foreach (TagListData tagData in items) {
                        tagData.DDC_tlist_IsSystemTag = true;
                        //システムタグに登録する
                        SessionEntity.AddSystemTag(systemTagText, tagData.DDC_tlist_tagId);
                        //同名のタグが2つ以上管理されていることは今の制限上ないためループで抜ける
                        break;
                    }
                } else {
                    //システムタグ存在しないものであり新規に作成する
                    TagListData newData = TagControl.CreateNewTagAsync(systemTagText);
                    // If a new tag cannot be created locally, the rest of the system tags are
                    // skipped too, because this break leaves the outer loop.
                    if (newData == null) {
                        break;
                    }
                    DataControlResultType result;
                    try {
                        //最新一覧に含まれるタグが更新し一覧の（他の端末で追加されたもの）が残ってしまう
                        result = TagControl.CreateTagAsync(newData, false);
                    } catch (DDCServerException svEx) {
                        throw new DDCServerException("WDCE0101", svEx);
                    } catch (Exception ex) {
                        throw new DDCControlException("WDCE0101", ex);
                    }
                    // Normal keeps the new tag. CreateNumLimitError and AlreadyRegistered remove
                    // its local entry. Any other result is returned at once, and the tag list is
                    // not saved.
                    switch (result) {
                    case DataControlResultType.Normal:
                        break;

                    case DataControlResultType.CreateNumLimitError:
                    case DataControlResultType.AlreadyRegistered:
                        //登録に失敗した場合は追加したタグを削除する
                        LocalCacheManager.RemoveTagListData(newData.DDC_tlist_tagId);
                        break;

                    default:
                        return result;
                    }
                    newData.DDC_tlist_IsSystemTag = true;
                    //システムタグに登録する
                    SessionEntity.AddSystemTag(systemTagText, newData.DDC_tlist_tagId);
                }
            }

            //初回ユーザーログイン時にお気に入りタグがなければ追加する
            if (user != null && !user.IsInitializedDefaultTag) {
                TagList tagList = currentTagList;

                IEnumerable<String> result = tagList.GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == favoriteTagText).Select(item => item.DDC_tlist_tagId);
                if (0 < result.Count()) {
                    String[] tagIds = result.ToArray();

                    //お気に入りタグに対して処理を行う
                    TagListData favoriteTagData = tagList.DDC_tlist_get_tag(tagIds[0]);
                    if (DDCCode.TagSyncStatus.WaitDelete == favoriteTagData.DDC_tlist_status) {
                        favoriteTagData.DDC_tlist_status = DDCCode.TagSyncStatus.Synchronized;
                    }
                    favoriteTagData.DDC_tlist_isFavoriteTag = true;
                } else {
                    TagListData newTag = TagControl.CreateNewTagAsync(favoriteTagText);
                    if (newTag != null) {
                        //ローカル最新データとして新規追加する
                        newTag.DDC_tlist_isFavoriteTag = true;
                        try {
                            //最新一覧に含まれるタグが更新し一覧の（他の端末で追加されたもの）が残ってしまう
                            TagControl.CreateTagAsync(newTag, false);
                        } catch (DDCServerException svEx) {
                            throw new DDCServerException("WDCE0101", svEx);
                        } catch (Exception ex) {
                            throw new DDCControlException("WDCE0101", ex);
                        }
                    }
                }
                // The flag is set even when no favorite tag could be created, so this block does
                // not run again while the saved flag holds.
                user.IsInitializedDefaultTag = true;

                //ユーザー情報の保存
                try {
                    UserSettingManager.SaveAsync(user);
                } catch {

                }
            }

            // キャッシュの保存
            LocalCacheManager.SaveTaglistAsync();

            // Reached after the tag list is saved. The AuthError and system-tag result returns
            // above leave without saving it.
            return DataControlResultType.Normal;
        }

        // ドロワーIDとバインダーIDは全ノートブック共通
        public static DataControlResultType DownloadListDetailAsync(String drawerId, String binderId, String notebookId, StorageFolder noteCacheDir) {
            // キャッシュの取得
            NotebookListData cacheData = null;
            // Fetches the thumbnail, note data, cover attachment properties and first handwriting
            // page for one notebook, reusing cached files when present. The list entry stays
            // locked for the whole method, and a false return means it is held elsewhere. Every
            // later return passes through the finally block that releases it.
            if (!LocalCacheManager.GetUpdateNoteListData(notebookId, ref cacheData)) {
                // 参照スレッド競合発生時は一覧更新をスキップ
                return DataControlResultType.UpdateThreadConflict;
            }
            try {
                //サムネイル画像はリスト用に作られている、同じ名前だとキャッシュ画像になるため上書きする
                if (cacheData.DDC_nlist_thumbnailName == null || cacheData.DDC_nlist_thumbnailName.Length == 0) {
                    //最新のサムネイル名を作成する
                    String newThumbnailName = CacheDirectoryAccesor.CreateThumbnailFileName();
                    cacheData.DDC_nlist_thumbnailName = newThumbnailName;
                    //以前のサムネイルキャッシュの情報は削除する
                    CacheDirectoryAccesor.DeleteThumnailFileAsync(noteCacheDir);
                }
                // サムネイルキャッシュの取得
                StorageFile thumbnailFile = CacheDirectoryAccesor.GetThumbnailFileAsync(noteCacheDir, cacheData);
                // A null file means no thumbnail is cached under the current name. NoneTarget is
                // accepted like Normal. If OutFile comes back null, UpdateThumbnailFileInfoAsync
                // sets the entry's thumbnail name to empty.
                if (thumbnailFile == null) {
                    // サムネイルキャッシュが無ければ情報を取得
                    RestFileResultEntity restResult = RestControle.DDC_REST_getThumbnail(drawerId, binderId, notebookId, noteCacheDir, cacheData.DDC_nlist_thumbnailName);
                    switch (restResult.Result) {
                    case RestControle.RestResultType.Normal:
                    case RestControle.RestResultType.NoneTarget:
                        break;
                    case RestControle.RestResultType.AuthError:
                        return DataControlResultType.AuthError;
                    // NoneNotebook maps to NoneNotebookCache, which the list loop turns into
                    // WaitDelete for this entry.
                    case RestControle.RestResultType.NoneNotebook:
                        return DataControlResultType.NoneNotebookCache;
                    case RestControle.RestResultType.NoneRegistServiceError:
                    case RestControle.RestResultType.NoneDrawer:
                    case RestControle.RestResultType.NoneBinder:
                    case RestControle.RestResultType.ParamError:
                    default:
                        throw new DDCControlException("WDCE0043");
                    }
                    // The thumbnail file from the request becomes the entry's thumbnail name.
                    thumbnailFile = restResult.OutFile;

                    //ノートリスト情報にサムネイル更新日時を登録する
                    UpdateThumbnailFileInfoAsync(cacheData, thumbnailFile);
                }

                // ユーザ情報の取得
                UserSettingEntity settingData = UserSettingManager.GetCurrentUser();

                // 各ディレクトリを取得
                StorageFolder userDir = CacheDirectoryAccesor.GetUserCacheDirAsync(settingData.UserId);
                // Directories are resolved again from the current user and the given drawer id.
                // This lookup does not depend on noteCacheDir.
                StorageFolder drawersDir = CacheDirectoryAccesor.GetDrawersDirAsync(userDir, drawerId);

                // ノートブック情報の取得
                NoteData detailData = null;
                // A cached note data file is deserialized first. Only a missing file or a null
                // result leads to the REST request.
                StorageFile notebookDataFile = CacheDirectoryAccesor.GetNotebookDataFileAsync(drawersDir, notebookId);
                if (notebookDataFile != null) {
                    detailData = NoteData.DeserializeAsync(notebookDataFile);
                }
                // The favorite and tag flags are computed only when note data comes from the
                // server. Note data read from the cache leaves the earlier isFavorite and isUseTag
                // values in place.
                if (detailData == null) {
                    // ノートブックデータファイル(ノートブック詳細情報)が無ければ情報を取得
                    RestJsonResultEntity restResult = RestControle.DDC_REST_getNotebookData(drawerId, binderId, notebookId);
                    switch (restResult.Result) {
                    case RestControle.RestResultType.Normal:
                        break;
                    case RestControle.RestResultType.AuthError:
                        return DataControlResultType.AuthError;
                    case RestControle.RestResultType.NoneNotebook:
                        return DataControlResultType.NoneNotebookCache;
                    case RestControle.RestResultType.NoneRegistServiceError:
                    case RestControle.RestResultType.NoneTarget:
                    case RestControle.RestResultType.NoneDrawer:
                    case RestControle.RestResultType.NoneBinder:
                    default:
                        if (restResult.Status != null) {
                            throw new DDCServerException(restResult.Status, "WDCE0044");
                        } else {
                            throw new DDCControlException("WDCE0044");
                        }
                    }
                    detailData = NoteData.ValueOf(restResult.ProcResultData);
                    // A failure to save note data is ignored, and the parsed data is still used
                    // for the rest of this call.
                    try {
                        // キャッシュへの保存
                        LocalCacheManager.SaveNotebookDataAsync(detailData);
                    } catch {
                        //キャッシュ保存異常は無視
                    }

                    // If the tag index cannot be updated because of a lock conflict,
                    // UpdateThreadConflict is returned before the favorite and tag flags are set.
                    // The detail flag stays unchanged, so the list loop retries later.
                    if (!(TagControl.UpdateTagListIndexMultiAsync(detailData))) {
                        // 参照スレッド競合発生時.この場合はタグサムネイル情報が正常に更新されないまま返却されるがキャッシュを再構築すれば良い
                        return DataControlResultType.UpdateThreadConflict;
                    }

                    //お気に入りタグのチェックを行う
                    bool isFavorite = false;
                    String favoriteTagText = DDCCode.GetFavoriteTagText();
                    // isFavorite is true only when the note carries the first tag whose text
                    // equals the favorite text. A note with no tags is never a favorite.
                    if (0 < detailData.DDC_note_tagCount) {
                        IEnumerable<String> items = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == favoriteTagText).Select(item => item.DDC_tlist_tagId);
                        if (0 < items.Count()) {
                            String[] tagIds = items.ToArray();
                            //このノートにお気に入りタグがついているかを確認
                            isFavorite = detailData.DDC_note_exist_tagId(tagIds[0]);
                        }
                    }
                    //ハッシュタグを使用可能状態であること
                    IEnumerable<String> hashItems = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => !item.DDC_tlist_IsSystemTag &&
                                                                                                                          item.DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete &&
                                                                                                                          item.DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete &&
                                                                                                                          detailData.DDC_note_exist_tagId(item.DDC_tlist_tagId) &&
                                                                                                                          item.DDC_tlist_tagText != favoriteTagText).Select(item => item.DDC_tlist_tagId);
                    // isUseTag is true when the note carries at least one tag that is not a system
                    // tag, not pending or under deletion, and not the favorite tag.
                    bool isUseTag = !(0 == hashItems.Count());
                    cacheData.DDC_nlist_isFavorite = isFavorite;
                    cacheData.DDC_nlist_isUseTag = isUseTag;
                }

                NotePageData coverPage = null;
                AttachmentPropertyData coverAttachment = null;
                // Pages are scanned in order for the first page with handwriting contents and the
                // first page with attachments. These may be different pages, and the scan stops
                // once both are found.
                foreach (NotePageData pageData in detailData.DDC_note_get_all_pages()) {
                    // ノート種別、サムネイル作成のために、先頭ページから手書きページと添付ファイルを探す
                    if (coverPage == null && pageData.DDC_page_writingContentsId != null && 0 < pageData.DDC_page_writingContentsId.Length) {
                        coverPage = pageData;
                    }
                    if (coverAttachment == null && 0 < pageData.DDC_page_attachmentCount) {
                        // Only the first attachment on that page becomes the cover attachment.
                        coverAttachment = new List<AttachmentPropertyData>(pageData.DDC_page_get_all_attachs())[0];
                    }
                    if (coverPage != null && coverAttachment != null) {
                        break;
                    }
                }
                // 添付情報の取得
                if (coverAttachment != null) {
                    // The empty catch also swallows the exceptions thrown inside this switch, so
                    // only AuthError leaves the method. Any other failure keeps the entry's
                    // previous MIME type, shot date and file size.
                    try {
                        RestJsonResultEntity attachResult = RestControle.DDC_REST_getAttachmentProperty(drawerId, binderId, notebookId, coverAttachment.DDC_attach_contentsId);
                        switch (attachResult.Result) {
                        case RestControle.RestResultType.Normal:
                            // On success, the payload fills the cover attachment. Its size, its
                            // MIME type derived from the file name, and its EXIF photo date are
                            // copied onto the list entry.
                            coverAttachment.SetAttribute(attachResult.ProcResultData);
                            UpdateAttachFileSize(cacheData, coverAttachment);
                            cacheData.DDC_nlist_mimeType = DDCCode.FileName2MimeType(coverAttachment.DDC_attach_fileName);
                            cacheData.DDC_nlist_shoteDate = coverAttachment.DDC_attach_exifPhotoDate;
                            break;
                        case RestControle.RestResultType.NoneAttachment:
                            break;
                        case RestControle.RestResultType.AuthError:
                            return DataControlResultType.AuthError;
                        case RestControle.RestResultType.ParamError:
                        default:
                            if (attachResult.Status != null) {
                                throw new DDCServerException(attachResult.Status, "WDCE0106");
                            } else {
                                throw new DDCControlException("WDCE0106");
                            }
                        }
                    } catch {
                        //取得に失敗した場合は今まで通りの情報で運用する
                    }
                } else {
                    // Without any attachment, the shot date is cleared and the MIME type is set to
                    // Unknown. The attachment file size is not changed here.
                    cacheData.DDC_nlist_shoteDate = "";
                    cacheData.DDC_nlist_mimeType = MimeType.Unknown;
                }

                // サムネイル作成.前に探した手書きページのキャッシュが存在するかチェックし、無ければ取得する
                if (coverPage == null || CacheDirectoryAccesor.GetWritingPageFileAsync(noteCacheDir, coverPage) != null) {
                    if (coverPage != null) {
                        WritingPage writingPage = LocalCacheManager.LoadWritingPageAsync(detailData, coverPage);
                        UpdateMemoSummary(cacheData, writingPage);
                        UpdateNoteKindAsync(cacheData, writingPage, coverAttachment);
                    }
                    // This early return is still inside the try, so the finally block releases the
                    // entry.
                    cacheData.DDC_nlist_isCompleteDownloadDetail = true;
                    cacheData.NotifyViewDataChange();
                    return DataControlResultType.Normal;
                }
                // On Normal, the downloaded page sets the summary and kind. On NoneTarget, an
                // empty WritingPage is cached for the page, but the summary and kind are not
                // updated. AuthError is returned, and any other result throws.
                RestFileResultEntity writingResult = RestControle.DDC_REST_getWritingPage(drawerId, binderId, notebookId, coverPage.DDC_page_writingContentsId, noteCacheDir, coverPage.DDC_page_writingFileName);
                switch (writingResult.Result) {
                case RestControle.RestResultType.Normal:
                    WritingPage writingData = WritingPage.LoadAsync(writingResult.OutFile);
                    UpdateMemoSummary(cacheData, writingData);
                    UpdateNoteKindAsync(cacheData, writingData, coverAttachment);
                    break;
                case RestControle.RestResultType.AuthError:
                    return DataControlResultType.AuthError;
                case RestControle.RestResultType.NoneTarget:
                    try {
                        LocalCacheManager.SaveWritingPageAsync(detailData, coverPage, new WritingPage());
                    } catch {
                        //キャッシュ保存異常は無視
                    }
                    break;
                default:
                    throw new DDCControlException("WDCE0046");
                }
                // isCompleteDownloadDetail becomes true only here or on the cached-page return.
                // Any early return or exception leaves its previous value, so a false value makes
                // the list loop retry the notebook.
                cacheData.DDC_nlist_isCompleteDownloadDetail = true;
                cacheData.NotifyViewDataChange();
            } finally {
                // 参照中解除
                LocalCacheManager.ReleaseNotebookListUpdate(notebookId);
            }
            return DataControlResultType.Normal;
        }


        // 画面用の表示情報を操作内容から更新
        public static void UpdateNotebookListViewInfoAsync(NotebookListData listData, NoteData noteData, WritingPage writingPageData, AttachmentPropertyData attachmentData) {
            // ユーザ情報の取得
            UserSettingEntity settingData = UserSettingManager.GetCurrentUser();
            // Updates an entry's display fields from note data the caller already holds. noteData
            // and writingPageData must be non-null, and attachmentData may be null. With no user,
            // or a note folder that cannot be resolved, it returns with nothing changed.
            if (settingData == null) {
                return;
            }

            // 現在のドロワーID、バインダーIDを取得
            String drawerId = LocalCacheManager.DrawerId;
            String binderId = LocalCacheManager.BinderId;

            StorageFolder noteMemoCacheDir = null;

            // ディレクトリの取得
            try {
                // 各ディレクトリを取得
                StorageFolder userDir = CacheDirectoryAccesor.GetUserCacheDirAsync(settingData.UserId);
                StorageFolder drawersDir = CacheDirectoryAccesor.GetDrawersDirAsync(userDir, drawerId);
                noteMemoCacheDir = CacheDirectoryAccesor.GetNoteDirAsync(drawersDir, listData.DDC_nlist_notebookId);
            } catch{
                return;
            }

            // サムネイルキャッシュの取得
            StorageFile thumbnailFile = null;
            try {
                // A failed thumbnail lookup leaves thumbnailFile null, and the entry's thumbnail
                // name is then cleared below.
                thumbnailFile = CacheDirectoryAccesor.GetThumbnailFileAsync(noteMemoCacheDir, listData);
            } catch {
                //キャッシュ読込できないが一覧には表示しない
            }

            // ノートブック名
            listData.DDC_nlist_notebookTitle = noteData.DDC_note_notebookTitle;
            // サムネイル情報更新設定
            UpdateThumbnailFileInfoAsync(listData, thumbnailFile);
            // メモ概略
            UpdateMemoSummary(listData, writingPageData);
            // ノートカバー種別
            UpdateNoteKindAsync(listData, writingPageData, attachmentData);
            // ファイルサイズ
            UpdateAttachFileSize(listData, attachmentData);
        }

        // リストデータのサムネイル情報を更新
        public static void UpdateThumbnailFileInfoAsync(NotebookListData listData, StorageFile thumbnailFile) {
            // NO IMAGEとして結果0KB
            if (thumbnailFile == null)
            {
                // An empty name is the entry's marker for having no thumbnail. Otherwise the
                // file's Name is stored.
                listData.DDC_nlist_thumbnailName = "";
            }
            else
            {
                listData.DDC_nlist_thumbnailName = thumbnailFile.Name;
            }
        }

        // リストデータのファイルサイズを更新
        private static void UpdateAttachFileSize(NotebookListData listData, AttachmentPropertyData attachmentData) {
            // A null attachment, or a size of zero or less, stores 0. A positive size is stored as
            // given, with no kilobyte rounding.
            long fileSize = 0L;
            if (attachmentData != null) {
                if (0L < attachmentData.DDC_attach_fileSize) {
                    fileSize = attachmentData.DDC_attach_fileSize;
                }
            }
            listData.DDC_nlist_attachFileSize = fileSize;
        }

        // リストデータのファイルサイズを更新
        public static void UpdateAttachFileSize(NotebookListData listData, StorageFile attachFile) {
            // A null file stores size 0 without opening anything.
            if (attachFile == null) {
                listData.DDC_nlist_attachFileSize = 0L;
                return;
            }
            try{
            // The using block disposes the stream even if reading its size throws, and the outer
            // catch then stores 0.
            using (IRandomAccessStream attachInfo = attachFile.OpenReadAsync()) {

                //ファイルサイズをKB単位で保持しなければいけない。1KBは1024Bであり、1KB未満は1KBあります。
                //UIでの表示はKB単位である
                long size = 0;
                // A size larger than long.MaxValue is clamped before the cast, so the stored value
                // is never negative.
                if(attachInfo.Size  > long.MaxValue){
                    size = long.MaxValue;
                }else{
                    size = (long)attachInfo.Size;
                }
                // Bytes are rounded up to whole kilobytes: 1500 bytes gives 1.46 and becomes 2,
                // 1024 gives exactly 1, 1025 becomes 2, and an empty file stays 0.
                listData.DDC_nlist_attachFileSize = (long)Math.Ceiling(size / 1024.0);
            }
            }catch{
                // Any failure opening or reading the file stores 0.
                listData.DDC_nlist_attachFileSize = 0L;
            }
        }

        // リストデータのメモ概略を更新
        public static void UpdateMemoSummary(NotebookListData listData, WritingPage writingPageData) {
            // メモ概略取得
            String textInfo = writingPageData.TextInfo;
            // TextInfo must be non-null, since Trim is called on it. The summary is the trimmed
            // text cut to its first 200 characters: a 250-character text keeps characters 0 to
            // 199, and shorter text is kept whole.
            textInfo = textInfo.Trim();
            if (200 < textInfo.Length) {
                textInfo = textInfo.Substring(0, 200);
            }
            listData.DDC_nlist_memoSummary = textInfo;
        }

        // リストデータのノート種別を更新
        public static void UpdateNoteKindAsync(NotebookListData listData, WritingPage writingPageData, AttachmentPropertyData attachmentData) {
            // Kind precedence: any URL makes the note Webclip; otherwise no attachment makes it
            // Memo. Otherwise the attachment MIME type decides: JPEG, PNG, BMP, GIF and TIFF give
            // Photo, and JPEG2K or any other type gives File. writingPageData must be non-null.
            if (writingPageData.IsExistUrl()) {
                // ノートカバー無し(常にNoteData情報は取得済みなのでdataは存在する)
                listData.DDC_nlist_notebookKind = DDCCode.NotebookKind.Webclip;
            } else if (attachmentData == null) {
                // URLが無いフラグを立てたいが、常にダミーだとしてもwctファイル自体は存在するので判定不可、写真がない場合はメモで良いだろう
                listData.DDC_nlist_notebookKind = DDCCode.NotebookKind.Memo;
            } else {
                // ノートカバー情報有りフラグ
                switch (attachmentData.DDC_attach_mimeType) {
                case DDCCode.MimeType.JPEG:
                case DDCCode.MimeType.PNG:
                case DDCCode.MimeType.BMP:
                case DDCCode.MimeType.GIF:
                case DDCCode.MimeType.TIFF:
                    listData.DDC_nlist_notebookKind = DDCCode.NotebookKind.Photo;
                    break;
                case DDCCode.MimeType.JPEG2K:
                default:
                    listData.DDC_nlist_notebookKind = DDCCode.NotebookKind.File;
                    break;
                }
            }
        }
    }
}
