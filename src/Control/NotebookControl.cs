/*
 * Manages notebooks in the local cache and keeps them in step with the server: it creates local
 * notebooks under temporary IDs, registers, updates, copies, deletes and downloads them, and sorts
 * the notebook list. The register, update, delete and download operations first take a
 * per-notebook update lock through LocalCacheManager.GetUpdateNoteListData and release it in a
 * finally block with ReleaseNotebookListUpdate. When that lock cannot be taken, they return
 * UpdateThreadConflict. Each operation moves the list entry through NotebookSyncStatus values such
 * as WaitRegist, UnderRegist, WaitUpdate, Synchronized and WaitDelete, and saves the note and the
 * list around every REST call, so a failed or offline attempt leaves a status a later call can
 * resume from. After registration, CreateNotebookAsync moves the list entry, cache directory and
 * tag index from the temporary ID to the server's ID, and TagIdCheckAsync replaces temporary tag
 * IDs before any upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using System.Drawing.Imaging;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
    /// Notebook関連の処理制御
    /// </summary>
    public class NotebookControl
    {
		#region Public メソッド
		/// <summary>
		/// 新規ノートブック作成
		/// </summary>
		/// <param name="attachmentFile">追加するファイル</param>
		/// <param name="title">ノートブック名</param>
		/// <returns>新規ノートブック</returns>
		public static NoteData CreateNewNotebookAsync(StorageFile attachmentFile, string title, DDCCode.NotebookKind kind = DDCCode.NotebookKind.Unknown)
        {
            // Creates a notebook only in the local cache, under a temporary ID, with one page that
            // holds the optional attachment; nothing is sent to the server here. The list entry is
            // saved with status WaitRegist, so CreateNotebookAsync can register it later. Returns
            // null when no temporary ID can be numbered. If the first page cannot be built, it
            // removes the half-built cache directory and throws DDCControlException WDCE0095. A
            // kind other than Unknown overrides the kind inferred from the attachment.
            string notebookId = Numbering.GetTemporaryNotebookID();
            if (notebookId == null)
            {
                return null;
            }

            UserSettingEntity userData = UserSettingManager.GetCurrentUser();

            // The note directory is looked up from the current user's drawer directory and the
            // temporary ID. CreateNewNotepageAsync copies the attachment and writes the empty
            // writing page into it.
            StorageFolder drawerDir = CacheDirectoryAccesor.GetDrawersDirAsync(userData.UserId, LocalCacheManager.DrawerId);
            StorageFolder noteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, notebookId, false);

            // A null title is stored as an empty string. CreateNotebookAsync later replaces an
            // empty title with "No Title" when it registers the note.
            NoteData data = new NoteData();
            if (title != null)
            {
                data.DDC_note_notebookTitle = title;
            }
            else
            {
                data.DDC_note_notebookTitle = "";
            }
            // One timestamp serves as the list entry's create, update and read dates. The
            // zero-padded "yyyy/MM/dd HH:mm:ss" text sorts in time order as plain text, which
            // SortNoteList relies on because it orders these strings directly.
            String currentTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            data.DDC_note_drawerId = LocalCacheManager.DrawerId;
            data.DDC_note_binderId = LocalCacheManager.BinderId;
            data.DDC_note_notebookId = notebookId;

            // Every new notebook starts with the system tag at SystemTagList[1], the one the kind
            // switch below maps to Memo. Once the real kind is known, the block near the end
            // removes it and adds the tag for that kind. If the session has no ID for this tag, no
            // tag is added.
            String systemTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[1]);
            if (systemTagId != null)
            {
                data.DDC_note_add_tagid(systemTagId);
            }

            // firstPage and noteEx are declared outside the try so the error can be handled after
            // it; the page is attached to the note only when it was created without an exception.
            NotePageData firstPage = null;
            DDCControlException noteEx = null;
            // Pageを追加
            try
            {
                firstPage = CreateNewNotepageAsync(data, attachmentFile, noteDir);
                data.DDC_note_add_page(firstPage);
            }
            catch (DDCControlException e)
            {
                noteEx = e;
            }

            // エラーが発生していれば、キャッシュを削除して
            // Exceptionを再スローする。
            if (noteEx != null)
            {
                // Removing the cache is best effort: its failure is swallowed, so the caller sees
                // the page error wrapped as WDCE0095 rather than a cleanup error.
                try
                {
                    CacheDirectoryAccesor.DeleteNoteCacheAsync(drawerDir, notebookId);
                }

                catch (Exception) { }

                throw new Common.DDCControlException("WDCE0095", noteEx);
            }

            // ローカルNoteリストにアイテムの追加
            // アイテムデータの作成
            NotebookListData listData = new NotebookListData();
            // For an attachment, the list entry takes its MIME type from the file name, a
            // thumbnail for image types, and the attachment size. Without an attachment, these
            // fields keep NotebookListData's defaults.
            if (attachmentFile != null)
            {
                listData.DDC_nlist_mimeType = DDCCode.FileName2MimeType(attachmentFile.Name);

                // サムネイルファイル作成
                switch (listData.DDC_nlist_mimeType)
                {
                    case DDCCode.MimeType.JPEG:
                    case DDCCode.MimeType.PNG:
                    case DDCCode.MimeType.BMP:
                    case DDCCode.MimeType.GIF:
                    case DDCCode.MimeType.TIFF:
                        // For the five image types, the thumbnail is built from the copy of the
                        // attachment placed in the note directory, not from the caller's file. The
                        // loop only picks the page's first attachment.
                        AttachmentPropertyData firstAttach = null;
                        firstPage.DDC_page_get_all_attachs();
                        foreach (AttachmentPropertyData attach
                            in firstPage.DDC_page_get_all_attachs())
                        {
                            firstAttach = attach;
                            break;
                        }

                        StorageFile outAttachmentFile = null;
                        // A failed thumbnail does not stop creation: any exception is swallowed,
                        // outAttachmentFile stays null, and the list entry gets no thumbnail info.
                        // The shoot date is the EXIF date that CreateNewAttachmentAsync reads only
                        // for JPEG files; it is empty when none was found.
                        try
                        {
                            StorageFile attachFile = null;
                            if (firstAttach != null)
                            {
                                attachFile = CacheDirectoryAccesor.GetAttachmentFileAsync(noteDir, firstAttach, false);
                                listData.DDC_nlist_shoteDate = firstAttach.DDC_attach_exifPhotoDate;
                            }
                            if (attachFile != null)
                            {
                                outAttachmentFile = ImageControl.CreateThumbnailFile(noteDir, attachFile, null);
                            }
                        }
                        catch { }

                        if (outAttachmentFile != null)
                        {
                            ListControl.UpdateThumbnailFileInfoAsync(listData, outAttachmentFile);
                        }

                        break;
                }
                // The size recorded in the list comes from the caller's file, not from the copy in
                // the note directory.
                ListControl.UpdateAttachFileSize(listData, attachmentFile);
            }
            listData.DDC_nlist_notebookId = data.DDC_note_notebookId;
            listData.DDC_nlist_notebookTitle = data.DDC_note_notebookTitle;
            listData.DDC_nlist_pageCount = data.DDC_note_pageCount;
            listData.DDC_nlist_createDate = currentTime;
            listData.DDC_nlist_updateDate = currentTime;
            listData.DDC_nlist_readDate = currentTime;
            // Setting this flag true marks the local cache as complete for this note.
            // GetNoteBookAsync returns the cached note without downloading while this flag is true
            // and the status allows cache use.
            listData.DDC_nlist_isNeedAttDownload = true;

            // Kind choice, traced: with kind Unknown and no attachment, the notebook is Memo; with
            // a PNG attachment it is Photo; with any non-image MIME type it is File. Index [0]
            // below always finds an element, because a non-null attachmentFile either added an
            // attachment to firstPage or made CreateNewNotepageAsync throw.
            if (kind != DDCCode.NotebookKind.Unknown)
            {
                listData.DDC_nlist_notebookKind = kind;
            }
            else
            {
                if (attachmentFile == null)
                {
                    listData.DDC_nlist_notebookKind = DDCCode.NotebookKind.Memo;
                }
                else
                {
                    AttachmentPropertyData apdata = new List<AttachmentPropertyData>(firstPage.DDC_page_get_all_attachs())[0];
                    switch (apdata.DDC_attach_mimeType)
                    {
                        case DDCCode.MimeType.JPEG:
                        case DDCCode.MimeType.PNG:
                        case DDCCode.MimeType.BMP:
                        case DDCCode.MimeType.GIF:
                        case DDCCode.MimeType.TIFF:
                            listData.DDC_nlist_notebookKind = DDCCode.NotebookKind.Photo;
                            break;

                        default:
                            listData.DDC_nlist_notebookKind = DDCCode.NotebookKind.File;
                            break;
                    }
                }
            }

            // ノートブックの種別毎のタグ追加
            {
                // Maps the final kind to its system tag: Photo to SystemTagList[0], Memo to [1],
                // Webclip to [2] and File to [3]. CreateNotebookAsync and UpdateNoteBookAsync use
                // the same mapping. For any other kind, no tag is found and the Memo tag added
                // earlier stays.
                string notebookKindTagId = null;
                switch (listData.DDC_nlist_notebookKind)
                {
                    case DDCCode.NotebookKind.Photo:
                        notebookKindTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[0]);
                        break;
                    case DDCCode.NotebookKind.Memo:
                        notebookKindTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[1]);
                        break;
                    case DDCCode.NotebookKind.Webclip:
                        notebookKindTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[2]);
                        break;
                    case DDCCode.NotebookKind.File:
                        notebookKindTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[3]);
                        break;
                }

                // The starting Memo tag is removed before the kind tag is added, so a Photo note
                // does not also carry the Memo tag. For a Memo notebook, the same tag is removed
                // and added back.
                if (notebookKindTagId != null)
                {
                    data.DDC_note_remove_tagid(systemTagId);// Memo種タグの削除
                    data.DDC_note_add_tagid(notebookKindTagId);
                }
            }

            // With status WaitRegist and a complete detail flag, the entry waits for registration
            // and needs no detail download from the server.
            listData.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);
            listData.DDC_nlist_isCompleteDownloadDetail = true;

            // The entry is added to the in-memory list first. The note data is then saved under
            // the temporary ID, so CreateNotebookAsync and GetNoteBookAsync can load it, and
            // finally the list is saved.
            LocalCacheManager.AddNotebookListData(listData);
            // Note情報の保存
            LocalCacheManager.SaveNotebookDataAsync(data);
            LocalCacheManager.SaveNotebookListAsync();

            return data;
        }

        /// <summary>
        /// 新規ページ作成
        /// </summary>
        /// <param name="newNotebookData">Notebookの情報</param>
        /// <param name="attachmentFile">追加ファイル情報(""は空白ページで、nullは仮添付作成無し)</param>
        /// <param name="temporaryDir">ノートキャッシュディレクトリ</param>
        /// <returns>新規NotePageData</returns>
        public static NotePageData CreateNewNotepageAsync(NoteData newNotebookData, StorageFile attachmentFile, StorageFolder temporaryDir)
        {
            // Builds a page object for newNotebookData but does not add it to the notebook;
            // CreateNewNotebookAsync adds it itself. The page number is one past the notebook's
            // current page count, as a string: a note with 0 pages gets "1", one with 2 pages gets
            // "3". Every page gets an empty writing page file in temporaryDir under a temporary
            // content ID. Any failure surfaces as DDCControlException WDCE0095.
            NotePageData data = new NotePageData();

            int newPageDataIndex = newNotebookData.DDC_note_pageCount + 1;
            data.DDC_page_pageNo = newPageDataIndex.ToString();

            // 仮添付作成
            if (attachmentFile != null)
            {
                // A null attachmentFile gives a page without an attachment. Otherwise,
                // CreateNewAttachmentAsync copies the file into temporaryDir and its metadata is
                // added to the page.
                AttachmentPropertyData attachData = CreateNewAttachmentAsync(attachmentFile, temporaryDir);
                if (attachData != null)
                {
                    data.DDC_page_add_attach(attachData);
                }
                else
                {
                    throw new Common.DDCControlException("WDCE0095");
                }
            }

            // 仮Contentsファイル作成
            try
            {
                // The order matters: the temporary content ID is set first, then the default file
                // name is computed from the page data, and only then is the writing page file
                // looked up by that data. That file's content type becomes the page's writing file
                // type.
                data.DDC_page_writingContentsId = Numbering.GetTemporaryContentsID();
                data.DDC_page_writingFileName
                    = CacheDirectoryAccesor.GetDefaultWritingPageFileName(data);
                StorageFile tempWritingPageFile
                    = CacheDirectoryAccesor.GetWritingPageFileAsync(temporaryDir,
                    data, true);
                WritingPage tempWritintPage = new WritingPage();
                // An empty WritingPage is saved for this page through LocalCacheManager, so the
                // new page has a writing file to load before anything is drawn on it.
                LocalCacheManager.SaveWritingPageAsync(newNotebookData, data, tempWritintPage);
                data.DDC_page_writingFileType = tempWritingPageFile.ContentType;
            }
            catch (Exception e)
            {
                throw new Common.DDCControlException("WDCE0095", e);
            }

            return data;
        }

        /// <summary>
        /// 新規添付ファイル作成
        /// </summary>
        /// <param name="srcFile">作成の基となるファイルのファイルオブジェクト</param>
        /// <param name="noteCacheDir">キャッシュの入っていたDirecory</param>
        /// <returns></returns>
        public static AttachmentPropertyData CreateNewAttachmentAsync(StorageFile srcFile, StorageFolder noteCacheDir, String fileName = null)
        {
            // Copies srcFile into noteCacheDir and builds its AttachmentPropertyData. This holds a
            // temporary content ID, the source's creation time, the copy's content type, empty
            // document fields, the size in kilobytes and, for JPEG, the EXIF shooting date.
            // fileName, when given, replaces the name derived from srcFile.Name. A failed copy
            // throws WDCE0095; failures reading the size or EXIF data only give 0 and an empty
            // date.
            AttachmentPropertyData data = new AttachmentPropertyData();
            // ファイル名の設定
            if (fileName == null)
            {
                data.DDC_attach_fileName = CacheDirectoryAccesor.GetDefaultAttachmentFileName(srcFile.Name);
            }
            else
            {
                data.DDC_attach_fileName = fileName;
            }
            // ファイル名の長さの置き換え
            data.DDC_attach_fileName = Utility.ChopFilenameForUpload(noteCacheDir, data.DDC_attach_fileName);

            StorageFile attachmentFile;
            try
            {
                // Both a given name and a default name pass through ChopFilenameForUpload with the
                // target directory first, so the stored name and the copied file share one
                // shortened value. ReplaceExisting overwrites any cached file with that name, so
                // two attachments that end up with the same name share one file.
                attachmentFile = srcFile.CopyAsync(noteCacheDir, data.DDC_attach_fileName, NameCollisionOption.ReplaceExisting);
            }
            catch (Exception e)
            {
                throw new Common.DDCControlException("WDCE0095", e);
            }


            // Times use the same "yyyy/MM/dd HH:mm:ss" text form as the rest of the cache.
            data.DDC_attach_timeStamp = srcFile.DateCreated.ToString("yyyy/MM/dd HH:mm:ss");
            data.DDC_attach_contentsId = Numbering.GetTemporaryContentsID();
            data.DDC_attach_fileType = attachmentFile.ContentType;
            data.DDC_attach_documentTitle = "";
            data.DDC_attach_documentSubTitle = "";
            data.DDC_attach_documentKeyword = "";
            // The registering user name stays empty here; the existing note says it is set when
            // the REST call runs.
            data.DDC_attach_registUserName = "";                            // RESTの実施時設定

            // ファイルサイズ取得
            try
            {
                // The size is read from the copy in the note directory. stream.Size is unsigned,
                // so values above Int64.MaxValue are clamped before the cast. The size is stored
                // in kilobytes, rounded up: 0 bytes gives 0, 1 byte gives 1, 1024 gives 1, 1025
                // gives 2. If the copy cannot be opened, the size becomes 0.
                using (IRandomAccessStream stream = attachmentFile.OpenReadAsync())
                {
                    Int64 Size;
                    if (stream.Size > Int64.MaxValue)
                    {
                        // オーバーフロー
                        Size = Int64.MaxValue;
                    }
                    else
                        Size = (Int64)stream.Size;
                    data.DDC_attach_fileSize = (Int64)Math.Ceiling((double)Size / 1024);
                }
            }
            catch
            {
                data.DDC_attach_fileSize = 0;
            }

            // The shooting date is read from the source file's path with System.Drawing. The EXIF
            // DateTimeOriginal tag (0x9003) is tried first, then the TIFF DateTime tag (0x0132).
            // When neither is present, the date is left empty.
            if (data.DDC_attach_mimeType == DDCCode.MimeType.JPEG)
            {
                // 拡張情報からEXIF撮影日を取得する
                System.Drawing.Bitmap pictureBitmap = null;
                try
                {
                    pictureBitmap = new System.Drawing.Bitmap(srcFile.Path);

                    int[] Ids = pictureBitmap.PropertyIdList;
                    int dateTagIndex = Array.IndexOf(Ids, 0x9003/*36867*/);
                    if (dateTagIndex == -1)
                    {
                        dateTagIndex = Array.IndexOf(Ids, 0x0132/*306*/);
                        if (dateTagIndex == -1)
                        {
                            data.DDC_attach_exifPhotoDate = "";
                        }
                    }
                    if (dateTagIndex != -1)
                    {
                        // The index found in PropertyIdList picks the item from PropertyItems. The
                        // first 19 ASCII bytes hold the EXIF "yyyy:MM:dd HH:mm:ss" text, which is
                        // reparsed into the cache's "yyyy/MM/dd HH:mm:ss" form. A shorter value or
                        // unparsable text throws and lands in the catch below.
                        PropertyItem dateItem = pictureBitmap.PropertyItems[dateTagIndex];
                        String exifDate = Encoding.ASCII.GetString(dateItem.Value, 0, 19);
                        String PhotoDate = DateTime.ParseExact(exifDate, "yyyy:MM:dd HH:mm:ss", null).ToString("yyyy/MM/dd HH:mm:ss");

                        data.DDC_attach_exifPhotoDate = PhotoDate;
                    }
                }
                catch
                {
                    // Any failure while reading the image or its date gives an empty date. The
                    // early return still runs the finally block, which disposes the bitmap.
                    data.DDC_attach_exifPhotoDate = "";
                    return data;
                }
                finally
                {
                    // Disposing releases the bitmap's hold on the source file. Errors from Dispose
                    // are ignored so they cannot replace the result.
                    if (pictureBitmap != null)
                    {
                        try
                        {
                            pictureBitmap.Dispose();
                        }
                        catch { }
                    }
                }

            }
            return data;
        }

        /// <summary>
        /// 添付ファイルの更新処理
        /// </summary>
        /// <param name="drawerDir"></param>
        /// <param name="noteData"></param>
        /// <param name="notebookListData"></param>
        private static void UpdateAttachmentAsync(StorageFolder drawerDir, NoteData noteData, NotebookListData notebookListData)
        {
            // Refreshes the list entry's thumbnail and attachment size from the attachment files
            // present in the note's cache directory. Every attachment on every page is visited in
            // turn, so with several attachments the last one visited decides the final thumbnail
            // and size. UpdateNoteBookAsync calls this before its tag check.
            StorageFolder noteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, noteData.DDC_note_notebookId, false);
            // 画像の場合のみキャッシュ作成
            foreach (NotePageData pdata in noteData.DDC_note_get_all_pages())
            {
                foreach (AttachmentPropertyData adata in pdata.DDC_page_get_all_attachs())
                {
                    StorageFile outAttachmentFile = null;
                    StorageFile AttachmentFile = null;
                    try
                    {
                        // A failed lookup is treated the same as a missing file.
                        AttachmentFile = CacheDirectoryAccesor.GetAttachmentFileAsync(noteDir, adata, false);
                    }
                    catch { }
                    if (AttachmentFile != null)
                    {
                        // Only the five image types get a new thumbnail. For other types, or when
                        // thumbnail creation returns null, the cached thumbnail file is deleted so
                        // the list stops showing an image from an earlier attachment.
                        // UpdateThumbnailFileInfoAsync is then given null for the thumbnail.
                        switch (adata.DDC_attach_mimeType)
                        {
                            case DDCCode.MimeType.JPEG:
                            case DDCCode.MimeType.PNG:
                            case DDCCode.MimeType.BMP:
                            case DDCCode.MimeType.GIF:
                            case DDCCode.MimeType.TIFF:
                                outAttachmentFile = ImageControl.CreateThumbnailFile(noteDir, AttachmentFile, notebookListData);
                                break;
                        }

                        if (outAttachmentFile == null)
                        {
                            try
                            {
                                outAttachmentFile = CacheDirectoryAccesor.GetThumbnailFileAsync(noteDir, notebookListData, false);
                                if (outAttachmentFile != null)
                                {
                                    outAttachmentFile.DeleteAsync();
                                }
                                outAttachmentFile = null;
                            }
                            catch { }
                        }
                        ListControl.UpdateThumbnailFileInfoAsync(notebookListData, outAttachmentFile);
                        ListControl.UpdateAttachFileSize(notebookListData, AttachmentFile);
                    }
                    else
                    {
                        // The attachment is not in the cache. Only when
                        // DDC_nlist_isNeedAttDownload is true, as GetNoteBookAsync sets it after a
                        // full download, is the thumbnail deleted and the size updated with a null
                        // file. When the flag is false, the entry is left unchanged.
                        if (notebookListData.DDC_nlist_isNeedAttDownload)
                        {
                            try
                            {
                                outAttachmentFile = CacheDirectoryAccesor.GetThumbnailFileAsync(noteDir, notebookListData, false);
                                if (outAttachmentFile != null)
                                {
                                    outAttachmentFile.DeleteAsync();
                                }
                                outAttachmentFile = null;
                            }
                            catch { }

                            ListControl.UpdateThumbnailFileInfoAsync(notebookListData, outAttachmentFile);
                            ListControl.UpdateAttachFileSize(notebookListData, AttachmentFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 添付削除処理
        /// 
        /// 削除前にキャッシュに残っていた、添付ファイルおよびサムネイルファイルのを削除し、
        /// 添付情報を削除する
        /// </summary>
        /// <param name="noteData">Noteの情報</param>
        public static void DeleteAttachmentAsync(NoteData noteData)
        {
            // NOTEリスト情報の取得
            UserSettingEntity userData = UserSettingManager.GetCurrentUser();
            // Removes every attachment from every page of noteData. It deletes each attachment's
            // cached file and the note's thumbnail, then clears the list entry's size, MIME type,
            // shoot date and thumbnail info. Returns without doing anything when the notebook's
            // update lock cannot be taken. Only the in-memory objects change here; nothing is
            // saved to the cache or sent to the server.
            StorageFolder drawerDir = CacheDirectoryAccesor.GetDrawersDirAsync(userData.UserId, noteData.DDC_note_drawerId);
            StorageFolder noteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, noteData.DDC_note_notebookId, false);
            NotebookListData notebookListData = null;
            if (false == LocalCacheManager.GetUpdateNoteListData(noteData.DDC_note_notebookId, ref notebookListData))
            {
                return;
            }

            try
            {
                // キャッシュ削除
                foreach (NotePageData page in noteData.DDC_note_get_all_pages())
                {
                    foreach (String ContentId in page.DDC_page_get_all_attache_contentIds())
                    {
                        // Failed file deletions are swallowed per content ID, so the attachment
                        // metadata is still removed from the page even when its file stayed. The
                        // thumbnail is looked up again for each attachment and deleted through
                        // DeleteThumnailFileAsync whenever it is still there.
                        try
                        {
                            StorageFile attachmentFile = CacheDirectoryAccesor.GetAttachmentFileAsync(noteDir, page.DDC_page_get_attach(ContentId), false);
                            StorageFile thumbnailFile = CacheDirectoryAccesor.GetThumbnailFileAsync(noteDir, notebookListData, false);

                            if (attachmentFile != null)
                            {
                                attachmentFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
                            }

                            if (thumbnailFile != null)
                            {
                                CacheDirectoryAccesor.DeleteThumnailFileAsync(noteDir);
                            }
                        }
                        catch { }

                        // 添付情報削除
                        page.DDC_page_remove_attach(page.DDC_page_get_attach(ContentId));
                    }


                }
                // 表示情報の変更
                notebookListData.DDC_nlist_attachFileSize = 0;
                // With MIME type Unknown, an empty shoot date and size 0, the list entry looks
                // like a notebook without attachments.
                notebookListData.DDC_nlist_mimeType = DDCCode.MimeType.Unknown;
                notebookListData.DDC_nlist_shoteDate = "";
                ListControl.UpdateThumbnailFileInfoAsync(notebookListData, null);
            }
            finally
            {
                // The finally releases the lock even when a page operation throws.
                LocalCacheManager.ReleaseNotebookListUpdate(noteData.DDC_note_notebookId);
            }
        }

        /// <summary>
        /// Notebook作成処理
        /// </summary>
        /// <param name="noteData">Note作成情報</param>
        /// <returns>作成結果情報</returns>
        public static NotebookResultEntity CreateNotebookAsync(NoteData noteData, bool isOfflineMode = false)
        {
            // Registers a locally created notebook with the server, or marks it WaitRegist when
            // offline. It checks the notebook list cache, the tag list cache and the current user
            // in that order, each with its own result code. On success, the temporary ID is
            // replaced by the server's ID: the list entry, cache directory and tag index move to
            // the new ID, and the old entry is deleted. Returns the server's note data after
            // registration, or noteData itself when the note is only saved locally.
            if (false == LocalCacheManager.IsExistNotebookListCache())
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.NoneNotebookCache, null);
            }

            if (false == LocalCacheManager.IsExistTagListCache())
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.NoneTagCache, null);
            }

            UserSettingEntity userData = UserSettingManager.GetCurrentUser();
            if (userData == null)
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.UnknownUserId, null);
            }

            // NOTEリスト情報の取得
            String noteId = noteData.DDC_note_notebookId;
            // The update lock is taken on the temporary ID. The finally block releases whatever ID
            // noteId holds at that moment, which is the server ID after a successful registration.
            NotebookListData notebookListData = null;
            if (false == LocalCacheManager.GetUpdateNoteListData(noteId, ref notebookListData))
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.UpdateThreadConflict, null);
            }

            NoteData newData = new NoteData();

            try
            {

                StorageFolder drawerDir = CacheDirectoryAccesor.GetDrawersDirAsync(userData.UserId, noteData.DDC_note_drawerId);

                //tagIDの新規登録allpage処理
                //タグリストにない、新規作成タグが関連付けられているかチェック
                //新規作成タグが関連付けられていれば、サーバへ作成依頼
                //全タグの登録IDが取得出来たらnoteDataのtagIDを登録IDに変更
                //
                //tag列挙の更新
                //Note一覧の更新状態を待機登録中に変更
                //noteControlを利用して、Note情報を更新
                //Note更新状態を更新待機に変更

                // システムタグの削除
                List<String> removeNoteTags = new List<String>();

                // All system tags are stripped, and at most one, for the list entry's current
                // kind, is added back, so a notebook whose kind changed does not keep its old kind
                // tag. The tags are collected first and removed in a second loop because
                // DDC_note_noteTags is being enumerated in the first.
                foreach (String tagID in noteData.DDC_note_noteTags)
                {
                    if (SessionEntity.IsSystemTag(tagID))
                    {
                        removeNoteTags.Add(tagID);
                    }
                }

                foreach (String tagID in removeNoteTags)
                {
                    noteData.DDC_note_remove_tagid(tagID);
                }

                // システムタグの追加
                string notebookKindTagId = null;
                switch (notebookListData.DDC_nlist_notebookKind)
                {
                    case DDCCode.NotebookKind.Photo:
                        notebookKindTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[0]);
                        break;
                    case DDCCode.NotebookKind.Memo:
                        notebookKindTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[1]);
                        break;
                    case DDCCode.NotebookKind.Webclip:
                        notebookKindTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[2]);
                        break;
                    case DDCCode.NotebookKind.File:
                        notebookKindTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[3]);
                        break;
                }

                if (notebookKindTagId != null)
                {
                    noteData.DDC_note_add_tagid(notebookKindTagId);
                }

                // TagIdCheckAsync replaces registered temporary tag IDs, drops unknown tags, and
                // sets the status to WaitRegist or WaitTagUpdate. When it leaves WaitTagUpdate,
                // the note is only saved with a new update date and Normal is returned with
                // noteData, without registering.
                DDCCode.DataControlResultType tagresultCode = TagIdCheckAsync(noteData, notebookListData, DDCCode.NotebookSyncStatus.WaitRegist);

                switch (tagresultCode)
                {
                    case DDCCode.DataControlResultType.UpdateThreadConflict:                        // 更新スレッドと、処理スレッドがバッティング
                        return new NotebookResultEntity(DDCCode.DataControlResultType.UpdateThreadConflict, null);
                    default:
                        // タグに更新がかかったケース
                        // この時、更新待機中となるため、新規登録は実施しない
                        if (notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.WaitTagUpdate)
                        {
                            // 更新日を新しく設定してキャッシュにタグ情報を変更した旨保存
                            notebookListData.DDC_nlist_updateDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            LocalCacheManager.SaveNotebookDataAsync(noteData);
                            LocalCacheManager.SaveNotebookListAsync();
                            return new NotebookResultEntity(DDCCode.DataControlResultType.Normal, noteData);
                        }
                        break;
                }

                // 作成前の一時ノートブックID
                String oldNoteId = noteData.DDC_note_notebookId;
                
                // Notebook名が未入力において、未入力の場合NoTitleを設定する
                if (noteData.DDC_note_notebookTitle == null
                    || noteData.DDC_note_notebookTitle.Length == 0)
                {
                    // An empty or missing title is sent as "No Title".
                    noteData.DDC_note_notebookTitle = "No Title";
                }

                // オンラインの場合はREST送信
                if (!isOfflineMode && Utility.IsOnline())
                {
                    // Both the note and the list are saved with status UnderRegist before the
                    // call. Every failure path below sets WaitRegist again and saves the list, so
                    // the note stays queued for another attempt. isOfflineMode lets callers such
                    // as CopyNoteBookAsync only queue the note even when online.
                    notebookListData.SetStatus(DDCCode.NotebookSyncStatus.UnderRegist);
                    notebookListData.DDC_nlist_updateDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

                    // Noteキャッシュファイルの保存
                    LocalCacheManager.SaveNotebookDataAsync(noteData);
                    LocalCacheManager.SaveNotebookListAsync();

                    RestJsonResultEntity jsonResult = null;

                    // The exception is held until the status is reset and saved, and only then
                    // rethrown.
                    Exception ex = null;
                    try
                    {
                        jsonResult = RestControle.DDC_REST_createNotebook(userData, notebookListData, noteData);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                    if (ex != null)
                    {
                        notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);
                        LocalCacheManager.SaveNotebookListAsync();
                        throw ex;
                    }
                    // AuthError, CreateNumLimitError and StorageAmountUsedError return a result
                    // code with no data. Any other result except Normal throws WDCE0109, as
                    // DDCServerException when the server sent a status.
                    switch (jsonResult.Result)
                    {
                        case RestControle.RestResultType.AuthError:                     // 認証エラー
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);
                            LocalCacheManager.SaveNotebookListAsync();
                            return new NotebookResultEntity(DDCCode.DataControlResultType.AuthError, null);
                        case RestControle.RestResultType.CreateNumLimitError:           // 保存上限エラー
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);
                            LocalCacheManager.SaveNotebookListAsync();
                            return new NotebookResultEntity(DDCCode.DataControlResultType.CreateNumLimitError, null);
                        case RestControle.RestResultType.StorageAmountUsedError:        // ストレージ容量オーバー
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);
                            LocalCacheManager.SaveNotebookListAsync();
                            return new NotebookResultEntity(DDCCode.DataControlResultType.StorageAmountUsedError, null);
                        case RestControle.RestResultType.NoneTag:                       // タグが存在しない（この時点ではありえない。Tagの書き込み待ち状態を経由するはず）
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);
                            LocalCacheManager.SaveNotebookListAsync();
                            return new NotebookResultEntity(DDCCode.DataControlResultType.StorageAmountUsedError, null);
                        default:                                                        // 上記以外のエラー
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);
                            LocalCacheManager.SaveNotebookListAsync();
                            if (jsonResult.Status == null)
                            {
                                throw new DDCControlException("WDCE0109");
                            }
                            else
                            {
                                throw new DDCServerException(jsonResult.Status, "WDCE0109");
                            }
                        case RestControle.RestResultType.Normal:                        // 正常
                            JsonObject noteDataReceivePacket = jsonResult.ProcResultData;

                            // The server's response becomes newData. SetExifData copies the EXIF
                            // fields of the local first attachment into it, so locally read values
                            // survive the round trip.
                            newData = NoteData.ValueOf(noteDataReceivePacket);
                            SetExifData(noteData, newData);

                            // 受信したデータでNotebook一覧情報を更新する
                            NotebookListData saveListData = notebookListData.DeepCopy();
                            // saveListData is a copy taken before SetNoteData, so it still
                            // describes the temporary ID (kept in oldNoteId). The old entry is
                            // removed, then both the copy and the updated entry are added, and the
                            // copy is marked WaitDelete for the deletion at the end.
                            notebookListData.SetNoteData(newData);
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.Unsynchronized);
                            notebookListData.DDC_nlist_syncDate = "";
                            notebookListData.DDC_nlist_isCompleteDownloadDetail = false;
                            notebookListData.DDC_nlist_isNeedAttDownload = false;
                            notebookListData.DDC_nlist_updateDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            
                            LocalCacheManager.RemoveNotebookListData(oldNoteId);
                            LocalCacheManager.AddNotebookListData(saveListData);
                            LocalCacheManager.AddNotebookListData(notebookListData);
                            saveListData.SetStatus(DDCCode.NotebookSyncStatus.WaitDelete);

                            // Noteキャッシュファイルの保存
                            LocalCacheManager.SaveNotebookDataAsync(newData);
                            LocalCacheManager.SaveNotebookListAsync();


                            // The lock on the temporary ID is released and a lock on the server ID
                            // is taken; the finally block releases the latter. Releasing the old
                            // ID also lets DeleteNoteBookAsync take its own lock on it at the end
                            // of this case.
                            LocalCacheManager.ReleaseNotebookListUpdate(noteId);

                            noteId = newData.DDC_note_notebookId;
                            LocalCacheManager.GetUpdateNoteListData(noteId, ref notebookListData);

                            Exception CopyEx = null;
                            // ディレクトリ全体のコピー
                            try
                            {
                                // The whole note directory is copied from the temporary ID to the
                                // server ID. A failure throws WDCE0067 even though the server
                                // already holds the notebook.
                                CacheDirectoryAccesor.CopyNoteDirAsync(drawerDir, oldNoteId, newData.DDC_note_notebookId);
                            }
                            catch (Exception e)
                            {
                                CopyEx = e;
                            }
                            //エラー発生していたら
                            //エラーを再スロー
                            if (CopyEx != null)
                            {
                                throw new DDCControlException("WDCE0067", CopyEx);
                            }

                            StorageFolder newNoteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, newData.DDC_note_notebookId, false);
                            // サムネイルファイル作成
                            StorageFile thumbnailFile = CacheDirectoryAccesor.GetThumbnailFileAsync(newNoteDir, notebookListData, false);
                            // The thumbnail is looked up in the new directory; if one exists, its
                            // info is recorded again for the new location.
                            if (thumbnailFile != null)
                            {
                                ListControl.UpdateThumbnailFileInfoAsync(notebookListData, thumbnailFile);
                            }
                            // After the copy, the entry is Synchronized with the server's sync
                            // date, and both download flags are true because the local copy is
                            // complete.
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.Synchronized);
                            notebookListData.DDC_nlist_syncDate = newData.DDC_note_syncDate;
                            notebookListData.DDC_nlist_isCompleteDownloadDetail = true;
                            notebookListData.DDC_nlist_isNeedAttDownload = true;
                            
                            LocalCacheManager.SaveNotebookListAsync();

                            // Tag index entries for the temporary ID are moved to the new note. If
                            // that collides with another thread, UpdateThreadConflict is returned
                            // even though the notebook is registered.
                            if (false == TagControl.UpdateTagListIndexMultiAsync(newData, oldNoteId))
                            {
                                return new NotebookResultEntity(DDCCode.DataControlResultType.UpdateThreadConflict, null);
                            }

                            notebookListData.NotifyViewDataChange();

                            // 古いディレクトリの処理を開始
                            try
                            {
                                // The temporary entry and its directory are removed through
                                // DeleteNoteBookAsync in offline mode, so no delete request is
                                // sent; for a temporary ID, that call deletes the cache and list
                                // entry locally. Errors are ignored because the registered
                                // notebook already exists.
                                DeleteNoteBookAsync(oldNoteId, true);// オフラインモード
                            }
                            catch { }

                            break;
                    }
                }
                else
                {
                    // Offline: only the update date and WaitRegist are saved. The note keeps its
                    // temporary ID until a later online call.
                    notebookListData.DDC_nlist_updateDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);

                    LocalCacheManager.SaveNotebookDataAsync(noteData);
                    LocalCacheManager.SaveNotebookListAsync();

                    return new NotebookResultEntity(DDCCode.DataControlResultType.Normal, noteData);
                }
            }
            finally
            {
                // Releases the lock on the ID now in noteId: the temporary ID on every exit before
                // the swap, the server ID afterwards.
                if (noteId != null)
                {
                    LocalCacheManager.ReleaseNotebookListUpdate(noteId);
                }
            }
            return new NotebookResultEntity(DDCCode.DataControlResultType.Normal, newData);
        }

        /// <summary>
        /// Notebook更新処理
        /// </summary>
        /// <param name="noteData">Note作成情報</param>
        /// <returns>作成結果</returns>
        public static NotebookResultEntity UpdateNoteBookAsync(NoteData noteData, bool isOfflineMode = false)
        {
            // Updates without rebuilding the kind tags (kind Unknown).
            return UpdateNoteBookAsync(noteData, isOfflineMode, DDCCode.NotebookKind.Unknown);
        }

        /// <summary>
        ///     Notebook更新処理
        /// </summary>
        /// <param name="noteData">Note作成情報</param>
        /// <param name="notebookKind">ノートブックの種別</param>
        /// <returns>作成結果</returns>
        public static NotebookResultEntity UpdateNoteBookAsync(NoteData noteData, bool isOfflineMode, DDCCode.NotebookKind notebookKind)
        {
            // Saves local edits of a notebook and uploads them when online. A notebook still
            // carrying a temporary ID is handed to CreateNotebookAsync. When the server reports
            // the notebook missing or changed elsewhere, the local version can be re-created as a
            // new notebook under a new temporary ID, returning NotebookConflict. Offline, or with
            // isOfflineMode, the note is only saved with status WaitUpdate.
            if (false == LocalCacheManager.IsExistNotebookListCache())
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.NoneNotebookCache, null);
            }

            if (false == LocalCacheManager.IsExistTagListCache())
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.NoneTagCache, null);
            }

            UserSettingEntity userData = UserSettingManager.GetCurrentUser();
            if (userData == null)
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.UnknownUserId, null);
            }
            StorageFolder drawerDir = CacheDirectoryAccesor.GetDrawersDirAsync(userData.UserId, noteData.DDC_note_drawerId);

            // ノートブック情報の取得
            String notebookId = noteData.DDC_note_notebookId;
            NotebookListData notebookListData = null;
            // notebookId holds the ID whose lock the finally block releases. Paths that release
            // the lock themselves set it to null first, so the finally block does not release it
            // again.
            if (false == LocalCacheManager.GetUpdateNoteListData(notebookId, ref notebookListData))
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.UpdateThreadConflict, null);
            }

            try
            {
                // ノートブックの種別指定の場合、ノートブックの種別毎のタグを変更する
                if (notebookKind != DDCCode.NotebookKind.Unknown)
                {
                    // システムタグの削除
                    List<String> removeNoteTags = new List<String>();

                    foreach (String tagID in noteData.DDC_note_noteTags)
                    {
                        if (SessionEntity.IsSystemTag(tagID))
                        {
                            removeNoteTags.Add(tagID);
                        }
                    }

                    foreach (String tagID in removeNoteTags)
                    {
                        noteData.DDC_note_remove_tagid(tagID);
                    }

                    // システムタグの追加
                    string notebookKindTagId = null;
                    // With an explicit kind, the system tags are rebuilt as in
                    // CreateNotebookAsync. The tag chosen comes from the list entry's
                    // DDC_nlist_notebookKind; the notebookKind argument only decides whether the
                    // rebuild happens.
                    switch (notebookListData.DDC_nlist_notebookKind)
                    {
                        case DDCCode.NotebookKind.Photo:
                            notebookKindTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[0]);
                            break;
                        case DDCCode.NotebookKind.Memo:
                            notebookKindTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[1]);
                            break;
                        case DDCCode.NotebookKind.Webclip:
                            notebookKindTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[2]);
                            break;
                        case DDCCode.NotebookKind.File:
                            notebookKindTagId = SessionEntity.GetSystemTagId(DDCCode.SystemTagList[3]);
                            break;
                    }

                    if (notebookKindTagId != null)
                    {
                        noteData.DDC_note_add_tagid(notebookKindTagId);
                    }
                }
                // Cached attachment files and thumbnails are refreshed before the tag check, so
                // the list shows the current attachment whether or not the upload below succeeds.
                UpdateAttachmentAsync(drawerDir, noteData, notebookListData);
                CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, noteData.DDC_note_notebookId, false);
                
                //tagIDの新規登録allpage処理
                //タグリストにない、新規作成タグが関連付けられているかチェック
                //新規作成タグが関連付けられていれば、サーバへ作成依頼
                //全タグの登録IDが取得出来たらnoteDataのtagIDを登録IDに変更
                //
                //tag列挙の更新
                //Note一覧の更新状態を更新待機に変更
                //noteControlを利用して、Note情報を更新
                //Note更新状態を更新待機に変更
                DDCCode.DataControlResultType tagResultCode = TagIdCheckAsync(noteData, notebookListData, DDCCode.NotebookSyncStatus.WaitUpdate);
                // As in CreateNotebookAsync, a WaitTagUpdate status left by TagIdCheckAsync means
                // the note is only saved locally.
                switch (tagResultCode)
                {
                    case DDCCode.DataControlResultType.UpdateThreadConflict:                        // 更新スレッドと、処理スレッドがバッティング
                        return new NotebookResultEntity(DDCCode.DataControlResultType.UpdateThreadConflict, null);
                    default:
                        // タグに更新がかかったケース
                        // この時、更新待機中となるため、新規登録は実施しない
                        if (notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.WaitTagUpdate)
                        {
                            // 更新日を新しく設定してキャッシュにタグ情報を変更した旨保存
                            notebookListData.DDC_nlist_updateDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            LocalCacheManager.SaveNotebookDataAsync(noteData);
                            LocalCacheManager.SaveNotebookListAsync();
                            return new NotebookResultEntity(DDCCode.DataControlResultType.Normal, noteData);
                        }
                        else if (Numbering.IsTemporaryId(noteData.DDC_note_notebookId))
                        {
                            // A temporary ID was never registered, so the note is saved as
                            // WaitRegist and passed to CreateNotebookAsync. The lock is released
                            // first because CreateNotebookAsync takes the lock on the same ID
                            // itself.
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);
                            LocalCacheManager.SaveNotebookDataAsync(noteData);
                            LocalCacheManager.SaveNotebookListAsync();

                            // 解放しないとNewで入っていくのが裏でループするため。。
                            LocalCacheManager.ReleaseNotebookListUpdate(notebookId);
                            notebookId = null;
                            return CreateNotebookAsync(noteData, isOfflineMode);
                        }

                        break;
                }

                // Notebook名が未入力において、未入力の場合NoTitleを設定する
                if (noteData.DDC_note_notebookTitle == null
                    || noteData.DDC_note_notebookTitle.Length == 0)
                {
                    noteData.DDC_note_notebookTitle = "No Title";
                }

                // オンラインの場合はREST送信
                if (!isOfflineMode && Utility.IsOnline())
                {
                    // Same pattern as registration: UnderUpdate is saved before the REST call, and
                    // every failure path restores WaitUpdate and saves the list.
                    notebookListData.SetStatus(DDCCode.NotebookSyncStatus.UnderUpdate);
                    notebookListData.DDC_nlist_updateDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    // Noteキャッシュファイルの保存
                    LocalCacheManager.SaveNotebookDataAsync(noteData);
                    LocalCacheManager.SaveNotebookListAsync();
                    RestJsonResultEntity jsonResult = null;

                    Exception ex = null;
                    try
                    {
                        jsonResult = RestControle.DDC_REST_updateNotebook(userData, notebookListData, noteData);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                    if (ex != null)
                    {
                        notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);
                        LocalCacheManager.SaveNotebookListAsync();
                        throw ex;
                    }
                    // AuthError and StorageAmountUsedError return their codes, NoneTag returns
                    // NoneUseTag, and unlisted results throw WDCE0110. NoneNotebook and
                    // UpdateConflictError share the conflict handling that follows.
                    switch (jsonResult.Result)
                    {
                        case RestControle.RestResultType.AuthError:                     // 認証エラー
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);
                            LocalCacheManager.SaveNotebookListAsync();
                            return new NotebookResultEntity(DDCCode.DataControlResultType.AuthError, null);
                        case RestControle.RestResultType.StorageAmountUsedError:        // ストレージ容量オーバー
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);
                            LocalCacheManager.SaveNotebookListAsync();
                            return new NotebookResultEntity(DDCCode.DataControlResultType.StorageAmountUsedError, null);
                        case RestControle.RestResultType.NoneNotebook:                  // ノートブックが存在しない。
                        case RestControle.RestResultType.UpdateConflictError:           // 更新情報が競合した場合 
                            // Notebookの紐づくページ、部品の競合が発生
                            if (jsonResult.Result == RestControle.RestResultType.NoneNotebook)
                            {
                                // NoneNotebook: the server copy is gone, so this entry is marked
                                // WaitDelete and the local data is cloned into a new notebook
                                // below. When DDC_nlist_isNeedAttDownload is false, the
                                // attachments were not fully downloaded, so
                                // NotebookConflictAndNoneDownload is returned instead.
                                notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitDelete);
                                //　ダウンロード済みではない時、変更するものがないため
                                //　新規作成の上再度ダウンロード実施
                                if (!notebookListData.DDC_nlist_isNeedAttDownload)
                                {
                                    return new NotebookResultEntity(DDCCode.DataControlResultType.NotebookConflictAndNoneDownload, null);
                                }
                            }
                            else
                            {
                                // UpdateConflictError: the server copy changed, so this entry
                                // becomes Unsynchronized. When attachments were not downloaded,
                                // the server version is fetched now with GetNoteBookAsync. The
                                // lock is released before that call because GetNoteBookAsync takes
                                // the same lock, and it is taken again afterwards. A fetch with no
                                // note data returns NotebookConflictAndNoneDownload.
                                notebookListData.SetStatus(DDCCode.NotebookSyncStatus.Unsynchronized);

                                //競合日時の場合で、解像度等、かなりパフォーマンスに影響を出すため
                                //現在ロード済み情報は維持し、次に指定されたタイミングで競合情報を取得しに行く
                                if (!notebookListData.DDC_nlist_isNeedAttDownload)
                                {
                                    // 競合しているノートブックの詳細情報を取得する。
                                    LocalCacheManager.ReleaseNotebookListUpdate(notebookId);
                                    NotebookResultEntity noteResult = GetNoteBookAsync(notebookListData.DDC_nlist_notebookId);
                                    notebookListData.DDC_nlist_isNeedAttDownload = false;
                                    notebookListData.DDC_nlist_isCompleteDownloadDetail = false;
                                    if (noteResult.resultNoteData == null)
                                    {
                                        //この時に戻ってくるのはPolicyConflictErrorのみ
                                        return new NotebookResultEntity(DDCCode.DataControlResultType.NotebookConflictAndNoneDownload, null);
                                    }
                                    else
                                    {
                                        // タグ操作がNoteList上で発生し
                                        // この競合処理に来た場合、Tag操作はこちらで取得した情報までしか影響がないため、選択中タグで再登録が走る可能性がある
                                        // そのため簡易的な対応として、注記するデータを取得し直す前に退避させておく
                                        if (!LocalCacheManager.GetUpdateNoteListData(notebookId, ref notebookListData))
                                        {
                                            // If another thread took the lock in the meantime, the
                                            // conflict handling stops here.
                                            return new NotebookResultEntity(DDCCode.DataControlResultType.UpdateThreadConflict, null);
                                        }

                                        // 退避がうまくいった場合は、タグ情報をその情報に置き換えて再度保存
                                        noteResult.resultNoteData.DDC_note_noteTags = noteData.DDC_note_noteTags;
                                        // The fetched data replaces noteData but keeps the tags
                                        // from the local edit, so the user's tags go into the
                                        // clone instead of being lost. The fetched note, with
                                        // those tags, is saved under the old ID.
                                        noteData = noteResult.resultNoteData;
                                        LocalCacheManager.SaveNotebookDataAsync(noteData);


                                        // isFavorite is true when the note carries the tag whose
                                        // text equals the favourite tag text; only the first
                                        // matching ID in the tag cache is checked. isUseTag is
                                        // true when the note carries any non-system tag that is
                                        // not waiting for or under deletion and is not the
                                        // favourite tag. Example: a note tagged only with the
                                        // favourite tag gets isFavorite true and isUseTag false.
                                        bool isFavorite = false;
                                        string favoriteTagText = DDCCode.GetFavoriteTagText();
                                        if (0 < noteData.DDC_note_tagCount)
                                        {
                                            IEnumerable<string> favTagIds
                                                = (from item
                                                   in LocalCacheManager.GetTagList().GetInternalTagData().Values
                                                   where item.DDC_tlist_tagText == favoriteTagText
                                                   select item.DDC_tlist_tagId);

                                            if (0 < favTagIds.Count())
                                            {
                                                isFavorite = noteData.DDC_note_exist_tagId(favTagIds.ToArray()[0]);
                                            }
                                        }

                                        // ユーザタグは削除されるはずがないという仮定を含む
                                        IEnumerable<string> userTagIds
                                            = (from item
                                               in LocalCacheManager.GetTagList().GetInternalTagData().Values
                                               where
                                                   (
                                                       (item.DDC_tlist_IsSystemTag == false)
                                                       && (item.DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete)
                                                       && (item.DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete)
                                                   )
                                                   && noteData.DDC_note_exist_tagId(item.DDC_tlist_tagId)
                                                   && (item.DDC_tlist_tagText != favoriteTagText)
                                               select item.DDC_tlist_tagId);

                                        notebookListData.DDC_nlist_isFavorite = isFavorite;
                                        notebookListData.DDC_nlist_isUseTag = (0 != userTagIds.Count());

                                        notebookListData.NotifyViewDataChange();

                                    }

                                    // 以降の処理ではダウンロードに伴いユーザ操作による変更は
                                    // UI上での編集の縛りが発生するため、気にしなくてもOK
                                }
                                else
                                {
                                    // 処理の都合上、バッティングしているケースで解像度等更新は厄介であるため
                                    // 添付強制ダウンロードや、解像度変更がバッティングしたケースで
                                    // 最初の一度はエラーで処理を返す
                                    notebookListData.DDC_nlist_isNeedAttDownload = false;
                                    notebookListData.DDC_nlist_isCompleteDownloadDetail = false;
                                }
                            }
                            // Both conflict cases now clone the local note and its list entry into
                            // a new notebook. The clone gets fresh create, update and read times,
                            // reset edit flags so its content counts as new, both download flags
                            // true, a new temporary ID and status WaitRegist.
                            NoteData saveData = noteData.DeepCopy();
                            NotebookListData listdata = notebookListData.DeepCopy();

                            // NotebookListの作成日・更新日は、新規作成と同一のサーバ状態であるため
                            // クライアント側で新規作成と同時刻にする
                            string updateTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            listdata.DDC_nlist_createDate = updateTime;
                            listdata.DDC_nlist_updateDate = updateTime;
                            listdata.DDC_nlist_readDate = updateTime;

                            // 保存内容を新規作成モードに変更
                            saveData.ResetContentsEditFlag();
                            listdata.DDC_nlist_isNeedAttDownload = true;
                            listdata.DDC_nlist_isCompleteDownloadDetail = true;
                    
                            // 新規IDの取得。
                            string newNotebookID = Numbering.GetTemporaryNotebookID();

                            // 新規IDが取得出来なかった場合は、日時を利用したオリジナルの一時IDで作成
                            bool isOriginalID = false;
                            // If no temporary ID can be numbered, one is built from local time as
                            // a hyphen followed by year through milliseconds
                            // ("-yyyyMMddHHmmssfff", 18 characters). isOriginalID records this,
                            // and such a clone is not registered during this call.
                            if (newNotebookID == null)
                            {
                                newNotebookID = DateTime.Now.ToString("-yyyyMMddHHmmssfff");
                                isOriginalID = true;
                            }
                            saveData.DDC_note_notebookId = newNotebookID;
                            listdata.DDC_nlist_notebookId = newNotebookID;
                            listdata.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);
                    
                            // ディレクトリの作成
                            Exception cacheEx = null; 
                            // ディレクトリ全体のコピー
                            try
                            {
                                // The old note's cache directory is copied to the new ID. On
                                // failure, the partial copy is deleted and WDCE0067 is thrown.
                                CacheDirectoryAccesor.CopyNoteDirAsync(drawerDir, noteData.DDC_note_notebookId, newNotebookID);
                            }
                            catch (Exception e)
                            {
                                cacheEx = e;
                            }
                            //エラー発生していたら
                            //コピー先のキャッシュを削除して
                            //エラーを再スロー
                            if (cacheEx != null)
                            {
                                CacheDirectoryAccesor.DeleteNoteCacheAsync(drawerDir, newNotebookID);
                                throw new DDCControlException("WDCE0067", cacheEx);
                            }

                            // The new list entry and note file are written only after the
                            // directory copy succeeded.
                            LocalCacheManager.AddNotebookListData(listdata);
                            LocalCacheManager.SaveNotebookDataAsync(saveData);
                            LocalCacheManager.SaveNotebookListAsync();

                            // For UpdateConflictError, the old notebook still exists on the
                            // server. Its local cache directory is deleted and rebuilt from the
                            // server: its lock is released, it gets a fresh thumbnail file name,
                            // its list detail is downloaded into its directory, and
                            // GetNoteBookAsync fetches its note data.
                            if (jsonResult.Result == RestControle.RestResultType.UpdateConflictError)
                            {
                                // 削除済み情報への追加はせず、一時的にキャッシュ削除
                                // 後ほど本来の作成にてキャッシュとして保存
                                CacheDirectoryAccesor.DeleteNoteCacheAsync(drawerDir, noteData.DDC_note_notebookId);

                                // The directory is looked up again after the deletion, as the
                                // target for DownloadListDetailAsync.
                                StorageFolder noteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, noteData.DDC_note_notebookId, false);
                                LocalCacheManager.ReleaseNotebookListUpdate(notebookId);
                                notebookId = null;
                                string thumuFileName = CacheDirectoryAccesor.CreateThumbnailFileName();
                                notebookListData.DDC_nlist_thumbnailName = thumuFileName;
                                notebookListData.DDC_nlist_updateDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

                                //新規サムネイルの作成
                                DDCCode.DataControlResultType ddcResult
                                      = ListControl.DownloadListDetailAsync(noteData.DDC_note_drawerId, noteData.DDC_note_binderId, noteData.DDC_note_notebookId, noteDir);

                                if (!((object)ddcResult).Equals(DDCCode.DataControlResultType.Normal))
                                {
                                    notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);
                                    return new NotebookResultEntity(ddcResult, null);
                                }

                                // 更新中に別のサーバ側からの更新入り、競合情報取得対象になった場合のみ
                                // 強制的に競合処理を再開するためGetNoteIDから再実施
                                NotebookResultEntity noteResult = GetNoteBookAsync(notebookListData.DDC_nlist_notebookId);
                                // If either download step fails, the old entry goes back to
                                // WaitUpdate and that step's result is returned with no data; the
                                // clone stays queued as WaitRegist.
                                if (noteResult.resultNoteData == null)
                                {
                                    // デカイサムネのリストは、そのままにしたほうがいいため
                                    // 状態を破棄せず、更新待機状態にする
                                    notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);
                                    return new NotebookResultEntity(noteResult.Result, null);
                                }
                                // 本来の処理に戻る
                            }
                            
                            // 一時キャッシュを使用し、Note新規作成処理開始
                            // 新規作成処理は、中間情報でデータがあった場合にそちらを利用するため
                            // (その場合は競合処理をが実施される)
                            // ここでTagリストの保存は実施していないため、状態が戻らなくても問題ない
                            if (isOriginalID)
                            {
                                // A clone with a time-based ID stays in the cache as WaitRegist,
                                // and NotebookConflict is returned without data.
                                notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);
                                return new NotebookResultEntity(DDCCode.DataControlResultType.NotebookConflict, null);
                            }

                            // isOfflineMode is passed on, so an offline caller only queues the
                            // clone. Any non-Normal result sets the original entry to WaitRegist
                            // and returns that result. On success, NotebookConflict is returned
                            // with the clone's note data, telling the caller the edit now lives in
                            // a new notebook.
                            NotebookResultEntity newCacheResult = CreateNotebookAsync(saveData, isOfflineMode);
                            if (newCacheResult.Result != DDCCode.DataControlResultType.Normal)
                            {
                                // これらのエラーは
                                // 作成中がコンフリクトしたケースで発生し得るエラーであるため
                                // 作成待機状態としてエラーを返す
                                notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);
                                return new NotebookResultEntity(newCacheResult.Result, null);
                            }

                            return new NotebookResultEntity(DDCCode.DataControlResultType.NotebookConflict, newCacheResult.resultNoteData);

                        // 以下のパターンで、更新がかかることはないものであるが念のため
                        case RestControle.RestResultType.NoneTag:
                            // NoneTag maps to NoneUseTag, with the entry left in WaitUpdate for
                            // retry.
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);
                            LocalCacheManager.SaveNotebookListAsync();
                            return new NotebookResultEntity(DDCCode.DataControlResultType.NoneUseTag, null);
                        default:
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);
                            LocalCacheManager.SaveNotebookListAsync();
                            if (jsonResult.Status == null)
                            {
                                throw new DDCControlException("WDCE0110");
                            }
                            else
                            {
                                throw new DDCServerException(jsonResult.Status, "WDCE0110");
                            }
                        case RestControle.RestResultType.Normal:                       // 正常
                            // Normal: the server's response replaces noteData, and SetExifData
                            // keeps the local EXIF values from a copy taken before the
                            // replacement. The edit flags are reset so the saved note has no
                            // pending edits, and the entry becomes Synchronized. The method then
                            // returns Normal with the server's data.
                            notebookListData.DDC_nlist_updateDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            NoteData beforeData = noteData.DeepCopy();
                            JsonObject noteDataReceivePacket = jsonResult.ProcResultData;
                            noteData = NoteData.ValueOf(noteDataReceivePacket);

                            SetExifData(beforeData, noteData);

                            // 受信したデータでノートブック一覧情報を更新する
                            notebookListData.SetNoteData(noteData);

                            // 更新内容をリセット
                            noteData.ResetContentsEditFlag();

                            notebookListData.DDC_nlist_updateDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.Synchronized);
                            
                            LocalCacheManager.SaveNotebookDataAsync(noteData);
                            LocalCacheManager.SaveNotebookListAsync();

                            break;
                    }
                }
                else
                {
                    // Offline: the note is saved locally as WaitUpdate for a later attempt.
                    notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);
                    notebookListData.DDC_nlist_updateDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

                    LocalCacheManager.SaveNotebookDataAsync(noteData);
                    LocalCacheManager.SaveNotebookListAsync();

                    return new NotebookResultEntity(DDCCode.DataControlResultType.Normal, noteData);
                }
            }
            finally
            {
                // The lock is released unless a path above already released it and cleared
                // notebookId.
                if (notebookId != null)
                {
                    LocalCacheManager.ReleaseNotebookListUpdate(notebookId);
                }
            }
            return new NotebookResultEntity(DDCCode.DataControlResultType.Normal, noteData);
        }

        /// <summary>
        /// Notebook削除処理
        /// </summary>
        /// <param name="notebookId"></param>
        /// <returns></returns>
        public static DDCCode.DataControlResultType DeleteNoteBookAsync(String notebookId, bool isOfflineMode = false)
        {

            // Deletes a notebook. A temporary ID was never registered, so its cache and list entry
            // are removed at once. Otherwise, when online, a server delete is requested and the
            // local data is removed once the server accepts it or reports the notebook gone or
            // changed; offline, the entry is only marked WaitDelete. With no list entry, it
            // returns Normal for a registered ID and NoneTemporaryIdNote for a temporary one.
            if (false == LocalCacheManager.IsExistNotebookListCache())
            {
                return DDCCode.DataControlResultType.NoneNotebookCache;
            }

            UserSettingEntity userData = UserSettingManager.GetCurrentUser();
            if (userData == null)
            {
                return DDCCode.DataControlResultType.UnknownUserId;
            }

            // ノートブック情報の取得
            NotebookListData notebookListData = null;
            if (false == LocalCacheManager.GetUpdateNoteListData(notebookId, ref notebookListData))
            {
                return DDCCode.DataControlResultType.UpdateThreadConflict;
            }

            try
            {
                if (notebookListData == null)
                {
                    if (Numbering.IsTemporaryId(notebookId))
                    {
                        return DDCCode.DataControlResultType.NoneTemporaryIdNote;// 存在しない
                    }
                    return DDCCode.DataControlResultType.Normal;// 存在しない
                }

                //　キャッシュ削除
                StorageFolder drawerDir = CacheDirectoryAccesor.GetDrawersDirAsync(userData.UserId, LocalCacheManager.DrawerId);

                // NOTEフォルダが存在する場合は、ノート削除
                StorageFolder noteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, notebookId, false);

                //tag列挙の更新。Note一覧の更新状態を削除待機中に変更。
                if (false == TagControl.RemoveTagListIndexMultiAsync(notebookId, false))
                {
                    // From here on, the tag index no longer refers to this note, even if a later
                    // step fails; a collision in that update returns UpdateThreadConflict.
                    return DDCCode.DataControlResultType.UpdateThreadConflict;
                }

                // そもそも存在しないノートブックのDelete要求は即時消去処理
                if (Numbering.IsTemporaryId(notebookId))
                {
                    // キャッシュは消去しておきたいが、もし消えていなくても問題はない
                    // キャッシュ削除前に一覧情報を消去する
                    try
                    {
                        // Failures deleting the cache are ignored; the list entry is removed and
                        // the list saved regardless.
                        CacheDirectoryAccesor.DeleteNoteCacheAsync(drawerDir, notebookId);
                    }
                    catch
                    {
                    }
                    LocalCacheManager.RemoveNotebookListData(notebookId);
                    LocalCacheManager.SaveNotebookListAsync();

                    return DDCCode.DataControlResultType.Normal;// 存在しない
                }
                
                // オンラインの場合はREST送信
                if (!isOfflineMode && Utility.IsOnline())
                {
                    // UnderDelete is saved before the request, and the server receives the entry's
                    // sync date along with the IDs. On an exception or an unlisted result, the
                    // status becomes WaitDelete and the error is rethrown or thrown as WDCE0055,
                    // so the delete can be retried.
                    notebookListData.SetStatus(DDCCode.NotebookSyncStatus.UnderDelete);
                    LocalCacheManager.SaveNotebookListAsync();

                    RestResultEntity resEntity = null;

                    Exception ex = null;
                    try
                    {
                        resEntity = RestControle.DDC_REST_deleteNotebook(LocalCacheManager.DrawerId,
                                                                         LocalCacheManager.BinderId,
                                                                         notebookListData.DDC_nlist_notebookId,
                                                                         notebookListData.DDC_nlist_syncDate);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                    if (ex != null)
                    {
                        notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitDelete);
                        LocalCacheManager.SaveNotebookListAsync();
                        throw ex;
                    }
                    switch (resEntity.Result)
                    {
                        // NoneNotebook, MoveConflictError and UpdateConflictError are handled like
                        // success: the local cache and list entry are removed.
                        case RestControle.RestResultType.NoneNotebook:
                        case RestControle.RestResultType.MoveConflictError:
                        case RestControle.RestResultType.UpdateConflictError:
                        case RestControle.RestResultType.Normal:
                            // 削除処理開始成功の場合、一覧とキャッシュを消去する
                            try
                            {
                                CacheDirectoryAccesor.DeleteNoteCacheAsync(drawerDir, notebookListData.DDC_nlist_notebookId);
                            }
                            catch { }
                            
                            LocalCacheManager.RemoveNotebookListData(notebookId);
                            LocalCacheManager.SaveNotebookListAsync();
                            break;
                        case RestControle.RestResultType.AuthError:  // 認証エラー
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitDelete);
                            LocalCacheManager.SaveNotebookListAsync();
                            return DDCCode.DataControlResultType.AuthError;
                        default:                                            // 上記以外のエラー
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitDelete);
                            LocalCacheManager.SaveNotebookListAsync();
                            if (resEntity.Status == null)
                            {
                                throw new DDCControlException("WDCE0055");
                            }
                            else
                            {
                                throw new DDCServerException(resEntity.Status, "WDCE0055");
                            }
                    }
                }
                else
                {
                    // Offline: WaitDelete marks the entry for a later delete, and SortNoteList
                    // already leaves it out of the list.
                    notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitDelete);
                    LocalCacheManager.SaveNotebookListAsync();
                }
            }
            finally
            {
                LocalCacheManager.ReleaseNotebookListUpdate(notebookId);
            }
            return DDCCode.DataControlResultType.Normal;
        }

        /// <summary>
        /// Notebookコピー処理
        /// </summary>
        /// <param name="notebookListData">コピー元のNotebook一覧情報</param>
        /// <returns>作成結果情報</returns>
        public static NotebookResultEntity CopyNoteBookAsync(NotebookListData notebookListData, bool isOfflineMode = false)
        {
            // Duplicates a notebook as a new local notebook and registers it in offline mode, so
            // the copy is saved with status WaitRegist and sent later. When the source note is not
            // cached, or its attachments are not fully downloaded, it is first fetched with
            // GetNoteBookAsync. Returns CreateNumLimitError when no temporary ID is available. A
            // non-Normal result from CreateNotebookAsync is returned together with the copied note
            // data.
            UserSettingEntity userData = UserSettingManager.GetCurrentUser();
            if (userData == null)
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.UnknownUserId, null);
            }

            if (false == LocalCacheManager.IsExistNotebookListCache())
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.NoneNotebookCache, null);
            }

            if (false == LocalCacheManager.IsExistTagListCache())
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.NoneTagCache, null);
            }

            String newNotebookId = Numbering.GetTemporaryNotebookID();

            if (newNotebookId == null)
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.CreateNumLimitError, null);
            }

            StorageFolder drawerDir = CacheDirectoryAccesor.GetDrawersDirAsync(userData.UserId, LocalCacheManager.DrawerId);

            // サムネイル作成
            // 画像の場合のみキャッシュ作成
            // キャッシュファイルは再生成させるために今はまだ作成しない
            StorageFolder noteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, notebookListData.DDC_nlist_notebookId, false);

            // ノートビュー描画用の情報の取得
            NoteData noteData = LocalCacheManager.LoadNotebookDataAsync(notebookListData.DDC_nlist_notebookId);
            // After a successful fetch, the note is reloaded from the cache under the returned ID;
            // a load exception gives NoneNoteDataCache.
            if (noteData == null || !notebookListData.DDC_nlist_isNeedAttDownload)
            {
                // NOTEの情報を取得
                NotebookResultEntity resultData = GetNoteBookAsync(notebookListData.DDC_nlist_notebookId);
                if (resultData.resultNoteData == null)
                {
                    return new NotebookResultEntity(resultData.Result, null);
                }


                try
                {
                    noteData = LocalCacheManager.LoadNotebookDataAsync(resultData.resultNoteData.DDC_note_notebookId);
                }
                catch (Exception)
                {
                    return new NotebookResultEntity(DDCCode.DataControlResultType.NoneNoteDataCache, null);
                }
            }
            // The loaded note object itself is renamed to the new ID and its edit flags reset, so
            // the copy counts as new content. Sync dates are cleared on both the note and the list
            // copy. The list copy gets a fresh create date but keeps the source's other list
            // fields, such as title, kind and thumbnail.
            noteData.DDC_note_notebookId = newNotebookId;
            noteData.ResetContentsEditFlag();

            // NOTEリスト更新監視リスト化
            NotebookListData saveListData = notebookListData.DeepCopy();

            noteData.DDC_note_notebookId = newNotebookId;

            saveListData.DDC_nlist_notebookId = newNotebookId;
            noteData.DDC_note_syncDate = "";
            saveListData.DDC_nlist_syncDate = "";
            saveListData.DDC_nlist_createDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

            // The list entry is added before the directory copy. On a failed copy, the new
            // directory is deleted and WDCE0047 is thrown.
            LocalCacheManager.AddNotebookListData(saveListData);

            Exception CopyEx = null;
            // ディレクトリ全体のコピー
            try
            {
                CacheDirectoryAccesor.CopyNoteDirAsync(drawerDir, notebookListData.DDC_nlist_notebookId, newNotebookId);
            }
            catch (Exception e)
            {
                CopyEx = e;
            }
            //エラー発生していたら
            //コピー先のキャッシュを削除して
            //エラーを再スロー
            if (CopyEx != null)
            {
                CacheDirectoryAccesor.DeleteNoteCacheAsync(drawerDir, newNotebookId);
                throw new DDCControlException("WDCE0047", CopyEx);
            }

            // Note情報の保存
            LocalCacheManager.SaveNotebookDataAsync(noteData);
            LocalCacheManager.SaveNotebookListAsync();

            // With isOfflineMode true, CreateNotebookAsync runs only its checks, the tag check and
            // its offline branch.
            NotebookResultEntity createResult = null;
            // 作成処理
            createResult = CreateNotebookAsync(noteData, true);
            if (createResult.Result != DDCCode.DataControlResultType.Normal)
            {
                return new NotebookResultEntity(createResult.Result, noteData);
            }

            return createResult;
        }

        /// <summary>
        ///	Notebook取得処理
        /// 
        ///	 ノート一覧画面、ノート画面の情報を取得する
        ///   <list type="bullet">
        ///    <item>ローカルNoteリストからNotebook情報取得</item>
        ///    <item>ノート情報取得</item>
        ///    <item>ローカルNote情報保存</item>
        ///    <item>ローカルNoteリスト情報書き換え</item>
        ///   </list>
        /// </summary>
        /// <param name="notebookId">NotebookのId</param>
        ///	<returns> Notebook取得結果データ</returns>
        public static NotebookResultEntity GetNoteBookAsync(
            String notebookId
            )
        {
            // Returns a notebook's note data: from the cache when possible, otherwise downloaded
            // from the server together with its attachments and writing pages. Cached data is
            // returned when the status allows cache use and DDC_nlist_isNeedAttDownload is true.
            // Otherwise the network is needed, and Offline is returned without it. After a full
            // download, the flag is set true, and Unsynchronized or WaitDownload entries become
            // Synchronized.
            if (false == LocalCacheManager.IsExistNotebookListCache())
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.NoneNotebookCache, null);
            }

            if (false == LocalCacheManager.IsExistTagListCache())
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.NoneTagCache, null);
            }

            UserSettingEntity userData = UserSettingManager.GetCurrentUser();
            if (userData == null)
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.UnknownUserId, null);
            }

            NoteData noteData = null;

            StorageFolder drawerDir
                = CacheDirectoryAccesor.GetDrawersDirAsync(userData.UserId,
                                                           LocalCacheManager.DrawerId);
            // NotebookIDに対応付けてNote一覧情報を取得する。
            NotebookListData notebookListData = null;
            // The lock on notebookId is held through the whole download, including every REST
            // call, and released in the finally block. UpdateNoteBookAsync releases its own lock
            // before calling this.
            if (false == LocalCacheManager.GetUpdateNoteListData(notebookId, ref notebookListData))
            {
                return new NotebookResultEntity(DDCCode.DataControlResultType.UpdateThreadConflict, null);
            }

            try
            {
                // 同時多重アクセスによる直前処理の結果、一覧の情報が無くなったような場合
                // エラー処理を入れる
                if (notebookListData == null)
                {
                    return new NotebookResultEntity(DDCCode.DataControlResultType.NoneNoteDataCache, null);
                }

                // 処理中の状態のNotebookは取得しない
                if (!(notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.Unsynchronized
                    || notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.WaitTagUpdate
                    || notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.Default
                    || notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.WaitUpdate
                    || notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.WaitDownload
                    || notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.WaitRegist
                    || notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.Synchronized))
                {
                    // The statuses accepted are Unsynchronized, WaitTagUpdate, Default,
                    // WaitUpdate, WaitDownload, WaitRegist and Synchronized. Any other, such as
                    // UnderRegist, UnderUpdate, UnderDelete or WaitDelete, returns NowEdit.
                    return new NotebookResultEntity(DDCCode.DataControlResultType.NowEdit, null);
                }

                // キャッシュを保持している状態の場合は、キャッシュを読み込む
                if (notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.WaitTagUpdate
                    || notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.Default
                    || Numbering.IsTemporaryId(notebookListData.DDC_nlist_notebookId)
                    || notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.WaitUpdate
                    || notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.Synchronized)
                {
                    // The cache is used for WaitTagUpdate, Default, WaitUpdate and Synchronized,
                    // and for any temporary ID. Unsynchronized, WaitDownload and a WaitRegist
                    // entry with a server ID skip the cache and go to the download.
                    noteData = LocalCacheManager.LoadNotebookDataAsync(notebookListData.DDC_nlist_notebookId);
                    // No cached note file: for Default status or a temporary ID, the entry is
                    // marked WaitDelete and NoneNoteDataCache is returned. Otherwise the flag is
                    // cleared so the download below runs.
                    if (noteData == null)
                    {
                        // サーバから取得できないNotebookのキャッシュが無い場合は削除待機にする
                        if ((notebookListData.DDC_nlist_status == DDCCode.NotebookSyncStatus.Default)
                             || Numbering.IsTemporaryId(notebookListData.DDC_nlist_notebookId))
                        {
                            notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitDelete);
                            return new NotebookResultEntity(DDCCode.DataControlResultType.NoneNoteDataCache, null);
                        }
                        notebookListData.DDC_nlist_isNeedAttDownload = false;
                    }
                    else
                    {
                        // Cached data still goes through TagIdCheckAsync. Because the current
                        // status is passed in, the status changes only when the check leaves
                        // WaitTagUpdate.
                        if (TagIdCheckAsync(noteData, notebookListData, notebookListData.DDC_nlist_status) == DDCCode.DataControlResultType.UpdateThreadConflict)
                        {
                            return new NotebookResultEntity(DDCCode.DataControlResultType.UpdateThreadConflict, null);
                        }

                        // 添付ファイルをダウンロード済みの場合は、キャッシュを結果として返す
                        if (notebookListData.DDC_nlist_isNeedAttDownload)
                        {
                            return new NotebookResultEntity(DDCCode.DataControlResultType.Normal, noteData);
                        }
                    }
                }

                if (!Utility.IsOnline())
                {
                    return new NotebookResultEntity(DDCCode.DataControlResultType.Offline, null);
                }
                //ディレクトリ取得
                StorageFolder noteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, notebookListData.DDC_nlist_notebookId, false);

                // The list is saved before the downloads, keeping any status or flag change made
                // above.
                LocalCacheManager.SaveNotebookListAsync();


                //
                // ここから処理を開始
                //

                // 詳細情報が取得されていないケースのみ
                // 一覧の詳細情報を取得しに行く。

                Exception ex = null;
                bool newFile = false;
                // There are two download routes. When the list detail has not been fetched,
                // DownloadListDetailAsync fetches it into the note directory and the note is
                // loaded from the cache. Otherwise, the note data is fetched directly with
                // getNotebookData.
                if (!notebookListData.DDC_nlist_isCompleteDownloadDetail)
                {
                    DDCCode.DataControlResultType listResult =
                    DDCCode.DataControlResultType.Normal;

                    try
                    {
                        listResult = ListControl.DownloadListDetailAsync(
                                    LocalCacheManager.DrawerId,
                                    LocalCacheManager.BinderId,
                                    notebookId,
                                    noteDir);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                    if (ex != null)
                    {
                        throw ex;
                    }

                    switch (listResult)
                    {
                        case DDCCode.DataControlResultType.Normal:
                            noteData = LocalCacheManager.LoadNotebookDataAsync(notebookId);
                            break;
                        // NoneNotebookCache from the detail download removes the local cache and
                        // list entry and returns NoneTarget.
                        case DDCCode.DataControlResultType.NoneNotebookCache:
                            // メモリ間競合したというパターン
                            // キャッシュ削除後、mainのReleaseNotebookCacheWatch()で解放してもらう
                            // ツリー情報の影響はないが、今回取りに来たって情報がなく直ちに保障は出来ないケース
                            try
                            {
                                CacheDirectoryAccesor.DeleteNoteCacheAsync(drawerDir, notebookListData.DDC_nlist_notebookId);
                            }
                            catch { }
                            LocalCacheManager.RemoveNotebookListData(notebookId);
                            LocalCacheManager.SaveNotebookListAsync();
                            return new NotebookResultEntity(DDCCode.DataControlResultType.NoneTarget, null);
                        default:
                            throw new DDCControlException("WDCE0044");
                    }
                }
                else
                {
                    //ノート情報取得
                    RestJsonResultEntity jsonResult = null;

                    //RESTの実行
                    try
                    {
                        jsonResult = RestControle.DDC_REST_getNotebookData(
                            LocalCacheManager.DrawerId,
                            LocalCacheManager.BinderId,
                            notebookListData.DDC_nlist_notebookId);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                    }
                    if (ex != null)
                    {
                        throw ex;
                    }
                    switch (jsonResult.Result)
                    {
                        case RestControle.RestResultType.AuthError:     //認証エラー
                            return new NotebookResultEntity(DDCCode.DataControlResultType.AuthError, null);
                        // The notebook no longer exists on the server, so its local cache and list
                        // entry are removed and NoneTarget is returned.
                        case RestControle.RestResultType.NoneNotebook:  //ノートブック無し
                            try
                            {
                                CacheDirectoryAccesor.DeleteNoteCacheAsync(drawerDir, notebookListData.DDC_nlist_notebookId);
                            }
                            catch { }
                            LocalCacheManager.RemoveNotebookListData(notebookId);
                            LocalCacheManager.SaveNotebookListAsync();
                            return new NotebookResultEntity(DDCCode.DataControlResultType.NoneTarget, null);
                        default:                                        //上記以外のエラー
                            if (jsonResult.Status == null)
                            {
                                throw new DDCControlException("WDCE0044");
                            }
                            else
                            {
                                throw new DDCServerException(jsonResult.Status, "WDCE0044");
                            }
                        case RestControle.RestResultType.Normal:        //正常
                            JsonObject noteDataReceivePacket = jsonResult.ProcResultData;
                            noteData = NoteData.ValueOf(noteDataReceivePacket);

                            // 同バージョンの場合はローカルを使用するため
                            // ダウンロードを行わない。
                            DateTime getTime = DateTime.Parse(noteData.DDC_note_syncDate);
                            DateTime saveTime = DateTime.Parse(notebookListData.DDC_nlist_syncDate);

                            // Both sync dates are parsed with DateTime.Parse in the current
                            // culture. newFile is true only when the server's date is later than
                            // the stored one, and it gates the thumbnail and shoot date refresh
                            // below; on the detail-download route it stays false.
                            if (saveTime < getTime)
                            {
                                newFile = true;
                            }
                            notebookListData.SetNoteData(noteData);
                            break;
                    }
                }

                // ダウンロードノートの添付・付箋を読み取る。
                AttachmentPropertyData mainAttachmentData = null;
                // Pages are processed in order. Each page's attachments are downloaded and their
                // properties fetched, or, for a page with none, the thumbnail is removed and the
                // entry becomes Memo; then the page's writing file is downloaded. The first error
                // ends the download, with the lock released in the finally block, and files
                // already downloaded stay in the directory.
                foreach (NotePageData pageData in noteData.DDC_note_get_all_pages())
                {
                    // 個別ページ情報の取得
                    if (0 < pageData.DDC_page_attachmentCount)
                    {
                        foreach (AttachmentPropertyData attachData
                            in pageData.DDC_page_get_all_attachs())
                        {
                            // 添付ファイル目から見るファイル名に　/ \ : * ? " < > | がきてしまっているとWin以下でエラーが出てしまうため
                            // これらを含まないファイル名に置き換える
                            string replaceFileName = Utility.ChopFilenameForUpload(noteDir, attachData.DDC_attach_fileName);
                            attachData.DDC_attach_fileName = replaceFileName;
                            // 添付ファイルの取得
                            RestFileResultEntity restResult = null;

                            try
                            {
                                restResult = RestControle.DDC_REST_getAttachmentFile(noteData.DDC_note_drawerId,
                                                                                          noteData.DDC_note_binderId,
                                                                                          noteData.DDC_note_notebookId,
                                                                                          attachData.DDC_attach_contentsId,
                                                                                          noteDir,
                                                                                          replaceFileName);
                            }
                            catch (Exception e)
                            {
                                ex = e;
                            }
                            // ex is shared with the earlier REST call; it is still null here
                            // because any earlier exception was already rethrown.
                            if (ex != null)
                            {
                                throw ex;
                            }
                            switch (restResult.Result)
                            {
                                case RestControle.RestResultType.Normal:        //正常
                                    // mainAttachmentData is the first successfully downloaded
                                    // attachment across all pages; UpdateNoteKindAsync later uses
                                    // it with the writing data.
                                    if (mainAttachmentData == null)
                                    {
                                        mainAttachmentData = attachData;
                                    }

                                    DDCCode.DataControlResultType getProperyResult
                                            = GetAttachmentFileProperty(
                                            noteData,
                                            notebookListData,
                                            attachData);

                                    // 添付プロパティで、ファイル名が変更になるケースがあるため
                                    // 待避処理
                                    attachData.DDC_attach_fileName = replaceFileName;
                                    // GetAttachmentFileProperty returns only Normal or AuthError
                                    // and throws for anything else, so an AuthError is the only
                                    // result that stops the download here.
                                    if (getProperyResult != DDCCode.DataControlResultType.Normal)
                                    {
                                        return new NotebookResultEntity(getProperyResult, null);
                                    }

                                    // Only when the server had a newer version: an image
                                    // attachment gets a new thumbnail from the downloaded file,
                                    // while other types leave thumbnailFile null. The size is
                                    // taken from the downloaded file. With several attachments,
                                    // the last one sets these values.
                                    if (newFile)
                                    {
                                        // リストのサムネイルと、撮影日の差し替え
                                        StorageFile thumbnailFile = null;

                                        //ディレクトリ取得
                                        StorageFolder noteDirlist = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, noteData.DDC_note_notebookId, false);

                                        if (restResult.OutFile != null)
                                        {
                                            switch (attachData.DDC_attach_mimeType)
                                            {
                                                case DDCCode.MimeType.JPEG:
                                                case DDCCode.MimeType.PNG:
                                                case DDCCode.MimeType.BMP:
                                                case DDCCode.MimeType.GIF:
                                                case DDCCode.MimeType.TIFF:
                                                    thumbnailFile = ImageControl.CreateThumbnailFile(noteDirlist, restResult.OutFile, notebookListData);
                                                    break;
                                            }
                                        }

                                        ListControl.UpdateThumbnailFileInfoAsync(notebookListData, thumbnailFile);
                                        ListControl.UpdateAttachFileSize(notebookListData, restResult.OutFile);

                                        notebookListData.NotifyViewDataChange();
                                    }

                                    break;

                                case RestControle.RestResultType.NoneTarget:    //対象資料無し
                                    return new NotebookResultEntity(DDCCode.DataControlResultType.NoneAttachmentFile, null);
                                case RestControle.RestResultType.AuthError:     //認証エラー
                                    return new NotebookResultEntity(DDCCode.DataControlResultType.AuthError, null);
                                default:                                        //上記以外のエラー
                                    throw new DDCControlException("WDCE0054");

                            }
                        }
                    }
                    else
                    {
                        // 添付を保持しないノートのサムネイルを消し
                        // ノートの種別を変更
                        try
                        {
                            // A page without attachments: the thumbnail is deleted on a
                            // best-effort basis, and the shoot date, MIME type, thumbnail info and
                            // size are cleared, with kind Memo. In a multi-page note, a later page
                            // without attachments overrides values set by an earlier page.
                            StorageFolder noteDirlist = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, noteData.DDC_note_notebookId, false);
                            StorageFile thumbnailFile
                                = CacheDirectoryAccesor.GetThumbnailFileAsync(noteDirlist, notebookListData, false);
                            if (thumbnailFile != null)
                            {
                                thumbnailFile.DeleteAsync();
                            }
                            thumbnailFile = null;
                        }
                        catch { }

                        notebookListData.DDC_nlist_shoteDate = "";
                        notebookListData.DDC_nlist_mimeType = DDCCode.MimeType.Unknown;
                        notebookListData.DDC_nlist_notebookKind = DDCCode.NotebookKind.Memo;

                        ListControl.UpdateThumbnailFileInfoAsync(notebookListData, null);
                        ListControl.UpdateAttachFileSize(notebookListData, (StorageFile)null);

                        notebookListData.NotifyViewDataChange();
                    }

                    // 付箋の取得
                    RestFileResultEntity restResultWriting = null;
                    
                    Exception exWrinting = null;
                    try
                    {
                        // Every page has its writing file downloaded, including pages without
                        // attachments.
                        restResultWriting = RestControle.DDC_REST_getWritingPage(
                                                                              noteData.DDC_note_drawerId,
                                                                              noteData.DDC_note_binderId,
                                                                              noteData.DDC_note_notebookId,
                                                                              pageData.DDC_page_writingContentsId,
                                                                              noteDir,
                                                                              pageData.DDC_page_writingFileName);
                    }
                    catch (Exception e)
                    {
                        exWrinting = e;
                    }

                    if (exWrinting != null)
                    {
                        throw exWrinting;
                    }

                    switch (restResultWriting.Result)
                    {
                        case RestControle.RestResultType.Normal:
                            // The writing data updates the memo summary shown in the list. The
                            // kind is updated only when an attachment was downloaded on this page
                            // or an earlier one.
                            WritingPage writingData = WritingPage.LoadAsync(restResultWriting.OutFile);

                            // ノート一覧の内容コメントを更新する。
                            ListControl.UpdateMemoSummary(notebookListData, writingData);

                            // ノート種別の更新
                            if (mainAttachmentData != null)
                            {
                                ListControl.UpdateNoteKindAsync(notebookListData, writingData, mainAttachmentData);
                            }
                            break;

                        case RestControle.RestResultType.AuthError:  //認証エラー
                            return new NotebookResultEntity(DDCCode.DataControlResultType.AuthError, null);
                        case RestControle.RestResultType.NoneTarget: //対象資料無し
                            return new NotebookResultEntity(DDCCode.DataControlResultType.NoneWritingFile, null);
                        default:                                     //上記以外のエラー
                            throw new DDCControlException("WDCE0046");
                    }

                }

                // 一覧からの操作等で、新規作成、更新完了に戻る可能性もあるため
                // この一連の処理で操作上変更になるのは、ダウンロード完了のみ
                if ((DDCCode.NotebookSyncStatus.Unsynchronized == notebookListData.DDC_nlist_status)
                     || (DDCCode.NotebookSyncStatus.WaitDownload == notebookListData.DDC_nlist_status))
                {
                    // Only Unsynchronized and WaitDownload become Synchronized; WaitUpdate,
                    // WaitRegist, WaitTagUpdate and Default are kept.
                    notebookListData.SetStatus(DDCCode.NotebookSyncStatus.Synchronized);
                }
                // Setting the flag true lets later calls return the cached data without
                // downloading again.
                notebookListData.DDC_nlist_isNeedAttDownload = true;
                LocalCacheManager.SaveNotebookListAsync();
                LocalCacheManager.SaveNotebookDataAsync(noteData);
            }
            finally
            {
                LocalCacheManager.ReleaseNotebookListUpdate(notebookId);
            }

            return new NotebookResultEntity(DDCCode.DataControlResultType.Normal, noteData);
        }

        /// <summary>
        /// 添付資料プロパティ取得処理
        /// </summary>
        /// <param name="noteData">NOTEの情報</param>
        /// <param name="notebookListData">NOTE一覧情報</param>
        /// <param name="attachmentData">添付資料プロパティ情報</param>
        /// <returns>実行結果</returns>
        private static DDCCode.DataControlResultType GetAttachmentFileProperty(
            NoteData noteData, NotebookListData notebookListData, AttachmentPropertyData attachmentData)
        {
            // 添付資料プロパティ取得RESTの実行
            RestJsonResultEntity jsonResult
                = RestControle.DDC_REST_getAttachmentProperty
                (
                        noteData.DDC_note_drawerId,
                        noteData.DDC_note_binderId,
                        noteData.DDC_note_notebookId,
                        attachmentData.DDC_attach_contentsId
                );

            // Fetches the server's properties for one attachment and copies them into
            // attachmentData with SetAttribute. The list entry's MIME type is then derived from
            // the attachment's file name, and its shoot date from the EXIF date. Returns AuthError
            // or Normal, and throws WDCE0092 for any other result, as DDCServerException when the
            // server sent a status. The default label comes before Normal, but switch labels match
            // by value, not position.
            switch (jsonResult.Result)
            {
                case RestControle.RestResultType.AuthError:     //認証エラー
                    return DDCCode.DataControlResultType.AuthError;
                default:                                        //上記以外のエラー
                    if (jsonResult.Status == null)
                    {
                        throw new DDCControlException("WDCE0092");
                    }
                    else
                    {
                        throw new DDCServerException(jsonResult.Status, "WDCE0092");
                    }

                case RestControle.RestResultType.Normal:    //正常
                    JsonObject attachmentDataReceivePacket = jsonResult.ProcResultData;

                    // 添付ファイルプロパティを取得する。
                    attachmentData.SetAttribute(attachmentDataReceivePacket);

                    // NOTEリストにmimeTypeを設定する。
                    notebookListData.DDC_nlist_mimeType
                        = DDCCode.FileName2MimeType(attachmentData.DDC_attach_fileName);
                    notebookListData.DDC_nlist_shoteDate
                        = attachmentData.DDC_attach_exifPhotoDate;
                    break;
            }
            return DDCCode.DataControlResultType.Normal;
        }

        /// <summary>
        /// Noteのタグ付けに関する処理を実施
        /// <list type="bullet">
        /// <item>仮タグIDのTagListからの検索</item>
        /// <item>仮タグから検索にヒットしたTagがない場合のnoteDataの仮タグ削除</item>
        /// <item>Note情報で登録されているタグがTaglistに存在しているかのチェック</item>
        /// <item>存在しないタグがタグの書き込み待ち状態ではないか</item>
        /// </list>
        /// </summary>
        /// <param name="noteData">note情報</param>
        /// <param name="notebookListData">notebook一覧情報</param>
        /// <param name="updateStatus">更新状態</param>
        private static DDCCode.DataControlResultType TagIdCheckAsync(
            NoteData noteData,
            NotebookListData notebookListData,
            DDCCode.NotebookSyncStatus updateStatus
            )
        {
            // Reconciles a note's tags with the cached tag list and sets the list entry's status.
            // Temporary tag IDs that the tag list maps to a registered tag are replaced by that
            // tag's ID. Unmatched temporary IDs, and registered IDs missing from the tag list, are
            // dropped. Index entries are added for kept tags and removed for tags still listing
            // this note. Returns UpdateThreadConflict as soon as an index update collides.
            TagList tl = LocalCacheManager.GetTagList();
            // Without a tag list nothing is checked, and the status is left unchanged.
            if (tl == null)
            {
                return DDCCode.DataControlResultType.Normal;
            }
            // 複数タグ以上の処理を纏めて実施することで、後の参照処理はデータが壊れてしまうことを恐れ
            // Noteデータ操作が完了してから取得済みのタグ情報は利用しない
            bool isTagListUpdate = false;
            bool isTagItemExistWaitingUpdate = false;

            List<String> unmatchedTagIds = new List<String>();
            List<String> searchBackTagID = noteData.DDC_note_noteTags;
            // ノートの所持するタグ毎にループ
            foreach (String currentTagId in searchBackTagID)
            {
                // 仮タグからの検索
                if (Numbering.IsTemporaryId(currentTagId))
                {
                    // 仮タグIDに紐付くデータを検索
                    IEnumerable<TagListData> temp
                        = from item
                          in tl.GetInternalTagData().Values
                          where item.DDC_tlist_temporaryTagId.Contains(currentTagId)
                          select item;

                    // 一致した場合
                    if (0 < temp.Count())
                    {
                        // The first tag list entry whose DDC_tlist_temporaryTagId contains this ID
                        // stands for the registered form of the temporary tag; its real ID
                        // replaces the temporary one on the note.
                        TagListData temporarySearchTag = temp.ToArray()[0];
                        noteData.DDC_note_remove_tagid(currentTagId);
                        noteData.DDC_note_add_tagid(temporarySearchTag.DDC_tlist_tagId);

                        bool isChenge;
                        if (false == TagControl.AddTagListIndexSingle(noteData, temporarySearchTag.DDC_tlist_tagId,
                                                                      out isChenge))
                        {
                            return DDCCode.DataControlResultType.UpdateThreadConflict;
                        }

                        // isTagListUpdate only ever changes from false to true, so a single
                        // changed index is enough to save the tag list.
                        isTagListUpdate = isChenge ? true : isTagListUpdate;

                    }
                    else
                    {
                        unmatchedTagIds.Add(currentTagId);// 検索に引っかからなかった仮タグの措置場所
                    }

                    continue;
                }
                else
                {
                    // 現在の所持タグのタグリストがタグリストにない場合
                    // サーバから削除されたタグと判断し、一覧情報から削除
                    ICollection<String> tagIdList = LocalCacheManager.GetTagIdList();
                    // A registered tag missing from the cached tag ID list is treated as deleted
                    // on the server and dropped from the note.
                    if (tagIdList.Contains(currentTagId))
                    {
                        bool isChenge;
                        if (false == TagControl.AddTagListIndexSingle(noteData, currentTagId, out isChenge))
                        {
                            return DDCCode.DataControlResultType.UpdateThreadConflict;
                        }

                        isTagListUpdate = isChenge ? true : isTagListUpdate;
                    }
                    else
                    {
                        unmatchedTagIds.Add(currentTagId);// 検索に引っかからなかった仮タグの措置場所
                    }
                }
            }

            // 現在のNoteの所持tagに紐付かないNote一覧へのTag情報の削除処理
            IEnumerable<string> removedTags =
                from item
                in tl.GetInternalTagData().Values
                where !noteData.DDC_note_exist_tagId(item.DDC_tlist_tagId) 
                    && !noteData.DDC_note_exist_tagId(item.DDC_tlist_temporaryTagId)
                    && !(null == item.DDC_tlist_get_TagUseNoteData(
                                noteData.DDC_note_drawerId, noteData.DDC_note_binderId, noteData.DDC_note_notebookId))
                select item.DDC_tlist_tagId;

            // Stale index entries: a cached tag that still records this drawer, binder and
            // notebook as a user, while the note has neither its ID nor its temporary ID, is
            // removed from the index. Example: a note had tags A and B, and the user removed B;
            // B's entry still lists the note, so it is removed here.
            foreach (string tagId in removedTags)
            {
                if (false == TagControl.RemoveTagListIndexSingleAsync(noteData, tagId))
                {
                    return DDCCode.DataControlResultType.UpdateThreadConflict;
                }

                isTagListUpdate = true;
            }

            // Note一覧に影響しない、Tag情報の保存
            if (isTagListUpdate)
            {
                LocalCacheManager.SaveTaglistAsync();
            }

            // Unmatched IDs are removed after the first loop rather than inside it, because
            // DDC_note_noteTags was being enumerated there.
            foreach (String deleteTag in unmatchedTagIds)
            {
                noteData.DDC_note_remove_tagid(deleteTag);
            }


            // 処理目的のタグに更新がかかった時
            // ノートの更新待機となって情報をサーバに置くために
            // 対象タグの登録が完了するよう仮登録FaGを判定
            isTagItemExistWaitingUpdate = false;


            // If any temporary ID is still on the note after these steps, the status becomes
            // WaitTagUpdate. Otherwise it becomes updateStatus, which callers then compare against
            // WaitTagUpdate to decide whether to upload.
            foreach (String tagId in noteData.DDC_note_noteTags)
            {
                // 仮タグに1タグでも登録があればノートの更新待機状態へ変更させる
                if (Numbering.IsTemporaryId(tagId))
                {
                    isTagItemExistWaitingUpdate = true;
                    break;
                }
            }

            // システムの更新状態のStatus変更,
            // 待機対象は新規作成のケースが多いと思うけど、その操作の変更
            // 新規作成の場合、上記はすべて通過していないため、待機処理に入ることができる。
            if (isTagItemExistWaitingUpdate)
            {
                notebookListData.SetStatus(DDCCode.NotebookSyncStatus.WaitTagUpdate);
            }
            else
            {
                notebookListData.SetStatus(updateStatus);
            }

            return DDCCode.DataControlResultType.Normal;
        }

        /// <summary>
        /// Notebookの前回アクセスとダウンロード前の連続したアクセスに応じてEXIFの値を上書きする
        /// </summary>
        /// <param name="srcData">前回のアクセス情報</param>
        /// <param name="destData">ダウンロードしてきた情報</param>
        private static void SetExifData(NoteData srcData, NoteData destData)
        {
            // EXIF情報取得(ローカルデータでのEXIF情報)
            // 現状ではEXIFはNotebook毎に一つのみのものであるため
            // 複数ファイルがデータ取得対象だったとしても一つでOK
            // 戻り値が一つのみとして動作するように作っておく

            AttachmentPropertyData srcExifAttach = null;

            // Copies the EXIF fields (altitude, base altitude, GPS timestamp, latitude, longitude
            // and photo date) of srcData's first attachment onto destData's first attachment.
            // "First" means the first attachment of the first page that has any. Nothing is copied
            // when either note has no attachment. Callers use this so locally read EXIF values
            // survive when the server's response replaces the note.
            foreach (NotePageData pageData in srcData.DDC_note_get_all_pages())
            {

                if (0 == pageData.DDC_page_attachmentCount)
                {
                    continue;
                }
                srcExifAttach = new List<AttachmentPropertyData>(pageData.DDC_page_get_all_attachs())[0];
                break;
            }

            if (srcExifAttach == null)
            {
                return;
            }

            // EXIF情報取得(受信したデータでのEXIF情報)
            // 現状ではEXIFはNotebook毎に一つのみのものであるため
            // 複数ファイルがデータ取得対象だったとしても一つでOK
            // 戻り値が一つのみとして動作するように作っておく

            AttachmentPropertyData dstExifAttach = null;

            foreach (NotePageData pageData in destData.DDC_note_get_all_pages())
            {
                if (0 == pageData.DDC_page_attachmentCount)
                {
                    continue;
                }
                dstExifAttach = new List<AttachmentPropertyData>(pageData.DDC_page_get_all_attachs())[0];
                break;
            }
            if (dstExifAttach == null)
            {
                return;
            }

            // ローカルデータのEXIF情報を受信したデータへ上書きする
            dstExifAttach.DDC_attach_exifAltitude = srcExifAttach.DDC_attach_exifAltitude;
            dstExifAttach.DDC_attach_exifBaseAltitude = srcExifAttach.DDC_attach_exifBaseAltitude;
            dstExifAttach.DDC_attach_exifGpsTimeStamp = srcExifAttach.DDC_attach_exifGpsTimeStamp;
            dstExifAttach.DDC_attach_exifLatitude = srcExifAttach.DDC_attach_exifLatitude;
            dstExifAttach.DDC_attach_exifLongitude = srcExifAttach.DDC_attach_exifLongitude;
            dstExifAttach.DDC_attach_exifPhotoDate = srcExifAttach.DDC_attach_exifPhotoDate;

        }

        /// <summary>
        /// Notebook一覧の並べ替え
        /// 削除待機中・削除中のNotebookは除外する
        /// </summary>
        /// <param name="sortingKey">並べ替えのキー</param>
        /// <param name="sortData">並べ替え対象のNotebook一覧</param>
        /// <returns>並べ替え結果</returns>
        public static IEnumerable<NotebookListData> SortNoteList(DDCCode.SortingKey sortingKey, List<NotebookListData> sortData)
        {
            // Leaves out entries marked WaitDelete or UnderDelete and orders the rest by the
            // chosen key. Ties are broken by create date, newest first, then by notebook ID
            // descending; the create-date keys break ties on the ID alone. The query is lazy, so
            // sortData and statuses are read only when the result is enumerated.
            IEnumerable<NotebookListData> targetData
                = from item
                  in sortData
                  where item.DDC_nlist_status != DDCCode.NotebookSyncStatus.WaitDelete
                      && item.DDC_nlist_status != DDCCode.NotebookSyncStatus.UnderDelete
                  select item;

            IEnumerable<NotebookListData> result;
            switch (sortingKey)
            {
                // The date fields are "yyyy/MM/dd HH:mm:ss" strings compared as text. Every part
                // is zero-padded and ordered from year down to second, so text order matches time
                // order. An empty shoot date sorts before every real date when ascending and after
                // them when descending.
                case DDCCode.SortingKey.CREATEDATE_ASCENDING:
                    result = targetData.OrderBy(item => item.DDC_nlist_createDate)
                                       .ThenByDescending(item => item.DDC_nlist_notebookId);
                    break;
                case DDCCode.SortingKey.CREATEDATE_DESCENDING:
                    result = targetData.OrderByDescending(item => item.DDC_nlist_createDate)
                                       .ThenByDescending(item => item.DDC_nlist_notebookId);
                    break;
                case DDCCode.SortingKey.UPDATEDATE_ASCENDING:
                    result = targetData.OrderBy(item => item.DDC_nlist_updateDate)
                                       .ThenByDescending(item => item.DDC_nlist_createDate)
                                       .ThenByDescending(item => item.DDC_nlist_notebookId);
                    break;
                case DDCCode.SortingKey.UPDATEDATE_DESCENDING:
                    result = targetData.OrderByDescending(item => item.DDC_nlist_updateDate)
                                       .ThenByDescending(item => item.DDC_nlist_createDate)
                                       .ThenByDescending(item => item.DDC_nlist_notebookId);
                    break;
                case DDCCode.SortingKey.LASTVIEWDATE_ASCENDING:
                    result = targetData.OrderBy(item => item.DDC_nlist_readDate)
                                       .ThenByDescending(item => item.DDC_nlist_createDate)
                                       .ThenByDescending(item => item.DDC_nlist_notebookId);
                    break;
                case DDCCode.SortingKey.LASTVIEWDATE_DESCENDING:
                    result = targetData.OrderByDescending(item => item.DDC_nlist_readDate)
                                       .ThenByDescending(item => item.DDC_nlist_createDate)
                                       .ThenByDescending(item => item.DDC_nlist_notebookId);
                    break;
                case DDCCode.SortingKey.SHOOTDATE_ASCENDING:
                    result = targetData.OrderBy(item => item.DDC_nlist_shoteDate)
                                       .ThenByDescending(item => item.DDC_nlist_createDate)
                                       .ThenByDescending(item => item.DDC_nlist_notebookId);
                    break;
                case DDCCode.SortingKey.SHOOTDATE_DESCENDING:
                    result = targetData.OrderByDescending(item => item.DDC_nlist_shoteDate)
                                       .ThenByDescending(item => item.DDC_nlist_createDate)
                                       .ThenByDescending(item => item.DDC_nlist_notebookId);
                    break;
                case DDCCode.SortingKey.TITLE_ASCENDING:
                    result = targetData.OrderBy(item => item.DDC_nlist_notebookTitle)
                                       .ThenByDescending(item => item.DDC_nlist_createDate)
                                       .ThenByDescending(item => item.DDC_nlist_notebookId);
                    break;
                case DDCCode.SortingKey.TITLE_DESCENDING:
                    result = targetData.OrderByDescending(item => item.DDC_nlist_notebookTitle)
                                       .ThenByDescending(item => item.DDC_nlist_createDate)
                                       .ThenByDescending(item => item.DDC_nlist_notebookId);
                    break;
                // Sizes compare by the stored DDC_nlist_attachFileSize value;
                // DeleteAttachmentAsync sets it to 0, so entries with their attachments removed
                // sort first when ascending.
                case DDCCode.SortingKey.SIZE_ASCENDING:
                    result = targetData.OrderBy(item => item.DDC_nlist_attachFileSize)
                                       .ThenByDescending(item => item.DDC_nlist_createDate)
                                       .ThenByDescending(item => item.DDC_nlist_notebookId);
                    break;
                case DDCCode.SortingKey.SIZE_DESCENDING:
                    result = targetData.OrderByDescending(item => item.DDC_nlist_attachFileSize)
                                       .ThenByDescending(item => item.DDC_nlist_createDate)
                                       .ThenByDescending(item => item.DDC_nlist_notebookId);
                    break;
                default:
                    // The switch runs when the method is called, so an unknown key throws
                    // immediately rather than when the result is enumerated.
                    throw new ArgumentOutOfRangeException("bad SortingKey value");
            }
            return result;
        }
        #endregion
    }
}
