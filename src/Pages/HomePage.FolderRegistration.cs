/*
 * Registers the files in a chosen folder tree as notes, offering two entry points: a folder picker
 * that feeds RegistFolder, and a file picker that hands the chosen files to the main window's
 * file-receive path. RegistFolder rejects a bare drive root on the UI thread, then runs the rest
 * on a background task that filters and sorts files into accepted and rejected lists, warns about
 * rejects, and opens a confirmation dialog for tags. After confirmation it creates tags, suspends
 * sync, creates one note per accepted file with its tags, refreshes the page, resumes sync and may
 * start an upload. Every UI step is marshalled back through the Dispatcher and waited on. The
 * shared _IsProcessing flag is lowered on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Automation;
using Forms = System.Windows.Forms;


using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using DDCCode = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// HomePage.xaml の相互作用ロジック
    /// </summary>
    public partial class HomePage : UserControl, IDisposable
    {
        /// <summary>
        /// フォルダ登録
        /// </summary>
        /// <param name="targetFolderPath"></param>
        /// <param name="isUpload"></param>
        public void RegistFolder(string targetFolderPath, bool isUpload = true)
        {
            // Falls back to the Basic member class when the current user cannot be read or is
            // null; this class later decides which files are supported and how large each may be.
            DDCCode.CFJMemberClassType memberClass = DDCCode.CFJMemberClassType.Basic;

            //ユーザの情報を取得
            UserSettingEntity userInfo = new UserSettingEntity();
            // Any failure reading the user is swallowed so that registration can still go ahead
            // with the Basic class.
            try
            {
                userInfo = UserSettingManager.GetCurrentUser();
                if (userInfo != null)
                {
                    memberClass = userInfo.MemberClass;
                }
            }
            catch
            {
            }

            // Matches only a bare drive root such as "D:\" (letter, colon, backslash, nothing
            // after); "D:\Photos" does not match and continues.
            Regex regex = new Regex("^[a-zA-Z]:\\\\$", RegexOptions.Singleline);
            if (regex.IsMatch(targetFolderPath))
            {
                // Runs on the calling UI thread before any task starts, so the error box is shown
                // directly without the Dispatcher.
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0187"),
                                                         ResourceManager.GetMessage("APP_NAME"),
                                                         MessageBoxButton.OK,
                                                         MessageBoxImage.Error);
                //フラグを下ろし
                _IsProcessing = false;
                // No background task has started yet, so _IsProcessing must be lowered here; the
                // task's finally block only covers the later paths.
                return;
            }

            // The task is not awaited, so RegistFolder returns at once; all later UI work goes
            // through Dispatcher.BeginInvoke(...).Wait(), which blocks this worker thread until
            // the UI action, including any modal dialog, has finished.
            Task.Factory.StartNew(() =>
            {
                //スレッド初期化
                App.InitThread();

                // 処理開始
                StartProgress(ResourceManager.GetMessage("WDVI0043"), true);
                // Collects the warnings for rejected files; each category is separated from the
                // one before it by a blank line once the builder is non-empty.
                StringBuilder notifyWarningMsg = new StringBuilder();
                // Set only by SortList at the end; when true, the finally block skips
                // StopProgress.
                bool isSorted = false;
                // Tracks whether sync was suspended so that the finally block resumes it after an
                // exception or early return, and so that it is not resumed twice on the normal
                // path.
                bool isSyncSuspended = false;

                try
                {
                    // フォルダ内の登録対象フォルダ取得
                    List<string> targetFolders = Utility.GetAllFolder(targetFolderPath, 101);
                    // A null result ends registration with an error dialog whose message is given
                    // the value 100; the return still runs the finally block, so progress stops
                    // and _IsProcessing is lowered.
                    if (targetFolders == null)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0189", new string[] { 100.ToString() }),
                                                         ResourceManager.GetMessage("APP_NAME"),
                                                         MessageBoxButton.OK,
                                                         MessageBoxImage.Error);
                        })).Wait();
                        return;
                    }

                    // One entry per folder that has at least one accepted file; an empty list
                    // after the scan means nothing can be registered.
                    List<SelectFileDataList> selectFoldersInfo = new List<SelectFileDataList>();
                    // Counts the files accepted so far in this run; it is added to the cached
                    // notebook count to enforce the 20000-note cap.
                    int notebookCount = 0;

                    // The four reject lists are exclusive: a file goes into the first list whose
                    // check it fails, in the order support, readability, size, then note limit.
                    List<string> limitErrorFilePath = new List<string>();
                    List<string> noFilePath = new List<string>();
                    List<string> noSupportFilePath = new List<string>();
                    List<string> outSizeFilePath = new List<string>();
                    // Only the files directly inside each folder are read; the folder list itself
                    // decides which subfolders take part.
                    foreach (string targetFolder in targetFolders)
                    {
                        // ファイルパスのみ取得
                        string[] files = Directory.GetFiles(targetFolder, "*", SearchOption.TopDirectoryOnly);
                        // Removals are made on this copy so that the array being iterated is not
                        // changed while the loop runs.
                        List<string> filterFilePath = new List<string>(files);
                        foreach (string filePath in files)
                        {
                            // A file is dropped when any one of the Hidden, System or Temporary
                            // flags is set, even if other attributes are present too.
                            FileAttributes attr = System.IO.File.GetAttributes(filePath);
                            if ((FileAttributes.Hidden & attr) == FileAttributes.Hidden
                                 || (FileAttributes.System & attr) == FileAttributes.System
                                 || (FileAttributes.Temporary & attr) == FileAttributes.Temporary)
                            {
                                //隠しファイルと一時ファイルとシステムファイルは除去
                                filterFilePath.Remove(filePath);
                            }
                            else
                            {
                                string fileName = Path.GetFileName(filePath);
                                // Office lock files beginning with "~$" and ".lnk" shortcuts are
                                // dropped; the comparison is case-sensitive, so a name ending in
                                // ".LNK" stays.
                                if (fileName.StartsWith("~$") || fileName.EndsWith(".lnk"))
                                {
                                    //~$で始まるファイルとショートカットファイルは除去
                                    filterFilePath.Remove(filePath);
                                }
                            }
                        }

                        // A folder whose files were all filtered out adds nothing to
                        // selectFoldersInfo.
                        if (filterFilePath.Count() != 0)
                        {
                            List<SelectFileData> selectFilesInfo = new List<SelectFileData>();

                            foreach (var filePath in filterFilePath)
                            {
                                string fileName = Path.GetFileName(filePath);
                                // 登録ファイルのMime取得
                                DDCCode.MimeType mime = DDCCode.FileName2MimeType(fileName);
                                // Support is checked against the member class and the file name;
                                // unsupported files are listed, not registered.
                                if (!DDCCode.IsSupportFile(memberClass, fileName))
                                {
                                    //登録可能なファイルではない
                                    noSupportFilePath.Add(filePath);
                                    continue;
                                }
                                //ファイルサイズを取得
                                ulong size = 0;
                                bool result = false;
                                try
                                {
                                    // Opening a read stream serves as both an existence check and
                                    // the way to get the size; any failure leaves result false and
                                    // puts the file in the missing-file list.
                                    StorageFile file = new StorageFile(filePath);
                                    using (IRandomAccessStream stream = file.OpenReadAsync())
                                    {
                                        size = stream.Size;
                                        result = true;
                                    }
                                }
                                catch
                                {
                                }
                                if (!result)
                                {
                                    //ファイルがない
                                    noFilePath.Add(filePath);
                                    continue;
                                }

                                //Mimeの最大MBを取得
                                ulong targetMax = DDCCode.GetSupportFileSize(memberClass, mime);
                                // The limit depends on member class and MIME type and is compared
                                // directly with the stream size; a file exactly at the limit
                                // passes.
                                if (targetMax < size)
                                {
                                    outSizeFilePath.Add(filePath);
                                    continue;
                                }
                                //ノート件数チェック
                                NotebookList notebookList = LocalCacheManager.GetNotebookList();
                                // The cache is read again for every file. Example: with 19998
                                // cached notes, two files are accepted (19999, 20000 count reached
                                // at 20000 ≤ 19998+2), so the third file and every one after it go
                                // to the limit list.
                                if (20000 <= (notebookList.DDC_nlist_notebookCount + notebookCount))
                                {
                                    //上限オーバー
                                    limitErrorFilePath.Add(filePath);
                                    continue;
                                }

                                // The five image MIME types become Photo notes and every other
                                // supported type becomes a File note.
                                switch (mime)
                                {
                                    case DDCCode.MimeType.JPEG:
                                    case DDCCode.MimeType.PNG:
                                    case DDCCode.MimeType.BMP:
                                    case DDCCode.MimeType.GIF:
                                    case DDCCode.MimeType.TIFF:
                                    {
                                            selectFilesInfo.Add(
                                                        new SelectFileData
                                                        {
                                                            SelectFilePath = filePath,
                                                            NotebookKind = DDCCode.NotebookKind.Photo
                                                        });
                                            break;
                                    }
                                    default:
                                    {
                                        selectFilesInfo.Add(
                                                    new SelectFileData
                                                    {
                                                        SelectFilePath = filePath,
                                                        NotebookKind = DDCCode.NotebookKind.File
                                                    });
                                        break;
                                    }
                                }
                                // Incremented only after all checks pass, so rejected files do not
                                // count toward the cap.
                                notebookCount++;
                            }
                            if (selectFilesInfo.Count != 0)
                            {
                                // Finds an existing entry for this folder; the first match is
                                // reused when the folder appears again in targetFolders.
                                var matchFile = selectFoldersInfo.Where(item => item.FolderPath == targetFolder);

                                SelectFileDataList targetData;
                                if (0 < matchFile.Count())
                                {
                                    //すでに登録対象リストにフォルダ情報がある
                                    targetData = matchFile.ToArray()[0];
                                }
                                else
                                {
                                    //フォルダ情報と登録対象リストを作成
                                    targetData = new SelectFileDataList
                                    {
                                        FolderPath = targetFolder
                                    };
                                    selectFoldersInfo.Add(targetData);
                                }
                                // Assigned, not appended: if the same folder path comes up twice,
                                // only the last batch of files is kept for it.
                                targetData.FileData = selectFilesInfo;
                            }
                        }
                    }

                    // エラーメッセージ加工
                    if (0 < limitErrorFilePath.Count())
                    {
                        // Adds a blank separator line only when an earlier category has already
                        // written text.
                        if (0 < notifyWarningMsg.Length)
                        {
                            notifyWarningMsg.AppendLine();
                        }
                        // The limit message is given the 20000 cap, while the other three messages
                        // are given the number of files they list.
                        notifyWarningMsg.AppendLine(ResourceManager.GetMessage("WDVW0035", 20000.ToString()));
                        foreach (string file in limitErrorFilePath)
                        {
                            notifyWarningMsg.AppendLine(file);
                        }
                    }
                    if (0 < noFilePath.Count())
                    {
                        if (0 < notifyWarningMsg.Length)
                        {
                            notifyWarningMsg.AppendLine();
                        }
                        notifyWarningMsg.AppendLine(ResourceManager.GetMessage("WDVW0036", noFilePath.Count().ToString()));
                        foreach (string file in noFilePath)
                        {
                            notifyWarningMsg.AppendLine(file);
                        }
                    }
                    if (0 < noSupportFilePath.Count())
                    {
                        if (0 < notifyWarningMsg.Length)
                        {
                            notifyWarningMsg.AppendLine();
                        }
                        notifyWarningMsg.AppendLine(ResourceManager.GetMessage("WDVW0032", noSupportFilePath.Count().ToString()));
                        foreach (string file in noSupportFilePath)
                        {
                            notifyWarningMsg.AppendLine(file);
                        }
                    }
                    if (0 < outSizeFilePath.Count())
                    {
                        if (0 < notifyWarningMsg.Length)
                        {
                            notifyWarningMsg.AppendLine();
                        }
                        notifyWarningMsg.AppendLine(ResourceManager.GetMessage("WDVW0033", outSizeFilePath.Count().ToString()));
                        foreach (string file in outSizeFilePath)
                        {
                            notifyWarningMsg.AppendLine(file);
                        }
                    }

                    // No folder has an accepted file, so the warnings (if any) are combined with a
                    // final error, shown, and the run ends.
                    if (selectFoldersInfo.Count == 0)
                    {
                        //登録ファイルが0件
                        StringBuilder notifyErrMsg = new StringBuilder();
                        if (0 < notifyWarningMsg.Length)
                        {
                            // AppendLine adds one more line break after the warnings, which
                            // already end in a newline, so the final error stands apart from them.
                            notifyErrMsg.AppendLine(notifyWarningMsg.ToString());
                        }
                        notifyErrMsg.AppendLine(ResourceManager.GetMessage("WDVE0102"));

                        // Waiting on the UI call keeps the worker from reaching the finally block
                        // until the dialog is closed.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                MultiLineMessageDialog dialog = new MultiLineMessageDialog(
                                                                            MainWindow.GetInstance(),
                                                                            ResourceManager.GetMessage("APP_NAME"),
                                                                            notifyErrMsg.ToString());

                                // ダイアログの表示
                                dialog.ShowDialog();
                            })).Wait();
                        // Returning inside the try still runs the finally block: progress stops
                        // and _IsProcessing is lowered; sync was never suspended here.
                        return;
                    }

                    // 警告メッセージ出力
                    if (0 < notifyWarningMsg.Length)
                    {
                        // Warnings are only informational here; after this dialog closes,
                        // registration continues with the accepted files.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                MultiLineMessageDialog dialog = new MultiLineMessageDialog(
                                                                            MainWindow.GetInstance(),
                                                                            ResourceManager.GetMessage("APP_NAME"),
                                                                            notifyWarningMsg.ToString());

                                // ダイアログの表示
                                dialog.ShowDialog();
                            })).Wait();
                    }

                    // ダイアログを表示しここでタグリストを取得、編集後タグ情報を取得する
                    // 該当データの表示タグIDを取得しておく
                    string appendTagId = null;
                    // Only the four list and thumbnail modes carry the current browse tag into the
                    // dialog; in every other mode appendTagId stays null.
                    switch (SessionEntity.HomePageDisplayMode)
                    {
                        case DDCCode.ListDisplayMode.Thumbnail:
                        case DDCCode.ListDisplayMode.List:
                        case DDCCode.ListDisplayMode.Summarize2List:
                        case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                            {
                                // 全てのノート以外は表示タグIDを引き継ぐ
                                if ("-1" != SessionEntity.HomePageBrowseTagId)
                                {
                                    // 全てのノート以外
                                    appendTagId = SessionEntity.HomePageBrowseTagId;
                                }
                                break;
                            }
                    }

                    // 文書登録ダイアログの表示
                    List<TagEditDataSource> afterResult = null;
                    // These locals are written inside the UI delegate and read after Wait returns,
                    // which is how the dialog's results reach the worker thread.
                    bool isUseFolderTag = false;
                    int folderTagLayers = 0;
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            // The dialog gets the picked root path, the accepted files grouped by
                            // folder, and the browse tag to preselect, if there is one.
                            RegistConfirmDialog registConfirmDialog = new RegistConfirmDialog(targetFolderPath, selectFoldersInfo, appendTagId);
                            // Progress is stopped before the modal dialog opens so that it does
                            // not sit behind or over the dialog.
                            StopProgress(false);
                            registConfirmDialog.ShowDialog();

                            // A null AfterEditList is treated as cancel by the check below.
                            afterResult = registConfirmDialog.AfterEditList;
                            isUseFolderTag = registConfirmDialog.IsUseFolderTag;
                            folderTagLayers = registConfirmDialog.FolderTagLayers;
                        })).Wait();

                    // On cancel nothing has been created and sync is still running; the finally
                    // block stops progress and lowers the flag.
                    if (afterResult == null)
                    {
                        //ダイアログキャンセル
                        return;
                    }

                    //再度処理開始
                    StartProgress(ResourceManager.GetMessage("WDVI0036"), true);

                    // 新規タグの登録
                    int checksumChangeCount = 0;
                    // Every tag the user added in the dialog is created under the id the dialog
                    // gave it; the return value is not checked, and each one counts as a tag-list
                    // change.
                    var newTags = afterResult.Where(item => item.IsNew);
                    foreach (var newTag in newTags)
                    {
                        //新規タグ作成
                        TagControl.CreateNewTagAsync(newTag.TagName, newTag.TagId);
                        checksumChangeCount++;
                    }

                    // 新規フォルダタグの登録
                    List<string> errorFolderTags = new List<string>();
                    // Folder tags are built only when the user turned them on and chose at least
                    // one layer.
                    if (isUseFolderTag && 0 < folderTagLayers)
                    {
                        TagList tagList = LocalCacheManager.GetTagList();
                        foreach (SelectFileDataList folderItem in selectFoldersInfo)
                        {
                            // 文書の登録先フォルダまでの階層の文字列を取得
                            // [0]ドライブ名 [1]親フォルダ [2]子階層フォルダ・・・
                            string[] folderLayers = folderItem.FolderPath.Split('\\');
                            // Example: "C:\A\B\C" splits into ["C:", "A", "B", "C"], a count of 4.
                            int folderLayerCount = folderLayers.Count();

                            // 末端から指定階層分、取得したフォルダ名を連結
                            StringBuilder folderTagTextBuilder = new StringBuilder();
                            // With count 4 and 2 layers this gives indexes 2 and 3, "B_C"; with 5
                            // layers, indexes -1 and 0 fail the check, so the drive part is never
                            // used and the tag text is "A_B_C".
                            for (int layerIndex = folderTagLayers; layerIndex > 0; layerIndex--)
                            {
                                int layerLimit = folderLayerCount - layerIndex;
                                if (0 < layerLimit)
                                {
                                    if (0 < folderTagTextBuilder.Length)
                                    {
                                        folderTagTextBuilder.Append('_');
                                    }
                                    folderTagTextBuilder.Append(folderLayers[layerLimit]);
                                }
                            }
                            string folderTagText = folderTagTextBuilder.ToString();
                            // A path with no folder below the drive gives empty text, and that
                            // folder gets no folder tag.
                            if (folderTagText.Length == 0)
                            {
                                //連結した結果空白になった場合はタグ作成を行わない
                                continue;
                            }

                            //同一のタグテキストをもつタグが無いかチェック
                            var foundFolderTags = tagList.GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == folderTagText)
                                                                                      .Select(item => item.DDC_tlist_tagId);
                            // A tag with the same text is reused; the first match wins, and no new
                            // tag is made or counted.
                            if (0 < foundFolderTags.Count())
                            {
                                folderItem.FolderTagId = foundFolderTags.ToArray()[0];
                                continue;
                            }

                            TagListData createTagData = TagControl.CreateNewTagAsync(folderTagText, null);
                            // A failed creation is listed and shown in the final success message;
                            // the folder's notes then get no folder tag.
                            if (createTagData == null)
                            {
                                errorFolderTags.Add(folderTagText);
                            }
                            else
                            {
                                folderItem.FolderTagId = createTagData.DDC_tlist_tagId;
                                checksumChangeCount++;
                            }
                        }
                    }

                    // ノート登録時にタグ付与するので、ここでマージ結果を取得
                    var usedTags = afterResult.Where(item => item.IsUsed.GetValueOrDefault() && item.IsUsed.HasValue);

                    // 文書登録時に付与するべきタグ情報を取得
                    string tempFavTagId = "";
                    // The tag list is read after new tags were created, so the lookup sees the
                    // current tags.
                    string favoriteTagText = DDCCode.GetFavoriteTagText();
                    var favorites = Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache.LocalCacheManager.GetTagList().GetInternalTagData().Values
                                                                                                      .Where(item => item.DDC_tlist_tagText == favoriteTagText);
                    // If no tag has the favorite text, tempFavTagId stays empty and the favorite
                    // flag is not set from it.
                    if (favorites.Count() > 0)
                    {
                        // お気に入りタグIDを退避
                        tempFavTagId = favorites.ElementAt<TagListData>(0).DDC_tlist_tagId;
                    }

                    // 同期を一時停止
                    SynchronizationControl.SuspendAllSyncAndWait(false);
                    // The flag is raised right after the suspend so that any later exception or
                    // return resumes sync in the finally block.
                    isSyncSuspended = true;

                    // 新規タグとフォルダタグのキャッシュ更新
                    if (0 < checksumChangeCount)
                    {
                        //タグに変更があったので、キャッシュを更新
                        try
                        {
                            // Saved only when tags were created; a failed save is ignored and
                            // registration continues.
                            LocalCacheManager.SaveTaglistAsync();
                        }
                        catch
                        {
                        }
                    }

                    string errorMsg = null;
                    StringBuilder okResult = new StringBuilder();
                    int okCount = 0;
                    // Folders and their files are handled in the order they were collected, one
                    // note per accepted file.
                    foreach (SelectFileDataList fileList in selectFoldersInfo)
                    {
                        foreach (SelectFileData file in fileList.FileData)
                        {
                            // 対象のStorageFile作成
                            StorageFile selectFile = new StorageFile(file.SelectFilePath);

                            // ファイル名の長さが255を超えていたら255に変更
                            string fileTitle = null;
                            // Titles are cut to their first 255 characters; a 300-character name
                            // keeps only 255, which can drop its extension.
                            if (Path.GetFileName(selectFile.Name).Length > 255)
                            {
                                fileTitle = Path.GetFileName(selectFile.Name).Substring(0, 255);
                            }
                            else
                            {
                                fileTitle = Path.GetFileName(selectFile.Name);
                            }

                            NoteData updateNoteListData = null;
                            try
                            {
                                // ノート作成
                                updateNoteListData = NotebookControl.CreateNewNotebookAsync(selectFile, fileTitle, file.NotebookKind);

                                // サムネイルサイズ変更
                                NotebookListData notebookListdata = null;
                                // GetUpdateNoteListData and ReleaseNotebookListUpdate work as a
                                // pair; the finally block makes sure the entry is released even
                                // when Resize throws.
                                if (LocalCacheManager.GetUpdateNoteListData(updateNoteListData.DDC_note_notebookId, ref notebookListdata))
                                {
                                    try
                                    {
                                        ImageControl.Resize(updateNoteListData, notebookListdata);
                                    }
                                    finally
                                    {
                                        // ノートのキャッシュを更新
                                        LocalCacheManager.ReleaseNotebookListUpdate(updateNoteListData.DDC_note_notebookId);
                                    }
                                }
                            }
                            catch (OutOfMemoryException)
                            {
                                // Leaves only the current folder's file loop; the remaining
                                // folders are still processed, and the error dialog then replaces
                                // the success message.
                                errorMsg = ResourceManager.GetMessage("WDVE0175");
                                break;
                            }
                            catch
                            {
                            }

                            // A note whose creation succeeded but whose resize threw is still
                            // non-null here and is registered.
                            if (updateNoteListData != null)
                            {
                                /* 該当すればタグインデックスファイルを更新
                                         * 後に非同期でタグに関する以下の処理を実行（応答速度を高める）
                                         * ・該当ノートに各選択しているタグを付与する
                                         * ・ノートに適用タグが1件でもあるかどうかのフラグを更新する
                                         * ・ノートにお気に入りタグがあり更新したらサバリストのお気に入りを更新する
                                         * ・タグリストのタグ件数を更新し、キャッシュを更新する
                                         * タグ情報のキャッシュは更新済みなのでキャッシュを取得しなおす
                                         */
                                NotebookListData notebookdata = null;
                                bool isUseTag = false;
                                // "-1" is the all-notes browse id, as the display-mode check above
                                // treats it; in that view every new note belongs in the list.
                                bool isShowList = SessionEntity.HomePageBrowseTagId == "-1";

                                // Tags are applied only when the cached entry can be taken for
                                // update; otherwise the note still goes on to DB registration and
                                // is counted as a success.
                                if (LocalCacheManager.GetUpdateNoteListData(updateNoteListData.DDC_note_notebookId, ref notebookdata))
                                {
                                    // 適用タグがﾛｸﾞｲﾝﾕｰｻﾞｰタグ or システムタグ であれば、isUseTagを立てる
                                    // 選択したフォルダタグは必ず付与される
                                    if (0 < fileList.FolderTagId.Length)
                                    {
                                        // 最近更新お気に入りでのnotebookdata.DDC_nlist_isFavoriteの更新忘れを防止する
                                        if (fileList.FolderTagId == tempFavTagId)
                                        {
                                            // A folder tag that is the favorite tag sets the
                                            // favorite flag without raising isUseTag.
                                            notebookdata.DDC_nlist_isFavorite = true;
                                        }
                                        else if (false == SessionEntity.IsSystemTag(fileList.FolderTagId))
                                        {
                                            // A folder tag counts toward isUseTag only when it is
                                            // not a system tag.
                                            isUseTag = true;
                                        }

                                        // 現在パネルのタグの場合は一覧に表示
                                        if (isShowList == false && SessionEntity.HomePageBrowseTagId == fileList.FolderTagId)
                                        {
                                            // A note tagged with the tag now being browsed belongs
                                            // in the visible list.
                                            isShowList = true;
                                        }

                                        // もともとノートに付与されているタグと被る可能性があるので確認する
                                        if (false == updateNoteListData.DDC_note_exist_tagId(fileList.FolderTagId))
                                        {
                                            // タグ情報を付与
                                            updateNoteListData.DDC_note_add_tagid(fileList.FolderTagId);
                                            // タグリストのノート内部キャッシュを更新
                                            TagControl.AddTagListIndexSingle(updateNoteListData, fileList.FolderTagId, out _);
                                        }
                                    }

                                    // Same rules as the folder tag: the favorite sets the flag,
                                    // non-system tags raise isUseTag, the browsed tag makes the
                                    // note visible, and a tag already on the note is not added
                                    // again.
                                    foreach (var tagItem in usedTags)
                                    {
                                        if (tagItem.TagId == tempFavTagId)
                                        {
                                            notebookdata.DDC_nlist_isFavorite = true;
                                        }
                                        else if (tagItem.IsNotSystemTag)
                                        {
                                            isUseTag = true;
                                        }

                                        // 現在パネルのタグの場合は一覧に表示
                                        if (isShowList == false && SessionEntity.HomePageBrowseTagId == tagItem.TagId)
                                        {
                                            isShowList = true;
                                        }

                                        // もともとノートに付与されているタグと被る可能性があるので確認する
                                        if (false == updateNoteListData.DDC_note_exist_tagId(tagItem.TagId))
                                        {
                                            // タグ情報を付与
                                            updateNoteListData.DDC_note_add_tagid(tagItem.TagId);
                                            // タグリストのノート内部キャッシュを更新
                                            TagControl.AddTagListIndexSingle(updateNoteListData, tagItem.TagId, out _);
                                        }
                                    }

                                    // フラグ更新
                                    notebookdata.DDC_nlist_isUseTag = isUseTag;
                                    // 同期状態
                                    notebookdata.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);

                                    // ノートリストキャッシュのロック解除
                                    LocalCacheManager.ReleaseNotebookListUpdate(updateNoteListData.DDC_note_notebookId);

                                    // 画面に表示する可能性があるのでメモリ内にもデータ保持
                                    if (isShowList)
                                    {
                                        // Kept in memory only when the note would show up in the
                                        // current view.
                                        _StoreData.Add(notebookdata);
                                    }
                                }

                                // DB登録開始
                                NotebookControl.CreateNotebookAsync(updateNoteListData, true);

                                // Collects the paths of the successful files, one per line, for
                                // the final message.
                                okResult.AppendLine(file.SelectFilePath);
                                okCount++;
                            }
                        }
                    }

                    // Saved again once any note has been registered, so that the tag counts and
                    // index changes are stored.
                    if (0 < okCount)
                    {
                        // リストやノートのキャッシュを、システムのタグ情報でも更新するため更新呼び出し
                        try
                        {
                            LocalCacheManager.SaveTaglistAsync();
                        }
                        catch
                        {
                        }
                    }

                    // After an out-of-memory error only the error dialog is shown; the finally
                    // block resumes sync, but no upload is started.
                    if (errorMsg != null)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                {
                                    MultiLineMessageDialog dialog = new MultiLineMessageDialog(
                                                                                MainWindow.GetInstance(),
                                                                                ResourceManager.GetMessage("APP_NAME"),
                                                                                ResourceManager.GetMessage(errorMsg));

                                    // ダイアログの表示
                                    dialog.ShowDialog();
                                })).Wait();
                        return;
                    }

                    //DB登録成功のメッセージを表示
                    StringBuilder notifyMessage = new StringBuilder();
                    // The success message is given the count and the newline-separated list of
                    // paths.
                    notifyMessage.Append(ResourceManager.GetMessage("WDVI5007", new string[] { okCount.ToString(), okResult.ToString() }));
                    if (0 < errorFolderTags.Count)
                    {
                        notifyMessage.AppendLine();
                        // Folder tags that could not be created are listed after the message,
                        // which is given the value 1000.
                        notifyMessage.AppendLine(ResourceManager.GetMessage("WDVW0034", 1000.ToString()));
                        foreach (string tagText in errorFolderTags)
                        {
                            notifyMessage.AppendLine(tagText);
                        }
                    }
                    // Waiting here keeps the list from refreshing until the user closes the result
                    // dialog.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        MultiLineMessageDialog dialog = new MultiLineMessageDialog(
                                                                    MainWindow.GetInstance(),
                                                                    ResourceManager.GetMessage("APP_NAME"),
                                                                    notifyMessage.ToString());

                        // ダイアログの表示
                        dialog.ShowDialog();
                    })).Wait();

                    // 現在のページのリストが表示中で、選択中タグに変更がないかつ登録中タグがあれば再表示する、
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                {
                                    // This progress is stopped by the finally block only when
                                    // SortList returns false.
                                    StartProgress(ResourceManager.GetMessage("WDVI0009"), true);
                                    // 選択中タグの最新化
                                    this.InitTagInfo();
                                    MainWindow.GetInstance().SelectTagCustomButton.Content = this._CurrentBrowseTag.TagText;
                                    MainWindow.GetInstance().SelectTagCustomButton.Tag = this._CurrentBrowseTag.NumLabel;
                                    MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new ToolTip() { Content = this._CurrentBrowseTag.TagText };

                                    // 並び替え
                                    isSorted = SortList(false);
                                })).Wait();

                    // サーバ最新情報取得
                    isSyncSuspended = false;
                    SynchronizationControl.ResumeSync();
                    // Saving to the server starts only when online, with a non-empty auth key, and
                    // when the caller asked for upload.
                    if (Utility.IsOnline() && Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache.SessionEntity.AuthKey != null
                        && 0 < Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache.SessionEntity.AuthKey.Length)
                    {
                        if (isUpload)
                        {
                            SynchronizationControl.StartSaveSyncAsync();
                        }
                    }
                }
                finally
                {
                    // Also reached on early returns and exceptions, where isSorted is still false,
                    // so progress is always stopped on those paths.
                    if (!isSorted)
                    {
                        StopProgress(false);
                    }

                    if (isSyncSuspended)
                    {
                        SynchronizationControl.ResumeSync();
                    }

                    //フラグを下ろし
                    _IsProcessing = false;
                }
            });
        }

        /// <summary>
        /// ファイルを選択してノート作成
        /// </summary>
        public void CreateNoteFromSelectFiles()
        {
            // Same fallback as RegistFolder: the Basic class is used when the user cannot be read,
            // and it decides the file-type filter.
            DDCCode.CFJMemberClassType memberClass = DDCCode.CFJMemberClassType.Basic;
            try
            {
                UserSettingEntity userInfo = UserSettingManager.GetCurrentUser();
                if (userInfo != null)
                {
                    memberClass = userInfo.MemberClass;
                }
            }
            catch
            {
            }

            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Multiselect = true;
            fileDialog.Filter = DDCCode.GetSupportFileFilter(memberClass);
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // ShowDialog returns a nullable bool; both false and null count as cancel.
            if (fileDialog.ShowDialog() != true)
            {
                return;
            }

            // 選択ファイルはドキュメント受け取りと同じ処理でノート登録する
            MainWindow.GetInstance().RecieveFile(new RemoteObject.RemoteEventArgs(fileDialog.FileNames));
        }

        /// <summary>
        /// フォルダを選択してノート作成
        /// </summary>
        public void CreateNoteFromSelectFolder()
        {
            Forms.FolderBrowserDialog folderSel = new Forms.FolderBrowserDialog();
            folderSel.Description = ResourceManager.GetMessage("LABEL_SELECT_FOLDER");
            folderSel.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // Any result other than OK ends with nothing done.
            if (folderSel.ShowDialog() != Forms.DialogResult.OK)
            {
                return;
            }

            // フォルダ登録
            this.RegistFolder(folderSel.SelectedPath);
        }
    }
}
