/*
 * Exports files for a batch of notebooks and toggles the favorite tag on a batch of notebooks,
 * working between worker threads and the WPF Dispatcher. DoAllDongwload handles one notebook at a
 * time and waits for each notebook's task chain before moving on. It takes the first attachment
 * and the first page text, from the local cache or over REST, and writes them into an output
 * folder. EndAllDownload then closes the progress dialog and reports the outcome. DoFavorite
 * suspends synchronization while it adds or removes the favorite tag under the per-notebook update
 * lock. It then saves the caches, refreshes the tag view when needed, resumes sync and restores
 * the UI on the Dispatcher.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;
using System.Collections.Generic;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Effects;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : System.Windows.Controls.UserControl, IDisposable
    {
        #region 更新処理

        /// <summary>
        /// 一括DL 実行処理
        /// </summary>
        private bool DoAllDongwload(List<NotebookListData> selectDataList, StorageFolder cacheFolder, StorageFolder outFolder, ProgressDialog progress)
        {
            // Progress is pushed through this.Dispatcher rather than touched directly, so the loop
            // can run away from the UI thread.
            App.InitThread();
            
            // 単位数
            int maxCount = selectDataList.Count;
            // current counts the entries that pass the null check, including ones whose load later
            // fails, while maxCount is the full list size. With 5 entries, the third non-null one
            // gives current = 3.
            int current = 0;
            // writeSeq goes up at most once per notebook, through the per-notebook isSeqCountup
            // flag, no matter whether the attachment, the text, or both get written.
            int writeSeq = 0;

            // 更新処理
            bool isDownloaded = false;

            // Cancellation is checked only here, so a notebook already in progress finishes its
            // copy and text steps before the loop stops.
            foreach (NotebookListData selectNote in selectDataList)
            {
                if (progress.IsCancel)
                {
                    break;
                }

                if (selectNote == null)
                {
                    continue;
                }

                bool isSeqCountup = false;

                current++;

                this.StartProgress("", true);

                // 該当ノートブックの情報を取得
                NoteData noteData = null;

                try
                {
                    // A failing cache load skips this notebook without setting isDownloaded. A
                    // null result falls through and also exports nothing.
                    noteData = LocalCacheManager.LoadNotebookDataAsync(selectNote.DDC_nlist_notebookId);
                }
                catch
                {
                    continue;
                }

                // 該当ノートブックの描画データとファイル添付データの情報を取得
                if (noteData != null)
                {
                    NotePageData targetWritingPageData = null;
                    AttachmentPropertyData targetAttachmentData = null;

                    // A null title becomes "", so the text file would then be named ".txt".
                    string title = noteData.DDC_note_notebookTitle == null ? "" : noteData.DDC_note_notebookTitle;

                    // One pass over the pages finds the first page with a non-empty writing
                    // contents id and the first attachment of the first page that has any.
                    // Example: page 1 has writing and page 3 has attachments, so the loop stops at
                    // page 3 and ignores every later page.
                    foreach (NotePageData d in noteData.DDC_note_get_all_pages())
                    {
                        if (targetWritingPageData == null)
                        {
                            if (d.DDC_page_writingContentsId != null && 0 < d.DDC_page_writingContentsId.Length)
                            {
                                targetWritingPageData = d;
                            }
                        }

                        if (targetAttachmentData == null)
                        {
                            if (0 < d.DDC_page_attachmentCount)
                            {
                                // The attachment count is checked first, so indexing [0] here
                                // expects the page to hold at least one attachment.
                                targetAttachmentData = new List<AttachmentPropertyData>(d.DDC_page_get_all_attachs())[0];
                            }
                        }

                        // 対象であった場合
                        if (targetWritingPageData != null && targetAttachmentData != null)
                        {
                            break;
                        }
                    }

                    // ノートブックのファイルフォルダを取得
                    StorageFolder noteFoloder = null;

                    try
                    {
                        // The note folder is looked up inside the drawer folder under the cache
                        // root. If it cannot be resolved, nothing is exported for this notebook.
                        StorageFolder drawerFolder = CacheDirectoryAccesor.GetDrawersDirAsync(cacheFolder, noteData.DDC_note_drawerId);
                        if (drawerFolder != null)
                        {
                            noteFoloder = CacheDirectoryAccesor.GetNoteDirAsync(drawerFolder, selectNote.DDC_nlist_notebookId, false);
                        }
                    }
                    catch
                    {
                        continue;
                    }

                    if (noteFoloder != null)
                    {

                        // The first task only posts a progress update. The continuation does the
                        // real export, and Wait() on the continuation keeps the notebooks strictly
                        // one after another.
                        Task.Factory.StartNew(() =>
                        {
                            App.InitThread();

                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                            {
                                // The bar value is current - 1 and the message gets maxCount and
                                // current. For the 3rd of 5 notebooks this is UpdateProgress(2,
                                // message with "5", "3").
                                progress.UpdateProgress(current - 1, ResourceManager.GetMessage("WDVI0014", maxCount.ToString(), current.ToString()));
                            }));
                        }).ContinueWith(t =>
                        {
                            App.InitThread();

                            // 添付ファイル
                            if (targetAttachmentData != null && 
                                targetAttachmentData.DDC_attach_fileName != null && 0 < targetAttachmentData.DDC_attach_fileName.Length)
                            {
                                // キャッシュの添付子ファイルデータを取得(なくても無視)
                                StorageFile attachmentFile = null;

                                try
                                {
                                    // A cache lookup failure is swallowed so that the REST
                                    // download below gets a chance.
                                    attachmentFile = CacheDirectoryAccesor.GetAttachmentFileAsync(noteFoloder, targetAttachmentData, false);
                                }
                                catch
                                {
                                }

                                // ローカルにない場合ダウンロード
                                if (attachmentFile == null)
                                {
                                    try
                                    {
                                        // The download target is the note folder, so a fetched
                                        // file also lands in the cache for later runs.
                                        RestFileResultEntity resultEntity = RestControle.DDC_REST_getAttachmentFile(
                                                            noteData.DDC_note_drawerId,
                                                            noteData.DDC_note_binderId,
                                                            selectNote.DDC_nlist_notebookId,
                                                            targetAttachmentData.DDC_attach_contentsId,
                                                            noteFoloder,
                                                            targetAttachmentData.DDC_attach_fileName);

                                        attachmentFile = resultEntity.OutFile;
                                    }
                                    catch
                                    {
                                    }
                                }

                                // Only an attachment that was actually found or downloaded counts
                                // toward writeSeq and can set isDownloaded.
                                if (attachmentFile != null)
                                {
                                    if (!isSeqCountup)
                                    {
                                        isSeqCountup = true;
                                        writeSeq++;
                                    }


                                    // A leading "att_" on the cached name is removed for the
                                    // exported copy. For example, "att_report.pdf" is exported as
                                    // "report.pdf".
                                    string wrtinFileName = attachmentFile.Name;
                                    if (wrtinFileName.StartsWith("att_"))
                                    {
                                        wrtinFileName = wrtinFileName.Substring("att_".Length);
                                    }

                                    //書き込みファイル名
                                    string dstFileName = string.Format("{0}", wrtinFileName);

                                    // ※このファイル名チェックは強制的にやることに対応
                                    dstFileName = Utility.ChopFilenameAsync(outFolder, dstFileName);

                                    // フォルダにコピー
                                    try
                                    {
                                        // A name collision in outFolder asks for a unique name,
                                        // and isDownloaded is set only if the copy does not throw.
                                        attachmentFile.CopyAsync(outFolder, dstFileName, NameCollisionOption.GenerateUniqueName);
                                        isDownloaded = true;
                                    }
                                    catch
                                    {
                                    }

                                    // 添付ファイルが存在するにもかかわらずNotebookListData.DDC_nlist_isNeedAttDownloadがfalseになっていたら
                                    // イレギュラーなケースとしてattDLフラグをtrueにする
                                    NotebookListData notebookListData = null;

                                    // The flag is changed only when the notebook's update lock is
                                    // obtained, and the lock is released right after. If the lock
                                    // is not obtained, the flag stays as it was.
                                    if (LocalCacheManager.GetUpdateNoteListData(noteData.DDC_note_notebookId, ref notebookListData))
                                    {
                                        notebookListData.DDC_nlist_isNeedAttDownload = true;

                                        LocalCacheManager.ReleaseNotebookListUpdate(noteData.DDC_note_notebookId);
                                    }
                                }
                            }

                            // 描画データ
                            if (targetWritingPageData != null && 
                                 targetWritingPageData.DDC_page_writingFileName != null && 0 < targetWritingPageData.DDC_page_writingFileName.Length)
                            {
                                // キャッシュの描画データを取得(なくても無視)
                                WritingPage writingdata = null;

                                try
                                {
                                    // A writing page is loaded from the cache first, just like the
                                    // attachment. Load errors are ignored so the download path can
                                    // try.
                                    writingdata = LocalCacheManager.LoadWritingPageAsync(noteData, targetWritingPageData);
                                }
                                catch
                                {
                                }

                                // ローカルにない場合ダウンロード
                                if (writingdata == null)
                                {
                                    try
                                    {
                                        RestFileResultEntity resultEntity = RestControle.DDC_REST_getWritingPage(
                                                            noteData.DDC_note_drawerId,
                                                            noteData.DDC_note_binderId,
                                                            selectNote.DDC_nlist_notebookId,
                                                            targetWritingPageData.DDC_page_writingContentsId,
                                                            noteFoloder,
                                                            targetWritingPageData.DDC_page_writingFileName);

                                        // The downloaded file is parsed only when the REST call
                                        // produced an output file. Otherwise writingdata stays
                                        // null and no text is written.
                                        if (resultEntity.OutFile != null)
                                        {
                                            // DLした情報バッファー読み込む
                                            writingdata = WritingPage.LoadAsync(resultEntity.OutFile);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                // テキスト情報がある
                                if (writingdata != null && 0 < writingdata.TextInfo.Length)
                                {
                                    // Text is exported only when TextInfo is non-empty. A page
                                    // with strokes but no text writes nothing.
                                    if (!isSeqCountup)
                                    {
                                        isSeqCountup = true;
                                        writeSeq++;
                                    }

                                    //書き込みファイル名
                                    string dstFileName = string.Format("{0}.txt", title);

                                    // ※このファイル名チェックは強制的にやることに対応
                                    dstFileName = Utility.ChopFilenameAsync(outFolder, dstFileName);

                                    // フォルダにコピー
                                    try
                                    {
                                        // ローカルファイルにコピー
                                        StorageFile textFile = outFolder.CreateFileAsync(dstFileName, CreationCollisionOption.GenerateUniqueName);

                                        // The file was just created under a unique name, so
                                        // OpenOrCreate opens it empty and the write starts at
                                        // offset 0.
                                        using (System.IO.FileStream fs = new System.IO.FileStream(textFile.Path, System.IO.FileMode.OpenOrCreate))
                                        {
                                            // Line feeds are turned into CRLF before UTF-8
                                            // encoding, so "a\nb" is written as the bytes of
                                            // "a\r\nb".
                                            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(writingdata.TextInfo.Replace("\n", "\r\n"));
                                            fs.Write(buffer, 0, buffer.Length);
                                            fs.Flush();
                                        }

                                        isDownloaded = true;
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }, TaskContinuationOptions.AttachedToParent).Wait();
                    }
                }
            }

            // The result is true when at least one attachment copy or text write in the whole
            // batch completed without an exception.
            return isDownloaded;
        }

        /// <summary>
        /// 一括DL 終了処理
        /// </summary>
        private void EndAllDownload(ProgressDialog progress, bool isDownloaded)
        {
            // A fixed 300 ms pause comes before the dialog closes.
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(300));

            progress.Close();

            // Cancellation is checked first, so a cancelled run shows the cancel message even if
            // some files were already written.
            if (progress.IsCancel)
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI5005"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Success gives an information message, and a run that wrote nothing gives a
                // warning.
                if (isDownloaded)
                {
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI0018"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Asterisk);                
                }
                else
                {
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW0022"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        #endregion

        #region お気に入り処理

        /// <summary>
        /// お気に入り
        /// </summary>
        private void DoFavorite(List<NotebookListData> selectNoteList)
        {
            // Several steps below block with Wait() on Dispatcher calls, so this method must not
            // run on the UI thread or it would deadlock.
            App.InitThread();

            // 前処理
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                MainWindow.GetInstance().StartFavoriteVisible();
                // _IsProcessing is set on the UI thread here and cleared either on the
                // tag-creation failure path or in the final Dispatcher block.
                _IsProcessing = true;
            })).Wait();

            // The favorite tag is found by its text among the cached tags. If there is none, a new
            // one is created.
            string favoriteTagText = DDCCode.GetFavoriteTagText();

            var targetList = from item in LocalCacheManager.GetTagList().GetInternalTagData().Values
                             where item.DDC_tlist_tagText == favoriteTagText
                             select item;

            TagListData favoriteTag = null;

            if (targetList.Count() == 0)
            {
                favoriteTag = TagControl.CreateNewTagAsync(favoriteTagText, null);

                if (favoriteTag == null)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                    {
                        // This error path returns before synchronization is suspended, so there is
                        // nothing to resume.
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0184", 1000.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    )).Wait();

                    _IsProcessing = false;
                    StopProgress(false);

                    return;
                }

                // A newly created tag is marked as the favorite tag and given the WaitRegist
                // status before any notebook refers to its id.
                favoriteTag.DDC_tlist_isFavoriteTag = true;
                favoriteTag.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;
            }
            else
            {
                // If several tags share the favorite text, the first one returned by the query is
                // used.
                favoriteTag = targetList.ToArray<TagListData>()[0];
            }

            // 対象の情報が全てFavoriteの場合 非favorite
            bool isAllFavorite = true;

            // The operation works as a toggle. Example: 3 notes with 2 already favorite give
            // isAllFavorite = false, so all are tagged. If all 3 are favorite, all are untagged.
            // An empty or all-null list leaves isAllFavorite true, which leads to removal with
            // nothing to process.
            foreach (NotebookListData item in selectNoteList)
            {
                if (item != null && !item.DDC_nlist_isFavorite)
                {
                    isAllFavorite = false;
                    break;
                }
            }


            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                if (isAllFavorite)
                {
                    // The UI animation picks its direction from the same decision: reset when
                    // removing, set when adding.
                    AnimationHelper.ResetFavoriteAnimation(MainWindow.GetInstance().FavoriteGrid);
                }
                else
                {
                    AnimationHelper.SetFavoriteAnimation(MainWindow.GetInstance().FavoriteGrid);
                }
            })).Wait();


            // 裏で実行
            SynchronizationControl.SuspendAllSyncAndWait(false);

            // エラーカウント
            int errorCount = 0;

            // 対象のお気に入りフラグON:ONOFF
            bool isFavorite = !isAllFavorite;

            // プログレスインジケーター
            bool isProgress = false;
            
            foreach (NotebookListData item in selectNoteList)
            {
                if (item == null)
                {
                    continue;
                }

                // The progress indicator is started at most once, and only when the favorite
                // animation is not running at that moment.
                if (!AnimationHelper.IsRuntime)
                {
                    if (!isProgress)
                    {
                        StartProgress(ResourceManager.GetMessage("WDVI5008"), true);
                        isProgress = true;
                    }
                }

                NotebookListData noteListData = null;
                bool isGetUpdateData = false;

                // 非同期スレッドアップロード中の可能性がある
                // チェック期間は100msの間で5回くるまでループさせる
                for (int retry = 0; retry < 5; retry++)
                {
                    // The update lock for a notebook can be held by another thread. Up to 5
                    // attempts are made with a 100 ms sleep after each failure, about 500 ms in
                    // total, before the notebook is counted as an error.
                    bool isGetCanAccess = LocalCacheManager.GetUpdateNoteListData(item.DDC_nlist_notebookId, ref noteListData);

                    if (!isGetCanAccess)
                    {
                        System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));
                    }

                    else
                    {
                        isGetUpdateData = true;
                        break;
                    }
                }

                if (!isGetUpdateData)
                {
                    // 対象取得できない場合はスキップ
                    errorCount++;
                    continue;
                }

                try
                {
                    // Every continue inside this try still runs the finally, so the lock taken
                    // above is always released.
                    if (noteListData == null)
                    {
                        continue;
                    }

                    // 値が変わってなかったとき
                    if (isFavorite == noteListData.DDC_nlist_isFavorite)
                    {
                        continue;
                    }

                    // ノート情報を取得
                    NoteData noteData = null;

                    try
                    {
                        noteData = LocalCacheManager.LoadNotebookDataAsync(item.DDC_nlist_notebookId);
                    }
                    catch
                    {
                        continue;
                    }

                    // ノート情報が存在しない場合
                    if (noteData == null)
                    {
                        continue;
                    }


                    // The list flag is set before the tag edits. A cache save that fails later
                    // leaves it changed in memory and increments errorCount.
                    noteListData.DDC_nlist_isFavorite = isFavorite;

                    // FavフラグがONの場合はタグを付ける
                    if (isFavorite)
                    {
                        // データに追加
                        noteData.DDC_note_add_tagid(favoriteTag.DDC_tlist_tagId);

                        bool isUpdateLimit;

                        if (!TagControl.AddTagListIndexSingle(noteData, favoriteTag.DDC_tlist_tagId, out isUpdateLimit))
                        {
                        }
                    }
                    // FAVフラグがOFFの場合はタグを外す
                    else
                    {
                        noteData.DDC_note_remove_tagid(favoriteTag.DDC_tlist_tagId);

                        TagControl.RemoveTagListIndexSingleAsync(noteData, favoriteTag.DDC_tlist_tagId);
                    }

                    // リストにタグイベントが呼ばれるようにするため、リストの更新を行う
                    noteListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);

                    // キャッシュ情報を更新
                    try
                    {
                        // Notebook data is saved before the notebook list. Either save throwing
                        // counts as one error for this notebook.
                        LocalCacheManager.SaveNotebookDataAsync(noteData);// ノートブック情報更新
                        LocalCacheManager.SaveNotebookListAsync();// ノートブックリスト情報更新
                    }
                    catch
                    {
                        errorCount++;
                        continue;
                    }
                }
                finally
                {
                    // The lock is released by notebook id from item, which matches the id used to
                    // acquire it.
                    LocalCacheManager.ReleaseNotebookListUpdate(item.DDC_nlist_notebookId);
                }
            }

            try
            {
                // The tag list is saved once after all notebooks, and a failure here is ignored
                // and not counted.
                LocalCacheManager.SaveTaglistAsync();
            }
            catch
            {
            }
            
            // タグ情報更新
            InitTagInfo();

            // 再表示が必要か？
            bool isRequireRefresh = false;
            
            // 表示中のタグがお気に入りの場合はもっかい更新する
            if (SessionEntity.HomePageBrowseTagId == favoriteTag.DDC_tlist_tagId)
            {
                isRequireRefresh = true;

                // 該当タグの情報をもう一回
                SearchTagCondition condition = new SearchTagCondition();

                // ※この画面のタグが複数あることはありえない
                condition.ConditionBranch = DDCCode.TagSearchCondBranchType.OrCondition;

                // このページで表示されているタグで抽出
                condition.AddTagList(SessionEntity.HomePageBrowseTagId, true);

                // 検索処理
                SearchResultEntity resultEntity = SearchControl.SearchTagAsync(condition, true);

                // _StoreData is replaced only by a normal, non-empty result. Otherwise the
                // previous list is kept.
                if (resultEntity.Result == DDCCode.DataControlResultType.Normal && resultEntity.resultNotebookList != null && 0 < resultEntity.resultNotebookList.Count)
                {
                    _StoreData = new List<NotebookListData>(resultEntity.resultNotebookList);
                }

                // 破棄させる
                resultEntity = null;
            }

            // 動作再開
            SynchronizationControl.ResumeSync();

            // 同期処理の開始
            if (Utility.IsOnline() && SessionEntity.AuthKey != null && 0 < SessionEntity.AuthKey.Length)
            {
                SynchronizationControl.StartSaveSyncAsync();
            }

            // 異常表示
            if (0 < errorCount)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                {
                    // A single message reports how many notebooks failed to lock or to save.
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0185", errorCount.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                })).Wait();
            }

            // Polling every 100 ms until the favorite animation ends keeps the final UI reset from
            // cutting it short.
            while (AnimationHelper.IsRuntime)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));
            }

            // 後処理
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                // The tag button and sort order are rebuilt only when the favorite tag's list was
                // re-searched above.
                if (isRequireRefresh)
                {
                    MainWindow.GetInstance().SelectTagCustomButton.Content = _CurrentBrowseTag.TagText;
                    MainWindow.GetInstance().SelectTagCustomButton.Tag = _CurrentBrowseTag.NumLabel;
                    MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new ToolTip() { Content = _CurrentBrowseTag.TagText };
                    SortList(false);
                }

                MainWindow.GetInstance().StopFavoriteVisible();
                _IsProcessing = false;
            })).Wait();
        }
        #endregion

    }
}
