/*
 * Brings the local notebook cache, tag cache and current user setting to cache version 1, either
 * by migrating entries from below 1 or by resetting entries above 1. StartUpdate serializes
 * callers on a static lock and runs UpdateImpl on a fresh instance, retrying while the result is
 * Warning. UpdateImpl picks the up or down path from the user's CacheVersion. Each path handles
 * the notebook list, then the tag list, and only when both return Normal does it stamp the user
 * setting, so the user's version stays unchanged until every cache entry is done. The notebook
 * step records tag ids whose index write failed, and the tag step skips those ids, so the two
 * steps must run in this order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using System.Threading;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public class AppUpdateControl
    {
        /// <summary>
        /// Set only when an attempt returns Normal. It is static and nothing here resets it, so
        /// once it is true every later StartUpdate call returns at once.
        /// </summary>
        private static bool _IsUpdateComplete = false;
        public static bool IsUpdateComplete { get { return _IsUpdateComplete; } }

        /// <summary>
        /// Held for the whole retry loop, sleeps included, so a second caller waits for the first
        /// one to finish and then sees the completion flag.
        /// </summary>
        private static readonly object _UpdateLock = new object();

        /// <summary>
        /// With 3 attempts and a 3-second interval, three Warning results keep the lock for about 9
        /// seconds plus the work itself, because a sleep also follows the last attempt.
        /// </summary>
        private const Int32 MAX_RETRY_COUNT = 3;
        private const double RETRY_INTERVAL = 3;

        /// <summary>
        /// Filled at the end of RunNotebookListVersionUp with tag ids whose index write failed.
        /// RunTagListVersionUp skips these ids, so they stay at the old version and make the tag
        /// step report Warning.
        /// </summary>
        private List<string> _ErrorTagIdList = new List<string>();

        /// <summary>
        /// Warning means the attempt can be retried. Error stops the retries without marking the
        /// update complete.
        /// </summary>
        private enum InternalResultType
        {
            Normal = 0,
            Warning = 1,
            Error = 2,
        }

        public static void StartUpdate()
        {
            lock (_UpdateLock)
            {
                if (true == _IsUpdateComplete)
                {
                    return;
                }
                // Error and Normal both leave the method. Only Warning reaches the sleep and loops
                // again. After a third Warning the flag is still false, so a later call starts the
                // whole process over.
                for (int retryCount = 0; retryCount < MAX_RETRY_COUNT; retryCount++)
                {
                    // A new instance for each attempt gives every retry an empty error-tag list.
                    var updateCotrol = new AppUpdateControl();
                    var result = updateCotrol.UpdateImpl();
                    switch (result)
                    {
                        case InternalResultType.Error:
                            return;
                        case InternalResultType.Normal:
                            _IsUpdateComplete = true;
                            return;
                        case InternalResultType.Warning:
                            break;
                        default:
                            return;
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(RETRY_INTERVAL));
                }
            }
        }



        /// <summary>
        /// Private, so updates run only through StartUpdate's locked retry loop.
        /// </summary>
        private AppUpdateControl() { }

        private InternalResultType UpdateImpl()
        {
            var userData = UserSettingManager.GetCurrentUser();

            // With no current user the result is Normal, so StartUpdate marks the update complete
            // and does not run it again.
            if (null == userData)
            {
                return InternalResultType.Normal;
            }

            // Below 1 takes the migration path and above 1 the reset path. Both leave entries at
            // version 1, and exactly 1 needs no work.
            if (userData.CacheVersion < 1)
            {
                //3.0->3.1 のアップデート
                return RunVersionUpAsync();
            }
            else if (1 < userData.CacheVersion)
            {
                //3.1->3.0 のダウングレード
                return RunVersionDownAsync();
            }
            return InternalResultType.Normal;
        }

        private InternalResultType RunVersionUpAsync()
        {
            InternalResultType result = InternalResultType.Normal;

            //3.0->3.1 のアップデート
            //代表写真の設定
            result = RunNotebookListVersionUp();

            // Merges the two results. An Error from either step wins, otherwise a Warning from
            // either step wins. For example, notebook Error plus tag Warning stays Error, and
            // notebook Normal plus tag Warning becomes Warning.
            var tLstResultType = RunTagListVersionUp();
            switch (tLstResultType)
            {
                case InternalResultType.Warning:
                    if (InternalResultType.Error != result)
                    {
                        result = InternalResultType.Warning;
                    }
                    break;
                case InternalResultType.Error:
                    result = InternalResultType.Error;
                    break;
                case InternalResultType.Normal:
                default:
                    break;
            }

            // The user setting is stamped only when both cache lists finished. After a partial run
            // UpdateImpl still sees the old version and repeats the migration.
            if (InternalResultType.Normal == result)
            {
                result = RunUserSettingVersionUp();
            }

            // Warning shows nothing because StartUpdate retries it. Only a Normal or Error outcome
            // shows a tray message.
            switch (result)
            {
                case InternalResultType.Normal:
                    TaskTrayManager.ShowInfomation(ResourceManager.GetMessage("WDCI0002"));
                    break;
                case InternalResultType.Error:
                    TaskTrayManager.ShowError(ResourceManager.GetMessage("WDCE0114"));
                    break;
                default:
                    break;
            }
            return result;
        }

        private InternalResultType RunVersionDownAsync()
        {
            InternalResultType result = InternalResultType.Normal;

            //3.1->3.0 のダウングレード
            result = RunNotebookListVersionDown();

            // Uses the same merge rule as the migration path. This path shows no tray message.
            var tLstResultType = RunTagListVersionDown();
            switch (tLstResultType)
            {
                case InternalResultType.Warning:
                    if (InternalResultType.Error != result)
                    {
                        result = InternalResultType.Warning;
                    }
                    break;
                case InternalResultType.Error:
                    result = InternalResultType.Error;
                    break;
                case InternalResultType.Normal:
                default:
                    break;
            }

            if (InternalResultType.Normal == result)
            {
                result = RunUserSettingVersionDown();
            }
            return result;


        }


        /// <summary>
        /// Migrates each notebook entry: it sets sync and favourite flags, rebuilds the tag index
        /// from the note's tags and fills photo data. An entry is stamped version 1 only when all
        /// of that succeeds.
        /// </summary>
        private InternalResultType RunNotebookListVersionUp()
        {
            var noteLst = LocalCacheManager.GetNotebookList();
            if (null == noteLst)
            {
                return InternalResultType.Normal;
            }
            // A list-level version of 1 or more means the migration already finished.
            if (1 <= noteLst.DDC_nlist_CacheVersion)
            {
                return InternalResultType.Normal;
            }

            bool isTagUpdate = false;
            InternalResultType result = InternalResultType.Normal;
            var errorTagIds = new HashSet<string>();
            // The ids are copied first, so the loop does not iterate the cache manager's
            // collection while entries change.
            var noteIds = new List<string>(LocalCacheManager.GetNotebookIdList());
            foreach (var noteId in noteIds)
            {
                Data.NotebookListData noteLstData = null;
                // On false the id is skipped before the try, so no release is called for it. The
                // entry keeps its old version and counts as pending in the final check.
                if (!LocalCacheManager.GetUpdateNoteListData(noteId, ref noteLstData))
                {
                    //NotebookListData取得失敗はロックを取得できなかったケースなのでスキップ
                    continue;
                }
                try
                {
                    if (null == noteLstData)
                    {
                        continue;
                    }

                    // Notebooks being edited are left at the old version and count as pending,
                    // which makes the step report Warning.
                    if (true == noteLstData.DDC_nlist_isEditing)
                    {
                        continue;
                    }

                    // An entry already above 1 is only clamped to 1, with no migration work.
                    if (1 == noteLstData.DDC_nlist_CacheVersion)
                    {
                        continue;
                    }
                    else if (1 < noteLstData.DDC_nlist_CacheVersion)
                    {
                        //ダウングレード
                        noteLstData.DDC_nlist_CacheVersion = 1;
                        continue;
                    }

                    // Delete-state notebooks are skipped here and are also excluded from the
                    // pending check. The listed statuses flag attachments for download. Any other
                    // status is still migrated, just without that flag.
                    switch (noteLstData.DDC_nlist_status)
                    {
                        case DDCCode.NotebookSyncStatus.WaitDelete:
                        case DDCCode.NotebookSyncStatus.UnderDelete:
                            continue;
                        case DDCCode.NotebookSyncStatus.WaitRegist:
                        case DDCCode.NotebookSyncStatus.UnderRegist:
                        case DDCCode.NotebookSyncStatus.WaitUpdate:
                        case DDCCode.NotebookSyncStatus.UnderUpdate:
                        case DDCCode.NotebookSyncStatus.Synchronized:
                            noteLstData.DDC_nlist_isNeedAttDownload = true;
                            break;
                        default:
                            break;
                    }

                    Data.NoteData noteData = null;
                    try
                    {
                        noteData = LocalCacheManager.LoadNotebookDataAsync(noteId);
                    }
                    catch (Exception)
                    {
                        //取れなくても続行
                    }
                    // If the note data can't be loaded, whether it is null or an exception was
                    // thrown, the entry is stamped 1 but marked detail-incomplete and
                    // Unsynchronized, so it does not hold the step in Warning.
                    if (null == noteData)
                    {
                        noteLstData.DDC_nlist_CacheVersion = 1;
                        noteLstData.DDC_nlist_isCompleteDownloadDetail = false;
                        noteLstData.SetStatus(DDCCode.NotebookSyncStatus.Unsynchronized);
                        continue;
                    }

                    noteLstData.DDC_nlist_isCompleteDownloadDetail = true;

                    List<string> errorTagList = new List<string>();
                    // Iterates a copy, so dropping a missing tag from the note does not disturb
                    // the loop.
                    var tagIds = new List<string>(noteData.DDC_note_noteTags);
                    bool isHasEditTag = false;
                    foreach (var tagId in tagIds)
                    {
                        var tLstData = LocalCacheManager.GetTagListData(tagId);
                        // A tag id with no tag-list entry is removed from the note.
                        if (null == tLstData)
                        {
                            noteData.DDC_note_remove_tagid(tagId);
                            continue;
                        }

                        {
                            // Delete-state tags set no flags and are not indexed.
                            switch (tLstData.DDC_tlist_status)
                            {
                                case DDCCode.TagSyncStatus.WaitDelete:
                                case DDCCode.TagSyncStatus.UnderDelete:
                                    continue;
                            }
                        }

                        if (DDCCode.GetFavoriteTagText() == tLstData.DDC_tlist_tagText)
                        {
                            noteLstData.DDC_nlist_isFavorite = true;
                        }

                        // True once any tag is a user tag, meaning not system, not flagged
                        // favourite and without the favourite text. A note whose only tag is the
                        // favourite tag ends with isUseTag false.
                        if (false == isHasEditTag && false == tLstData.DDC_tlist_IsSystemTag && false == tLstData.DDC_tlist_isFavoriteTag && DDCCode.GetFavoriteTagText() != tLstData.DDC_tlist_tagText)
                        {
                            isHasEditTag = true;
                        }

                        //TagList書き込み
                        bool isUpdate = false;
                        // A failed index write records the tag and moves on. The notebook is then
                        // not stamped and stays pending.
                        if (!TagControl.AddTagListIndexSingle(noteData, tagId, out isUpdate))
                        {
                            errorTagList.Add(tagId);
                            continue;
                        }
                        // ORs the result across all notebooks. It decides later whether the tag
                        // list needs saving.
                        isTagUpdate = isUpdate ? true : isTagUpdate;

                    }
                    noteLstData.DDC_nlist_isUseTag = isHasEditTag;


                    // A non-Normal photo result replaces the running result unless that result is
                    // already Error.
                    var phResult = SetPhotoDateAsync(noteLstData, noteData);
                    if (InternalResultType.Normal != phResult && result != InternalResultType.Error)
                    {
                        result = phResult;
                    }

                    // Stamped only when every tag was indexed and the photo step returned Normal.
                    // Otherwise the entry stays pending for the next attempt.
                    if (0 == errorTagList.Count())
                    {
                        if (InternalResultType.Normal == phResult)
                        {
                            noteLstData.DDC_nlist_CacheVersion = 1;
                            noteLstData.NotifyViewDataChange();
                        }
                    }
                    else
                    {
                        foreach (var tag in errorTagList)
                        {
                            errorTagIds.Add(tag);
                        }
                    }
                }
                finally
                {
                    LocalCacheManager.ReleaseNotebookListUpdate(noteId);
                }
            }
            // Pending means not at version 1 and not in a delete state. Zero pending stamps the
            // list and forces Normal, overriding earlier per-notebook results. Otherwise Error is
            // kept and anything else becomes Warning. For example, one notebook still open for
            // editing gives Warning, and StartUpdate retries.
            var unCacheUpdateItem = noteLst.GetInternalNotebookData().Values.Where(item => item.DDC_nlist_CacheVersion != 1 && item.DDC_nlist_status != DDCCode.NotebookSyncStatus.WaitDelete && item.DDC_nlist_status != DDCCode.NotebookSyncStatus.UnderDelete).Select(item => item.DDC_nlist_notebookId);
            if (0 == unCacheUpdateItem.Count())
            {
                noteLst.DDC_nlist_CacheVersion = 1;
                result = InternalResultType.Normal;
            }
            else
            {
                if (InternalResultType.Error == result)
                {
                    result = InternalResultType.Error;
                }
                else
                {
                    result = InternalResultType.Warning;
                }
            }
            try
            {
                // The tag list is saved only if some index write changed it. The notebook list is
                // saved on every outcome, so entries stamped in this attempt are written even when
                // the step returns Warning or Error.
                if (isTagUpdate)
                {
                    LocalCacheManager.SaveTaglistAsync();
                }
                LocalCacheManager.SaveNotebookListAsync();
            }
            catch (Exception)
            {
                // A save failure lowers Normal to Warning but leaves Warning and Error as they
                // are.
                if (InternalResultType.Normal == result)
                {
                    result = InternalResultType.Warning;
                }
            }
            // Passes the failed tag ids to RunTagListVersionUp through the field.
            _ErrorTagIdList = errorTagIds.ToList();
            return result;
        }

        /// <summary>
        /// Takes the first attachment of the first page to set the list's MIME type and, for photo
        /// notebooks with an image, the shooting date. Nothing to do gives Normal. Offline, no auth
        /// key or an auth error gives Warning so the attempt is retried. Other REST failures give
        /// Error.
        /// </summary>
        private InternalResultType SetPhotoDateAsync(Pelvitia.MyCloudBoard.Device.Desktop.Control.Data.NotebookListData noteListData, Pelvitia.MyCloudBoard.Device.Desktop.Control.Data.NoteData noteData)
        {
            // A note with no pages has no representative attachment.
            if (0 == noteData.DDC_note_pageCount)
            {
                return InternalResultType.Normal;
            }
            var firstPageData = noteData.DDC_note_get_all_pages().ToArray()[0];
            if (0 == firstPageData.DDC_page_attachmentCount)
            {
                return InternalResultType.Normal;
            }
            var attachData = firstPageData.DDC_page_get_all_attachs().ToArray()[0];
            // The MIME type is set for every notebook kind that has an attachment, before the kind
            // check.
            noteListData.DDC_nlist_mimeType = DDCCode.FileName2MimeType(attachData.DDC_attach_fileName);
            if (DDCCode.NotebookKind.Photo != noteListData.DDC_nlist_notebookKind)
            {
                return InternalResultType.Normal;
            }
            if (!DDCCode.IsImage(DDCCode.FileName2MimeType(attachData.DDC_attach_fileName)))
            {
                return InternalResultType.Normal;
            }

            // A non-empty EXIF date already on the attachment is used without calling the server.
            if (null != attachData.DDC_attach_exifPhotoDate && 0 < attachData.DDC_attach_exifPhotoDate.Length)
            {
                noteListData.DDC_nlist_shoteDate = attachData.DDC_attach_exifPhotoDate;
                return InternalResultType.Normal;
            }
            if (Numbering.IsTemporaryId(noteListData.DDC_nlist_notebookId) || Numbering.IsTemporaryId(attachData.DDC_attach_contentsId))
            {
                //登録前

                //新規登録実行中に他の一覧取得REST実行
                //新規登録途中のデータを始めて配信された際に発生
                return InternalResultType.Normal;
            }

            // Offline gives Warning rather than Error so that StartUpdate tries again after the
            // interval.
            if (!Utility.IsOnline())
            {
                return InternalResultType.Warning;
            }

            // A null or empty auth key is treated like offline.
            if (null == SessionEntity.AuthKey || 0 == SessionEntity.AuthKey.Length)
            {
                return InternalResultType.Warning;
            }

            RestJsonResultEntity getPropResult;

            try
            {
                getPropResult = RestControle.DDC_REST_getAttachmentProperty(noteData.DDC_note_drawerId, noteData.DDC_note_binderId, noteData.DDC_note_notebookId, attachData.DDC_attach_contentsId);
            }
            catch (Exception)
            {
                // A thrown REST call ends as Error, which stops StartUpdate's retries.
                return InternalResultType.Error;
            }

            switch (getPropResult.Result)
            {
                case RestControle.RestResultType.Normal:
                    {
                        // Applies the returned properties to the attachment and copies the date
                        // only if it is now non-empty. A response without a date still counts as
                        // Normal.
                        attachData.SetAttribute(getPropResult.ProcResultData);
                        if (null != attachData.DDC_attach_exifPhotoDate && 0 < attachData.DDC_attach_exifPhotoDate.Length)
                        {
                            noteListData.DDC_nlist_shoteDate = attachData.DDC_attach_exifPhotoDate;
                        }
                    }
                    break;
                case RestControle.RestResultType.AuthError:
                    {
                        return InternalResultType.Warning;
                    }
                // The server reports no such attachment, so there is nothing to fetch and the step
                // counts as finished.
                case RestControle.RestResultType.NoneAttachment:
                    {
                        return InternalResultType.Normal;
                    }
                default:
                    {
                        return InternalResultType.Error;
                    }
            }
            return InternalResultType.Normal;
        }


        /// <summary>
        /// Stamps each tag entry version 1, flagging the favourite tag on the way. Ids in the error
        /// list, locked entries and delete-state entries are skipped.
        /// </summary>
        private InternalResultType RunTagListVersionUp()
        {
            var tagLst = LocalCacheManager.GetTagList();
            if (null == tagLst)
            {
                return InternalResultType.Normal;
            }
            // A list-level version of 1 or more means the migration already finished.
            if (1 <= tagLst.DDC_tlist_CacheVersion)
            {
                return InternalResultType.Normal;
            }

            //バージョンアップ実施
            var tagIds = new List<string>(LocalCacheManager.GetTagIdList());
            foreach (var tagId in tagIds)
            {
                Data.TagListData tagListData = null;
                // When the lock can't be taken, the id is skipped without a release, and the entry
                // stays pending.
                if (!LocalCacheManager.GetUpdateTagListData(tagId, ref tagListData))
                {
                    //TagListData取得失敗はロックを取得できなかったケースなのでスキップ
                    continue;
                }
                try
                {
                    if (null == tagListData)
                    {
                        continue;
                    }
                    // An entry already above 1 is only clamped to 1.
                    if (1 == tagListData.DDC_tlist_CacheVersion)
                    {
                        continue;
                    }
                    else if (1 < tagListData.DDC_tlist_CacheVersion)
                    {
                        //ダウングレード
                        tagListData.DDC_tlist_CacheVersion = 1;
                        continue;
                    }
                    // Tags whose index write failed in the notebook step stay at the old version,
                    // so the step reports Warning and the next attempt retries them.
                    if (_ErrorTagIdList.Contains(tagId))
                    {
                        continue;
                    }
                    switch (tagListData.DDC_tlist_status)
                    {
                        case DDCCode.TagSyncStatus.WaitDelete:
                        case DDCCode.TagSyncStatus.UnderDelete:
                            continue;
                    }
                    // Marks the entry whose text matches the favourite tag text.
                    if (DDCCode.GetFavoriteTagText() == tagListData.DDC_tlist_tagText)
                    {
                        tagListData.DDC_tlist_isFavoriteTag = true;
                    }
                    tagListData.DDC_tlist_CacheVersion = 1;
                }
                finally
                {
                    LocalCacheManager.ReleaseTagListUpdate(tagId);
                }
            }
            // Pending means not at version 1 and not in a delete state. Zero pending stamps the
            // list.
            var unCacheUpdateItem = tagLst.GetInternalTagData().Values.Where(item => item.DDC_tlist_CacheVersion != 1 && item.DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete && item.DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete).Select(item => item.DDC_tlist_tagId);
            InternalResultType result = InternalResultType.Normal;
            if (0 == unCacheUpdateItem.Count())
            {
                tagLst.DDC_tlist_CacheVersion = 1;
                result = InternalResultType.Normal;
            }
            else
            {
                result = InternalResultType.Warning;
            }
            // Saved on every outcome. A save failure gives Warning even when every entry was
            // stamped.
            try
            {
                LocalCacheManager.SaveTaglistAsync();
            }
            catch (Exception)
            {
                result = InternalResultType.Warning;
            }

            return result;
        }
        /// <summary>
        /// Writes version 1 into the current user's setting and saves it. A save failure gives
        /// Warning, so StartUpdate retries.
        /// </summary>
        private InternalResultType RunUserSettingVersionUp()
        {
            var userData = UserSettingManager.GetCurrentUser();
            if (null == userData)
            {
                return InternalResultType.Normal;
            }
            userData.CacheVersion = 1;
            InternalResultType result = InternalResultType.Normal;
            try
            {
                UserSettingManager.SaveAsync(userData);
            }
            catch (Exception)
            {
                result = InternalResultType.Warning;
            }
            return result;
        }


        /// <summary>
        /// Stamps each notebook entry version 1 without migrating any data. Entries being edited,
        /// locked or in a delete state are left alone.
        /// </summary>
        private InternalResultType RunNotebookListVersionDown()
        {
            var noteLst = LocalCacheManager.GetNotebookList();
            if (null == noteLst)
            {
                return InternalResultType.Normal;
            }
            // Only an exact 1 counts as done, so a list version below 1 is also processed here.
            if (1 == noteLst.DDC_nlist_CacheVersion)
            {
                return InternalResultType.Normal;
            }

            //バージョンダウン実施
            var noteIds = new List<string>(LocalCacheManager.GetNotebookIdList());
            foreach (var noteId in noteIds)
            {
                Data.NotebookListData noteLstData = null;
                // When the lock can't be taken, the id is skipped without a release, and the entry
                // stays pending.
                if (!LocalCacheManager.GetUpdateNoteListData(noteId, ref noteLstData))
                {
                    //NotebookListData取得失敗はロックを取得できなかったケースなのでスキップ
                    continue;
                }
                try
                {

                    if (null == noteLstData)
                    {
                        continue;
                    }

                    if (true == noteLstData.DDC_nlist_isEditing)
                    {
                        continue;
                    }

                    if (1 == noteLstData.DDC_nlist_CacheVersion)
                    {
                        continue;
                    }

                    switch (noteLstData.DDC_nlist_status)
                    {
                        case DDCCode.NotebookSyncStatus.WaitDelete:
                        case DDCCode.NotebookSyncStatus.UnderDelete:
                            continue;
                    }

                    // The entry is only re-stamped. Its flags and tag index are left as they are.
                    noteLstData.DDC_nlist_CacheVersion = 1;

                }
                finally
                {
                    LocalCacheManager.ReleaseNotebookListUpdate(noteId);
                }
            }
            // Any entry left pending, such as one being edited, gives Warning, and StartUpdate
            // retries.
            var unCacheUpdateItem = noteLst.GetInternalNotebookData().Values.Where(item => item.DDC_nlist_CacheVersion != 1 && item.DDC_nlist_status != DDCCode.NotebookSyncStatus.WaitDelete && item.DDC_nlist_status != DDCCode.NotebookSyncStatus.UnderDelete).Select(item => item.DDC_nlist_notebookId);
            InternalResultType result = InternalResultType.Normal;
            if (0 == unCacheUpdateItem.Count())
            {
                noteLst.DDC_nlist_CacheVersion = 1;
                result = InternalResultType.Normal;
            }
            else
            {
                result = InternalResultType.Warning;
            }
            try
            {
                // A save failure lowers Normal to Warning.
                LocalCacheManager.SaveNotebookListAsync();
            }
            catch (Exception)
            {
                if (InternalResultType.Normal == result)
                {
                    result = InternalResultType.Warning;
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the migration path, this has no favourite flagging and no error-tag skipping.
        /// Every tag not in a delete state is simply stamped 1.
        /// </summary>
        private InternalResultType RunTagListVersionDown()
        {
            var tagLst = LocalCacheManager.GetTagList();
            if (null == tagLst)
            {
                return InternalResultType.Normal;
            }
            // Only an exact 1 counts as done, so a list version below 1 is also processed here.
            if (1 == tagLst.DDC_tlist_CacheVersion)
            {
                return InternalResultType.Normal;
            }

            //バージョンダウン実施
            var tagIds = new List<string>(LocalCacheManager.GetTagIdList());
            foreach (var tagId in tagIds)
            {
                Data.TagListData tagListData = null;
                if (!LocalCacheManager.GetUpdateTagListData(tagId, ref tagListData))
                {
                    //TagListData取得失敗はロックを取得できなかったケースなのでスキップ
                    continue;
                }
                try
                {
                    if (null == tagListData)
                    {
                        continue;
                    }
                    if (1 == tagListData.DDC_tlist_CacheVersion)
                    {
                        continue;
                    }
                    switch (tagListData.DDC_tlist_status)
                    {
                        case DDCCode.TagSyncStatus.WaitDelete:
                        case DDCCode.TagSyncStatus.UnderDelete:
                            continue;
                    }
                    tagListData.DDC_tlist_CacheVersion = 1;
                }
                finally
                {
                    LocalCacheManager.ReleaseTagListUpdate(tagId);
                }
            }
            // Pending means not at version 1 and not in a delete state. Zero pending stamps the
            // list, and anything left gives Warning.
            var unCacheUpdateItem = tagLst.GetInternalTagData().Values.Where(item => item.DDC_tlist_CacheVersion != 1 && item.DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete && item.DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete).Select(item => item.DDC_tlist_tagId); 
            InternalResultType result = InternalResultType.Normal;
            if (0 == unCacheUpdateItem.Count())
            {
                tagLst.DDC_tlist_CacheVersion = 1;
                result = InternalResultType.Normal;
            }
            else
            {
                result = InternalResultType.Warning;
            }
            try
            {
                LocalCacheManager.SaveTaglistAsync();
            }
            catch (Exception)
            {
                // A save failure gives Warning even when every entry was stamped.
                result = InternalResultType.Warning;
            }
            return result;
        }

        /// <summary>
        /// Same as the migration path: the user setting is stamped 1 and saved, and a save failure
        /// gives Warning.
        /// </summary>
        private InternalResultType RunUserSettingVersionDown()
        {
            var userData = UserSettingManager.GetCurrentUser();
            if (null == userData)
            {
                return InternalResultType.Normal;
            }
            userData.CacheVersion = 1;
            InternalResultType result = InternalResultType.Normal;
            try
            {
                UserSettingManager.SaveAsync(userData);
            }
            catch (Exception)
            {
                result = InternalResultType.Warning;
            }
            return result;
        }
    }
}
