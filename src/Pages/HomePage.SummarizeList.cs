/*
 * Builds the paged tag summary list for the home page and then fills in each tag card's
 * representative notebook in the background. SortSummarizeList reads the cached tags, drops those
 * waiting for or under deletion, and sorts favourites first and then by tag text. It cuts out a
 * window of up to 100 tags starting at _StartItemCount, adds previous and next page buttons, and
 * compares the result with noteListPanel.StoreData to decide whether to rebuild the panel on the
 * dispatcher. A background task then resolves each summary tag's notebooks and posts the results
 * through SetSummarizeViewData, which runs on the UI thread. GetFirstDayOfMonth is a date-string
 * helper, and SetSelectedNotebookIdList reapplies the session's notebook selection to the panel.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages {
    /// <summary>
    /// HomePage.xaml  定義部
    /// </summary>
    public partial class HomePage : UserControl, IDisposable {

        /// <summary>
        /// Returns true when the panel was rebuilt. Passing isForceRefresh as true skips every
        /// comparison with the existing list and always rebuilds.
        /// </summary>
        private bool SortSummarizeList(bool isForceRefresh = false) {

            // サムネイル表示する全サマリデータ
            List<AbstractListData> newlist = new List<AbstractListData>();

            // Row and column spans given to the previous and next button entries; both stay zero
            // here.
            int nDummRowSpan = 0;
            int nDummColumnSpan = 0;

            // While needUpdate is false, dataCount counts how many leading entries of the existing
            // list match the new list in order.
            bool needUpdate = isForceRefresh;
            int dataCount = 0;

            // A null existList means no panel exists yet, which forces a rebuild at the first
            // comparison.
            List<AbstractListData> existList = null;
            if (noteListPanel != null)
                existList = noteListPanel.StoreData;

            //サマリデータを取得する
            List<TagListData> list =
                LocalCacheManager.GetTagList()
                                             .GetInternalTagData()
                                             .Values
                                             .Where(item => (item.DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete &&
                                                            item.DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete))
                                             .OrderByDescending(item => item.DDC_tlist_isFavoriteTag)
                                             .ThenBy(item => item.DDC_tlist_tagText)
                                             .ToList();


            // The window starts at the page of 100 that holds the browsed tag: index 257 gives
            // floor(257 / 100) * 100 = 200. If the tag is not in the list, _StartItemCount keeps
            // its previous value.
            if (_CurrentBrowseTag != null)
            {	// 閲覧中のタグがある
                int nIndex = -1;
                for (int i = 0; i < list.Count; i++)
                {
                    TagListData target = list[i];
                    if (target.DDC_tlist_tagId == _CurrentBrowseTag.TagId)
                    {	// 対象の行は見つかった
                        nIndex = i;
                        break;
                    }
                }
                if(nIndex != -1)
                {
                    _StartItemCount = (int)Math.Floor((double)nIndex / 100) * 100;
                    if (_StartItemCount < 0)
                    {
                        _StartItemCount = 0;
                    }
                }
            }
            else if (_PageState != null && _PageState.ContainsKey(NAVIGATE_KEY_SCROLL_STATE))
            {
                // With no browsed tag, the start is restored from the saved scroll state. Its
                // fifth entry (index 4) holds the start count, and the cast drops any fraction.
                var state = _PageState[NAVIGATE_KEY_SCROLL_STATE] as List<double>;
                if (state != null && 5 <= state.Count)
                {
                    _StartItemCount = (int)state[4];
                }
            }

            // 総リスト数
            _ViewDataCount = list.Count;

            // The window holds 100 items unless fewer remain. With 250 tags and start 200 it holds
            // 50. If the start is at or past the end, it snaps to the last page: with 250 tags and
            // start 300, fullPageCount is 2, so the start becomes 200 with 50 items. With 300 tags
            // and start 300, the start becomes 200 with 100 items. With no tags, both the start
            // and the count become 0.
            int nMakeCount = 100;
            if(_ViewDataCount < _StartItemCount + 100)
            {	// 切り出しすると100件を割る
                nMakeCount = _ViewDataCount - _StartItemCount;
                if (0 >= nMakeCount)
                {
                    if(_ViewDataCount == 0)
                    {	// 表示するデータがない
                        nMakeCount = 0;
                        _StartItemCount = 0;
                    }
                    else
                    {
                        // 開始位置を調整する
                        int fullPageCount = _ViewDataCount / 100;
                        if (_ViewDataCount % 100 == 0)
                        {	// 100の倍数で表示する
                            _StartItemCount = (fullPageCount - 1) * 100;
                            nMakeCount = 100;
                        }
                        else
                        {	// 100未満の数を表示する
                            _StartItemCount = fullPageCount * 100;
                            nMakeCount = _ViewDataCount % 100;
                        }
                    }
                }
            }
            // GetRange needs the start plus the count to lie within the list, which the adjustment
            // above provides for starts that are not negative.
            List<TagListData> makelist = list.GetRange(_StartItemCount, nMakeCount);


            // 前へボタン
            ButtonListData parent = new ButtonListData();

            // A previous button appears only when the window is not the first page. For
            // comparison, a non-null existing list is enough to advance dataCount past this
            // position; that entry is not inspected.
            if (_StartItemCount != 0)
            {
                ButtonListData prev = new ButtonListData()
                {
                    RowSpan = nDummRowSpan,
                    ColumnSpan = nDummColumnSpan,
                    ButtonKind = parent.GetListkindFromParent("PreviousPageButton")
                };
                newlist.Add(prev);

                // 現行リストと比較し、同一ならリストを切り替えない
                if (needUpdate == false)
                {
                    if (existList == null)
                    {
                        needUpdate = true;
                    }
                    else
                    {
                        ++dataCount;
                    }
                }
            }


            // カードタグ
            foreach (TagListData listdata in makelist)
            {
                // Each tag becomes a card holding only its id and text; the note data and count
                // are filled in later by the background task.
                SummarizeListData sumData = new SummarizeListData()
                {
                    TagId = listdata.DDC_tlist_tagId,
                    TagText = listdata.DDC_tlist_tagText
                };

                newlist.Add(sumData);

                // 現行リストと比較し、同一なら構築しなおさない
                if (needUpdate == false)
                {
                    if(existList == null)
                    {
                        needUpdate = true;
                    }
                    else if(dataCount + 1 > existList.Count)
                    {
                        needUpdate = true;
                    }
                    else if(sumData != null)
                    {	// 比較
                        // Cards are compared by position and TagText only. A different entry type
                        // or different text at the same index forces a rebuild.
                        SummarizeListData existData = existList[dataCount] as SummarizeListData;
                        if (existData == null)
                        {
                            needUpdate = true;
                        }
                        else if (sumData.TagText != existData.TagText)
                        {
                            needUpdate = true;
                        }
                        else
                        {
                            // A match advances to the next position in the existing list.
                            ++dataCount;
                        }
                    }
                    else
                    {
                        // 大丈夫やと思うんだけれど…一応
                        needUpdate = true;
                    }
                }
            }

            // 次へボタン
            if (_StartItemCount + 100 < _ViewDataCount)
            {
                // A next button appears only when tags remain after this window: with 250 tags and
                // start 100, 200 < 250 holds.
                ButtonListData next = new ButtonListData()
                {
                    RowSpan = nDummRowSpan,
                    ColumnSpan = nDummColumnSpan,
                    ButtonKind = parent.GetListkindFromParent("NextPageButton")
                };
                newlist.Add(next);

                // 現行リストと比較し、同一ならリストを切り替えない
                if (needUpdate == false)
                {
                    if (existList == null)
                    {
                        needUpdate = true;
                    }
                    else if (dataCount + 1 > existList.Count || !(existList[dataCount] is ButtonListData))
                    {
                        needUpdate = true;
                    }
                    else
                    {
                        ++dataCount;
                    }
                }
            }

            // Every new entry matched, but the existing list is longer, for example when it still
            // ends with a next button. That also forces a rebuild.
            if (needUpdate == false && existList != null && dataCount != existList.Count)
            {
                needUpdate = true;
            }

            if(needUpdate)
            {
                // The old panel is replaced on the UI thread. Wait() blocks this method until the
                // new noteListPanel exists, so the worker and task below see it.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    // ページを切り替えた時にまだGRIDの幅が取れないのでやり直し
                    stackHomeResult.Children.Remove(noteListPanel);
                    stackHomeResult.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    // The new panel is sized from the current actual height and width of
                    // stackHomeResult.
                    noteListPanel = new NoteListPanel(DDCCode.ListDisplayMode.Summarize, newlist, stackHomeResult.ActualHeight, stackHomeResult.ActualWidth);
                    noteListPanel.InitializeCompleted += noteListPanel_InitializeCompleted;
                    noteListPanel.DisplayCompleted += noteListPanel_DisplayCompleted;

                    noteListPanel.DoubleClick += noteListPanel_DoubleClick;		// ダブルクリック

                    noteListPanel.PreviousPageClick += noteListPanel_PreviousPageCommand;	// 前へボタンのクリック
                    noteListPanel.NextPageClick +=noteListPanel_NextPageCommand;			// 次へボタンのクリック

                    noteListPanel.Visibility = Visibility.Collapsed;

                }
                )).Wait();

                // 各要素の画像を更新する
                BackgroundWorker bw = new BackgroundWorker();
                // The worker starts only on the rebuild path.
                bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                bw.RunWorkerAsync();
            }
            else
            {	// リストは変更しない
                // Without a rebuild, the cards already in the panel are kept, so the task below
                // updates those same objects.
                newlist = existList;
                _IsListDisplaying = false;
            }

            // This task runs on both paths over newlist. App.InitThread is called first on the
            // worker thread.
            Task.Factory.StartNew(() =>
             {
                 App.InitThread();

                 foreach (AbstractListData data in newlist)
                 {
                     // サマリに所属しているノートを一つ選択する
                     if (data is SummarizeListData)
                     {
                         SummarizeListData sumData = data as SummarizeListData;

                         // 対象となるノートを絞り込む
                         TagListData tagData = LocalCacheManager.GetTagListData(sumData.TagId);
                         // A tag missing from the cache, or one with no notes, still gets
                         // IsParseEnd set, but no note and no count.
                         if (tagData == null)
                         {   // 存在なし
                             SetSummarizeViewData(sumData);
                             continue;
                         }

                         // 範囲指定
                         List<TagUseNoteData> useNoteDataList = tagData.DDC_tlist_get_TagUseNoteDataList();
                         if (useNoteDataList.Count == 0)
                         {   // 未所属
                             SetSummarizeViewData(sumData);
                             continue;
                         }

                         // Selects the notebooks linked to the tag within the current drawer and
                         // binder, excluding those waiting for or under deletion, newest creation
                         // date first with ties broken by id descending. The query is lazy, so
                         // Count, the foreach, ToArray and Select each run it again.
                         IEnumerable<NotebookListData> includeNotebook =
                            LocalCacheManager.GetNotebookList().GetInternalNotebookData().Values
                            .Where(item => (item.DDC_nlist_status != DDCCode.NotebookSyncStatus.WaitDelete &&
                                            item.DDC_nlist_status != DDCCode.NotebookSyncStatus.UnderDelete &&
                                            useNoteDataList.Exists(target => (LocalCacheManager.DrawerId == target.DrawerID &&
                                                                              LocalCacheManager.BinderId == target.BinderId &&
                                                                              item.DDC_nlist_notebookId == target.NotebookId))))
                            .OrderByDescending(item => item.DDC_nlist_createDate)
                            .ThenByDescending(item => item.DDC_nlist_notebookId);

                         if (includeNotebook.Count() == 0)
                         {   // 未所属
                             SetSummarizeViewData(sumData);
                             continue;
                         }

                         // ノート種類によって補正
                         NotebookListData noteListData = null;
                         // The first Photo or Webclip notebook in the sorted order is preferred as
                         // the card's note.
                         foreach (NotebookListData target in includeNotebook)
                         {
                             switch (target.DDC_nlist_notebookKind)
                             {
                                 case DDCCode.NotebookKind.Photo:
                                 case DDCCode.NotebookKind.Webclip:
                                     noteListData = target;
                                     break;
                             }
                             if (noteListData != null)
                             {
                                 break;
                             }
                         }

                         if (noteListData == null)
                         {
                             // If there is no Photo or Webclip notebook, the newest notebook is
                             // used.
                             noteListData = includeNotebook.ToArray()[0];
                         }

                         // The number of matching notebooks becomes the card's NoteNum.
                         List<string> notebookIdList = includeNotebook.Select(item => item.DDC_nlist_notebookId).ToList();

                         // サマリデータ更新
                         SetSummarizeViewData(sumData, noteListData, notebookIdList);

                         // 画像の描画の更新通知
                         noteListData.NotifyViewDataChange();
                     }
                 }
             }
             );

            return needUpdate;
            
        }

        /// <summary>
        /// サマリに作用するデータを設定する
        /// </summary>
        /// <param name="summarizeData">設定するサマリデータ</param>
        /// <param name="noteData">設定するノートデータ</param>
        /// <param name="noteIdList">設定するノート</param>
        private void SetSummarizeViewData(SummarizeListData summarizeData, NotebookListData noteData = null, List<string> noteIdList = null)
        {
            // The update runs on the UI thread, and the caller waits for it. IsParseEnd is always
            // set. ViewNoteData and NoteNum change only when a note or a non-empty id list is
            // passed, so the earlier values stay otherwise.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    summarizeData.IsParseEnd = true;
                    if (noteData != null)
                    {
                        summarizeData.ViewNoteData = noteData;
                    }
                    if (noteIdList != null && 0 < noteIdList.Count)
                    {
                        summarizeData.NoteNum = noteIdList.Count.ToString();
                    }
                }
                )).Wait();

        }

        /// <summary>
        /// Takes the text before the first space, parses it as a date, and returns the first day of
        /// that month as "yyyy/MM/dd". It returns an empty string for null or empty input, for
        /// input with no space or a leading space, and when parsing fails.
        /// </summary>
        private static string GetFirstDayOfMonth(string dateTime)
        {
            string firstDay = "";

            if (dateTime != null && 0 < dateTime.Length)
            {
                int indexSpace = dateTime.IndexOf(" ");
                if (0 < indexSpace)
                {
                    string targetDay = dateTime.Substring(0, indexSpace);

                    try
                    {
                        int year = DateTime.Parse(targetDay).Year;
                        int month = DateTime.Parse(targetDay).Month;

                        firstDay = DateTime.Parse(string.Format("{0}/{1}/{2}", year, month, 1)).ToString("yyyy/MM/dd");
                    }
                    catch
                    {
                    }
                }
            }

            return firstDay;
        }

        /// <summary>
        /// ノート選択状態を更新
        /// </summary>
        /// <param name="isResetSelect">選択状態を解除する時true</param>
        private void SetSelectedNotebookIdList(bool isResetSelect)
        {
            // Nothing is selected while no panel exists.
            if (noteListPanel == null)
            {
                return;
            }

            // 選択状態解除
            if (isResetSelect)
            {
                // The handler is detached while deselecting, so any SelectedChanged raised by
                // AllNoteDeselect does not reach NoteListPanel_NoteSelectedChanged.
                noteListPanel.SelectedChanged -= NoteListPanel_NoteSelectedChanged;
                noteListPanel.AllNoteDeselect();
                noteListPanel.SelectedChanged += NoteListPanel_NoteSelectedChanged;
            }

            // The selection is reapplied from the session's selected notebooks, one SelectByNoteId
            // call per id, with the handler attached.
            List<string> selectedNotebookIdList = SessionEntity.SelectedNotebookListData
                .Select(item => item.DDC_nlist_notebookId)
                .ToList();

            foreach (string notebookId in selectedNotebookIdList)
            {
                noteListPanel.SelectByNoteId(notebookId);
            }
        }
    }
}
