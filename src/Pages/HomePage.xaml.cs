/*
 * Code-behind for the home page that localizes its app bar, loads the notebook list and shows it
 * in a NoteListPanel. The constructor runs DataInitialize on a pool thread, then sorts on the UI
 * thread and, when nothing was loaded, updates the app bar, starts sync and stops the progress
 * display. RecoveryCache rebuilds the page from SessionEntity: it checks whether the browsed tag
 * and viewed notebook still exist, then either reloads _StoreData from the local cache or a tag
 * search, or only restores the selection. Worker code reaches the UI through
 * Dispatcher.BeginInvoke(...).Wait(), so each UI step finishes before the next worker step.
 * noteListPanel_InitializeCompleted puts the panel on screen in the session display mode and
 * always stops the progress display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using ListDisplayMode = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.ListDisplayMode;
using SortingKey = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.SortingKey;
using TagSyncStatus = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.TagSyncStatus;
using NotebookSyncStatus = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.NotebookSyncStatus;
using TagSearchCondBranchType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.TagSearchCondBranchType;



namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// HomePage.xaml の相互作用ロジック
    /// </summary>
    public partial class HomePage : UserControl, IDisposable
    {
        /// <summary>リスト列表示数</summary>
        private const int LIST_COLUMN_SPAN = 5;

        /// <summary>リスト行表示数</summary>
        private const int LIST_ROW_SPAN = 1;

        /// <summary>
        /// ナビゲートキー：スクロールステートキー
        /// </summary>
        private const string NAVIGATE_KEY_SCROLL_STATE = "ScrollState";

        /// <summary>
        /// (処理中)
        /// </summary>
        private bool _IsProcessing = false;

        /// <summary>
        /// (サーバ表示の場合true)
        /// </summary>
        private bool _IsViewServicerCommand = false;

        /// <summary>
        /// (表示OBJ数(サーバ表示用))
        /// </summary>
        private int _ViewDataCount = 0;

        /// <summary>
        /// (表示開始OBJカウント数(サーバ表示用))
        /// </summary>
        private int _StartItemCount = 0;
        /// <summary>
        /// 表示中リスト
        /// </summary>
        private List<NotebookListData> _StoreData = new List<NotebookListData>();

        /// <summary>
        /// タグ＋ノートID
        /// </summary>
        private List<string> _AllIdList = new List<string>();

        /// <summary>
        /// 一時リソース保存用
        /// </summary>
        private ResourceDictionary _CustomStyleResource = new ResourceDictionary();

        /// <summary>
        /// (参照中のタグ情報)
        /// </summary>
        private BrowseTagData _AllBrowseTag;

        /// <summary>
        /// (参照中のタグ情報)
        /// </summary>
        private BrowseTagData _CurrentBrowseTag;

        /// <summary>
        /// Browse tag entries kept beside _AllBrowseTag and _CurrentBrowseTag.
        /// </summary>
        private List<BrowseTagData> _BrowseTagList = new List<BrowseTagData>();

        /// <summary>
        /// (表示データ)
        /// </summary>
        private List<NotebookListData> _ViewData = new List<NotebookListData>();

        /// <summary>
        /// 再表示判定
        /// </summary>
        private bool _IsViewReflesh = false;

        /// <summary>
        /// 書庫選択判定
        /// </summary>
        private bool _IsListDisplaying = false;

        /// <summary>タグ選択：フォントサイズ</summary>
        private const double TAG_SELECT_FONT_SIZE = 13;
        /// <summary>タグ選択：フォントスタイル</summary>
        private const string TAG_SELECT_FONT_STYLE = "Meiryo UI,MS UI Gothic";
        /// <summary>タグ選択：最大幅"文字"</summary>
        private const int TAG_SELECT_MAX_WIDTH_TEXT = 190;
        /// <summary>タグ選択：最大幅"詳細"（個人情報等の詳細情報表示幅）</summary>
        private const int TAG_SELECT_MAX_WIDTH_PARTS = 120;

        /// <summary>
        /// (最新ノートIDリスト) HomePage退場時点で選択されているノートIDを格納する
        /// </summary>
        private List<string> _SelectTagIdList = new List<string>();

        /// <summary>
        /// カスタム一覧画面遷移時のパラメータ
        /// </summary>
        private List<object> _PageParamList;

        /// <summary>
        /// 遷移状態管理クラスのインスタンス1
        /// </summary>
        private Dictionary<string, object> _PageState;

        /// <summary>Group表示前のリスト表示モード</summary>
        private ListDisplayMode _BeforeNormalDisplayMode;

        /// <summary>要約表示前のスクロール状態</summary>
        private List<double> _BeforeSummarizeScrollState;

        /// <summary>
        /// bw_DoWork initializes this panel. noteListPanel_InitializeCompleted then adds it to
        /// stackHomeResult, sets its display mode and subscribes to its selection changes.
        /// </summary>
        private NoteListPanel noteListPanel;

        private double _TextDots;

        /// <summary>
        /// デスト
        /// </summary>
        void IDisposable.Dispose()
        {

        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pageParamList">始点画面パラメータ</param>
        /// <param name="pageState">遷移状態情報</param>
        public HomePage(List<object> pageParamList, Dictionary<string, object> pageState)
        {

            // Must run first, because the named controls set below are created here from the XAML.
            InitializeComponent();

            #region AppBar部のメッセージ設定

            // Each caption comes from a ResourceManager message key named after its control.
            this.SyncAppBarButton.Content = ResourceManager.GetMessage("SyncAppBarButton_Content");
            this.SyncAnimationLabel.Text = ResourceManager.GetMessage("SyncAnimationLabel_Content");
            this.SearchAppBarButton.Content = ResourceManager.GetMessage("SearchAppBarButton_Content");
            this.DeleteNoteAppBarButton.Content = ResourceManager.GetMessage("DeleteNoteAppBarButton_Content");
            this.AllResetAppBarButton.Content = ResourceManager.GetMessage("AllResetAppBarButton_Content");
            this.CommentOnAppBarButton.Content = ResourceManager.GetMessage("CommentOnAppBarButton_Content");
            this.CommentOffAppBarButton.Content = ResourceManager.GetMessage("CommentOffAppBarButton_Content");
            this.ServicerAppBarButton.Content = ResourceManager.GetMessage("ServicerAppBarButton_Content");
            this.AdvantageAppBarButton.Content = ResourceManager.GetMessage("AdvantageAppBarButton_Content");
            this.AllSelectAppBarButton.Content = ResourceManager.GetMessage("AllSelectAppBarButton_Content");
            this.CreateNoteAppBarButton.Content = ResourceManager.GetMessage("CreateNoteAppBarButton_Content");
            // The four view-mode buttons get their text as tooltips, not as Content.
            this.ThumbnailViewAppBarButton.ToolTip = new ToolTip() { Content = ResourceManager.GetMessage("ThumbnailViewAppBarButton_Content") };
            this.ListViewAppBarButton.ToolTip = new ToolTip() { Content = ResourceManager.GetMessage("ListViewAppBarButton_Content") };
            this.GroupViewAppBarButton.ToolTip = new ToolTip() { Content = ResourceManager.GetMessage("GroupViewAppBarButton_Content") };
            this.NormalViewAppBarButton.ToolTip = new ToolTip() { Content = ResourceManager.GetMessage("NormalViewAppBarButton_Content") };
            this.FavoriteAppBarButton.Content = ResourceManager.GetMessage("FavoriteAppBarButton_Content");
            this.TagEditAppBarButton.Content = ResourceManager.GetMessage("TagEditAppBarButton_Content");

            #endregion
            #region 選択タグ部のメッセージ設定

            this.GroupViewInProgressLabel.Text = ResourceManager.GetMessage("GroupViewInProgressLabel_Text");
            this.BackAppBarButton.Content = ResourceManager.GetMessage("BackAppBarButton_Content");

            #endregion
            #region ノート数表示部・確定ボタン部のメッセージ設定

            this.SelectNoteCountLabel.Text = ResourceManager.GetMessage("SelectNoteCountLabel_Text");
            this.FinishPBButton.Content = ResourceManager.GetMessage("FinishPBButton_Content");

            #endregion

            // Stretches the result stack to full width before any list is added.
            // noteListPanel_InitializeCompleted sets this again after adding the panel.
            this.stackHomeResult.HorizontalAlignment = HorizontalAlignment.Stretch;

            // Kept for later steps. noteListPanel_InitializeCompleted sets _PageParamList to null
            // after a non-refresh display.
            this._PageParamList = pageParamList;
            this._PageState = pageState;

            // 処理開始
            this.StartProgress(ResourceManager.GetMessage("WDVI0007"), true);

            // DataInitialize runs on a pool thread so the page can show the progress display. The
            // continuation has no options, so it runs once that task ends, whether it succeeded or
            // failed.
            Task.Factory.StartNew(() =>
            {
                // Called at the start of each worker delegate.
                App.InitThread();

                // 表示メソッド
                this.DataInitialize();

            }).ContinueWith((Task tt) =>
            {
                // Called again because the continuation is a separate delegate and may run on a
                // different pool thread from the first task.
                App.InitThread();

                // Moves the sort and finishing steps to the UI thread. Wait blocks the
                // continuation until they finish, so the full GC below runs only after the UI
                // work.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    // Its return value is ignored here, unlike in RecoveryCache.
                    this.SortList(false);

                    MainWindow.GetInstance().UpdateLoginUserName();

                    // With nothing loaded, this branch updates the app bar, starts sync at runtime
                    // and stops the progress display. When the list has items, the progress
                    // display stays on here.
                    if (this._StoreData.Count == 0)
                    {
                        UpdateAppbarButton();

                        if (SynchronizationControl.IsRuntime)
                        {
                            StartSynchoronized();
                        }

                        this.StopProgress(false);
                    }
                })).Wait();
                // Forces a full collection after the initial load has been handed to the UI.
                Utility.Collect_FullGC();
            });
        }

        /// <summary>
        /// キャッシュから画面を復元する。
        /// </summary>
        public void RecoveryCache()
        {
            // 処理開始
            this.StartProgress(ResourceManager.GetMessage("WDVI0007"), true);

            // All recovery steps run on a pool thread. Each UI change is marshalled with a
            // blocking dispatcher call.
            Task.Factory.StartNew(() =>
            {
                App.InitThread();

                // リロード判定
                bool reload = SessionEntity.IsChangeNoteData;
                // Clears the flag right after reading it, so one change triggers only one reload.
                SessionEntity.IsChangeNoteData = false;

                // 表示メソッド
                ListDisplayMode displayMode = SessionEntity.HomePageDisplayMode;

                // ユーザ情報の最終同期時間をセット
                UserSettingEntity userSetting = UserSettingManager.GetCurrentUser();
                // A non-empty LastSyncDate becomes the sync button tooltip. A missing user or
                // empty date removes the tooltip.
                if (userSetting != null && 0 < userSetting.LastSyncDate.Length)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        this.SyncAppBarButton.ToolTip = new ToolTip() { Content = userSetting.LastSyncDate };
                    })).Wait();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        this.SyncAppBarButton.ToolTip = null;
                    })).Wait();
                }

                //各表示モードで時間順、タイトル順を切り替えたとき表示がずれるので更新のため初期化
                // ソート状態を復元
                SortConditionData tempSortCond = new SortConditionData()
                {
                    SortKind = SessionEntity.SortingKey
                };
                // The sort button label comes from SortConditionData.DisplayPageLabel for the
                // session's sorting key.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    this.SortAppBarButton.Content = tempSortCond.DisplayPageLabel;
                })).Wait();

                // "-1" means no tag is being browsed. The reload below then loads every notebook
                // instead of running a tag search.
                if (SessionEntity.HomePageBrowseTagId != "-1")
                {
                    TagListData tagData = LocalCacheManager.GetTagListData(SessionEntity.HomePageBrowseTagId);
                    if (tagData != null)
                    {
                        // A tag that is waiting for deletion or being deleted is treated the same
                        // as a tag that no longer exists.
                        switch (tagData.DDC_tlist_status)
                        {
                            case TagSyncStatus.WaitDelete:
                            case TagSyncStatus.UnderDelete:
                                tagData = null;
                                break;
                        }
                    }

                    // Forces a reload of all notes. The Summarize2Thumbnail and Summarize2List
                    // modes fall back to Summarize, because their tag is gone.
                    if (tagData == null)
                    {
                        // カスタム一覧が退避時点から削除されたためリスト表示を再取得する
                        reload = true;
                        switch (SessionEntity.HomePageDisplayMode)
                        {
                            case ListDisplayMode.Summarize2Thumbnail:
                            case ListDisplayMode.Summarize2List:
                                SessionEntity.HomePageBrowseTagId = "-1";
                                SessionEntity.HomePageDisplayMode = ListDisplayMode.Summarize;
                                break;
                            default:
                                SessionEntity.HomePageBrowseTagId = "-1";
                                break;
                        }
                    }
                    else if (SessionEntity.RestoreViewNotebookId != null)
                    {
                        // カスタム一覧のノート一覧表示ではなくノートが参照中のケースでは表示ノート存在チェックを行う
                        bool existFlag = false;
                        // Checks that the notebook being viewed is still linked to the browsed tag
                        // for the current drawer and binder.
                        TagListData viewData = LocalCacheManager.GetTagListData(SessionEntity.HomePageBrowseTagId);
                        if (viewData != null)
                        {
                            if (viewData.DDC_tlist_get_TagUseNoteData(LocalCacheManager.DrawerId, LocalCacheManager.BinderId, SessionEntity.RestoreViewNotebookId) != null)
                            {
                                existFlag = true;
                            }
                        }
                        // When the notebook is gone, this applies the same fallback as a missing
                        // tag: reload, browse id "-1", and Summarize for the two derived modes.
                        if (!existFlag)
                        {
                            // 表示中のノートがカスタム一覧から削除されているためリスト表示を再取得する
                            reload = true;
                            switch (SessionEntity.HomePageDisplayMode)
                            {
                                case ListDisplayMode.Summarize2Thumbnail:
                                case ListDisplayMode.Summarize2List:
                                    SessionEntity.HomePageBrowseTagId = "-1";
                                    SessionEntity.HomePageDisplayMode = ListDisplayMode.Summarize;
                                    break;
                                default:
                                    SessionEntity.HomePageBrowseTagId = "-1";
                                    break;
                            }
                        }
                    }
                }

                // The reload path rebuilds _StoreData from scratch. The else path keeps the cached
                // list and only restores the selection and buttons.
                if (reload)
                {
                    // Switches the progress message for the reload.
                    this.StartProgress(ResourceManager.GetMessage("WDVI0009"), true);

                    _StoreData = new List<NotebookListData>();
                    if (SessionEntity.HomePageBrowseTagId == "-1")
                    {
                        // Every cached notebook is included except those waiting for deletion or
                        // being deleted.
                        foreach (string noteId in LocalCacheManager.GetNotebookIdList())
                        {
                            NotebookListData noteData = LocalCacheManager.GetNoteListData(noteId);
                            if (noteData.DDC_nlist_status != NotebookSyncStatus.WaitDelete && noteData.DDC_nlist_status != NotebookSyncStatus.UnderDelete)
                            {
                                _StoreData.Add(noteData);
                            }
                        }
                    }
                    else
                    {
                        // Runs a single-tag OR search and waits for its result on this worker
                        // thread.
                        SearchTagCondition cond = new SearchTagCondition();
                        // ノートがタグに紐づく条件でしか保存されないのでOR条件で検索
                        cond.ConditionBranch = TagSearchCondBranchType.OrCondition;
                        cond.AddTagList(SessionEntity.HomePageBrowseTagId, true);
                        SearchResultEntity tagResult = SearchControl.SearchTagAsync(cond, true);

                        // A failed or empty search leaves _StoreData as the empty list created
                        // above.
                        if (tagResult.Result == DDCCode.DataControlResultType.Normal && tagResult.resultNotebookList != null && 0 < tagResult.resultNotebookList.Count)
                        {
                            // Copies the result into a new list instead of keeping the result's
                            // own list.
                            _StoreData = new List<NotebookListData>(tagResult.resultNotebookList);
                        }
                        tagResult = null;
                    }
                    // _CurrentBrowseTag, which is read in the next UI step, must be set by this
                    // point.
                    InitTagInfo();

                    // 参照中のタグ名をトップに表示
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        // Shows the browsed tag's text on the main window's tag button, with its
                        // NumLabel as Tag and its text as the tooltip.
                        MainWindow.GetInstance().SelectTagCustomButton.Content = _CurrentBrowseTag.TagText;
                        MainWindow.GetInstance().SelectTagCustomButton.Tag = _CurrentBrowseTag.NumLabel;
                        MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new ToolTip() { Content = _CurrentBrowseTag.TagText };
                    })).Wait();

                    // Sorts on the UI thread, then restores the selection with true before
                    // checking the sort result.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        // リスト表示に合わせてソート
                        bool ret = this.SortList(false);

                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            this.SetSelectedNotebookIdList(true);
                        })).Wait();

                        // When SortList returns false, this branch does the finishing steps:
                        // update the app bar, restore the selection with false, drop the current
                        // page parameter, start sync at runtime and stop the progress display.
                        if (!ret)
                        {
                            UpdateAppbarButton();
                            this.SetSelectedNotebookIdList(false);
                            MainWindow.GetInstance().DeleteCurrentPageParam();

                            if (SynchronizationControl.IsRuntime)
                            {
                                StartSynchoronized();
                            }

                            this.StopProgress(false);
                        }
                    })).Wait();

                }
                else
                {
                    // With no reload, the selection is restored on the UI thread. The app bar
                    // update and page-parameter removal that follow are called from this worker
                    // thread.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        SetSelectedNotebookIdList(true);
                    })).Wait();
                    UpdateAppbarButton();
                    MainWindow.GetInstance().DeleteCurrentPageParam();

                    if (SynchronizationControl.IsRuntime)
                    {
                        // Sync is started on the UI thread, and the worker waits for it before
                        // stopping the progress display.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { StartSynchoronized(); })).Wait();
                    }

                    this.StopProgress(false);
                }
            });
        }


        /// <summary>
        /// BackgroundWorker work handler. It initializes the note list, then updates the app bar on
        /// the UI thread, because notes can be selected from this point.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            this.noteListPanel.Initialize();

            // リストを初期化し、選択したノートの復元
            // 選択が可能になるのでAppbarButtonを更新
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                this.UpdateAppbarButton();
            })).Wait();
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// ノートリスト初期化完了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void noteListPanel_InitializeCompleted(NoteListPanel sender, EventArgs e)
        {
            // Any exception in the display steps is caught and dropped. The finally block always
            // clears _IsListDisplaying and stops the progress display.
            try
            {
                // True only while the panel is being put on screen. The finally block resets it.
                _IsListDisplaying = true;

                // リストを初期化し、選択したノートの復元
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    // サムネイルリスト表示モード判定
                    if (IsThumbnailGroupListDisplayMode())
                    {
                        // Example: Summarize with TITLE_ASCENDING gives ThumbnailGroup, while
                        // Summarize with SIZE_DESCENDING keeps Summarize from the session.
                        this.noteListPanel.DisplayMode = ListDisplayMode.ThumbnailGroup;
                    }
                    else
                    {
                        this.noteListPanel.DisplayMode = SessionEntity.HomePageDisplayMode;
                    }

                    // The selection handler is added each time this event runs.
                    this.noteListPanel.SelectedChanged += new NoteListPanel.SelectedChangedEventHandler(NoteListPanel_NoteSelectedChanged);
                    // The panel appears only now, after its initialization is complete.
                    this.stackHomeResult.Children.Add(this.noteListPanel);
                    this.stackHomeResult.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.noteListPanel.Visibility = Visibility.Visible;

                    // A refresh restores the selection with false and clears the refresh flag, but
                    // keeps the page parameters.
                    if (_IsViewReflesh)
                    {
                        this.SetSelectedNotebookIdList(false);
                        _IsViewReflesh = false;
                    }
                    else
                    {
                        // NoteListPanelのInitializeのタイミングの関係でSetSelectedNotebookIdListを2重で呼んでいるので対策（IsSelectedはClearSelectedList内でfalseにセットしている）
                        this.SetSelectedNotebookIdList(false);
                        // After a first display the page parameter is used up. It is removed from
                        // MainWindow and cleared here, so later displays don't reapply it.
                        MainWindow.GetInstance().DeleteCurrentPageParam();
                        this._PageParamList = null;
                    }

                    if (SynchronizationControl.IsRuntime)
                    {
                        StartSynchoronized();
                    }
                })).Wait();

                // Forces a full collection once the list is on screen.
                Utility.Collect_FullGC();
            }
            catch
            {
            }
            finally
            {
                _IsListDisplaying = false;

                // 1度でもリスト表示を行えばprogressを停止
                StopProgress(false);
            }
        }

        /// <summary>
        /// サムネイルリスト（グループ化）リスト表示モード判定
        /// </summary>
        /// <returns>サムネイルリストを表示できるか</returns>
        private static bool IsThumbnailGroupListDisplayMode()
        {
            //Summarize, Summarize2Thumbnail標準の表示サムネイルで表示できるようにする
            if (SessionEntity.HomePageDisplayMode != ListDisplayMode.Summarize && SessionEntity.HomePageDisplayMode != ListDisplayMode.Summarize2Thumbnail)
            {
                // Any mode other than Summarize or Summarize2Thumbnail never uses the grouped
                // thumbnail view.
                return false;
            }
            // Summarize2Thumbnail ignores the session key and uses CREATEDATE_DESCENDING, so it
            // always reaches the true branch. Plain Summarize depends on the sort key the user
            // chose.
            SortingKey sortKey = SessionEntity.HomePageDisplayMode == ListDisplayMode.Summarize2Thumbnail
                            ? SortingKey.CREATEDATE_DESCENDING    // 要約2サムネイル表示の場合は標準のソート順で表示する
                            : SessionEntity.SortingKey;

            // アプリ終了時のソート順をDrawerEntityに退避し、起動時に表示モードによって条件を指定すれば
            // 下記条件は不要となるが、修正箇所が多くリスクを伴うため現時点では現状の指定を維持する。
            switch (sortKey)
            {
                case SortingKey.LASTVIEWDATE_ASCENDING:
                case SortingKey.LASTVIEWDATE_DESCENDING:
                case SortingKey.CREATEDATE_ASCENDING:
                case SortingKey.CREATEDATE_DESCENDING:
                case SortingKey.UPDATEDATE_ASCENDING:
                case SortingKey.UPDATEDATE_DESCENDING:
                case SortingKey.TITLE_ASCENDING:
                case SortingKey.TITLE_DESCENDING:
                case SortingKey.SHOOTDATE_ASCENDING:
                case SortingKey.SHOOTDATE_DESCENDING:
                    // Date and title keys allow grouping. For example, Summarize with
                    // SHOOTDATE_DESCENDING returns true.
                    return true;

                // Size keys and any key not listed return false, so the panel uses the session
                // display mode.
                case SortingKey.SIZE_ASCENDING:
                case SortingKey.SIZE_DESCENDING:
                default:
                    return false;
            }
        }
    }
}
