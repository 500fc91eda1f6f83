/*
 * Builds and refreshes the home page's notebook list and keeps the session's notebook selection in
 * step with what the user picks. CreateSimpleNote creates a notebook, puts its id at the head of
 * _AllIdList and navigates to the details page with that list. The tag-edit and
 * advantage-selection callbacks hand their work either to a background task or to the app-bar
 * click handlers. The two Save methods turn panel selection changes into SessionEntity additions
 * and removals, and they run tag searches for summary rows. SortList sorts _StoreData, cuts a
 * 100-item page, and compares that page with what noteListPanel already shows. It rebuilds the
 * panel only when they differ, guarded by _IsListDisplaying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Resources;
using System.Windows.Markup;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;


namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
  public partial class HomePage : UserControl
  {
    #region Public methods
    /// <summary>
    /// 「新規作成」ボタンを押下して、詳細画面を表示する。
    /// </summary>
    public void CreateSimpleNote()
    {
      NoteData note = null;
      Exception error = null;

      // The creation call is made synchronously. A null result is reported with its own message
      // and ends the method inside the try, while any thrown exception is kept in error and
      // handled after the block.
      try
      {
        // 新規ノートブックを作成（サーバ側でも新規作成）
        note = NotebookControl.CreateNewNotebookAsync(null, null, NotebookKind.Unknown);

        if (note == null)
        {
          global::System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0046", "20000"),
                  ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
          return;
        }
      }
      catch (Exception er)
      {
        error = er;
      }

      if (error != null)
      {
        // The type is compared exactly, so only an OutOfMemoryException itself gets the dedicated
        // memory message; its subclasses and every other exception show their own Message text.
        if(error.GetType() == typeof(OutOfMemoryException))
        {
          global::System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0175"),
                  ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Hand);
          return;
        }

        global::System.Windows.MessageBox.Show(MainWindow.GetInstance(), error.Message,
          ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Hand);
        return;
      }

      // ノートブックが作成できたら、リストの先頭に挿入して、表示順を再構成する
      string createdNotebookId = note.DDC_note_notebookId;
      // The new id goes to index 0 of the existing id list, and this same list object is handed to
      // the details page below, so the new notebook comes first in its browsing order.
      _AllIdList.Insert(0, createdNotebookId);

      // 前回表示を行ったタグの中からシステム系以外のタグ名をリストアップ
      string tag = null;

      // A tag is passed on only in the four listed modes and only when the page was browsing a
      // user tag; the all-items tag, system tags and any other display mode leave tag null.
      switch (SessionEntity.HomePageDisplayMode)
      {
        case ListDisplayMode.Thumbnail:
        case ListDisplayMode.List:
        case ListDisplayMode.Summarize2Thumbnail:
        case ListDisplayMode.Summarize2List:
          if (_CurrentBrowseTag != _AllBrowseTag && !_CurrentBrowseTag.IsSystemTag)
          {
            tag = _CurrentBrowseTag.TagText;
          }
          break;
      }

      // 詳細画面に渡すパラメータ情報の作成
      List<object> prm = new List<object>();

      // The details page reads these parameters by position, so the order of the four Add calls
      // must be kept: processing class, start notebook id, optional tag, id list.
      prm.Add(NoteDetailsPage.ProcClass.Create);
      prm.Add(createdNotebookId);       // 「表示開始となるノートブックのID」
      prm.Add(tag);                     // 「表示するタグ名（任意）」
      prm.Add(_AllIdList);              // 「さくさく表示するノートブックID一覧」

      // 作成したノートブックの詳細画面を表示
      MainWindow.GetInstance().NavigatePage(typeof(NoteDetailsPage), prm, GetPageState()
                                            , false, this.RecoveryCache);
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// タグ編集処理完了イベント
    /// </summary>
    private void OnTagEditFinish(List<TagEditDataSource> afterEditList)
    {
      // A null list means the edit ended without a result; the processing flag is cleared so the
      // page accepts new operations.
      if (afterEditList == null)
      {
        _IsProcessing = false;
        return;
      }

      List<NotebookListData> selectNoteList = SessionEntity.SelectedNotebookListData;      

      // 未選択の場合はなにもしない
      if (selectNoteList.Count == 0)
      {
        // An empty session selection ends the handler without a message and without tagging.
        return;
      }

      // Tagging is refused with a warning while the application update has not completed.
      if (!AppUpdateControl.IsUpdateComplete)
      {
        global::System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW0031"),
                ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return;
      }

      // 非同期でタグを付与する
      this.afterEditList = afterEditList;
      // AddTagS gets its input through these two fields, so they are set before the task starts.
      // The task runs on the thread pool and is not awaited, so this handler returns at once.
      this.selectNoteList = selectNoteList;
      Task tagAddTask = Task.Factory.StartNew(() =>
      {
        this.AddTagS();
      });
    }

    /// <summary>
    /// アドバンステージ選択完了イベント
    /// </summary>
    private void OnAdvantageSelectFinish(AdvantageKindType result)
    {
      // Result values other than Download and Copy do nothing. The chosen handler is called with a
      // null sender and null arguments, as if its app-bar button had been clicked.
      switch (result)
      {
        case AdvantageKindType.Download:
          Click_DownloadAppBarButton(null, null);
          break;
        case AdvantageKindType.Copy:
          Click_CopyNoteAppBarButton(null, null);
          break;
      }
    }

/// <summary>
    /// サマリビューから選択ノートブックIDリストを取得し返却する
    /// </summary>
    private List<string> GetSelectedNotebookIdListFromSummarizeView()
    {
      // Collects the notebook ids tied to each tag selected in the summary view, without
      // duplicates and in first-seen order; for example, tags A(n1,n2) and B(n2,n3) give
      // [n1,n2,n3].
      List<string> selectedNotebookIdList = new List<string>();

      foreach (string tagId in noteListPanel.GetSelectedTagIdList())
      {
        TagListData tagListData = LocalCacheManager.GetTagListData(tagId);
        if (tagListData != null)
        {
          // Tags missing from the local cache, and tags waiting for or under deletion, contribute
          // no notebooks.
          switch (tagListData.DDC_tlist_status)
          {
            case TagSyncStatus.WaitDelete:
            case TagSyncStatus.UnderDelete:
              continue;
          }

          // 先頭タグリストの中にサマリのタグが含まれているノートブックを検索リストとする
          foreach (TagUseNoteData tagInfo in tagListData.DDC_tlist_get_TagUseNoteDataList())
          {
            if (!selectedNotebookIdList.Contains(tagInfo.NotebookId))
            {
              selectedNotebookIdList.Add(tagInfo.NotebookId);
            }
          }
        }
      }

      return selectedNotebookIdList;
    }

    /// <summary>
    /// 特定フォルダのノートブックを含む取得した選択ノートブックリストを
    /// セッションに格納する
    /// </summary>
    /// <param name="addList">追加する選択ノートブックリスト</param>
    /// <param name="removeList">削除する選択ノートブックリスト</param>
    private void SaveSelectedNoteBookIdList(List<AbstractListData> addList, List<AbstractListData> removeList)
    {
      // Removals run before additions. Items that are not NotebookListData, such as buttons or
      // summary rows, are ignored in both loops.
      foreach (AbstractListData selectedInfo in removeList)
      {
        NotebookListData getItem = selectedInfo as NotebookListData;
        if (getItem != null)
        {
          SessionEntity.RemoveSelectedNotebookListData(getItem);
        }
      }
      foreach (AbstractListData selectedInfo in addList)
      {
        NotebookListData getItem = selectedInfo as NotebookListData;
        if (getItem != null)
        {
          SessionEntity.AddSelectedNotebookListData(getItem);
        }
      }
    }

    /// <summary>
    /// サマリビューから選択ノートブックに含まれる
    /// ノートブックの情報を削除、追加し、
    /// セッションに格納する
    /// </summary>
    private void SaveSelectedTagIdList(List<AbstractListData> addList, List<AbstractListData> removeList)
    {
      // Deselected summary rows are handled first and newly selected ones after, so a call
      // carrying both removes before it adds.
      if (0 < removeList.Count)
      {
        // When the summary view now yields no notebook ids, only the notebooks found by an OR
        // search over the removed tags are taken out of the session selection. Other selected
        // notebooks stay.
        if (GetSelectedNotebookIdListFromSummarizeView().Count == 0)
        {
          SearchTagCondition newTagCondition = new SearchTagCondition();
          newTagCondition.ConditionBranch = TagSearchCondBranchType.OrCondition;
          foreach (AbstractListData getSummarizeItem in removeList)
          {
            SummarizeListData getItem = getSummarizeItem as SummarizeListData;
            if (getItem != null)
            {
              string tagId = getItem.TagId;
              newTagCondition.AddTagList(tagId, false);

              // 検索対象のタグIdを削除する。
              _SelectTagIdList.RemoveAll(target => tagId == target);
            }
          }
          // 検索条件を元に再検索する。
          SearchResultEntity resultEntity = SearchControl.SearchTagAsync(newTagCondition, true);
          // Search results other than Normal are ignored, which leaves the selection as it was.
          if (resultEntity.Result == DataControlResultType.Normal)
          {
            foreach (NotebookListData addItem in resultEntity.resultNotebookList)
            {
              SessionEntity.RemoveSelectedNotebookListData(addItem);
            }
          }
        }//サマリビューからノートブックIDを取得出来ない場合は、タグで検索する。
        else
        {
          // In this branch the remaining tags define the selection. The removed tags are dropped
          // from _SelectTagIdList, the selection is cleared, and it is refilled from an OR search
          // over the tags still kept.
          foreach (AbstractListData getSummarizeItem in removeList)
          {
            SummarizeListData getItem = getSummarizeItem as SummarizeListData;
            if (getItem != null)
            {
              string tagId = getItem.TagId;
              // 検索対象のタグIdを削除する。
              _SelectTagIdList.RemoveAll(target => tagId == target);
            }
          }
          SearchTagCondition newTagCondition = new SearchTagCondition();
          newTagCondition.ConditionBranch = TagSearchCondBranchType.OrCondition;
          foreach (string tagId in _SelectTagIdList)
          {
            newTagCondition.AddTagList(tagId, false);
          }

          // The selection is emptied before the search, so it stays empty if the search does not
          // return Normal.
          SessionEntity.RemoveAllSelectedNotebookListData();
          // 検索条件を元に再検索する。
          SearchResultEntity resultEntity = SearchControl.SearchTagAsync(newTagCondition, true);
          if (resultEntity.Result == DataControlResultType.Normal)
          {
            foreach (NotebookListData addItem in resultEntity.resultNotebookList)
            {
              SessionEntity.AddSelectedNotebookListData(addItem);
            }
          }
        }
      }

      if (0 < addList.Count)
      {
        // 検索条件を取得し、タグ情報を追加して検索条件を作成はしない
        SearchTagCondition tmpTagCondition = new SearchTagCondition();
        tmpTagCondition.ConditionBranch = TagSearchCondBranchType.OrCondition;
        // Each added tag is put into the OR condition and recorded once in _SelectTagIdList.
        // Notebooks matching any of these tags are then added to the session selection.
        foreach (AbstractListData getSummarizeItem in addList)
        {
          SummarizeListData getItem = getSummarizeItem as SummarizeListData;
          if (getItem != null)
          {
            string tag = getItem.TagId;
            tmpTagCondition.AddTagList(tag, false);
            if(!_SelectTagIdList.Contains(tag))
            {
              _SelectTagIdList.Add(tag);
            }
          }
        }
        // 検索条件を元に再検索する。
        SearchResultEntity resultEntity = SearchControl.SearchTagAsync(tmpTagCondition, true);
        if (resultEntity.Result == DataControlResultType.Normal)
          {
            foreach (NotebookListData addItem in resultEntity.resultNotebookList)
            {
              SessionEntity.AddSelectedNotebookListData(addItem);
          }
        }
      }
    }

    /// <summary>
    /// リストパネルのサイズチェンジイベント
    /// </summary>
    void SizeChanged_NoteListPanel(object sender, SizeChangedEventArgs e)
    {
      if (noteListPanel != null)
      {
        // Re-lays out the panel to the current size of its container.
        noteListPanel.Display(stackHomeResult.ActualHeight, stackHomeResult.ActualWidth);
      }
    }

    /// <summary>
    /// Returns true when a new list panel is being built. Returns false when a build is already in
    /// progress or the shown list is unchanged. The grouping and summary modes return whatever
    /// their own sort methods return.
    /// </summary>
    private bool SortList(bool isForceRefresh = false)
    {
      // The flag blocks re-entry while a list is built. It stays set while the panel is rebuilt,
      // and this method clears it only on the no-rebuild path.
      if (_IsListDisplaying)
      {
        return false;
      }
      _IsListDisplaying = true;

      List<AbstractListData> newlist = new List<AbstractListData>();

      SessionEntity.SortingKey = SessionEntity.SortingKey;
      // 全件一覧はグルーピングされた表示
      switch (SessionEntity.HomePageDisplayMode)
      {
        // Thumbnail modes with group display, and the plain summary mode, are handled by their own
        // sort methods; the rest of this method does not run for them.
        case ListDisplayMode.Thumbnail:
        case ListDisplayMode.Summarize2Thumbnail:
          if(IsThumbnailGroupListDisplayMode())
          {
            return SortGroupingList(isForceRefresh);
          }
          break;

        case ListDisplayMode.Summarize:
          return SortSummarizeList(isForceRefresh);
      }
      // 「再作成の必要があるリスト」かのフラグ
      bool isRegenerateList = isForceRefresh;
      var i = 0;

      SortingKey sortingKey;
      // In the two summary-derived modes the list is always sorted by creation date, newest first.
      // If the session's own key differs, the list is rebuilt because its order changed.
      switch (SessionEntity.HomePageDisplayMode)
      {
        case ListDisplayMode.Summarize2Thumbnail:
        case ListDisplayMode.Summarize2List:
          // サマリ表示中は作成日時の降順
          sortingKey = SortingKey.CREATEDATE_DESCENDING;
          if (SessionEntity.SortingKey != sortingKey)
          {
            isRegenerateList = true;
          }
          break;
        default:
          sortingKey = SessionEntity.SortingKey;
          break;
      }
      // データを元にソートリストを生成
      List<NotebookListData> list = NotebookControl.SortNoteList(sortingKey, _StoreData).ToList();

      // リストパネルの記録したデータを取得
      List<AbstractListData> nowDisplayList = null;
      if (noteListPanel != null)
      {
        nowDisplayList = noteListPanel.StoreData;
      }

      // A notebook to restore takes precedence over a saved scroll state. With the default or
      // last-viewed key, this branch leaves _StartItemCount unchanged.
      if (SessionEntity.RestoreViewNotebookId != null)
      {
        // 回復時の表示開始位置の計算が必要な場合

        if (sortingKey != SortingKey.DEFAULT && sortingKey != SortingKey.LASTVIEWDATE_DESCENDING)
        {
          // 任意のソートキーでのポジショニングの場合
          // リストから一致するノートブックを除外した後のリストのIndexを計算する
          int index = -1;
          for (int i1 = 0; i1 < list.Count; i1++)
          {
            NotebookListData subject = list[i1];
            if (subject.DDC_nlist_notebookId == SessionEntity.RestoreViewNotebookId)
            {
              index = i1;
              break;//ソートされた一覧内での位置が特定できました
            }
          }
          // The start is rounded down to a multiple of 100 so the restored notebook falls on the
          // shown page; for example, index 237 gives a start of 200. A notebook that is not found
          // leaves the start unchanged.
          if (index != -1)
          {
            // 開始位置、ソートされた一覧内での位置から導かれた100開始(～)記事単位の値にする
            _StartItemCount = (int)Math.Floor(index / 100.0) * 100;
            if (_StartItemCount < 0)
            {
              _StartItemCount = 0;
            }
          }
        }
      }
      else if (_PageState != null)
      {
        if (_PageState.ContainsKey(NAVIGATE_KEY_SCROLL_STATE))
        {
          // ステート情報にスクロール位置情報がある場合
          List<double> scrollPosList = _PageState[NAVIGATE_KEY_SCROLL_STATE] as List<double>;
          // The saved scroll state must hold at least five values, and the fifth one holds the
          // page start.
          if (scrollPosList != null && 5 <= scrollPosList.Count)
          {
            _StartItemCount = (int)scrollPosList[4];
          }
        }
      }

      // ソートリストからNotebookIdだけを取り出したリストを保存
      _AllIdList = (from item in list
                    select item.DDC_nlist_notebookId).ToList();

      // 全データの件数を保持する
      _ViewDataCount = list.Count;

      // listから開始位置100までを取り出す
      int itemCount = 100;
      // Pages hold up to 100 notebooks; for example, with 250 notebooks and a start of 200,
      // itemCount becomes 50.
      if (_ViewDataCount < _StartItemCount + 100)//取り出した時の件数
      {
        itemCount = _ViewDataCount - _StartItemCount;
        // A start at or past the end moves back to the last page. For example, 250 notebooks give
        // a start of 200 with 50 items, 300 give a start of 200 with 100 items, and none give a
        // start of 0 with a count of 0.
        if (0 >= itemCount)
        {
          // 0以下になってしまった場合の最後の100件取り出し直し
          if (_ViewDataCount == 0)
          {
            itemCount = 0;
            _StartItemCount = 0;
          }
          else
          {
            int count = _ViewDataCount / 100;
            if ((_ViewDataCount % 100) == 0)
            {
              _StartItemCount = (count - 1) * 100;
              itemCount = 100;
            }
            else
            {
              _StartItemCount = count * 100;
              itemCount = _ViewDataCount % 100;
            }
          }
        }
      }
      // After the adjustments above the range lies inside list, so GetRange takes exactly the
      // page.
      list = list.GetRange(_StartItemCount, itemCount);

      #region ページ送りボタン
      ButtonListData buttonListData = new ButtonListData();
      // A previous-page button leads the list whenever the page does not start at 0. i counts how
      // many entries of the shown list match so far, and this button only advances i without
      // checking the type of the shown entry.
      if (_StartItemCount != 0)
      {
        ButtonListData idata = new ButtonListData()
        {
          ButtonKind = buttonListData.GetListkindFromParent("PreviousPageButton"),
        };
        newlist.Add(idata);

        if (!isRegenerateList)
        {
          if (nowDisplayList == null)
          {
            // カウント判定の正当性が成り立たないので、「再作成の必要があるリスト」とする
            isRegenerateList = true;
          }
          else
          {
            i += 1;
          }
        }
      }
      #endregion

      #region 道具データを追加
      // Each notebook is compared by reference with the shown entry at the same index, so the same
      // data held in a new object still forces a rebuild. The first mismatch, or a shown list that
      // is too short, sets isRegenerateList, and later comparisons are skipped.
      foreach (NotebookListData item in list)
      {
        // RowspanとColumnspanが0のままだとエラーになるので暫定的に。。
        item.RowSpan = LIST_ROW_SPAN;
        item.ColumnSpan = LIST_COLUMN_SPAN; //特に理由はないが暫定で5にしておく
        newlist.Add(item);
        // リストの各行要素比較
        if (!isRegenerateList)
        {
          if (nowDisplayList == null)
          {
            // カウント判定の正当性が成り立たないので、「再作成の必要があるリスト」とする
            isRegenerateList = true;
          }
          else if ((i + 1) > nowDisplayList.Count)
          {
            // 「再作成の必要があるリスト」とする
            isRegenerateList = true;
          }
          else if ((object)item != (object)nowDisplayList[i])
          {
            // 「再作成の必要があるリスト」とする
            isRegenerateList = true;
          }
          else
          {
            i += 1;
          }
        }
      }
      #endregion

      #region ページ送りボタン
      // A next-page button follows when notebooks remain after this page. It counts as a match
      // only if the shown entry at that index is also a button.
      if ((_StartItemCount + 100) < _ViewDataCount)
      {
        ButtonListData idata = new ButtonListData()
        {
          ButtonKind = buttonListData.GetListkindFromParent("NextPageButton"),
        };
        newlist.Add(idata);

        if (!isRegenerateList)
        {
          if (nowDisplayList == null)
          {
            // カウント判定の正当性が成り立たないので、「再作成の必要があるリスト」とする
            isRegenerateList = true;
          }
          else if ((i + 1) > nowDisplayList.Count || !(nowDisplayList[i] is ButtonListData))
          {
            isRegenerateList = true;
          }
          else
          {
            i += 1;
          }
        }
      }
      #endregion
      // All entries may match while the shown list still has extra items, so a length difference
      // also forces a rebuild.
      if (!isRegenerateList && nowDisplayList != null && i != nowDisplayList.Count)
      {
        isRegenerateList = true;
      }
      nowDisplayList = null;

      // The panel is rebuilt on the UI thread, and Wait blocks this thread until that work is
      // done, so the background worker below starts only after the new panel exists.
      if (isRegenerateList)
      {
        // リストパネルを生成
        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
        delegate
        {
          // The old panel is removed from the container before a new one replaces it.
          this.stackHomeResult.Children.Remove(this.noteListPanel);
          #region リストパネルの生成
          this.stackHomeResult.HorizontalAlignment = global::System.Windows.HorizontalAlignment.Stretch;
          // The new panel is always created in List mode, whatever the page's display mode, with
          // the page and its previous/next buttons, sized to the container.
          this.noteListPanel = new NoteListPanel(Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.ListDisplayMode.List,
                                                 newlist, this.stackHomeResult.ActualHeight, this.stackHomeResult.ActualWidth);
          this.noteListPanel.InitializeCompleted += new NoteListPanel.InitializeCompletedEventHandler(noteListPanel_InitializeCompleted);
          this.noteListPanel.DisplayCompleted += new NoteListPanel.DisplayCompletedEventHandler(noteListPanel_DisplayCompleted);
          // リストパネルのイベント追加
          this.noteListPanel.DoubleClick += new NoteListPanel.DoubleClickEventHandler(noteListPanel_DoubleClick);
          this.noteListPanel.PreviousPageClick += new NoteListPanel.PreviousPageClickEventHandler(noteListPanel_PreviousPageCommand);
          this.noteListPanel.NextPageClick += new NoteListPanel.NextPageClickEventHandler(noteListPanel_NextPageCommand);

          // The new panel is created collapsed and is not made visible in this method.
          this.noteListPanel.Visibility = global::System.Windows.Visibility.Collapsed;
          #endregion
        })).Wait();

        #region 残りの全件取得
        // The rest of the loading runs in bw_DoWork and bw_RunWorkerCompleted on a
        // BackgroundWorker, and this method leaves _IsListDisplaying set while it runs.
        BackgroundWorker bw = new BackgroundWorker();

        bw.DoWork += new DoWorkEventHandler(bw_DoWork);
        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

        bw.RunWorkerAsync();
        #endregion
      }
      else
      {
        // Nothing changed, so the guard is released right away.
        _IsListDisplaying = false;
      }
      return isRegenerateList;
    }

    #endregion
  }
}
