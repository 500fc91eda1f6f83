/*
 * Handles the home page's list panel events and builds the notebook list, both on first load and
 * after a sync. Double-clicking, selecting and paging change shared fields such as _StoreData,
 * _StartItemCount, _CurrentBrowseTag, _IsViewReflesh and the display mode held in SessionEntity,
 * and then call SortList to rebuild the view. The scroll position is saved as a list of doubles
 * with the page start index appended. noteListPanel_DisplayCompleted consumes that saved state,
 * either from _PageState or from _BeforeSummarizeScrollState, and then clears it. DataInitialize
 * and FinishSynchromized repeat the same browse-tag validation and data load, and _IsProcessing
 * stops FinishSynchromized from reloading while DataInitialize is still running.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;
using System.Linq;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// HomePage.xaml の相互作用ロジック
    /// </summary>
    public partial class HomePage : UserControl, IDisposable
    {
        /// <summary>
        /// リスト表示で表示が完了した後に発生する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void noteListPanel_DisplayCompleted(NoteListPanel sender, EventArgs e)
        {
            //リストのソートが更新順・閲覧順の場合、リストの状態はリセットする。
            if (SessionEntity.SortingKey == DDCCode.SortingKey.LASTUPDATE_DESCENDING || 
                SessionEntity.SortingKey == DDCCode.SortingKey.LASTVIEWDATE_DESCENDING)
            {
                // For the update-order and view-order sorts, the page state is dropped before the
                // branches below run, so the saved scroll position is not restored for those
                // sorts.
                _PageState = null;
            }

            //復元情報があれば、復元時の状態にする
            if (SessionEntity.RestoreViewNotebookId != null)
            {
                // A restore notebook id takes priority over both saved page state and the
                // summarize scroll state. A failure to scroll to it is swallowed so that the
                // clean-up at the end of the method still runs.
                try
                {
                    noteListPanel.ScrollIntoView(SessionEntity.RestoreViewNotebookId);
                }
                catch
                {
                    // NOP
                }
            }
            //ページ状態を戻す
            else if (_PageState != null)
            {
                if (_PageState.ContainsKey(NAVIGATE_KEY_SCROLL_STATE))
                {
                    // This list was produced by GetScrollState, so its last element is the page
                    // start index appended there, after the panel's own scroll values.
                    List<double> scrollState = (List<double>)_PageState[NAVIGATE_KEY_SCROLL_STATE];
                    noteListPanel.SetScrollBarState(scrollState);
                }
            }
            //Back時はSammarize2→Sammarizeのパターンがあるので、保持しておいたスクロール状態を戻す
            else if (sender.DisplayMode == DDCCode.ListDisplayMode.Summarize &&
                _BeforeSummarizeScrollState != null)
            {
                // The saved state is copied and the field is cleared before it is used, so it is
                // applied once, on the first Summarize display after noteListPanel_DoubleClick
                // captured it.
                List<double> beforeState = new List<double>(_BeforeSummarizeScrollState);
                _BeforeSummarizeScrollState = null;
                bool isSet = noteListPanel.SetScrollBarState(beforeState);
                // When the panel cannot apply the saved state (SetScrollBarState returns false),
                // the view falls back to scrolling the current browse tag into view, if one is
                // set.
                if (!isSet &&
                    _CurrentBrowseTag != null)
                {
                    noteListPanel.ScrollIntoView(_CurrentBrowseTag.TagId);
                }
            }

            //画面遷移キャッシュを消す
            _PageState = null;

            //復元情報を消す
            SessionEntity.RestoreViewNotebookId = null;
        }

        /// <summary>
        /// スクロール状態を取得する
        /// </summary>
        /// <returns></returns>
        private List<double> GetScrollState()
        {
            // Returns null when there is no panel. A null from GetScrollBarState is also passed
            // through unchanged, with no start index appended.
            if (noteListPanel == null)
            {
                return null;
            }
            //StackPanelの状態
            List<double> scrollState = noteListPanel.GetScrollBarState();
            //表示開始インデックスを足しておく
            if (scrollState != null)
            {
                // The start index of the current 100-item page is stored as the last element. For
                // example, a panel state of [120.0] on the third page becomes [120.0, 200].
                scrollState.Add(_StartItemCount);
            }
            return scrollState;
        }

        /// <summary>
        /// ページ状態を取得する
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, object> GetPageState()
        {
            // A new dictionary is built on each call. Its single entry sits under
            // NAVIGATE_KEY_SCROLL_STATE, the key that noteListPanel_DisplayCompleted looks up in
            // _PageState, and it may hold null.
            Dictionary<string, object> pageState = new Dictionary<string, object>();

            //スクロール状態
            List<double> scrollState = GetScrollState();
            pageState.Add(NAVIGATE_KEY_SCROLL_STATE, scrollState);

            return pageState;
        }

        /// <summary>
        /// A double-click on a notebook opens its details page. A double-click on a summarize item
        /// drills into the notebooks carrying that item's tag. Other items do nothing.
        /// </summary>
        private void noteListPanel_DoubleClick(NoteListPanel sender, NoteListPanel.DoubleClickEventArgs e)
        {
            // 「ノート本」ボタン
            if (e.DoubleClickedNote.ListData.IsNotebook)
            {
                // In page-creation mode, returns before any argument list is built or navigation
                // starts.
                if (SessionEntity.PBCreateMode)// ページ作成（アップロード）モードのときは何もしません
                {
                    return;
                }
                // The argument positions are part of the contract with NoteDetailsPage: the
                // process class, the notebook id, a null page id, and then the full id list. The
                // current page state and RecoveryCache are handed to NavigatePage along with them.
                List<object> arguments = new List<object>();

                arguments.Add(NoteDetailsPage.ProcClass.View);              // 「閲覧」
                arguments.Add(e.DoubleClickedNote.NotebookId); // ノートID
                arguments.Add(null);                    // ページID
                arguments.Add(_AllIdList);
                // 詳細画面表示
                MainWindow.GetInstance().NavigatePage(typeof(NoteDetailsPage), arguments, GetPageState(), false,
                    new MainWindow.RecoveryPageEventHandler(RecoveryCache));
            }
            // サムネイル検索 or  一覧検索の場合
            else
            {
                // 概要なら概要2fに変更
                if (e.DoubleClickedNote.ListData.IsSummarize)
                {
                    // The scroll state is captured before the type and parse checks below, so it
                    // is set even when the method returns early. noteListPanel_DisplayCompleted
                    // consumes it the next time the panel completes in Summarize mode.
                    _BeforeSummarizeScrollState = GetScrollState();
                    // Only SummarizeListData items carry the tag id and parse flag used below. Any
                    // other summarize item ends the handler here.
                    if (!(e.DoubleClickedNote.ListData is SummarizeListData viewItem))
                    {
                        return;
                    }

                    //ロード完了していなければ終了
                    if (!viewItem.IsParseEnd)
                    {
                        // A summarize item whose loading has not finished cannot be drilled into
                        // yet, so the double-click is ignored without starting progress.
                        return;
                    }
                    StartProgress(ResourceManager.GetMessage("WDVI0009"), false);
                    // _StoreData is reset first, so a failed or empty tag search leaves an empty
                    // list rather than the previous data.
                    _StoreData = new List<NotebookListData>();
                    var cond = new SearchTagCondition();
                    cond.ConditionBranch = DDCCode.TagSearchCondBranchType.OrCondition;
                    cond.AddTagList(viewItem.TagId, true);
                    // An OR search over a single tag returns the notebooks tagged with
                    // viewItem.TagId. The result is copied only when the search returns Normal
                    // with at least one notebook.
                    var result = SearchControl.SearchTagAsync(cond, true);
                    if (result.Result == DDCCode.DataControlResultType.Normal &&
                        result.resultNotebookList != null && 0 < result.resultNotebookList.Count)
                    {
                        _StoreData = new List<NotebookListData>(result.resultNotebookList);
                    }
                    result = null;

                    // The switch to Summarize2Thumbnail is written both to the session and to the
                    // panel, and the browse tag id is recorded so that DataInitialize and
                    // FinishSynchromized reload the same filter.
                    SessionEntity.HomePageDisplayMode = DDCCode.ListDisplayMode.Summarize2Thumbnail;
                    noteListPanel.DisplayMode = SessionEntity.HomePageDisplayMode;
                    SessionEntity.HomePageBrowseTagId = viewItem.TagId;
                    // The first browse tag whose text matches becomes current. When none matches,
                    // _CurrentBrowseTag keeps its previous value.
                    var browseTagList = _BrowseTagList.Where(item => item.TagText == viewItem.TagText);
                    if (0 < browseTagList.Count())
                    {
                        _CurrentBrowseTag = browseTagList.ToArray()[0];
                    }
                    // Drilling into a tag always starts from the first page.
                    _StartItemCount = 0;
                    // The progress indicator is stopped here, and the app bar updated, only when
                    // SortList reports that the display did not change.
                    bool isDisplayChanged = SortList(false);
                    _IsViewReflesh = true;

                    if (!isDisplayChanged)
                    {
                        UpdateAppbarButton();
                        StopProgress(false);
                    }
                }
            }
        }

        private void NoteListPanel_NoteSelectedChanged(NoteListPanel sender, NoteListPanel.SelectedChangedEventArgs e, List<AbstractListData> addItemList, List<AbstractListData> removeItemList)
        {
            // In the notebook list modes, the selection is tracked as notebook ids. In Summarize
            // mode it is tracked as tag ids. Any other mode records nothing, but the app bar is
            // still refreshed.
            switch (SessionEntity.HomePageDisplayMode)
            {
                case DDCCode.ListDisplayMode.Thumbnail:
                case DDCCode.ListDisplayMode.List:
                case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                case DDCCode.ListDisplayMode.Summarize2List:
                    SaveSelectedNoteBookIdList(addItemList, removeItemList);
                    break;
                case DDCCode.ListDisplayMode.Summarize:
                    SaveSelectedTagIdList(addItemList, removeItemList);
                    break;
                default:
                    break;
            }
            UpdateAppbarButton();
        }
        public void noteListPanel_PreviousPageCommand(object sender, EventArgs e)
        {
            // Moves back one 100-item page only when the new start stays at zero or above. For
            // example, a start of 200 becomes 100, while a start of 50 is left unchanged.
            if (0 <= _StartItemCount - 100)
            {
                StartProgress(ResourceManager.GetMessage("WDVI0009"), false);
                _StartItemCount = _StartItemCount - 100;
                _IsViewReflesh = true;
                if (!SortList(false))
                {
                    // When SortList reports that the display did not change, the progress started
                    // above is stopped here.
                    StopProgress(false);
                }
            }
        }

        public void noteListPanel_NextPageCommand(object sender, EventArgs e)
        {
            // Moves forward one page only when the new start does not exceed _ViewDataCount. For
            // example, with 250 items a start of 100 moves to 200, while with 180 items it stays
            // at 100.
            if (_StartItemCount + 100 <= _ViewDataCount)
            {
                StartProgress(ResourceManager.GetMessage("WDVI0009"), false);
                _StartItemCount = _StartItemCount + 100;
                _IsViewReflesh = true;
                if (!SortList(false))
                {
                    StopProgress(false);
                }
            }
        }

        private void DataInitialize()
        {
            // While this flag is true, FinishSynchromized returns without reloading. Every return
            // path below resets it to false.
            _IsProcessing = true;
            var userSetting = UserSettingManager.GetCurrentUser();
            if (userSetting != null && 0 < userSetting.LastSyncDate.Length)
            {
                // Each control change goes through the Dispatcher, and Wait blocks until it has
                // run, so the control updates happen in order with the loading steps.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SyncAppBarButton.ToolTip = new ToolTip { Content = userSetting.LastSyncDate };
                })).Wait();
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SyncAppBarButton.ToolTip = null;
                })).Wait();
            }
            // ローカルキャッシュ初期化か否か
            string initErrorMsg = null;
            // The local cache is initialized only when the session says it has not been. A server
            // error is reported with its detail code, and any other error with its message.
            if (SessionEntity.IsInitCache == false)
            {
                StartProgress(ResourceManager.GetMessage("WDVI0007"), true);
                try
                {
                    LocalCacheManager.InitCacheAsync();
                }
                catch (DDCServerException e)
                {
                    initErrorMsg = ResourceManager.GetMessage("WDVE0108", e.ErrorDetailCode);
                }
                catch (Exception e)
                {
                    initErrorMsg = ResourceManager.GetMessage("WDVE0107", e.Message);
                }

                // When cache initialization fails, the error is shown and progress is stopped, and
                // loading ends without reading notebooks or starting a sync.
                if (initErrorMsg != null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), initErrorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        StopProgress(true);
                    })).Wait();
                    _IsProcessing = false;
                    return;
                }
            }

            // A second progress message replaces the cache-initialization one for the notebook
            // load that follows.
            StartProgress(ResourceManager.GetMessage("WDVI0009"), true);
            // ソート用情報取得
            SortConditionData tempSortCond = new SortConditionData();
            tempSortCond.SortKind = SessionEntity.SortingKey;
            // The sort button label comes from a SortConditionData built only to turn the session
            // sort key into its display text.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                SortAppBarButton.Content = tempSortCond.DisplayPageLabel;
            })).Wait();

            // タグで絞込み
            if (SessionEntity.HomePageBrowseTagId != "-1")
            {
                // A browse tag id of "-1" means no tag filter. Any other id is checked against the
                // local cache, and a tag waiting for or under deletion is treated as missing.
                var tagData = LocalCacheManager.GetTagListData(SessionEntity.HomePageBrowseTagId);
                if (tagData != null)
                {
                    switch (tagData.DDC_tlist_status)
                    {
                        // ローカルキャッシュに削除待ちのタグが存在する場合、処理対象外
                        case DDCCode.TagSyncStatus.WaitDelete:
                        case DDCCode.TagSyncStatus.UnderDelete:
                            tagData = null;
                            break;
                        default:
                            break;
                    }
                }
                // A missing tag clears the filter to "-1". The Summarize2 modes also fall back to
                // Summarize, since their notebook list depends on that tag.
                if (tagData == null)
                {
                    // ⑤でコードタグを参照し、上記以外の場合 ⑦へ。
                    switch (SessionEntity.HomePageDisplayMode)
                    {
                        case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                        case DDCCode.ListDisplayMode.Summarize2List:
                            SessionEntity.HomePageBrowseTagId = "-1";
                            SessionEntity.HomePageDisplayMode = DDCCode.ListDisplayMode.Summarize;
                            break;
                        default:
                            SessionEntity.HomePageBrowseTagId = "-1";
                            break;
                    }
                }
                else if (SessionEntity.RestoreViewNotebookId != null)
                {
                    // ローカルに復元対象のノートブックが存在しているかをチェックする。
                    // ※タグIDを含むBrowseIDが指定されている場合のみ
                    bool isExistNotebook = false;
                    // When a notebook is to be restored, the tag filter is kept only if that
                    // notebook is among the tag's notebooks in the current drawer and binder.
                    // Otherwise the same fallback as a missing tag is applied.
                    TagListData tmpTagData = LocalCacheManager.GetTagListData(SessionEntity.HomePageBrowseTagId);
                    if (tmpTagData != null && tmpTagData.DDC_tlist_get_TagUseNoteData(LocalCacheManager.DrawerId, LocalCacheManager.BinderId, SessionEntity.RestoreViewNotebookId) != null)
                    {
                        isExistNotebook = true;
                    }
                    if (!isExistNotebook)
                    {
                        switch (SessionEntity.HomePageDisplayMode)
                        {
                            case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                            case DDCCode.ListDisplayMode.Summarize2List:
                                SessionEntity.HomePageBrowseTagId = "-1";
                                SessionEntity.HomePageDisplayMode = DDCCode.ListDisplayMode.Summarize;
                                break;
                            default:
                                SessionEntity.HomePageBrowseTagId = "-1";
                                break;
                        }
                    }
                }
            }

            // 共通の前処理
            if (SessionEntity.HomePageBrowseTagId == "-1")
            {
                // Without a tag filter, every cached notebook except those waiting for or under
                // deletion is added to _StoreData as it stands, which this method does not reset.
                foreach (string temp in LocalCacheManager.GetNotebookIdList())
                {
                    var tempData = LocalCacheManager.GetNoteListData(temp);
                    switch (tempData.DDC_nlist_status)
                    {
                        case DDCCode.NotebookSyncStatus.WaitDelete:
                        case DDCCode.NotebookSyncStatus.UnderDelete:
                            break;
                        default:
                            _StoreData.Add(tempData);
                            break;
                    }
                }
            }
            else
            {
                // ドロワーデータを取得
                SearchTagCondition xmlCompleteCond = new SearchTagCondition();
                // With a tag filter, the notebook list comes from an OR search on that single tag.
                // _StoreData is replaced only when the search returns Normal.
                xmlCompleteCond.ConditionBranch = DDCCode.TagSearchCondBranchType.OrCondition;
                xmlCompleteCond.AddTagList(SessionEntity.HomePageBrowseTagId, true);
                var searchResult = SearchControl.SearchTagAsync(xmlCompleteCond, true);
                if (searchResult.Result == DDCCode.DataControlResultType.Normal)
                {
                    _StoreData = new List<NotebookListData>(searchResult.resultNotebookList);
                }
                searchResult = null;
            }

            // InitTagInfo runs before the tag button is set, and that code reads _CurrentBrowseTag
            // without a null check, so a current browse tag must exist by then.
            InitTagInfo();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                MainWindow.GetInstance().SelectTagCustomButton.Content = _CurrentBrowseTag.TagText;
                MainWindow.GetInstance().SelectTagCustomButton.Tag = _CurrentBrowseTag.NumLabel;
                MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new ToolTip { Content = _CurrentBrowseTag.TagText };
            })).Wait();
            //タブレットサービシング対応サービスの有無を確認
            if (LocalCacheManager.ServicerListCache == null)
            {
                // The servicer command is shown only when the servicer cache exists and at least
                // one of its servicers is supported.
                _IsViewServicerCommand = false;
            }
            else
            {
                _IsViewServicerCommand = false;
                foreach (ServicerListData servicerData in LocalCacheManager.ServicerListCache.Servicers)
                {
                    if (DDCCode.IsSupportServicer(servicerData.ServicerId))
                    {
                        _IsViewServicerCommand = true;
                        break;
                    }
                }
            }

            DDCCode.DataControlResultType result1 = DDCCode.DataControlResultType.Normal;
            string errorMsg = null;
            // Automatic sync starts once the data is loaded. Server, control and other exceptions
            // each map to their own message, and the message box is shown before the flag is
            // cleared.
            try
            {
                result1 = SynchronizationControl.StartAutoSyncAsync();
            }
            catch (DDCServerException ex)
            {
                errorMsg = ResourceManager.GetMessage("WDVE0064", ex.ReturnMessage, ex.ErrorDetailCode);
            }
            catch (DDCControlException ex)
            {
                errorMsg = ResourceManager.GetMessage("WDVE0142", ex.Message);
            }
            catch (Exception ex)
            {
                errorMsg = ResourceManager.GetMessage("WDVE0063", ex.Message);
            }
            if (errorMsg != null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                })).Wait();
                _IsProcessing = false;
                return;
            }

            _IsProcessing = false;
        }

        /// <summary>
        /// Swaps the sync button for the progress grid, but only while the button is visible, so
        /// repeated calls leave the state as it is.
        /// </summary>
        public void StartSynchoronized()
        {
            if (SyncAppBarButton.Visibility == Visibility.Visible)
            {
                SyncProgressGrid.Visibility = Visibility.Visible;
                SyncAppBarButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reverses StartSynchoronized, and only when the progress grid is showing.
        /// </summary>
        public void StopSynchronized()
        {
            if (SyncProgressGrid.Visibility == Visibility.Visible)
            {
                SyncProgressGrid.Visibility = Visibility.Collapsed;
                SyncAppBarButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs when a sync completes: restores the sync button, then reloads the list from the
        /// local cache unless loading or list display is already under way.
        /// </summary>
        public void FinishSynchromized()
        {
            if (SyncProgressGrid.Visibility == Visibility.Visible)
            {
                SyncProgressGrid.Visibility = Visibility.Collapsed;
                SyncAppBarButton.Visibility = Visibility.Visible;
            }

            // A sync that completes while DataInitialize is still running does not trigger a
            // reload here.
            if (_IsProcessing)
            {
                return;
            }

            // While the list is being displayed, the change flag is cleared and no reload takes
            // place.
            if (_IsListDisplaying)
            {
                SessionEntity.IsChangeNoteData = false;
                return;
            }

            StartProgress(ResourceManager.GetMessage("WDVI0009"), false);

            var userSetting = UserSettingManager.GetCurrentUser();
            DDCCode.ListDisplayMode currentMode = SessionEntity.HomePageDisplayMode;
            // This repeats the tag validation from DataInitialize. The resulting filter and
            // display mode are also saved to the user setting, and any failure to save is ignored.
            if (SessionEntity.HomePageBrowseTagId != "-1")
            {
                var tagData = LocalCacheManager.GetTagListData(SessionEntity.HomePageBrowseTagId);
                if (tagData != null)
                {
                    switch (tagData.DDC_tlist_status)
                    {
                        // ローカルキャッシュに削除待ちのタグが存在する場合、処理対象外
                        case DDCCode.TagSyncStatus.WaitDelete:
                        case DDCCode.TagSyncStatus.UnderDelete:
                            tagData = null;
                            break;
                        default:
                            break;
                    }
                }
                if (tagData == null)
                {
                    // ⑤でコードタグを参照し、上記以外の場合 ⑦へ。
                    switch (SessionEntity.HomePageDisplayMode)
                    {
                        case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                        case DDCCode.ListDisplayMode.Summarize2List:
                            SessionEntity.HomePageBrowseTagId = "-1";
                            SessionEntity.HomePageDisplayMode = DDCCode.ListDisplayMode.Summarize;
                            break;
                        default:
                            SessionEntity.HomePageBrowseTagId = "-1";
                            break;
                    }

                    if (userSetting != null)
                    {
                        try
                        {
                            userSetting.HomePageBrowseTagId = SessionEntity.HomePageBrowseTagId;
                            userSetting.HomePageDisplayMode = SessionEntity.HomePageDisplayMode;
                            UserSettingManager.SaveAsync(userSetting);
                        }
                        catch
                        {
                            // NOP（保存が不要なので失敗しても無視）
                        }
                    }
                }
            }

            // Unlike DataInitialize, this method starts from an empty _StoreData, so a reload
            // after sync does not add to the earlier list.
            _StoreData = new List<NotebookListData>();
            if (SessionEntity.HomePageBrowseTagId == "-1")
            {
                foreach (string temp in LocalCacheManager.GetNotebookIdList())
                {
                    var tempData = LocalCacheManager.GetNoteListData(temp);
                    switch (tempData.DDC_nlist_status)
                    {
                        case DDCCode.NotebookSyncStatus.WaitDelete:
                        case DDCCode.NotebookSyncStatus.UnderDelete:
                            break;
                        default:
                            _StoreData.Add(tempData);
                            break;
                    }
                }
            }
            else
            {
                // ドロワーデータを取得
                SearchTagCondition xmlCompleteCond = new SearchTagCondition();
                xmlCompleteCond.ConditionBranch = DDCCode.TagSearchCondBranchType.OrCondition;
                xmlCompleteCond.AddTagList(SessionEntity.HomePageBrowseTagId, true);
                var searchResult = SearchControl.SearchTagAsync(xmlCompleteCond, true);
                if (searchResult.Result == DDCCode.DataControlResultType.Normal)
                {
                    _StoreData = new List<NotebookListData>(searchResult.resultNotebookList);
                }
                searchResult = null;
            }

            // _IsViewReflesh is set before SortList, and here the tag button is updated directly
            // rather than through the Dispatcher.
            _IsViewReflesh = true;
            InitTagInfo();

            MainWindow.GetInstance().SelectTagCustomButton.Content = _CurrentBrowseTag.TagText;
            MainWindow.GetInstance().SelectTagCustomButton.Tag = _CurrentBrowseTag.NumLabel;
            MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new ToolTip { Content = _CurrentBrowseTag.TagText };

            bool isDisplayChanged = SortList(false);

            // The sync tooltip shows the stored last sync date, and is removed when there is no
            // user setting or the date string is empty.
            if (userSetting != null && 0 < userSetting.LastSyncDate.Length)
            {
                SyncAppBarButton.ToolTip = new ToolTip { Content = userSetting.LastSyncDate };
            }
            else
            {
                SyncAppBarButton.ToolTip = null;
            }
            // When SortList changed nothing on screen, the app bar is updated and progress is
            // stopped here.
            if (!isDisplayChanged)
            {
                UpdateAppbarButton();
                StopProgress(false);
            }

            // The change flag is cleared after the reload, in the same way as on the early return
            // taken while the list is being displayed.
            SessionEntity.IsChangeNoteData = false;
        }
    }
}
