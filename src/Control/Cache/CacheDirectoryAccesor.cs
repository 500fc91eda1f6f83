/*
 * Maps the application's local storage into a fixed folder tree and hands out the folders and
 * files inside it. The tree runs root, then DDC_cache, then a user ID folder, a drawer ID folder
 * and a note ID folder, beside root/work/shared, root/work/resize, root/work/link.html and a log
 * folder named by the settings. Callers walk the tree top-down, passing the folder returned by one
 * getter into the next. User-level files (drawers, tags, servicers) sit in the user folder;
 * binder, notebook-list and notebook data files in the drawer folder; thumbnails, writing pages,
 * attachments and handwriting files in the note folder. Each storage call here returns its result
 * directly, with nothing awaited. The file getters share one pattern: a create flag that replaces
 * any existing file, a lookup that yields null when the file is missing, and other failures
 * wrapped in DDCControlException with a per-getter code.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.ObjectModel;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache
{
    /// <summary>
    /// キャッシュディレクトリアクセッサクラス
    /// </summary>
    public static class CacheDirectoryAccesor
    {
        /// <summary>
        /// キャッシュディレクトリ名
        /// </summary>
        private const string CACHE_DIR_NAME = "DDC_cache";
        /// <summary>
        /// 作業ディレクトリ名
        /// </summary>
        private const string WORK_DIR_NAME = "work";
        /// <summary>
        /// 作業ディレクトリ名（共有用）
        /// </summary>
        private const string WORK_SHARED_DIR_NAME = "shared";
        /// <summary>
        /// 作業ディレクトリ名（リサイズ用）
        /// </summary>
        private const string WORK_RESIZE_DIR_NAME = "resize";

        /// <summary>
        /// トライアル用ディレクトリ名
        /// </summary>
        private const string TRIAL_SRC_DIR_NAME = "Trial";

        /// <summary>
        /// ドロワー情報ワークファイル名
        /// </summary>
        private const string DRAWERS_FILE_NAME = "DDC_drawers.xml";
        /// <summary>
        /// バインダー情報ワークファイル名書式
        /// </summary>
        private const string BINDERS_FILE_NAME_FMT = "DDC_{0}_binders.xml";
        /// <summary>
        /// ノートブック情報ワークファイル名書式
        /// </summary>
        private const string NOTEBOOKS_FILE_NAME_FMT = "DDC_{0}_notebooks.xml";
        /// <summary>
        /// ノートブックデータワークファイル名
        /// </summary>
        private const string NOTEBOOK_DATA_FILE_NAME_FMT = "notebook_{0}.xml";

        /// <summary>
        /// タグ情報ワークファイル名
        /// </summary>
        private const string TAGS_FILE_NAME = "search_tags.xml";

        /// <summary>
        /// サーブリスト情報ファイル名
        /// </summary>
        private const string SERVICER_FILE_NAME = "servicers.xml";

        /// <summary>
        /// サムネイルファイル名書式
        /// </summary>
        private const string THUMBNAIL_FILE_NAME_FMT = "thumbnail_{0}.dat";
        /// <summary>
        /// サムネイルファイル名・ファイル名冒頭文字列
        /// </summary>
        private const string THUMBNAIL_FILE_NAME_PREFIX = "thumbnail_";
        /// <summary>
        /// サムネイルファイル名・拡張子
        /// </summary>
        private const string THUMBNAIL_FILE_NAME_SUFFIX = ".dat";

        /// <summary>
        /// 描き込みファイル名
        /// </summary>
        private const string WRITINGPAGE_FILE_NAME_FMT = "writingPage_{0}.xml";

        /// <summary>
        /// 添付ファイル名書式
        /// </summary>
        private const string ATTACHMENT_FILE_NAME_FMT = "att_{0}";
        /// <summary>
        /// 添付ファイル名の冒頭文字列
        /// </summary>
        public const string ATTACHMENT_FILENAME_PREFIX = "att_";

        /// <summary>
        /// 書込データファイル名書式
        /// </summary>
        private const string HANDWRITING_FILE_NAME_FMT = "hnd_{0}_{1}.dat";

        /// <summary>
        /// HTMLファイル名
        /// </summary>
        private const string LINKAGE_FILENAME = "link.html";


        /// <summary>
        /// ルートディレクトリを取得する
        /// </summary>
        /// <returns>ルートディレクトリ</returns>
        public static StorageFolder GetRootDir()
        {
            // Every folder and file this class hands out lies under this folder, so changing it
            // moves the cache, the work folders and the log folder together.
            return PortingApplicationData.LocalFolder;
        }

        /// <summary>
        /// 利用者キャッシュディレクトリを取得する
        /// </summary>
        /// <param name="userId">利用者ID</param>
        /// <param name="isNew">新規作成フラグ</param>
        /// <returns>利用者キャッシュディレクトリ</returns>
        public static StorageFolder GetUserCacheDirAsync(string userId, bool isNew = false)
        {
            StorageFolder userCacheDir = GetRootDir();
            // With isNew set, ReplaceExisting is requested for the user's own folder, so an
            // existing folder for that ID is replaced instead of reopened; by default it is opened
            // or created.
            CreationCollisionOption option = isNew ? CreationCollisionOption.ReplaceExisting : CreationCollisionOption.OpenIfExists;
            StorageFolder result = null;
            try
            {

                // The DDC_cache level is always opened or created, never replaced, so resetting
                // one user leaves the other user folders beside it alone.
                StorageFolder cacheDir = userCacheDir.CreateFolderAsync(CACHE_DIR_NAME, CreationCollisionOption.OpenIfExists);
                result = cacheDir.CreateFolderAsync(userId, option);
            }
            catch (Exception ex)
            {
                // A failure in either step surfaces as WDCE0005, with the original exception kept
                // as the inner one.
                throw new DDCControlException("WDCE0005", ex);
            }
            return result;
        }
        /// <summary>
        /// ドロワーキャッシュディレクトリを取得する
        /// </summary>
        /// <param name="userCacheDir">利用者キャッシュディレクトリ</param>
        /// <param name="drawersId">ドロワーID</param>
        /// <returns>ドロワーキャッシュディレクトリ</returns>
        public static StorageFolder GetDrawersDirAsync(StorageFolder userCacheDir, string drawersId)
        {
            StorageFolder result = null;
            try
            {
                // Drawer folders are only opened or created here, never replaced; the folder
                // passed in is the user cache folder from GetUserCacheDirAsync.
                result = userCacheDir.CreateFolderAsync(drawersId, CreationCollisionOption.OpenIfExists);
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0017", ex);
            }
            return result;
        }
        /// <summary>
        /// ドロワーキャッシュディレクトリを取得する
        /// </summary>
        /// <param name="userId">利用者ID</param>
        /// <param name="drawersId">ドロワーID</param>
        /// <returns>ドロワーキャッシュディレクトリ</returns>
        public static StorageFolder GetDrawersDirAsync(string userId, string drawersId)
        {
            // Resolves the user folder first, opened rather than replaced, so a failure there
            // comes out as WDCE0005 and a failure at the drawer level as WDCE0017.
            StorageFolder userCacheDir = GetUserCacheDirAsync(userId);
            StorageFolder result = GetDrawersDirAsync(userCacheDir, drawersId);
            return result;
        }
        /// <summary>
        /// ノートディレクトリを取得する
        /// </summary>
        /// <param name="drawersDir">取得元ドロワーディレクトリ</param>
        /// <param name="noteId">ノートブックID</param>
        /// <param name="isNew">新規作成フラグ</param>
        /// <returns>ノートディレクトリ</returns>
        public static StorageFolder GetNoteDirAsync(StorageFolder drawersDir, string noteId, bool isNew = false)
        {
            StorageFolder noteDir = null;
            // isNew picks ReplaceExisting, which CopyNoteDirAsync uses to start the destination
            // note folder fresh; otherwise the note folder is opened or created.
            CreationCollisionOption option = isNew ? CreationCollisionOption.ReplaceExisting : CreationCollisionOption.OpenIfExists;
            try
            {
                noteDir = drawersDir.CreateFolderAsync(noteId, option);
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0018", ex);
            }
            return noteDir;
        }

        /// <summary>
        /// ノートディレクトリをコピーする（新規作成）
        /// </summary>
        /// <param name="drawerDir">コピー元ノートが存在するドロワーディレクトリ</param>
        /// <param name="srcId">コピー元ノートID</param>
        /// <param name="destId">コピー先ノートID</param>
        public static void CopyNoteDirAsync(StorageFolder drawerDir, string srcId, string destId)
        {
            StorageFolder srcDir = null;
            try
            {
                // srcDir stays null only when GetNoteDirAsync throws, which it reports as
                // WDCE0018; that exception is swallowed here and the copy is skipped.
                srcDir = GetNoteDirAsync(drawerDir, srcId);
            }
            catch
            {
                // コピー元が存在しなければ処理を終了する
            }
            // Returning before the destination is prepared means a failed source lookup leaves no
            // replaced or empty destination folder behind.
            if (srcDir == null)
            {
                return;
            }

            // コピー先フォルダの準備
            StorageFolder destDir = GetNoteDirAsync(drawerDir, destId, true);

            // ディレクトリ内の全ファイルのコピー
            foreach (StorageFile srcFile in srcDir.GetFilesAsync())
            {
                // Only files directly inside the source note folder are copied, not subfolders,
                // and their names are kept. A failing copy is not caught, so it stops the loop and
                // propagates, leaving the destination partly filled.
                srcFile.CopyAsync(destDir, srcFile.Name, NameCollisionOption.ReplaceExisting);
            }
        }

        /// <summary>
        /// ログディレクトリを取得する
        /// </summary>
        /// <param name="setting">クライアント設定データ</param>
        /// <returns>ログディレクトリ</returns>
        public static StorageFolder GetLogDirAsync(Setting.CommonSettingEntity setting)
        {
            StorageFolder rootDir = GetRootDir();
            StorageFolder logDir = null;
            try
            {
                // setting.LogDir is used as a folder name relative to the root, so the log folder
                // sits beside DDC_cache and work; failures become WDCE0006.
                logDir = rootDir.CreateFolderAsync(setting.LogDir, CreationCollisionOption.OpenIfExists);
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0006", ex);
            }
            return logDir;
        }

        /// <summary>
        /// 共有作業ディレクトリを取得する
        /// </summary>
        /// <returns>共有作業用ディレクトリ</returns>
        public static StorageFolder GetSharedWorkDirAsync()
        {
            StorageFolder rootDir = GetRootDir();
            StorageFolder workDir = null;
            try
            {
                // Both work folders share the parent root/work and are only opened or created, so
                // their contents persist between calls; a failure at either level gives WDCE0100.
                StorageFolder parentDir = rootDir.CreateFolderAsync(WORK_DIR_NAME, CreationCollisionOption.OpenIfExists);
                workDir = parentDir.CreateFolderAsync(WORK_SHARED_DIR_NAME, CreationCollisionOption.OpenIfExists);
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0100", ex);
            }
            return workDir;
        }

        /// <summary>
        /// リサイズ作業ディレクトリを取得する
        /// </summary>
        /// <returns>リサイズ作業用ディレクトリ</returns>
        public static StorageFolder GetResizeWorkDirAsync()
        {
            StorageFolder rootDir = GetRootDir();
            StorageFolder workDir = null;
            try
            {
                // Same steps as the shared work folder but ending in resize, and it reports the
                // same WDCE0100 code, so the code alone does not tell the two apart.
                StorageFolder parentDir = rootDir.CreateFolderAsync(WORK_DIR_NAME, CreationCollisionOption.OpenIfExists);
                workDir = parentDir.CreateFolderAsync(WORK_RESIZE_DIR_NAME, CreationCollisionOption.OpenIfExists);
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0100", ex);
            }
            return workDir;
        }

        /// <summary>
        /// ドロワー情報ファイルを取得する
        /// </summary>
        /// <param name="userCacheDir">利用者ディレクトリ</param>
        /// <param name="isNew">新規作成フラグ</param>
        /// <returns>ドロワー情報ファイル</returns>
        public static StorageFile GetDrawersFileAsync(StorageFolder userCacheDir, bool isNew)
        {
            StorageFile result = null;
            try
            {
                if (isNew)
                {
                    // Creating replaces any existing DDC_drawers.xml in the user folder with an
                    // empty file.
                    result = userCacheDir.CreateFileAsync(DRAWERS_FILE_NAME, CreationCollisionOption.ReplaceExisting);
                }
                else
                {
                    try
                    {
                        // A missing file leaves result null instead of throwing; any other lookup
                        // error falls through to the outer catch and is reported as WDCE0021.
                        result = userCacheDir.GetFileAsync(DRAWERS_FILE_NAME);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // 読み取りエラーは発生させない
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0021", ex);
            }
            return result;
        }

        /// <summary>
        /// タグ情報ファイルを取得する
        /// </summary>
        /// <param name="userCacheDir">利用者ディレクトリ</param>
        /// <param name="isNew">新規作成フラグ</param>
        /// <returns>タグ情報ファイル</returns>
        public static StorageFile GetTaglistFileAsync(StorageFolder userCacheDir, bool isNew)
        {
            StorageFile result = null;
            try
            {
                // Same create-or-lookup pattern as the drawers file, for search_tags.xml in the
                // user folder: null when absent, WDCE0059 on other errors.
                if (isNew)
                {
                    result = userCacheDir.CreateFileAsync(TAGS_FILE_NAME, CreationCollisionOption.ReplaceExisting);
                }
                else
                {
                    try
                    {
                        result = userCacheDir.GetFileAsync(TAGS_FILE_NAME);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // 読み取りエラーは発生させない
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0059", ex);
        }
            return result;
        }

        /// <summary>
        /// サービス情報ファイルを取得する
        /// </summary>
        /// <param name="userCacheDir">ユーザーディレクトリ</param>
        /// <param name="isNew">新規作成フラグ</param>
        /// <returns>サービス情報ファイル</returns>
        public static StorageFile GetServicerListFileAsync(StorageFolder userCacheDir, bool isNew)
        {
            StorageFile result = null;
            try
            {
                // Same pattern for servicers.xml in the user folder, with WDCE0096 for any error
                // other than a missing file.
                if (isNew)
                {
                    result = userCacheDir.CreateFileAsync(SERVICER_FILE_NAME, CreationCollisionOption.ReplaceExisting);
                }
                else
                {
                    try
                    {
                        result = userCacheDir.GetFileAsync(SERVICER_FILE_NAME);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // 読み取りエラーは発生させない
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0096", ex);
            }
            return result;
        }

        /// <summary>
        /// バインダー情報ファイルを取得する
        /// </summary>
        /// <param name="drawerDir">ドロワーディレクトリ</param>
        /// <param name="binderId">バインダーID</param>
        /// <param name="isNew">新規作成フラグ</param>
        /// <returns>バインダー情報ファイル</returns>
        public static StorageFile GetBindersFileAsync(StorageFolder drawerDir, string binderId, bool isNew)
        {
            StorageFile result = null;
            // The binder ID is placed into the name as given, so ID b1 becomes DDC_b1_binders.xml
            // inside the drawer folder.
            string fileName = string.Format(BINDERS_FILE_NAME_FMT, binderId);
            try
            {
                // Creating replaces any existing binder file; the lookup returns null when the
                // file is absent, and other errors become WDCE0022.
                if (isNew)
                {
                    result = drawerDir.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                }
                else
                {
                    try
                    {
                        result = drawerDir.GetFileAsync(fileName);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // 読み取りエラーは発生させない
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0022", ex);
            }
            return result;
        }


        /// <summary>
        /// ノートブック情報ファイルを取得する
        /// </summary>
        /// <param name="drawerDir">ドロワーディレクトリ</param>
        /// <param name="binderId">バインダーID</param>
        /// <param name="isNew">新規作成フラグ</param>
        /// <returns>ノートブック情報ファイル</returns>
        public static StorageFile GetNotebooksFileAsync(StorageFolder drawerDir, string binderId, bool isNew)
        {
            StorageFile result = null;
            // Same naming rule as binder files with a notebooks suffix, also keyed by binder ID:
            // b1 gives DDC_b1_notebooks.xml in the drawer folder; WDCE0023 on errors other than a
            // missing file.
            string fileName = string.Format(NOTEBOOKS_FILE_NAME_FMT, binderId);
            try
            {
                if (isNew)
                {
                    result = drawerDir.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                }
                else
                {
                    try
                    {
                        result = drawerDir.GetFileAsync(fileName);
                    }
                    catch(System.IO.FileNotFoundException)
                    {
                        // 読み取りエラーは発生させない
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0023", ex);
            }
            return result;
        }

        /// <summary>
        /// ノートブックデータファイルを取得する
        /// </summary>
        /// <param name="drawerDir">ドロワーディレクトリ</param>
        /// <param name="notebookId">ノートブックID</param>
        /// <param name="isNew">新規作成フラグ</param>
        /// <returns>ノートブックデータファイル</returns>
        public static StorageFile GetNotebookDataFileAsync(StorageFolder drawerDir, string notebookId, bool isNew = false)
        {
            StorageFile result = null;
            // Per-notebook data lives in the drawer folder, not in the note folder: notebook ID n7
            // gives notebook_n7.xml next to the n7 folder. DeleteNoteCacheAsync depends on the
            // missing-file case returning null.
            string fileName = string.Format(NOTEBOOK_DATA_FILE_NAME_FMT, notebookId);
            try
            {
                if (isNew)
                {
                    result = drawerDir.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                }
                else
                {
                    try
                    {
                        result = drawerDir.GetFileAsync(fileName);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // 読み取りエラーは発生させない
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0024", ex);
            }

            return result;
        }

        /// <summary>
        /// Builds a thumbnail name from the local clock to the millisecond: thumbnail_, then the 17
        /// digits of yyyyMMddHHmmssfff, then .dat. That matches the prefix and suffix
        /// DeleteThumnailFileAsync looks for.
        /// </summary>
        public static string CreateThumbnailFileName()
        {
            // The 1 ms pause makes each call read the clock at least 1 ms after the previous call
            // on the same thread returned.
            Thread.Sleep(TimeSpan.FromMilliseconds(1));
            string result = string.Format(THUMBNAIL_FILE_NAME_FMT, System.DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            return result;
        }


        /// <summary>
        /// サムネイルファイルを取得する
        /// </summary>
        /// <param name="noteDir">ノートディレクトリ</param>
        /// <param name="listData">ノートブック一覧データ</param>
        /// <param name="isNew">新規作成フラグ</param>
        /// <returns>サムネイルファイル</returns>
        public static StorageFile GetThumbnailFileAsync(StorageFolder noteDir, Data.NotebookListData listData, bool isNew = false)
        {
            StorageFile result = null;
            try
            {
                if (isNew)
                {
                    // When creating, a stored thumbnail name is reused so that file is overwritten
                    // in place. Only missing list data or a null or empty stored name produces a
                    // fresh timestamped name. That name is not written back into listData here;
                    // the returned file's name is the only place it appears.
                    string fileName = null;
                    if (listData == null ||
                        listData.DDC_nlist_thumbnailName == null ||
                        listData.DDC_nlist_thumbnailName.Length == 0)
                    {
                        fileName = CreateThumbnailFileName();
                    }
                    else
                    {
                        fileName = listData.DDC_nlist_thumbnailName;
                    }
                    result = noteDir.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                }
                else
                {
                    // Without a stored name there is nothing to look up, so null is returned
                    // before the folder is touched; a stored name whose file is gone also yields
                    // null.
                    if (listData == null ||
                        listData.DDC_nlist_thumbnailName == null ||
                        listData.DDC_nlist_thumbnailName.Length == 0)
                    {
                        return null;
                    }
                    try
                    {
                        result = noteDir.GetFileAsync(listData.DDC_nlist_thumbnailName);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // 読み取りエラーは発生させない
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0025", ex);
            }
            return result;
        }

        /// <summary>
        /// Deletes every file in the note folder whose name starts with thumbnail_ and ends with
        /// .dat, not only the one named in the list data, so older timestamped thumbnails go too.
        /// Listing errors propagate; a failed delete is ignored and the loop continues.
        /// </summary>
        public static void DeleteThumnailFileAsync(StorageFolder noteDir)
        {
            ReadOnlyCollection<StorageFile> files = noteDir.GetFilesAsync();
            string fileName;
            foreach (StorageFile file in files)
            {
                fileName = file.Name;
                if (fileName.StartsWith(THUMBNAIL_FILE_NAME_PREFIX) &&
                    fileName.EndsWith(THUMBNAIL_FILE_NAME_SUFFIX))
                {
                    try
                    {
                        file.DeleteAsync();
                    }
                    catch
                    {
                        // エラーを無視する
                    }
                }
            }
        }

        /// <summary>
        /// 既定の描き込みページファイル名を取得する
        /// </summary>
        /// <param name="pageData">ページデータ</param>
        /// <returns>描き込みファイル名</returns>
        public static string GetDefaultWritingPageFileName(Data.NotePageData pageData)
        {
            // Page number 3 formats as writingPage_3.xml. The name is only computed here;
            // GetWritingPageFileAsync uses whatever DDC_page_writingFileName holds.
            return string.Format(WRITINGPAGE_FILE_NAME_FMT, pageData.DDC_page_pageNo);
        }

        /// <summary>
        /// 描き込みページファイルを取得する
        /// </summary>
        /// <param name="noteDir">ノートディレクトリ</param>
        /// <param name="notePageData">ページデータ</param>
        /// <param name="isNew">新規作成フラグ</param>
        /// <returns>描き込みページファイル</returns>
        public static StorageFile GetWritingPageFileAsync(StorageFolder noteDir, Data.NotePageData notePageData, bool isNew = false)
        {
            StorageFile result = null;
            try
            {
                if (isNew)
                {
                    // The file name comes from the page data as stored; creating replaces an
                    // existing file, the lookup returns null when absent, and other errors become
                    // WDCE0026.
                    result = noteDir.CreateFileAsync(notePageData.DDC_page_writingFileName, CreationCollisionOption.ReplaceExisting);
                }
                else
                {
                    try
                    {
                        result = noteDir.GetFileAsync(notePageData.DDC_page_writingFileName);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // 読み取りエラーは発生させない
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0026", ex);
            }
            return result;
        }

        /// <summary>
        /// 既定の添付ファイル名を取得する
        /// </summary>
        /// <param name="originalFileName">元のファイル名</param>
        /// <returns>ファイル名</returns>
        public static string GetDefaultAttachmentFileName(string originalFileName)
        {
            // Only prefixes att_ and keeps the original name whole, so report.pdf becomes
            // att_report.pdf; the public ATTACHMENT_FILENAME_PREFIX holds the same prefix.
            return string.Format(ATTACHMENT_FILE_NAME_FMT, originalFileName);
        }


        /// <summary>
        /// 添付ファイルを取得する
        /// </summary>
        /// <param name="noteDir">ノートディレクトリ</param>
        /// <param name="attachData">添付情報クラス</param>
        /// <param name="isNew">新規作成フラグ</param>
        /// <returns>添付ファイル</returns>
        public static StorageFile GetAttachmentFileAsync(StorageFolder noteDir, Data.AttachmentPropertyData attachData, bool isNew)
        {
            StorageFile result = null;
            try
            {
                if (isNew)
                {
                    // Uses DDC_attach_fileName as stored; creating overwrites a same-named file,
                    // the lookup gives null when absent, and other errors become WDCE0027.
                    result = noteDir.CreateFileAsync(attachData.DDC_attach_fileName, CreationCollisionOption.ReplaceExisting);
                }
                else
                {
                    try
                    {
                        result = noteDir.GetFileAsync(attachData.DDC_attach_fileName);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // 読み取りエラーは発生させない
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0027", ex);
            }
            return result;
        }

        /// <summary>
        /// 既定の書込データファイル名を取得する
        /// </summary>
        /// <param name="handWritingData">書込データクラス</param>
        /// <returns>ファイル名</returns>
		public static string GetDefaultHandWritingFileName(Data.HandWritingData handWritingData)
		{
			// Page number and content ID both go into the name, so page 2 with content ID c5 gives
			// hnd_2_c5.dat, and one page can hold several handwriting files.
			return string.Format(HANDWRITING_FILE_NAME_FMT, handWritingData.DDC_hand_pageNo, handWritingData.DDC_hand_handWritingContentsId);
		}

		/// <summary>
		/// 書込データファイルを取得する
		/// </summary>
		/// <param name="noteDir">ノートディレクトリ</param>
		/// <param name="handWritingData">書込データクラス</param>
		/// <param name="isNew">新規作成フラグ</param>
		/// <returns>書込データファイル</returns>
        public static StorageFile GetHandWritingFileAsync(StorageFolder noteDir, Data.HandWritingData handWritingData, bool isNew)
        {
            StorageFile result = null;
            try
            {
                if (isNew)
                {
                    // As with attachments, the stored DDC_hand_handWritingFileName is used rather
                    // than the default name; WDCE0028 covers errors other than a missing file.
                    result = noteDir.CreateFileAsync(handWritingData.DDC_hand_handWritingFileName, CreationCollisionOption.ReplaceExisting);
                }
                else
                {
                    try
                    {
                        result = noteDir.GetFileAsync(handWritingData.DDC_hand_handWritingFileName);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // 読み取りエラーは発生させない
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DDCControlException("WDCE0028", ex);
            }
            return result;
        }

        /// <summary>
        /// キャッシュファイルを削除する
        /// </summary>
        /// <param name="drawerCacheDir">削除対象ドロワーキャッシュディレクトリ</param>
        /// <param name="notebookId">削除対象ノートブックID</param>
        public static void DeleteNoteCacheAsync(StorageFolder drawerCacheDir, string notebookId)
        {
            // ノート用キャッシュディレクトリの取得
            StorageFolder noteDir;
            try
            {
                // Any failure getting the note folder ends the method silently, leaving the note
                // folder's files and the notebook data file in place.
                noteDir = GetNoteDirAsync(drawerCacheDir, notebookId);
            }
            catch
            {
                // エラーに無視して抜ける
                return;
            }
            // ノート用キャッシュディレクトリの削除
            // 3回リトライしても削除できなければ中断する
            for (int i = 0; i < 3; ++i)
            {
                // Each pass re-lists the folder, so files removed in an earlier pass are not
                // retried. The loop stops after the first pass with no failed delete, or after
                // three passes. Example: one locked file fails in passes one and two and is
                // deleted in pass three, ending the loop.
                ReadOnlyCollection<StorageFile> files = noteDir.GetFilesAsync();
                bool errorFlag = false;
                foreach (StorageFile file in files)
                {
                    try
                    {
                        file.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    }
                    catch
                    {
                        // エラーとなったら次周のループでリトライする
                        errorFlag = true;
                    }
                }
                if (!errorFlag)
                {
                    break;
                }
            }
            try
            {
                // The folder delete runs even if files remain after three passes, and its failure
                // is ignored, so the folder may survive.
                noteDir.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
            catch
            {
                // エラーを無視する
            }

            // 未使用ノートについてはノートブックデータファイルが存在しないことがあるので存在する場合のみ削除する
            StorageFile notePageDataFile = GetNotebookDataFileAsync(drawerCacheDir, notebookId, false);
            // The data file sits in the drawer folder, so it is removed separately. Unlike the
            // steps above, a failing delete here is not caught and propagates, as does WDCE0024
            // from the lookup.
            if (notePageDataFile != null)
            {
                // ノートブックデータファイルの削除
                notePageDataFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
        }

        /// <summary>
        /// リンク情報格納用のHTMLファイルを作成する
        /// </summary>
        /// <returns>作成したファイル</returns>
        public static StorageFile CreateLinkageHtmlFileAsync()
        {
            // 出力先ディレクトリ
            StorageFolder rootDir = GetRootDir();
            // Nothing here is wrapped in a try block, so storage errors propagate as they are
            // rather than as DDCControlException.
            StorageFolder workDir = rootDir.CreateFolderAsync(WORK_DIR_NAME, CreationCollisionOption.OpenIfExists);

            // 作成したファイルを返す
            StorageFile linkageFile = workDir.CreateFileAsync(LINKAGE_FILENAME, CreationCollisionOption.ReplaceExisting);
            // The path is always root/work/link.html, so each call replaces the file made by the
            // previous call.
            return linkageFile;
        }

        /// <summary>
        /// ディレクトリをコピーする
        /// </summary>
        /// <param name="srcDir">コピー元ディレクトリ</param>
        /// <param name="destDir">コピー先ディレクトリ</param>
        public static void CopyDirAsync(StorageFolder srcDir, StorageFolder destDir)
        {
            // Files are copied first, overwriting same-named files in destDir; a failed copy is
            // skipped silently, so the result can be partial. Listing errors at this level are not
            // caught and reach the caller.
            foreach (StorageFile srcFile in srcDir.GetFilesAsync())
            {
                try
                {
                    srcFile.CopyAsync(destDir, srcFile.Name, NameCollisionOption.ReplaceExisting);
                }
                catch
                {
                    // コピー失敗
                }
            }

            // Each subfolder is merged into a same-named destination folder, opened if present,
            // and copied recursively, so the whole tree is copied depth-first. A failure creating
            // that folder, or one escaping the recursive call, skips that subtree only.
            foreach (StorageFolder srcFolder in srcDir.GetFoldersAsync())
            {
                StorageFolder destFolder;
                try
                {
                    destFolder = destDir.CreateFolderAsync(srcFolder.Name, CreationCollisionOption.OpenIfExists);
                    CopyDirAsync(srcFolder, destFolder);
                }
                catch
                {
                    // ディレクトリの作成失敗
                }
            }
        }
    }
}
