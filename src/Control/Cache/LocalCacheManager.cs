/*
 * Keeps a per-user local cache of drawer, binder, notebook, tag and servicer lists, note data and
 * handwritten pages as files under the current user's cache folders. Loading or saving a drawer or
 * binder list sets the shared DrawerId or BinderId to its first entry, and later loads of binder,
 * notebook, note and page data build their paths from those values. Tag and notebook lists stay in
 * memory under one monitor lock each, with a file lock around their file access and a per-id
 * thread table for update claims. InitCacheAsync merges local files with server results at
 * start-up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache
{
    /// <summary>
    /// ローカルキャッシュ管理クラス
    /// </summary>
    public static class LocalCacheManager
    {
        #region プロパティ

        /// <summary>
        /// ドロワーID
        /// </summary>
        private static string _DrawerId = "0";

        /// <summary>
        /// ドロワーID更新用ロックオブジェクト
        /// </summary>
        private static readonly object _DrawerIdLock = new object();

        /// <summary>
        /// ドロワーID
        /// </summary>
        public static string DrawerId
        {
            // Starts as "0" and is replaced only by the drawer list load and save below, which
            // take the first drawer's id. An empty drawer list leaves the previous value in place.
            get
            {
                lock (_DrawerIdLock)
                {
                    return _DrawerId;
                }
            }
            set
            {
                lock (_DrawerIdLock)
                {
                    _DrawerId = value;
                }
            }
        }

        /// <summary>
        /// バインダーID
        /// </summary>
        private static string _BinderId = "0";

        /// <summary>
        /// バインダーID更新用ロックオブジェクト
        /// </summary>
        private static readonly object _BinderIdLock = new object();

        /// <summary>
        /// バインダーID
        /// </summary>
        public static string BinderId
        {
            // Starts as "0" and is set only when a binder list with at least one binder is loaded
            // or saved. LoadNotebookListAsync uses it as the key for the notebook-list file.
            get
            {
                lock (_BinderIdLock)
                {
                    return _BinderId;
                }
            }
            set
            {
                lock (_BinderIdLock)
                {
                    _BinderId = value;
                }
            }
        }

        #region ノートブック一覧キャッシュ

        /// <summary>
        /// ノートブック一覧
        /// </summary>
        private static NotebookList _CacheNotebookList = null;

        /// <summary>
        /// 削除を行っているノートブック一覧
        /// </summary>
        private static Dictionary<string, uint> _EditingNotebookIdList = new Dictionary<string, uint>();

        /// <summary>
        /// ノートブック一覧更新用ロックオブジェクト
        /// </summary>
        private static readonly object _NotebookListLock = new object();

        /// <summary>
        /// ノートブック一覧ファイルアクセス制御オブジェクト
        /// </summary>
        private static readonly AsyncLock _NotebookListFileLock = new AsyncLock();

        #endregion


        #region タグ一覧キャッシュ

        /// <summary>
        /// タグ一覧
        /// </summary>
        private static TagList _CacheTagList = null;

        /// <summary>
        /// 削除を行っているタグ一覧
        /// </summary>
        private static Dictionary<string, uint> _EditingTagIdList = new Dictionary<string, uint>();

        /// <summary>
        /// タグ一覧更新用ロックオブジェクト
        /// </summary>
        private static readonly object _TagListLock = new object();

        /// <summary>
        /// タグ一覧ファイルアクセス制御オブジェクト
        /// </summary>
        private static readonly AsyncLock _TagListFileLock = new AsyncLock();

        #endregion

        #region 担当者一覧キャッシュ

        /// <summary>
        /// 担当者一覧
        /// </summary>
        private static ServicerList _ServicerListCache = null;

        /// <summary>
        /// 担当者一覧ファイルアクセス制御オブジェクト
        /// </summary>
        private static readonly AsyncLock _ServicerListFileLock = new AsyncLock();

        /// <summary>
        /// 担当者一覧のキャッシュ
        /// </summary>
        public static ServicerList ServicerListCache
        {
            // Filled only by InitCacheAsync, either from the server or from the local file when
            // the server call fails. It is read without a lock and is null until that step has
            // run.
            get
            {
                return _ServicerListCache;
            }
        }

        #endregion

        #endregion

        #region メソッド

        /// <summary>
        /// 編集中の情報を破棄
        /// </summary>
        public static void ResetEditingState()
        {
            // Each claim table is replaced with a new empty one under its own lock, so every
            // outstanding claim from GetUpdateTagListData or GetUpdateNoteListData is dropped. A
            // later release call then finds nothing in the new table and does nothing.
            lock (_NotebookListLock)
            {
                _EditingNotebookIdList = new Dictionary<string, uint>();
            }
            lock (_TagListLock)
            {
                _EditingTagIdList = new Dictionary<string, uint>();
            }
        }

        /// <summary>
        /// ドロワー一覧をロード
        /// </summary>
        /// <returns></returns>
        public static DrawerList LoadDrawerListAsync()
        {
            // Without a current user there is no cache folder to read, so null is returned in the
            // same way as for a missing file.
            UserSettingEntity entity = UserSettingManager.GetCurrentUser();
            if (entity == null)
            {
                return null;
            }

            DrawerList result = null;
            try
            {
                // Both lookups pass false and are paired with the null check below, so a missing
                // drawers file means there is no local list rather than an error.
                StorageFolder cacheDir = CacheDirectoryAccesor.GetUserCacheDirAsync(entity.UserId, false);
                StorageFile file = CacheDirectoryAccesor.GetDrawersFileAsync(cacheDir, false);
                if (file == null)
                {
                    return null;
                }
                // Runs synchronously and returns the deserialized list as it is. DrawerId is
                // updated only after a successful read.
                result = DrawerList.DeserializeAsync(file);
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory gets its own code with no inner exception. Every other failure is
                // wrapped with this method's code, and the original exception is kept as the inner
                // exception.
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0029", exception);
            }

            if (result != null)
            {
                // The first drawer in collection order becomes DrawerId, which later binder,
                // notebook, note and page lookups use as their folder key. With zero drawers,
                // DrawerId keeps its old value.
                ICollection<DrawerListData> drawerList = result.DDC_dlist_get_all_drawers();
                if (0 < drawerList.Count)
                {
                    DrawerId = drawerList.ToArray()[0].DDC_dlist_drawerId;
                }
            }

            return result;
        }

        /// <summary>
        /// ドロワー一覧を保存
        /// </summary>
        /// <param name="drawerList"></param>
        public static void SaveDrawerListAsync(DrawerList drawerList)
        {
            // With no current user, nothing is written and DrawerId is left unchanged.
            UserSettingEntity entity = UserSettingManager.GetCurrentUser();
            if (entity == null)
            {
                return;
            }

            try
            {
                StorageFolder cacheDir = CacheDirectoryAccesor.GetUserCacheDirAsync(entity.UserId, false);
                // Here the file lookup passes true, unlike the load path, because the file is
                // about to be written.
                StorageFile file = CacheDirectoryAccesor.GetDrawersFileAsync(cacheDir, true);
                DrawerList.SerializeAsync(file, drawerList);
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0030", exception);
            }

            // DrawerId follows the saved list only after the write has succeeded. A failed write
            // throws above, so this step is skipped.
            ICollection<DrawerListData> drawerList2 = drawerList.DDC_dlist_get_all_drawers();
            if (0 < drawerList2.Count)
            {
                DrawerId = drawerList2.ToArray()[0].DDC_dlist_drawerId;
            }
        }
        
        /// <summary>
        /// タグ一覧のキャッシュを初期化
        /// </summary>
        /// <param name="list">タグ一覧</param>
        public static void InitTagListCache(TagList list)
        {
            // Replaces the whole in-memory tag list, null included, without touching the tag file
            // or the claim table.
            lock (_TagListLock)
            {
                _CacheTagList = list;
            }
        }

        /// <summary>
        /// タグ一覧のキャッシュが存在するかどうか
        /// </summary>
        /// <returns></returns>
        public static bool IsExistTagListCache()
        {
            lock (_TagListLock)
            {
                // Reports only whether a list object is present, so an empty list still counts as
                // existing.
                return (null != _CacheTagList);
            }
        }
        
        /// <summary>
        /// タグ更新情報を取得
        /// </summary>
        /// <param name="tagId">タグID</param>
        /// <param name="listData">タグ情報</param>
        /// <returns>更新情報取得結果（true:取得成功、false:取得走行中、ReleaseTagUpdateを呼び出す必要がない）</returns>
        public static bool GetUpdateTagListData(string tagId, ref TagListData listData)
        {
            lock (_TagListLock)
            {
                // The caller's thread id is the owner key. If another thread has claimed the tag,
                // the call returns false and leaves listData unchanged, while the owning thread
                // may call again and gets true.
                uint threadId = Utility.GetCurrentThreadId();

                if (_EditingTagIdList.ContainsKey(tagId))
                {
                    if (threadId != _EditingTagIdList[tagId])
                    {
                        return false;
                    }
                }

                // From here the result is always true. listData is null when there is no cache or
                // no such id, and in that case no claim is recorded.
                listData = null;
                if (_CacheTagList != null)
                {
                    Dictionary<string, TagListData> tagList = _CacheTagList.GetInternalTagData();
                    if (tagList != null && tagList.ContainsKey(tagId))
                    {
                        listData = tagList[tagId];
                        // Claims are not counted: a second get by the owner adds nothing, and one
                        // ReleaseTagListUpdate call frees the tag. For example, if thread 7 gets
                        // tag A twice and releases it once, thread 9 can then claim A.
                        if (false == _EditingTagIdList.ContainsKey(tagId))
                        {
                            _EditingTagIdList.Add(tagId, threadId);
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// タグ情報を取得
        /// </summary>
        /// <param name="tagId">タグID</param>
        /// <returns>タグ一覧情報</returns>
        public static TagListData GetTagListData(string tagId)
        {
            // This lookup is read-only and takes no claim, so it ignores whether another thread is
            // updating the tag.
            lock (_TagListLock)
            {
                if (_CacheTagList == null)
                {
                    return null;
                }
                Dictionary<string, TagListData> tagList = _CacheTagList.GetInternalTagData();
                if (tagList == null)
                {
                    return null;
                }

                // 指定タグIDタグの取得
                if (tagList.ContainsKey(tagId))
                {
                    return tagList[tagId];
                }

                // 指定タグIDが仮IDだった場合、対象テイタグが存在するか
                IEnumerable<TagListData> listData = tagList.Values.Where(item => item.DDC_tlist_temporaryTagId.Contains(tagId));
                if (0 == listData.Count())
                {
                    return null;
                }
                return listData.ToArray()[0];
            }
        }

        /// <summary>
        /// タグ一覧を取得
        /// </summary>
        /// <returns>タグ一覧</returns>
        public static TagList GetTagList()
        {
            // Returns the cached object itself, so the lock covers only fetching the reference.
            // Any later reads or changes by the caller happen outside _TagListLock.
            lock (_TagListLock)
            {
                if (_CacheTagList == null)
                {
                    return null;
                }

                return _CacheTagList;
            }
        }
        

        /// <summary>
        /// タグ更新情報の解放
        /// </summary>
        /// <param name="tagId">タグID</param>
        public static void ReleaseTagListUpdate(string tagId)
        {
            lock (_TagListLock)
            {
                // Removing an id that holds no claim does nothing, so this is harmless after a get
                // that returned true without finding the tag. It does not check which thread owns
                // the claim.
                _EditingTagIdList.Remove(tagId);
            }
        }

        /// <summary>
        /// タグ情報を追加
        /// </summary>
        /// <param name="listData">タグ情報</param>
        public static void AddTagListData(TagListData listData)
        {
            lock (_TagListLock)
            {
                // With no cache loaded, the data is dropped silently. Otherwise the entry is keyed
                // by DDC_tlist_tagId: an existing id is overwritten and a new one is added.
                if (_CacheTagList == null)
                {
                    return;
                }
                Dictionary<string, TagListData> tagList = _CacheTagList.GetInternalTagData();

                string tagId = listData.DDC_tlist_tagId;
                if (tagList.ContainsKey(tagId))
                {
                    tagList[tagId] = listData;
                }
                else
                {
                    tagList.Add(tagId, listData);
                }
            }
        }

        /// <summary>
        /// タグ一覧にタグが含まれるかどうか
        /// </summary>
        /// <param name="tagId"></param>
        /// <returns></returns>
        public static bool ContainsTagListData(string tagId)
        {
            lock (_TagListLock)
            {
                // Returns false when no list is loaded; otherwise it uses an exact key match,
                // without the temporary-id fallback of GetTagListData.
                if (_CacheTagList == null)
                {
                    return false;
                }
                Dictionary<string, TagListData> tagList = _CacheTagList.GetInternalTagData();
                return tagList.Keys.Contains(tagId);
            }
        }

        /// <summary>
        /// タグ情報を削除
        /// </summary>
        /// <param name="tagId">タグID</param>
        public static void RemoveTagListData(string tagId)
        {
            lock (_TagListLock)
            {
                // Does nothing without a cache, and removing an absent id also does nothing. Any
                // claim on the id stays in the claim table until it is released.
                if (_CacheTagList == null)
                {
                    return;
                }
                Dictionary<string, TagListData> tagList = _CacheTagList.GetInternalTagData();
                tagList.Remove(tagId);
            }
        }
        
        /// <summary>
        /// タグ一覧画面に表示しているタグIDのリストを取得
        /// </summary>
        /// <returns>タグIDリスト</returns>
        public static ICollection<string> GetTagIdList()
        {
            lock (_TagListLock)
            {
                // Returning an empty list instead of null lets InitCacheAsync loop over the ids
                // without a null check.
                if (_CacheTagList == null)
                {
                    return new List<string>(0);
                }
                return _CacheTagList.DDC_tlist_all_get_tagIds();
            }
        }

        /// <summary>
        /// Reads the tag file under the file lock and then assigns the result under _TagListLock
        /// after the file lock is released, so readers of the cache wait only for the assignment. A
        /// missing file or no current user leaves the cached list as it was.
        /// </summary>
        public static void LoadTaglistAsync()
        {
            //タグ一覧をローカルから取得
            UserSettingEntity settingEntity = UserSettingManager.GetCurrentUser();
            if (settingEntity == null)
            {
                return;
            }

            try
            {
                //タグ一覧をファイルから取得する
                StorageFolder cacheDir = CacheDirectoryAccesor.GetUserCacheDirAsync(settingEntity.UserId, false);
                TagList list;
                // The Releaser from LockAsync is disposed at the end of this using block, and the
                // block also covers the early return for a missing file.
                using (Common.Releaser asyncLock = _TagListFileLock.LockAsync())
                {
                    StorageFile file = CacheDirectoryAccesor.GetTaglistFileAsync(cacheDir, false);
                    if (file == null)
                    {
                        return;
                    }
                    //タグ一覧ファイルから取得したcontentの解凍
                    list = TagList.DeserializeAsync(file);
                }

                lock (_TagListLock)
                {
                    _CacheTagList = list;
                }
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0060", exception);
            }
        }

        /// <summary>
        /// Writes the in-memory tag list back to the user's tag file. Nothing is written when there
        /// is no current user or no list is loaded.
        /// </summary>
        public static void SaveTaglistAsync()
        {
            UserSettingEntity settingEntity = UserSettingManager.GetCurrentUser();
            if (settingEntity == null)
            {
                return;
            }

            try
            {
                if (_CacheTagList == null)
                {
                    return;
                }

                StorageFolder cacheDir = CacheDirectoryAccesor.GetUserCacheDirAsync(settingEntity.UserId, false);
                //タグ一覧ファイル取得 無かったら作成
                StorageFile file;
                // _TagListLock is taken inside the file lock and held for the whole serialization,
                // so the other tag methods of this class wait until the write is done. No method
                // here takes the two locks in the reverse order.
                using (Common.Releaser asyncLock = _TagListFileLock.LockAsync())
                {
                    file = CacheDirectoryAccesor.GetTaglistFileAsync(cacheDir, true);
                    lock (_TagListLock)
                    {
                        //ファイルにタグ一覧情報を保存する
                        TagList.SerializeAsync(file, _CacheTagList);
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0061", exception);
            }
        }

        /// <summary>
        /// 担当者一覧の情報をローカルから取得
        /// </summary>
        /// <returns></returns>
        public static ServicerList LoadServicerListAsync()
        {
            // Returns null both when there is no current user and when there is no servicer file.
            // InitCacheAsync treats null as having no local copy to fall back on.
            UserSettingEntity settingEntity = UserSettingManager.GetCurrentUser();
            if (settingEntity == null)
            {
                return null;
            }

            ServicerList result;
            try
            {
                StorageFolder cacheDir = CacheDirectoryAccesor.GetUserCacheDirAsync(settingEntity.UserId, false);
                // Servicer file access goes through its own file lock, which is shared with
                // SaveServicerListAsync. Drawer and binder files are read and written without such
                // a lock.
                using (Common.Releaser asyncLock = _ServicerListFileLock.LockAsync())
                {
                    StorageFile file = CacheDirectoryAccesor.GetServicerListFileAsync(cacheDir, false);
                    if (file == null)
                    {
                        return null;
                    }
                    result = ServicerList.DeserializeAsync(file);
                }
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0097", exception);
            }
            return result;
        }

        /// <summary>
        /// 担当者一覧の情報をローカルに保存
        /// </summary>
        /// <param name="servicerList"></param>
        public static void SaveServicerListAsync(ServicerList servicerList)
        {
            UserSettingEntity settingEntity = UserSettingManager.GetCurrentUser();
            if (settingEntity == null)
            {
                return;
            }

            try
            {
                // A null list writes nothing and leaves any existing servicer file in place.
                if (servicerList == null)
                {
                    return;
                }

                StorageFolder cacheDir = CacheDirectoryAccesor.GetUserCacheDirAsync(settingEntity.UserId, false);
                using (Common.Releaser asyncLock = _ServicerListFileLock.LockAsync())
                {
                    // The lookup passes true because the file is about to be written, and it runs
                    // under the same file lock as the load.
                    StorageFile file = CacheDirectoryAccesor.GetServicerListFileAsync(cacheDir, true);
                    ServicerList.SerializeAsync(file, servicerList);
                }
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0098", exception);
            }
        }

        /// <summary>
        /// Reads the binder list stored for the current DrawerId, so it must run after the drawer
        /// list has set that id. When the result is non-empty, BinderId becomes the first binder's
        /// id.
        /// </summary>
        public static BinderList LoadBinderListAsync()
        {
            UserSettingEntity settingEntity = UserSettingManager.GetCurrentUser();
            if (settingEntity == null)
            {
                return null;
            }

            BinderList result = null;
            try
            {
                // Both the folder and the file name are keyed by DrawerId, and binder files are
                // accessed without a file lock.
                StorageFolder drawersDir = CacheDirectoryAccesor.GetDrawersDirAsync(settingEntity.UserId, DrawerId);
                StorageFile file = CacheDirectoryAccesor.GetBindersFileAsync(drawersDir, DrawerId, false);
                if (file == null)
                {
                    return null;
                }
                result = BinderList.DeserializeAsync(file);
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0031", exception);
            }

            if (result != null)
            {
                ICollection<BinderListData> binderList = result.DDC_note_get_all_binders();
                if (0 < binderList.Count)
                {
                    // LoadNotebookListAsync uses BinderId to pick the notebook-list file, so this
                    // step ties the notebook list to the first binder.
                    BinderId = binderList.ToArray()[0].DDC_blist_binderId;
                }
            }

            return result;
        }

        /// <summary>
        /// バインダー一覧を保存
        /// </summary>
        /// <param name="binderList"></param>
        public static void SaveBinderListAsync(BinderList binderList)
        {
            // The folder is chosen by the list's own DDC_blist_drawerId, while the file lookup is
            // given the current DrawerId.
            UserSettingEntity entity = UserSettingManager.GetCurrentUser();
            if (entity == null)
            {
                return;
            }

            try
            {
                StorageFolder cacheDir = CacheDirectoryAccesor.GetDrawersDirAsync(entity.UserId, binderList.DDC_blist_drawerId);
                StorageFile file = CacheDirectoryAccesor.GetBindersFileAsync(cacheDir, DrawerId, true);
                BinderList.SerializeAsync(file, binderList);
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0032", exception);
            }

            // As with drawers, BinderId is updated only after a successful write, and an empty
            // list leaves it unchanged.
            ICollection<BinderListData> binderList2 = binderList.DDC_note_get_all_binders();
            if (0 < binderList2.Count)
            {
                BinderId = binderList2.ToArray()[0].DDC_blist_binderId;
            }
        }

        /// <summary>
        /// ノートブック一覧のキャッシュを初期化
        /// </summary>
        /// <param name="list">ノートブック一覧</param>
        public static void InitNotebookListCache(NotebookList list)
        {
            // Swaps in the whole notebook list without touching its file or the notebook claim
            // table.
            lock (_NotebookListLock)
            {
                _CacheNotebookList = list;
            }
        }

        /// <summary>
        /// ノートブック一覧のキャッシュが存在するかどうか
        /// </summary>
        /// <returns></returns>
        public static bool IsExistNotebookListCache()
        {
            lock (_NotebookListLock)
            {
                // Checks presence only, so an empty list counts as existing.
                return (null != _CacheNotebookList);
            }
        }
        
        /// <summary>
        /// ノートブック更新情報を取得
        /// </summary>
        /// <param name="notebookId">ノートブックID</param>
        /// <param name="listData">ノートブック情報</param>
        /// <returns>更新情報取得結果（true:取得成功、false:取得走行中、ReleaseNoteUpdateを呼び出す必要がない）</returns>
        public static bool GetUpdateNoteListData(string notebookId, ref NotebookListData listData)
        {
            lock (_NotebookListLock)
            {
                // Uses the same claim rules as GetUpdateTagListData, on the notebook table under
                // _NotebookListLock. It returns false when another thread owns the id. Otherwise
                // it returns true, with listData null and no claim recorded when the id is absent.
                uint threadId = Utility.GetCurrentThreadId();

                if (_EditingNotebookIdList.ContainsKey(notebookId))
                {
                    if (threadId != _EditingNotebookIdList[notebookId])
                    {
                        return false;
                    }
                }

                listData = null;
                Dictionary<string, NotebookListData> noteList = null;
                if (_CacheNotebookList != null)
                {
                    noteList = _CacheNotebookList.GetInternalNotebookData();
                }
                if (noteList != null && noteList.ContainsKey(notebookId))
                {
                    listData = noteList[notebookId];
                    if (false == _EditingNotebookIdList.ContainsKey(notebookId))
                    {
                        _EditingNotebookIdList.Add(notebookId, threadId);
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// ノートブック情報を取得
        /// </summary>
        /// <param name="notebookId">ノートブックID</param>
        /// <returns>ノートブック一覧情報</returns>
        public static NotebookListData GetNoteListData(string notebookId)
        {
            // Exact-key lookup only: unlike the tag lookup there is no temporary-id fallback, and
            // no claim is taken.
            lock (_NotebookListLock)
            {
                if (_CacheNotebookList == null)
                {
                    return null;
                }
                Dictionary<string, NotebookListData> noteList = _CacheNotebookList.GetInternalNotebookData();
                if (noteList == null)
                {
                    return null;
                }
                if (!noteList.ContainsKey(notebookId))
                {
                    return null;
                }
                return noteList[notebookId];
            }
        }

        /// <summary>
        /// ノートブック一覧を取得
        /// </summary>
        /// <returns>ノートブック一覧</returns>
        public static NotebookList GetNotebookList()
        {
            lock (_NotebookListLock)
            {
                // Returns the live cached object, and only the fetch of the reference is under the
                // lock.
                if (_CacheNotebookList == null)
                {
                    return null;
                }

                return _CacheNotebookList;
            }
        }

        /// <summary>
        /// ノートブック更新情報の解放
        /// </summary>
        /// <param name="notebookId">ノートブックID</param>
        public static void ReleaseNotebookListUpdate(string notebookId)
        {
            lock (_NotebookListLock)
            {
                // Removes the claim whichever thread owns it; an absent id is ignored.
                _EditingNotebookIdList.Remove(notebookId);
            }
        }

        /// <summary>
        /// ノートブック情報を追加
        /// </summary>
        /// <param name="listData">ノートブック情報</param>
        public static void AddNotebookListData(NotebookListData listData)
        {
            lock (_NotebookListLock)
            {
                // Adds or replaces the entry by DDC_nlist_notebookId in the dictionary from
                // GetInternalNotebookData, overwriting any existing entry with the same id.
                Dictionary<string, NotebookListData> noteList = _CacheNotebookList.GetInternalNotebookData();
                string notebookId = listData.DDC_nlist_notebookId;
                if (noteList.ContainsKey(notebookId))
                {
                    noteList[notebookId] = listData;
                }
                else
                {
                    noteList.Add(notebookId, listData);
                }
            }
        }

        /// <summary>
        /// ノートブック一覧にノートブックが含まれるかどうか
        /// </summary>
        /// <param name="notebookId"></param>
        /// <returns></returns>
        public static bool ContainsNotebookListData(string notebookId)
        {
            lock (_NotebookListLock)
            {
                // Exact key match; returns false when no list is loaded.
                if (_CacheNotebookList == null)
                {
                    return false;
                }
                Dictionary<string, NotebookListData> noteList = _CacheNotebookList.GetInternalNotebookData();
                return noteList.Keys.Contains(notebookId);
            }
        }

        /// <summary>
        /// ノートブック情報を削除
        /// </summary>
        /// <param name="notebookId">ノートブックID</param>
        public static void RemoveNotebookListData(string notebookId)
        {
            lock (_NotebookListLock)
            {
                // InitCacheAsync calls this when a notebook's pages have no attachments. Removing
                // an absent id does nothing.
                Dictionary<string, NotebookListData> noteList = _CacheNotebookList.GetInternalNotebookData();
                noteList.Remove(notebookId);
            }
        }

        /// <summary>
        /// ノートブック一覧画面に表示しているノートブックIDのリストを取得
        /// </summary>
        /// <returns>ノートブックIDリスト</returns>
        public static ICollection<string> GetNotebookIdList()
        {
            lock (_NotebookListLock)
            {
                // Returns an empty list rather than null so callers can loop over it directly.
                if (_CacheNotebookList == null)
                {
                    return new List<string>(0);
                }
                return _CacheNotebookList.DDC_nlist_get_all_notebookIds();
            }
        }

        /// <summary>
        /// Loads the notebook list for the current DrawerId and BinderId, so both the drawer and
        /// binder lists must be handled first. The file is read under its file lock, and the result
        /// is assigned afterwards under _NotebookListLock.
        /// </summary>
        public static void LoadNotebookListAsync()
        {
            UserSettingEntity settingEntity = UserSettingManager.GetCurrentUser();
            if (settingEntity == null)
            {
                return;
            }

            try
            {
                StorageFolder cacheDir = CacheDirectoryAccesor.GetDrawersDirAsync(settingEntity.UserId, DrawerId);
                NotebookList list;
                using (Common.Releaser asyncLock = _NotebookListFileLock.LockAsync())
                {
                    StorageFile file = CacheDirectoryAccesor.GetNotebooksFileAsync(cacheDir, BinderId, false);
                    if (file == null)
                    {
                        // A missing file leaves the in-memory notebook cache as it was. The folder
                        // comes from the current DrawerId and the file name from BinderId.
                        return;
                    }
                    list = NotebookList.DeserializeAsync(file);
                }
                lock (_NotebookListLock)
                {
                    _CacheNotebookList = list;
                }
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0033", exception);
            }
        }

        /// <summary>
        /// Writes the in-memory notebook list to the folder and file named by the list's own drawer
        /// and binder ids, not by the shared DrawerId and BinderId. The target therefore follows
        /// the list rather than the current selection.
        /// </summary>
        public static void SaveNotebookListAsync()
        {
            UserSettingEntity settingEntity = UserSettingManager.GetCurrentUser();
            if (settingEntity == null)
            {
                return;
            }

            try
            {
                if (_CacheNotebookList == null)
                {
                    return;
                }

                StorageFolder cacheDir = CacheDirectoryAccesor.GetDrawersDirAsync(settingEntity.UserId, _CacheNotebookList.DDC_nlist_drawerId);
                using (Common.Releaser asyncLock = _NotebookListFileLock.LockAsync())
                {
                    StorageFile file = CacheDirectoryAccesor.GetNotebooksFileAsync(cacheDir, _CacheNotebookList.DDC_nlist_binderId, true);
                    // Uses the same lock order as SaveTaglistAsync: the file lock outside and the
                    // monitor lock inside, held for the whole write.
                    lock (_NotebookListLock)
                    {
                        NotebookList.SerializeAsync(file, _CacheNotebookList);
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0034", exception);
            }
        }
        
        /// <summary>
        /// ノートブック情報をファイルから取得
        /// </summary>
        /// <param name="notebookId">ノートブックID</param>
        public static NoteData LoadNotebookDataAsync(string notebookId)
        {
            // Reads one notebook's data file from the current DrawerId folder. Returns null when
            // there is no user or no such file, and per-notebook files use no file lock.
            UserSettingEntity settingEntity = UserSettingManager.GetCurrentUser();
            if (settingEntity == null)
            {
                return null;
            }

            NoteData result;
            try
            {
                StorageFolder drawersDir = CacheDirectoryAccesor.GetDrawersDirAsync(settingEntity.UserId, DrawerId);
                StorageFile file = CacheDirectoryAccesor.GetNotebookDataFileAsync(drawersDir, notebookId, false);
                if (file == null)
                {
                    return null;
                }
                result = NoteData.DeserializeAsync(file);
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0035", exception);
            }
            return result;
        }

        /// <summary>
        /// ノートブック情報をファイルに保存
        /// </summary>
        /// <param name="notebookData">ノートブック情報</param>
        public static void SaveNotebookDataAsync(NoteData notebookData)
        {
            UserSettingEntity settingEntity = UserSettingManager.GetCurrentUser();
            if (settingEntity == null)
            {
                return;
            }

            try
            {
                // The folder comes from the note's own DDC_note_drawerId, whereas
                // LoadNotebookDataAsync uses the shared DrawerId. The file is keyed by the note's
                // id.
                StorageFolder drawersDir = CacheDirectoryAccesor.GetDrawersDirAsync(settingEntity.UserId, notebookData.DDC_note_drawerId);
                StorageFile file = CacheDirectoryAccesor.GetNotebookDataFileAsync(drawersDir, notebookData.DDC_note_notebookId, true);
                NoteData.SerializeAsync(file, notebookData);
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0036", exception);
            }
        }
        
        /// <summary>
        /// 手書きページをファイルから取得
        /// </summary>
        /// <param name="noteData">ノートブック情報</param>
        /// <returns>手書きページ情報</returns>
        public static WritingPage LoadWritingPageAsync(NoteData noteData, NotePageData pageData)
        {
            // Reaches the page file through the current drawer folder and then the note's folder;
            // both lookups pass false.
            UserSettingEntity settingEntity = UserSettingManager.GetCurrentUser();
            if (settingEntity == null)
            {
                return null;
            }

            WritingPage result = null;
            try
            {
                StorageFolder drawersDir  = CacheDirectoryAccesor.GetDrawersDirAsync(settingEntity.UserId, DrawerId);
                StorageFolder noteDir     = CacheDirectoryAccesor.GetNoteDirAsync(drawersDir, noteData.DDC_note_notebookId, false);
                StorageFile   writingFile = CacheDirectoryAccesor.GetWritingPageFileAsync(noteDir, pageData, false);
                // A missing page file yields a new empty WritingPage rather than null. Null is
                // returned when there is no current user.
                if (writingFile == null)
                {
                    return new WritingPage();
                }
                result = WritingPage.LoadAsync(writingFile);
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0070", exception);
            }

            return result;
        }

        /// <summary>
        /// 手書きページクラスのインスタンスをファイルに保存
        /// </summary>
        /// <param name="writingPage">手書きページクラスのインスタンス</param>
        public static void SaveWritingPageAsync(NoteData noteData, NotePageData pageData, WritingPage writingPageData)
        {
            // Decides between keeping the old page data and a fresh save by checking the note
            // folder for the page's existing writing file.
            UserSettingEntity settingEntity = UserSettingManager.GetCurrentUser();
            if (settingEntity == null)
            {
                return;
            }

            try
            {
                StorageFolder drawersDir = CacheDirectoryAccesor.GetDrawersDirAsync(settingEntity.UserId, DrawerId);
                StorageFolder noteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawersDir, noteData.DDC_note_notebookId, false);
                StorageFile pageFile = null;
                try
                {
                    // FileNotFoundException from this check is swallowed, so pageFile stays null
                    // and the new-file branch runs. Any other error reaches the outer handler and
                    // becomes a DDCControlException.
                    pageFile = noteDir.GetFileAsync(pageData.DDC_page_writingFileName);
                }
                catch (System.IO.FileNotFoundException)
                {};
                if (pageFile != null)
                {
                    // 古いPage情報が存在する場合、古いページ情報は残したままする
                    // BaseXMLは新しいファイルを作成　この場合、Undoの保存先変更が必要になる
                    WritingPage.SaveAsyncKeep(pageData, writingPageData, noteDir, pageFile);
                }
                else
                {
                    // 新規作成の場合
                    WritingPage.SaveAsync(pageData, writingPageData, noteDir);
                }
            }
            catch (OutOfMemoryException)
            {
                throw new DDCControlException("WDVE0175");
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0071", exception);
            }
        }

        /// <summary>
        /// Runs start-up in a fixed order: user settings go into the session, then drawers,
        /// binders, tags, notebooks, servicers and account info are each merged with a server call
        /// before the cache is marked initialised and sync starts. The order matters because the
        /// drawer step sets DrawerId and the binder step sets BinderId, and the later loads depend
        /// on both. A server step may fail only when a usable local copy exists; otherwise an
        /// exception ends the sequence.
        /// </summary>
        public static void InitCacheAsync()
        {
            UserSettingEntity settingEntity = UserSettingManager.GetCurrentUser();
            if (settingEntity != null)
            {
                if (!AppUpdateControl.IsUpdateComplete && !settingEntity.IsInitializedDefaultTag)
                {
                    //新規かつV1.6からの更新の場合
                    settingEntity.IsInitializedDefaultTag = false;
                }
                // The session's display mode, sort key and browse tag are copied from the stored
                // settings before any list is loaded. If saving the settings just below fails, the
                // error is ignored and start-up continues.
                SessionEntity.HomePageDisplayMode = settingEntity.HomePageDisplayMode;
                SessionEntity.SortingKey = settingEntity.HomePageSortingKey;
                SessionEntity.HomePageBrowseTagId = settingEntity.HomePageBrowseTagId;
                //ユーザー設定を保存
                try
                {
                    UserSettingManager.SaveAsync(settingEntity);
                }
                catch
                {
                }
            }
            // ドロワー一覧取得
            DrawerList loacalDrawer = LoadDrawerListAsync();
            // Existence is recorded before the server call because a successful server result
            // replaces loacalDrawer. This flag decides whether a server failure is fatal.
            bool isExistLocalDrawerList = (null != loacalDrawer);

            RestJsonResultEntity serverResult;
            try
            {
                // Exceptions from the REST call are rewrapped with the same code: a
                // DDCServerException stays a server error, and anything else becomes a
                // DDCControlException.
                serverResult = RestControle.DDC_REST_getDrawerList();
            }
            catch (DDCServerException exception)
            {
                throw new DDCServerException("WDCE0037", exception);
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0037", exception);
            }
            switch(serverResult.Result)
            {
                case RestControle.RestResultType.Normal:
                    // A normal server result replaces the local list and is saved at once. This
                    // also moves DrawerId to the server's first drawer before the binder request
                    // below.
                    loacalDrawer = DrawerList.ValueOf(serverResult.ProcResultData);
                    SaveDrawerListAsync(loacalDrawer);
                    break;

                default:
                    // For example, if the server fails and a drawers file exists, start-up
                    // continues with the local list and its DrawerId. With no file, a
                    // DDCServerException carrying the server Status is thrown, or a
                    // DDCControlException when Status is null.
                    if (!isExistLocalDrawerList)
                    {
                        if (null == serverResult.Status)
                        {
                            throw new DDCControlException("WDCE0037");

                        }
                        throw new DDCServerException(serverResult.Status, "WDCE0037");
                    }

                    break;
            }

            
            //バインダー情報取得
            BinderList localBinderList = LoadBinderListAsync();
            // Follows the same pattern as drawers, for the binder list of the DrawerId set by the
            // drawer step.
            bool isExistLocalBinderList = (null != localBinderList);
            try
            {
                // The request uses DrawerId as it stands after the drawer step: from the server
                // list if that call succeeded, otherwise from the local file.
                serverResult = RestControle.DDC_REST_getBinderList(DrawerId);
            }
            catch (DDCServerException exception)
            {
                throw new DDCServerException("WDCE0039", exception);
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0039", exception);
            }

            switch (serverResult.Result)
            {
                case RestControle.RestResultType.Normal:
                    // Saving here sets BinderId from the server list before LoadNotebookListAsync
                    // picks its file.
                    localBinderList = BinderList.ValueOf(serverResult.ProcResultData);
                    SaveBinderListAsync(localBinderList);
                    break;

                default:
                    if (!isExistLocalBinderList)
                    {
                        if (null == serverResult.Status)
                        {
                            throw new DDCControlException("WDCE0039");

                        }
                        throw new DDCServerException(serverResult.Status, "WDCE0039");
                    }

                    break;
            }

            //ユーザーキャッシュディレクトリ格納
            StorageFolder userCacheDir = null;
            // If the user cache folder cannot be found, the error is ignored and
            // SessionEntity.UserCacheDirPath is simply left unset.
            try
            {
                if (settingEntity != null)
                {
                    userCacheDir = CacheDirectoryAccesor.GetUserCacheDirAsync(settingEntity.UserId, false);
                }
            }
            catch
            {
            }
            if (userCacheDir != null)
            {
                SessionEntity.UserCacheDirPath = userCacheDir.Path;
            }

            #region タグ一覧初期取得

            //タグ一覧をローカルから取得
            LoadTaglistAsync();

            // Checked right after the local load and before the server call, so it tells whether a
            // tag file existed. It decides both whether a failed fetch is fatal and whether
            // statuses are reset below.
            bool isExistLocalTaglist = IsExistTagListCache();
            DDCCode.DataControlResultType resultType;
            try
            {
                resultType = ListControl.GetTagListAsync();
            }
            catch (DDCServerException exception)
            {
                throw new DDCServerException("WDCE0108", exception);
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0108", exception);
            }
            // A non-normal result is tolerated only when a local tag list was loaded.
            if ((DDCCode.DataControlResultType.Normal != resultType) &&
                !isExistLocalTaglist)
            {
                throw new DDCControlException("WDCE0108");
            }

            //編集中・仮ステータスだったタグを変更前・変更確定済みのいずれかに戻す
            if (isExistLocalTaglist)
            {
                // Each tag is claimed before its status is changed and released in finally. A tag
                // claimed by another thread makes GetUpdateTagListData return false and is
                // skipped.
                ICollection<string> tagIdList = GetTagIdList();
                foreach (string tagId in tagIdList)
                {
                    TagListData tlistData = null;
                    // データを更新中なら何もしない。
                    if (GetUpdateTagListData(tagId, ref tlistData))
                    {
                        try
                        {
                            // Each in-progress register, update or delete state becomes its
                            // matching waiting state; any other status is left as it is.
                            switch (tlistData.DDC_tlist_status)
                            {
                                case DDCCode.TagSyncStatus.UnderRegist:     //変更済み
                                    tlistData.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;
                                    break;
                                case DDCCode.TagSyncStatus.UnderUpdate:     //変更済み
                                    tlistData.DDC_tlist_status = DDCCode.TagSyncStatus.WaitUpdate;
                                    break;
                                case DDCCode.TagSyncStatus.UnderDelete:     //変更済み
                                    tlistData.DDC_tlist_status = DDCCode.TagSyncStatus.WaitDelete;
                                    break;
                            }
                        }
                        finally
                        {
                            ReleaseTagListUpdate(tagId);
                        }
                    }
                }
                //タグ一覧ファイルにタグ一覧情報を保存する
                SaveTaglistAsync();
            }
            
            //システムタグ検索用情報を生成
            if (IsExistTagListCache())
            {
                // The cache is checked again here, after the server fetch, rather than reusing
                // isExistLocalTaglist. The session's system-tag table is then rebuilt from
                // scratch.
                SessionEntity.ClearSystemTagIdList();
                foreach (string tagText in DDCCode.SystemTagList)
                {
                    // For each system tag text, only the first matching tag id is registered,
                    // because the inner loop breaks after one AddSystemTag call. Texts with no
                    // matching tag add nothing.
                    IEnumerable<string> tagIdEnumerator = GetTagList().GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == tagText).Select(item => item.DDC_tlist_tagId);
                    if (0 < tagIdEnumerator.Count())
                    {
                        foreach (string tagId in tagIdEnumerator)
                        {
                            SessionEntity.AddSystemTag(tagText, tagId);
                            break;
                        }
                    }
                }
            }
            
            string tagTextFavorite = DDCCode.GetFavoriteTagText();
            bool isFavorit;
            {
                // isFavorit is true when at least one tag with the favorite text is neither
                // waiting for deletion nor being deleted. The notebook pass uses it to clear every
                // notebook's favorite flag when no such tag exists.
                IEnumerable<string> tagIdEnumerator = GetTagList()
                                .GetInternalTagData().Values
                                    .Where(item =>
                                            ((item.DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete) &&
                                             (item.DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete)) &&
                                             item.DDC_tlist_tagText == tagTextFavorite).Select(item => item.DDC_tlist_tagId);
                isFavorit = (0 < tagIdEnumerator.Count());
            }
            #endregion

            #region ノートブック一覧初期取得

            //ノートブック一覧をローカルから取得
            LoadNotebookListAsync();

            // Follows the same order as for tags: existence is checked after loading the local
            // file for the current drawer and binder, and before the server fetch.
            bool isExistLocalNotebookList = IsExistNotebookListCache();
            try
            {
                resultType = ListControl.GetNotebookListAsync(false);
            }
            catch (DDCServerException exception)
            {
                throw new DDCServerException("WDCE0107", exception);
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0107", exception);
            }
            // Without a local notebook list, any non-normal result ends start-up here.
            if ((DDCCode.DataControlResultType.Normal != resultType) &&
                !isExistLocalNotebookList)
            {
                throw new DDCControlException("WDCE0107");
            }

            //編集中・仮ステータスだったノートブックを変更前・変更確定済みのいずれかに戻す
            if (isExistLocalNotebookList)
            {
                // The drawer folder is needed only to inspect notebook files in the loop below. If
                // it cannot be found, that inspection is skipped rather than failing start-up.
                StorageFolder drawersDir = null;
                try
                {
                    if (settingEntity != null)
                    {
                        drawersDir = CacheDirectoryAccesor.GetDrawersDirAsync(settingEntity.UserId, DrawerId);
                    }
                }
                catch
                {
                }

                ICollection<string> notebookIdList = GetNotebookIdList();
                foreach (string notebookId in notebookIdList)
                {
                    NotebookListData nlistData = null;
                    // データを更新中なら何もしない。
                    if (GetUpdateNoteListData(notebookId, ref nlistData))
                    {
                        try
                        {
                            // In-progress states become waiting ones and an interrupted download
                            // goes back to unsynchronized. Synchronized or already waiting
                            // notebooks are left alone.
                            switch (nlistData.DDC_nlist_status)
                            {
                                case DDCCode.NotebookSyncStatus.UnderRegist:    //変更済み
                                    nlistData.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);
                                    break;
                                case DDCCode.NotebookSyncStatus.UnderUpdate:    //変更済み
                                    nlistData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);
                                    break;
                                case DDCCode.NotebookSyncStatus.UnderDelete:    //削除待ち
                                    nlistData.SetStatus(DDCCode.NotebookSyncStatus.WaitDelete);
                                    break;
                                case DDCCode.NotebookSyncStatus.Synchronized:
                                case DDCCode.NotebookSyncStatus.WaitUpdate:
                                case DDCCode.NotebookSyncStatus.WaitRegist:
                                case DDCCode.NotebookSyncStatus.WaitDelete:
                                    break;

                                case DDCCode.NotebookSyncStatus.UnderDownload:   //取得途中
                                    nlistData.SetStatus(DDCCode.NotebookSyncStatus.Unsynchronized);
                                    break;
                            }

                            // The file check applies only to notebooks that end up Unsynchronized,
                            // including those just moved there from an interrupted download, and
                            // that have neither a title nor a memo summary.
                            if (nlistData.DDC_nlist_status == DDCCode.NotebookSyncStatus.Unsynchronized
                                && !nlistData.DDC_nlist_isExistTitle
                                && !nlistData.DDC_nlist_isExistMemoSummary)
                            {
                                // ノートがサムネイルの画像のみの構成だった場合、
                                // ノート一覧でのノートの情報を確保できないので
                                // ノートの情報を確認する。
                                if (drawersDir != null)
                                {
                                    try
                                    {
                                        // Any failure reading the note file, including a missing
                                        // file, is swallowed, and the notebook then stays in the
                                        // list.
                                        StorageFile file = CacheDirectoryAccesor.GetNotebookDataFileAsync(drawersDir, notebookId, false);
                                        NoteData noteData = NoteData.DeserializeAsync(file);
                                        // 画像添付付きの手書きページの検索
                                        bool isThumbnailOnlyPage   = false;
                                        ICollection<NotePageData> pageData = noteData.DDC_note_get_all_pages();
                                        // The note is treated as removable when no page has a
                                        // positive DDC_page_attachmentCount. For example,
                                        // attachment counts 0 and 0 mark it for removal, counts 0
                                        // and 2 keep it, and a note with no pages is removed as
                                        // well.
                                        if (pageData.Count == 0)
                                        {
                                            isThumbnailOnlyPage = true;
                                        }
                                        else
                                        {
                                            isThumbnailOnlyPage = true;
                                            foreach (NotePageData page in pageData)
                                            {
                                                if (0 < page.DDC_page_attachmentCount)
                                                {
                                                    isThumbnailOnlyPage = false;
                                                    break;
                                                }
                                            }
                                        }
                                        // 添付ファイルのみの構成か？
                                        if (isThumbnailOnlyPage)
                                        {
                                            // The entry is removed from the in-memory list and its
                                            // cache folder is deleted. The updated list is written
                                            // out by SaveNotebookListAsync after the loop.
                                            RemoveNotebookListData(notebookId);
                                            CacheDirectoryAccesor.DeleteNoteCacheAsync(drawersDir, notebookId);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                            //お気に入りの有無
                            if (!isFavorit)
                            {
                                // お気に入りタグ無し　→　常にお気に入りは空
                                nlistData.DDC_nlist_isFavorite = false;
                            }
                        }
                        finally
                        {
                            ReleaseNotebookListUpdate(notebookId);
                        }
                        // DDC_nlist_isEditing is cleared after the claim is released, and only if
                        // the block above finished without throwing.
                        nlistData.DDC_nlist_isEditing = false;
                    }
                }
                
                //ノートブック一覧ファイルにノートブック一覧情報を保存する
                SaveNotebookListAsync();
            }

            #endregion


            #region 担当者一覧初期取得

            // Servicers are fetched server-first: a normal result replaces the cache and is saved,
            // and anything else falls back to the local file. Start-up fails only when neither
            // source gives a list.
            RestJsonResultEntity restResultEntity;
            try
            {
                restResultEntity = RestControle.DDC_REST_getServicerList();
            }
            catch (DDCServerException exception)
            {
                throw new DDCServerException("WDCE0099", exception);
            }
            catch (Exception exception)
            {
                throw new DDCControlException("WDCE0099", exception);
            }
            switch (restResultEntity.Result)
            {
                case Rest.RestControle.RestResultType.Normal:
                    _ServicerListCache = ServicerList.ValueOf(restResultEntity.ProcResultData);
                    // ローカルに登録
                    SaveServicerListAsync(_ServicerListCache);
                    break;

                default:
                    // For example, if the server returns a non-normal result and a servicer file
                    // exists, its contents become ServicerListCache. With no file, Status decides
                    // between DDCServerException and DDCControlException.
                    _ServicerListCache = LoadServicerListAsync();
                    if (_ServicerListCache == null)
                    {
                        if (null == restResultEntity.Status)
                        {
                            throw new DDCControlException("WDCE0099");
                        }
                        throw new DDCServerException(restResultEntity.Status, "WDCE0099");
                    }
                    break;
            }

            // ユーザ情報
            settingEntity = UserSettingManager.GetCurrentUser();
            // The current user is fetched again after the earlier settings save, and the account
            // step is skipped when there is none.
            if (settingEntity != null)
            {
                AccountResultEntity resultEntity;
                try
                {
                    resultEntity = CertificationControl.GetAccountInfoAsync();
                }
                catch (DDCServerException exception)
                {
                    throw new DDCServerException("WDCE0112", exception);
                }
                catch (Exception exception)
                {
                    throw new DDCControlException("WDCE0112", exception);
                }
                
                switch (resultEntity.Result)
                {
                    case DDCCode.DataControlResultType.Normal:
                        // The member class is derived from the course id and the user name is
                        // refreshed. A failure to save these settings is ignored.
                        settingEntity.MemberClass = DDCCode.CourseId2MemberClass(resultEntity.AccountInfo.CourseId);
                        settingEntity.UserName = resultEntity.AccountInfo.UserName;
                        //ユーザ設定を保存
                        try
                        {
                            UserSettingManager.SaveAsync(settingEntity);
                        }
                        catch
                        {
                        }
                        break;

                    default:
                        string userName = settingEntity.UserName;
                        // If the account call fails, start-up continues only when a non-empty user
                        // name is already stored.
                        if (userName == null || userName.Length == 0)
                        {
                            throw new DDCControlException("WDCE0112");
                        }
                        break;
                }
            }

            // キャッシュ初期化処理完了
            SessionEntity.IsInitCache = true;
            // 差分同期処理
            Control.SynchronizationControl.StartInitializeSyncAsync();
            #endregion
        }

        #endregion

    }
}
