/*
 * Applies a tag edit to every selected note on a worker thread, working from afterEditList and
 * selectNoteList, which must be filled before AddTagS runs. New tags are created first so their
 * server IDs can be used. Silent sync is then paused, and each note is locked in the cache, has
 * tags added and removed, gets its favourite and tagged flags recomputed, is marked for update
 * when its tags changed, and is saved. Afterwards the tag list is saved and tag info reloaded, the
 * browse-tag button is refreshed on the UI thread, notes are refiltered if needed, sync resumes
 * and any failures are reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using System.Windows.Interop;

/*********************************
 * ホーム画面
 ********************************* */

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// HomePage.xaml の相互作用ロジック
    /// </summary>
    public partial class HomePage : UserControl, IDisposable
    {

        /// <summary>
        /// 一覧モードタイプ
        /// </summary>
        private enum Pattern
        {
            Pattern1,
            Pattern2,
            Pattern3
        }

        /// <summary>
        /// タグ追加処理の編集後タグリスト
        /// </summary>
        private List<TagEditDataSource> afterEditList;

        /// <summary>
        /// タグ追加処理の対象ノートリスト
        /// </summary>
        private List<NotebookListData> selectNoteList;

        #region メソッド

        /// <summary>
        /// タグ追加処理（非同期実行スレッド）
        /// </summary>
        private void AddTagS() 
        {
            App.InitThread();
            //タグの並べ替えを行ったかどうか
            bool pIsSorted = false;
            //サイレント同期一時停止中かどうか
            bool pSyncSuspended = false;
            // The finally block resumes sync, ends the progress display and clears _IsProcessing
            // on every exit, including the early return when tag creation fails and any exception.
            try
            {
                this._IsProcessing = true;
                //プログレス
                this.StartProgress(ResourceManager.GetMessage("WDVI0033"), true);
                // Both queries are deferred LINQ, so each foreach re-evaluates them against the
                // current state of afterEditList.
                IEnumerable<TagEditDataSource> addTagListData;
                IEnumerable<TagEditDataSource> removeTagListData;
                //追加対象リスト
                addTagListData = this.afterEditList.Where(item => item.IsNew);

                // ToArray takes a snapshot of the new entries before the loop writes TagId into
                // them.
                foreach (TagEditDataSource addTagData in addTagListData.ToArray())
                {
                    //タグ作成
                    TagListData newTagData = TagControl.CreateNewTagAsync(addTagData.TagName, null);

                    // A null result is treated as the tag limit being reached; 1000 is passed as
                    // the message argument. Wait blocks this thread until the dialog closes, and
                    // the return skips all note updates, while tags created earlier in this loop
                    // stay created.
                    if (newTagData == null)
                    {
                        //最大数を超えている場合
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate()
                        {
                            MessageBox.Show(MainWindow.GetInstance(),
                                ResourceManager.GetMessage("WDVE0184", "1000"),
                                ResourceManager.GetMessage("APP_NAME"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);
                        })).Wait();
                        return;
                    }

                    //ローカルとサーバーのタグIDが異なるため、タグIDを渡す
                    addTagData.TagId = newTagData.DDC_tlist_tagId;
                }

                //追加対象リスト
                addTagListData = this.afterEditList.Where(item => item.IsUsed != null && item.IsUsed == true);
                //削除対象リスト
                removeTagListData = this.afterEditList.Where(item => item.IsUsed != null && item.IsUsed == false);

                //サイレント同期一時停止
                SynchronizationControl.SuspendAllSyncAndWait(false);
                // Set only after suspension succeeds, so the finally block resumes sync only when
                // it was actually paused.
                pSyncSuspended = true;

                // Counts notes whose lock could not be taken or whose save threw; notes skipped
                // because their data is null are not counted.
                int errorCount = 0;
                // Set when an added or removed tag matches the browse tag, which can change which
                // notes pass the current filter.
                bool pReloadContents = false;

                //選択したノート分追加を実施する
                foreach (NotebookListData targetNote in this.selectNoteList)
                {
                    NotebookListData noteListData = null;
                    bool isEntryLocked = false;
                    // Up to 5 attempts 100 ms apart, so a note held elsewhere is given up after
                    // roughly 500 ms.
                    for (int c = 0; c < 5; c++)
                    {
                        if (!LocalCacheManager.GetUpdateNoteListData(targetNote.DDC_nlist_notebookId, ref noteListData))
                        {
                            //排他制御中はリトライを行う
                            Thread.Sleep(TimeSpan.FromMilliseconds(100));
                        }
                        else
                        {
                            isEntryLocked = true;
                            break;
                        }
                    }
                    // No lock was taken here, so the note is skipped without calling
                    // ReleaseNotebookListUpdate.
                    if (!isEntryLocked)
                    {
                        errorCount++; //失敗ノート数をインクリメント
                        continue;
                    }
                    // Once the lock is held, this try/finally releases it on every path, including
                    // each continue below.
                    try
                    {
                        //ノートリスト
                        List<string> befNoteListTags;

                        // Null list data or note data makes the note be skipped silently, without
                        // raising errorCount.
                        if (noteListData == null)
                        {
                            continue;
                        }

                        //ノートデータ取得
                        NoteData noteData = LocalCacheManager.LoadNotebookDataAsync(targetNote.DDC_nlist_notebookId);

                        if (noteData == null)
                        {
                            continue;
                        }


                        //リスト保持
                        befNoteListTags = noteData.DDC_note_noteTags;

                        //追加対象に存在しない場合追加
                        foreach (TagEditDataSource addTag in addTagListData)
                        {
                            // Adding only when absent avoids duplicate tag IDs and keeps the tag
                            // index updated only for real changes.
                            if (!noteData.DDC_note_exist_tagId(addTag.TagId))
                            {
                                noteData.DDC_note_add_tagid(addTag.TagId);
                                bool IsAddAfterDispatcher;
                                TagControl.AddTagListIndexSingle(noteData, addTag.TagId, out IsAddAfterDispatcher);

                                //ブラウズタグの場合はノートを再絞り込みする
                                if (!pReloadContents && addTag.TagId == SessionEntity.HomePageBrowseTagId)
                                {
                                    pReloadContents = true;
                                }
                            }
                        }

                        //削除対象に存在する場合は削除
                        foreach (TagEditDataSource removeTag in removeTagListData)
                        {
                            // Removal and index update happen only when the note actually has the
                            // tag.
                            if (noteData.DDC_note_exist_tagId(removeTag.TagId))
                            {
                                noteData.DDC_note_remove_tagid(removeTag.TagId);
                                TagControl.RemoveTagListIndexSingleAsync(noteData, removeTag.TagId);

                                //ブラウズタグの場合はノートを再絞り込みする
                                if (!pReloadContents && removeTag.TagId == this._CurrentBrowseTag.TagId)
                                {
                                    pReloadContents = true;
                                }
                            }
                        }

                        //お気に入り情報更新

                        bool favoriteControl = false;
                        // The favourite tag is found by its text rather than by a fixed ID; only
                        // the first matching tag's ID is checked, and with no match the note is
                        // treated as not a favourite.
                        string favoriteTagText = DDCCode.GetFavoriteTagText();
                        //タグ取得
                        var favoriteTagData = LocalCacheManager.GetTagList().GetInternalTagData()
                            .Values.Where(item => item.DDC_tlist_tagText == favoriteTagText);
                        //タグIDリスト作成
                        if (favoriteTagData.Select(item => item.DDC_tlist_tagId).Count() > 0)
                        {
                            favoriteControl = noteData.DDC_note_exist_tagId(favoriteTagData.Select(item => item.DDC_tlist_tagId).ToArray()[0]);
                        }
                        if (favoriteControl != noteListData.DDC_nlist_isFavorite)
                        {
                            //お気に入り状態が異なる場合
                            noteListData.DDC_nlist_isFavorite = favoriteControl;
                        }
                        //タグ情報更新
                        bool pIsUseTag = false;
                        //タグ取得
                        var usetagData = LocalCacheManager.GetTagList().GetInternalTagData()
                            .Values.Where(item => !item.DDC_tlist_IsSystemTag && item.DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete && item.DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete && noteData.DDC_note_exist_tagId(item.DDC_tlist_tagId) && item.DDC_tlist_tagText != favoriteTagText);
                        // The note counts as tagged when it carries at least one tag that is not a
                        // system tag, not waiting for or under deletion, and not the favourite
                        // tag.
                        if (usetagData.Select(item => item.DDC_tlist_tagId).Count() > 0)
                        {
                            pIsUseTag = true;
                        }
                        if (pIsUseTag != noteListData.DDC_nlist_isUseTag)
                        {
                            //タグ付け状態が異なる場合
                            noteListData.DDC_nlist_isUseTag = pIsUseTag;
                        }

                        //更新された場合：リストを更新待ちに変更
                        List<string> aftNoteListTags = noteData.DDC_note_noteTags;
                        // SequenceEqual is order-sensitive, so the same tags in a different order
                        // also mark the note WaitUpdate.
                        if (!befNoteListTags.SequenceEqual(aftNoteListTags))
                        {
                            noteListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);
                        }

                        //ファイル保存
                        try
                        {
                            // A throw from either save counts the note as failed; the continue
                            // still passes through the finally block that releases the lock.
                            LocalCacheManager.SaveNotebookDataAsync(noteData);
                            //リスト保存
                            LocalCacheManager.SaveNotebookListAsync();
                        }
                        catch
                        {
                            errorCount++; //失敗ノート数をインクリメント
                            continue;
                        }
                    }
                    finally
                    {
                        LocalCacheManager.ReleaseNotebookListUpdate(targetNote.DDC_nlist_notebookId);
                    }
                }
                //リストファイル保存
                try
                {
                    // Saved once after all notes; a failure here is ignored and not added to
                    // errorCount.
                    LocalCacheManager.SaveTaglistAsync();

                }
                catch
                {
                    //何もしない
                }

                //一旦再読み込み
                this.StartProgress(ResourceManager.GetMessage("WDVI0009"), true);
                // Runs on this worker thread before the UI delegate below reads _CurrentBrowseTag.
                this.InitTagInfo();
                // Button properties are set through the Dispatcher, and Wait keeps the worker from
                // continuing until the UI update is done.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate()
                {
                    //ブラウズタグ差し替え
                    MainWindow.GetInstance().SelectTagCustomButton.Content = this._CurrentBrowseTag.TagText;
                    MainWindow.GetInstance().SelectTagCustomButton.Tag = this._CurrentBrowseTag.NumLabel;
                    MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new ToolTip() { Content = this._CurrentBrowseTag.TagText };

                })).Wait();

                //ブラウズタグ以外で絞りこんでいる場合は再度絞り込みを行う
                if (SessionEntity.HomePageBrowseTagId != "-1")
                {
                    // Refiltering happens only when HomePageBrowseTagId is not "-1" and a tag
                    // matching the browse tag was added or removed.
                    if (pReloadContents)
                    {
                        //対象ノートのみに絞りこむ
                        SearchTagCondition pCond = new SearchTagCondition();
                        // An OR condition holding the single browse tag.
                        pCond.ConditionBranch = DDCCode.TagSearchCondBranchType.OrCondition;
                        pCond.AddTagList(SessionEntity.HomePageBrowseTagId, true);

                        SearchResultEntity pResult = SearchControl.SearchTagAsync(pCond, true);
                        if (pResult.Result == DDCCode.DataControlResultType.Normal && pResult.resultNotebookList != null)
                        {
                            // _StoreData is replaced only by a non-empty normal result; an empty
                            // or failed search keeps the previous list.
                            if (0 < pResult.resultNotebookList.Count)
                            {
                                this._StoreData = new List<NotebookListData>(pResult.resultNotebookList);
                            }
                        }
                        pResult = null;

                        // SortList runs on the UI thread; when it returns true, the finally block
                        // does not call StopProgress.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate() { pIsSorted = this.SortList(false); })).Wait(); //事前に取得しておいた新規作成・更新日からソート
                    }
                }
                //サイレント同期再開
                SynchronizationControl.ResumeSync();
                // Cleared so the finally block does not resume sync a second time.
                pSyncSuspended = false;
                //強制保存保存最中動機がとれているか判断する。
                if (Pelvitia.MyCloudBoard.Device.Desktop.Common.Utility.IsOnline() && SessionEntity.AuthKey != null && 0 < SessionEntity.AuthKey.Length)
                {
                    // The save sync starts only when online and the session has a non-empty auth
                    // key.
                    SynchronizationControl.StartSaveSyncAsync();
                }

                // Failures are reported once, with the count of failed notes, after sync has
                // resumed.
                if (0 < errorCount)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate()
                    {
                        MessageBox.Show(MainWindow.GetInstance(),
    ResourceManager.GetMessage("WDVE0185", errorCount.ToString()),
    ResourceManager.GetMessage("APP_NAME"),
    MessageBoxButton.OK,
    MessageBoxImage.Hand);
                    })).Wait();
                }
            }
            finally
            {
                // Covers exits between suspension and the normal resume, such as an exception
                // while processing notes.
                if (pSyncSuspended)
                {
                    //サイレント同期再開
                    SynchronizationControl.ResumeSync();
                }

                // The progress display is stopped here unless SortList returned true.
                if(!pIsSorted)
                {
                    //プログレスバー終了
                    this.StopProgress(false);
                }

                // Cleared last, after sync and progress handling, on every exit path.
                this._IsProcessing = false;
            }
            return;
        }

        #endregion
    }
}
