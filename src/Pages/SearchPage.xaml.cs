using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;
using Pelvitia.MyCloudBoard.Device.Desktop.Component;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading.Tasks;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// 検索ページ
    /// </summary>
    public partial class SearchPage : UserControl, IDisposable
    {
        /// <summary>
        /// Which tab's condition is active. It is saved under NAVIGATE_KEY_SEARCH_KIND and used by
        /// ResumePageState to select TagTab or TitleTab again.
        /// </summary>
        private enum SearchKind 
        { 
            Title,
            Tag,
        };

        private const int DATETIME_LENGTH = 16;

        /// <summary>
        /// Column span written onto every NotebookListData that SortList places in the panel's
        /// list.
        /// </summary>
        private const int LIST_COLUMN_SPAN = 5;  // 折り返し単位

        /// <summary>
        /// Row span written onto every NotebookListData in the panel's list, alongside
        /// LIST_COLUMN_SPAN.
        /// </summary>
        private const int LIST_ROW_SPAN = 1;

        // ページネーションの表示件数
        private const int PAGINATION_NUM = 100;

        /// <summary>
        /// Joins the checked tag IDs into one string in SavePageState and splits that string again
        /// in ResumePageState, so IDs "a" and "b" are stored as "a,b".
        /// </summary>
        private const char PAGE_PARAM_SEP = ',';

        /// <summary>
        /// The NAVIGATE_KEY_* strings are the keys of the page-state dictionary shared by
        /// SavePageState, ResumePageState, noteListPanel_DisplayCompleted and SortList. Each value
        /// has a fixed type that the readers cast to directly: string, int combo index, bool,
        /// SearchKind or List&lt;double&gt;. Renaming a key or changing a value's type must be done
        /// on both the writing and the reading side.
        /// </summary>
        private const string NAVIGATE_KEY_NOTIFY_MESSAGE = "NotifyMessage";

        private const string NAVIGATE_KEY_TITLE = "Title";

        /// <summary>
        /// The six date keys hold ComboBox SelectedIndex values, not dates. They restore the same
        /// dates only while SetDateComboBoxItems builds the same item lists (a blank item, then
        /// years from 2000 to the current year).
        /// </summary>
        private const string NAVIGATE_KEY_START_DATE_YEAR = "StartDateYear";

        private const string NAVIGATE_KEY_START_DATE_MONTH = "StartDateMonth";

        private const string NAVIGATE_KEY_START_DATE_DAY = "StartDateDay";

        private const string NAVIGATE_KEY_END_DATE_YEAR = "EndDateYear";

        private const string NAVIGATE_KEY_END_DATE_MONTH = "EndDateMonth";

        private const string NAVIGATE_KEY_END_DATE_DAY = "EndDateDay";

        /// <summary>
        /// Holds CreateDateButton.IsChecked. ResumePageState sets the update button to the opposite
        /// value.
        /// </summary>
        private const string NAVIGATE_KEY_SELECT_CREATE = "IsSelectCreate";

        private const string NAVIGATE_KEY_TAGS = "Tags";

        private const string NAVIGATE_KEY_SEARCH_KIND = "SearchKind";

        /// <summary>
        /// Holds the panel's scroll values with _StartItemCount appended last. SortList reads
        /// element 4 as the page offset when at least five values are present.
        /// </summary>
        private const string NAVIGATE_KEY_SCROLL_STATE = "ScrollState";

        /// <summary>
        /// SavePageState writes at most one of the two condition keys, chosen by the runtime type
        /// of _SearchCondition. ResumePageState checks the notebook key first.
        /// </summary>
        private const string NAVIGATE_KEY_SEARCH_CONDITION_NOTEBOOK = "SearchConditionNotebook";

        private const string NAVIGATE_KEY_SEARCH_CONDITION_TAG = "SearchConditionTag";

        /// <summary>
        /// Rows bound to TagSelectList, one per visible tag. IsUsed marks a checked tag. Replaced
        /// wholesale by InitTagInfo and read by CheckInput, SavePageState and the result message.
        /// </summary>
        private ObservableCollection<TagEditDataSource> _ViewTagData = null;

        /// <summary>
        /// The full result set after filtering, before paging. SortList sorts and slices it, delete
        /// and copy add or remove entries, and UpdateAppbarButton hides most buttons while it is
        /// empty.
        /// </summary>
        private List<NotebookListData> _StoreData = new List<NotebookListData>();

        /// <summary>
        /// Busy flag raised by long operations. The search, tag edit, advantage and photobook
        /// handlers return at once while it is set. It is a plain bool written from both the UI
        /// thread and worker tasks.
        /// </summary>
        private bool _IsProcessing = false;

        /// <summary>
        /// True when the servicer list cache holds at least one servicer that
        /// DDCCode.IsSupportServicer accepts. It decides whether UpdateAppbarButton shows
        /// ServicerAppBarButton.
        /// </summary>
        private bool _IsViewServicerCommand = false;

        /// <summary>
        /// IDs of every sorted result, not only the current page. Rebuilt by SortList and passed to
        /// NoteDetailsPage.
        /// </summary>
        private List<string> _AllIdList = new List<string>();

        /// <summary>
        /// Number of sorted results across all pages. The next-page check and SortList's range
        /// clamping use it.
        /// </summary>
        private int _ViewDataCount = 0;

        /// <summary>
        /// Zero-based index in the sorted results of the first item on the current page. The paging
        /// handlers move it in steps of PAGINATION_NUM, and SortList may move it again to fit the
        /// data or a restored note.
        /// </summary>
        private int _StartItemCount = 0;

        /// <summary>
        /// Separator placed between the parts of the condition summary shown in NotifyMessage after
        /// a search.
        /// </summary>
        private string _SearchResultMsgSep = ResourceManager.GetMessage("KEY_SEARCH_RESULT_SEP");

        /// <summary>
        /// Separator placed between the from and to dates in that summary. It also leads the to
        /// date when no from date exists.
        /// </summary>
        private string _SearchResultMsgTimeSep = ResourceManager.GetMessage("KEY_SEARCH_RESULT_TIME_SEP");

        /// <summary>
        /// Set before SortList rebuilds the panel and cleared in noteListPanel_InitializeCompleted.
        /// </summary>
        private bool _IsViewReflesh = false;

        /// <summary>
        /// Starts as Tag, so a fresh page opens on the tag tab unless saved state says otherwise.
        /// </summary>
        private SearchKind _SearchKind = SearchKind.Tag;

        /// <summary>
        /// Receives the message when a search fails, and is replaced by an empty list when a search
        /// succeeds.
        /// </summary>
        private List<string> _SearchResultList = new List<string>();

        /// <summary>
        /// Condition of the last accepted search. ExecSearchAsync reads it on a worker task to
        /// choose notebook or tag search. SavePageState stores it so ResumePageState can rerun the
        /// search.
        /// </summary>
        private AbstractSearchCondition _SearchCondition = null;
        
        /// <summary>
        /// The page's own list of selected notes, kept next to the selection list in SessionEntity
        /// by NoteListPanel_SelectedChanged. Delete, download, copy, favorite and tag edit all
        /// iterate over it.
        /// </summary>
        private List<NotebookListData> _SelectNoteList = new List<NotebookListData>();

        /// <summary>
        /// Saved state handed in by navigation, null on a fresh visit.
        /// noteListPanel_DisplayCompleted sets it to null once the scroll position has been applied
        /// or cannot be applied.
        /// </summary>
        private Dictionary<string, object> _PageState = null;

        /// <summary>
        /// Replaced by a new instance on each SortList and null until the first one. GetScrollState
        /// and SizeChanged_NoteListPanel check for null.
        /// </summary>
        private NoteListPanel noteListPanel;

        /// <summary>
        /// Sets up texts and date combos, then either loads caches and tags (pageState null) or
        /// restores the saved form and reruns the saved search. After that the main window is
        /// initialized and a full garbage collection is requested.
        /// </summary>
        public SearchPage(List<object> pageParamList, Dictionary<string, object> pageState)
        {
            InitializeComponent();
            this._PageState = pageState;

            // Caps the title input at 255 characters before the watermark and input area are set
            // up.
            this.TitleName.MaxLength = 255;
            this.TitleName.WatermarkText = ResourceManager.GetMessage("WATERMARK_SEARCH_TITLE");
            this.TitleName.InitializeArea();

            // メッセージ
            SearchPageTitle.Text = ResourceManager.GetMessage("SearchPageTitle_Text");
            TagTab.Header = ResourceManager.GetMessage("TagButton_Content");
            TitleTab.Header = ResourceManager.GetMessage("TitleButton_Content");
            InputTitleLabel.Text = ResourceManager.GetMessage("InputTitleLabel_Text");
            InputDateLabel.Text = ResourceManager.GetMessage("InputDateLabel_Text");
            InputStartDateLabel.Text = ResourceManager.GetMessage("InputStartDateLabel_Text");
            InputEndDateLabel.Text = ResourceManager.GetMessage("InputEndDateLabel_Text");
            CreateDateButton.Content = ResourceManager.GetMessage("CreateDateButtonLabel_Text");
            UpdateDateButton.Content = ResourceManager.GetMessage("UpdateDateButtonLabel_Text");
            ClearTagConditionButton.Content = ResourceManager.GetMessage("LABEL_CLEAR_CONDITION_TAG");
            TagSearchButton.Content = ResourceManager.GetMessage("SearchButton_Content");
            ClearTitleConditionButton.Content = ResourceManager.GetMessage("LABEL_CLEAR_CONDITION_NOTE");
            TitleSearchButton.Content = ResourceManager.GetMessage("SearchButton_Content");
            DeleteNoteAppBarButton.Content = ResourceManager.GetMessage("DeleteNoteAppBarButton_Content");
            AllResetAppBarButton.Content = ResourceManager.GetMessage("AllResetAppBarButton_Content");
            ServicerAppBarButton.Content = ResourceManager.GetMessage("ServicerAppBarButton_Content");
            AllSelectAppBarButton.Content = ResourceManager.GetMessage("AllSelectAppBarButton_Content");
            BackButton.Content = ResourceManager.GetMessage("BackAppBarButton_Content");
            FavoriteAppBarButton.Content = ResourceManager.GetMessage("FavoriteAppBarButton_Content");
            TagEditAppBarButton.Content = ResourceManager.GetMessage("TagEditAppBarButton_Content");
            AdvantageAppBarButton.Content = ResourceManager.GetMessage("AdvantageAppBarButton_Content");

            // Builds the date combo items before ResumePageState can set SelectedIndex on them.
            // With a null condition this also checks CreateDateButton by default.
            SetDateComboBoxItems(null);

            // A null page state means a fresh visit. Otherwise every control is restored from the
            // dictionary, and the tag list is rebuilt with the saved tags checked.
            if (this._PageState == null)
            {
                //データ初期化
                DataInitialize();

                //AppBarのボタンを設定する
                UpdateAppbarButton();

            }
            else 
            {
                ResumePageState();
            }
            //MainWindowの初期化
            MainWindow.GetInstance().InitWindow(null);

            // Requests a full collection after the page and its data are built.
            Utility.Collect_FullGC();
        }

        void IDisposable.Dispose()
        {
        }

        #region イベント

        #region ノートリストパネル操作

        /// <summary>
        /// ノートリストパネル初期化したとき
        /// </summary>
        /// <param name="sender">ノートリストパネル</param>
        /// <param name="e">Eventシステム定義</param>
        private void noteListPanel_InitializeCompleted(NoteListPanel sender, EventArgs e)
        {
            // Runs synchronously on the UI thread, since this event can arrive while the panel's
            // Initialize is still running on the BackgroundWorker started in SortList. The panel
            // is added to stackSearchResult here and made visible only now, so a half-built list
            // is never shown.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                //ノート選択が変更されたら
                this.noteListPanel.SelectedChanged += new NoteListPanel.SelectedChangedEventHandler(NoteListPanel_SelectedChanged);
                //ノートの表示スタイル
                this.noteListPanel.DisplayMode = DDCCode.ListDisplayMode.List;
                //表示コンポーネントにノートリストを格納する。
                this.stackSearchResult.Children.Add(this.noteListPanel);
                this.stackSearchResult.HorizontalAlignment = HorizontalAlignment.Stretch;
                //初期化完了後に表示させる
                this.noteListPanel.Visibility = Visibility.Visible;

                // Either way, the notes listed in SessionEntity's selection are selected again in
                // the new panel without clearing it first. This keeps selections made on another
                // page, or before a resort, visible after the list is rebuilt.
                if (_IsViewReflesh)
                {
                    SetSelectedNotebookIdList(false);
                    _IsViewReflesh = false;
                }
                else
                {
                    SetSelectedNotebookIdList(false);
                }
            }));

            // Ends the progress indicator that paging, sorting, search or delete started before
            // calling SortList.
            StopProgress();

        }

        /// <summary>
        /// ノートリストパネルでダブルクリック時
        /// </summary>
        /// <param name="sender">ノートリストパネル</param>
        /// <param name="e">Eventシステム定義</param>
        private void noteListPanel_DoubleClick(NoteListPanel sender, NoteListPanel.DoubleClickEventArgs e)
        {
            // Saves the form, search condition and scroll position so that coming back from the
            // detail page restores this exact view.
            Dictionary<string, object> nextPageState = this.SavePageState();

            // NoteDetailsPage reads these parameters by position: process kind, the clicked
            // notebook ID, a null slot, then every result ID across all pages. The order must be
            // kept.
            List<object> nextPageParameter = new List<object>();
            nextPageParameter.Add(NoteDetailsPage.ProcClass.View);
            nextPageParameter.Add(e.DoubleClickedNote.NotebookId);
            nextPageParameter.Add(null);
            nextPageParameter.Add(this._AllIdList);

            MainWindow.GetInstance().NavigatePage(typeof(NoteDetailsPage), nextPageParameter, nextPageState);

        }


        /// <summary>
        /// ノートリストパネルでLoaded後に呼ばれる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void noteListPanel_DisplayCompleted(NoteListPanel sender, EventArgs e)
        {
            // Under the Unknown or last-view-date-descending sorting keys, saved page state is
            // dropped, so the scroll position is not restored.
            if ((SessionEntity.SortingKey == DDCCode.SortingKey.Unknown) ||
                (SessionEntity.SortingKey == DDCCode.SortingKey.LASTVIEWDATE_DESCENDING))
            {
                this._PageState = null;
            }
            
            // 前回のページ状態を優先した場合注意!
            if (SessionEntity.RestoreViewNotebookId != null)
            {
                // A note to return to takes precedence over the saved scroll values. Any exception
                // from ScrollIntoView is swallowed, so a note missing from this page has no
                // effect.
                try
                {
                    this.noteListPanel.ScrollIntoView(SessionEntity.RestoreViewNotebookId);
                }
                catch { }
            }
            else if (this._PageState != null)
            {
                // The saved scroll values are applied only once the list has items. While it is
                // empty the state is kept so a later DisplayCompleted can still use it. Without a
                // scroll key the state is simply dropped.
                if (this._PageState.ContainsKey(NAVIGATE_KEY_SCROLL_STATE))
                {
                    List<double>state = (List<double>)this._PageState[NAVIGATE_KEY_SCROLL_STATE];
                    if (0 < this.noteListPanel.ListViewList.Items.Count)
                    {
                        this.noteListPanel.SetScrollBarState(state);
                        this._PageState = null;
                    }

                }
                else
                {
                    this._PageState = null;
                }
            }
            // The note to return to is used once and cleared, whether or not it was found.
            SessionEntity.RestoreViewNotebookId = null;
        }

        /// <summary>
        /// Returns null when no panel exists yet. Otherwise it returns the panel's scroll values
        /// with _StartItemCount appended, so four panel values and a start of 200 give five entries
        /// with 200 at index 4, which SortList reads back.
        /// </summary>
        private List<double> GetScrollState()
        {
            if (this.noteListPanel == null)
            {
                return null;
            }
            List<double> state = this.noteListPanel.GetScrollBarState();
            if (state != null)
            {
                state.Add((double)this._StartItemCount);
            }

            return state;
        }
        private Dictionary<string, object> GetPageState()
        {
            Dictionary<string, object> state = new Dictionary<string, object>();

            List<double> scrollState = GetScrollState();
            state.Add(NAVIGATE_KEY_SCROLL_STATE, scrollState);

            return state;
        }

        // NoteListPanelをInitializeした後にやることはここで
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the BackgroundWorker thread. Initialize builds the panel's content off the
            // UI thread. The app-bar refresh is then queued on the dispatcher, and Wait blocks the
            // worker until it has run.
            this.noteListPanel.Initialize();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                UpdateAppbarButton();
            })).Wait();

        }

        /// <summary>
        /// 選択されている要素の変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="addItemList"></param>
        /// <param name="removeItemList"></param>
        private void NoteListPanel_SelectedChanged(NoteListPanel sender, NoteListPanel.SelectedChangedEventArgs e, 
            List<AbstractListData> addItemList, List<AbstractListData> removeItemList)
        {
            // Removals are applied before additions, so an item in both lists ends up selected.
            // Removal from _SelectNoteList matches by reference, while the add path checks
            // Contains to avoid duplicates.
            foreach (AbstractListData listData in removeItemList)
            {
                NotebookListData notebook = listData as NotebookListData;
                if (notebook != null)
                {
                    SessionEntity.RemoveSelectedNotebookListData(notebook);
                    this._SelectNoteList.RemoveAll(target => object.ReferenceEquals(target, notebook));
                }
            }
            foreach (AbstractListData listData in addItemList)
            {
                NotebookListData notebook = listData as NotebookListData;
                if (notebook != null)
                {
                    SessionEntity.AddSelectedNotebookListData(notebook);
                    if (!this._SelectNoteList.Contains(notebook))
                    {
                        this._SelectNoteList.Add(notebook);
                    }
                }
            }
            // Refreshes button visibility, since it depends on how many notes are selected (none,
            // one, or more).
            this.UpdateAppbarButton();
        }

        // 前へ
        public void noteListPanel_PreviousPageCommand(object sender, EventArgs e)
        {
            // Moves back one page only if the start would stay at zero or above. From 100 it goes
            // to 0; at 0 nothing happens.
            if (0 <= _StartItemCount - PAGINATION_NUM)
            {
                StartProgress(ResourceManager.GetMessage("WDVI0009"), false);
                _StartItemCount -= PAGINATION_NUM;
                // Marks the panel for rebuilding before SortList replaces it with a panel for the
                // new page.
                _IsViewReflesh = true;
                this.SortList();
            }
        }

        // 次へ
        public void noteListPanel_NextPageCommand(object sender, EventArgs e)
        {
            // Moves forward when start plus PAGINATION_NUM does not exceed the total. With 250
            // results, start 100 moves to 200, and start 200 stays put because 300 > 250. SortList
            // clamps any start that lands past the data.
            if (_StartItemCount + PAGINATION_NUM <= _ViewDataCount)
            {
                StartProgress(ResourceManager.GetMessage("WDVI0009"), false);
                _StartItemCount += PAGINATION_NUM;
                _IsViewReflesh = true;
                this.SortList();
            }
        }
        #endregion

        #endregion

        #region ロジック

        /// <summary>
        /// Called from the constructor on the UI thread. It restores the sort label, message, tab,
        /// title, date combos, date-kind buttons and checked tags, recomputes servicer visibility,
        /// rebuilds the saved condition and starts the search again.
        /// </summary>
        private void ResumePageState()
        {
            // The sort label comes from the session sorting key, not from the saved state, so a
            // sort changed on another page shows here as well.
            SortConditionData tempSortCond = new SortConditionData() { SortKind = SessionEntity.SortingKey };
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                SortAppBarButton.Content = tempSortCond.DisplayPageLabel;
            })).Wait();

            if (_PageState.ContainsKey(NAVIGATE_KEY_NOTIFY_MESSAGE))
            {
                NotifyMessage.Text = (string)_PageState[NAVIGATE_KEY_NOTIFY_MESSAGE];
            }
            // A missing key keeps the default Tag kind, which selects the tag tab below.
            if (_PageState.ContainsKey(NAVIGATE_KEY_SEARCH_KIND))
            {
                _SearchKind = (SearchKind)_PageState[NAVIGATE_KEY_SEARCH_KIND];
            }
            switch (_SearchKind)
            {
                case SearchKind.Tag:
                    TagTab.IsSelected = true;
                    break;
                case SearchKind.Title:
                    TitleTab.IsSelected = true;
                    break;
            }
            if (_PageState.ContainsKey(NAVIGATE_KEY_TITLE))
            {
                // InitializeArea is called after setting Text so the box shows the restored title
                // rather than its watermark.
                TitleName.Text = (string)_PageState[NAVIGATE_KEY_TITLE];
                TitleName.InitializeArea();
            }
            // These indices are assigned as saved. They point at the items built by
            // SetDateComboBoxItems in the constructor, so that call must run first.
            if (_PageState.ContainsKey(NAVIGATE_KEY_START_DATE_YEAR)) StartYear.SelectedIndex = (int)_PageState[NAVIGATE_KEY_START_DATE_YEAR];
            if (_PageState.ContainsKey(NAVIGATE_KEY_START_DATE_MONTH)) StartMonth.SelectedIndex = (int)_PageState[NAVIGATE_KEY_START_DATE_MONTH];
            if (_PageState.ContainsKey(NAVIGATE_KEY_START_DATE_DAY)) StartDay.SelectedIndex = (int)_PageState[NAVIGATE_KEY_START_DATE_DAY];
            if (_PageState.ContainsKey(NAVIGATE_KEY_END_DATE_YEAR)) EndYear.SelectedIndex = (int)_PageState[NAVIGATE_KEY_END_DATE_YEAR];
            if (_PageState.ContainsKey(NAVIGATE_KEY_END_DATE_MONTH)) EndMonth.SelectedIndex = (int)_PageState[NAVIGATE_KEY_END_DATE_MONTH];
            if (_PageState.ContainsKey(NAVIGATE_KEY_END_DATE_DAY)) EndDay.SelectedIndex = (int)_PageState[NAVIGATE_KEY_END_DATE_DAY];

            if (_PageState.ContainsKey(NAVIGATE_KEY_SELECT_CREATE))
            {
                // The two date-kind buttons are set as opposites, so exactly one of them is
                // checked after a restore.
                bool isSelectCreate = (bool)_PageState[NAVIGATE_KEY_SELECT_CREATE];
                CreateDateButton.IsChecked = isSelectCreate;
                UpdateDateButton.IsChecked = !isSelectCreate;
            }

            // Saved tag IDs go into a throwaway condition used only to mark rows as checked.
            // InitTagInfo lists only tags still in the cache, so saved IDs that are no longer
            // there simply do not appear.
            SearchTagCondition tagCond = new SearchTagCondition();
            if (_PageState.ContainsKey(NAVIGATE_KEY_TAGS))
            {
                string sTags = (string)_PageState[NAVIGATE_KEY_TAGS];
                string[] tagArray = new string[] { };
                // A null string leaves the array empty, so no tag is checked.
                if (sTags != null) tagArray = sTags.Split(PAGE_PARAM_SEP);
                foreach (string tagId in tagArray)
                {
                    tagCond.AddTagList(tagId);
                }
            }
            this.InitTagInfo(tagCond);

            this.UpdateAppbarButton();
            // Same servicer check as in DataInitialize: the button is shown when the cached
            // servicer list holds any supported servicer.
            if (LocalCacheManager.ServicerListCache == null)
            {
                _IsViewServicerCommand = false;
            }
            else
            {
                _IsViewServicerCommand = false;
                foreach (ServicerListData servicer in LocalCacheManager.ServicerListCache.Servicers)
                {
                    if (DDCCode.IsSupportServicer(servicer.ServicerId))
                    {
                        _IsViewServicerCommand = true;
                        break;
                    }
                }
                
            }


            // Rebuilds the condition from the parameter string that SavePageState took from
            // GetParameter. When the notebook key is present, the tag key is ignored.
            AbstractSearchCondition temp = null;
            if (_PageState.ContainsKey(NAVIGATE_KEY_SEARCH_CONDITION_NOTEBOOK))
            {
                temp = new SearchNotebookCondition();
                temp.SetParameter((String)_PageState[NAVIGATE_KEY_SEARCH_CONDITION_NOTEBOOK]);
            }
            else if (_PageState.ContainsKey(NAVIGATE_KEY_SEARCH_CONDITION_TAG))
            {
                temp = new SearchTagCondition();
                temp.SetParameter((String)_PageState[NAVIGATE_KEY_SEARCH_CONDITION_TAG]);
            }

            this._SearchCondition = temp;

            // Passes false as isOnlineSearch, so a restored notebook search runs with that flag
            // false whatever the login state. A restored tag search still requires the machine to
            // be online inside ExecSearchAsync.
            ExecSearchAsync(false);
        }

        /// <summary>
        /// Collects everything ResumePageState restores. The message and all date fields are always
        /// written. The title, condition and tags are written only when present, and the scroll
        /// entry may hold null when no panel exists.
        /// </summary>
        private Dictionary<string, object> SavePageState()
        {
            Dictionary<string, object> state = new Dictionary<string, object>();

            state.Add(NAVIGATE_KEY_NOTIFY_MESSAGE, NotifyMessage.Text);
            // The title is saved only when the box is not in its no-input state.
            if (!TitleName.IsNoneInput)
            {
                state.Add(NAVIGATE_KEY_TITLE, TitleName.Text);
            }
            state.Add(NAVIGATE_KEY_START_DATE_YEAR, StartYear.SelectedIndex);
            state.Add(NAVIGATE_KEY_START_DATE_MONTH, StartMonth.SelectedIndex);
            state.Add(NAVIGATE_KEY_START_DATE_DAY, StartDay.SelectedIndex);
            state.Add(NAVIGATE_KEY_END_DATE_YEAR, EndYear.SelectedIndex);
            state.Add(NAVIGATE_KEY_END_DATE_MONTH, EndMonth.SelectedIndex);
            state.Add(NAVIGATE_KEY_END_DATE_DAY, EndDay.SelectedIndex);
            state.Add(NAVIGATE_KEY_SELECT_CREATE, CreateDateButton.IsChecked.Value);

            // Saves the kind from the tab that is currently selected, not from _SearchKind.
            if (TagTab.IsSelected)
            {
                state.Add(NAVIGATE_KEY_SEARCH_KIND, SearchKind.Tag);
            }
            else
            {
                state.Add(NAVIGATE_KEY_SEARCH_KIND, SearchKind.Title);
            }

            // Stores the condition of the last executed search, not the form's current contents.
            // Returning to the page therefore repeats the search that produced the visible
            // results.
            if (this._SearchCondition != null)
            {
                if (this._SearchCondition is SearchNotebookCondition)
                {
                    state.Add(NAVIGATE_KEY_SEARCH_CONDITION_NOTEBOOK, this._SearchCondition.GetParameter());
                }
                else if (this._SearchCondition is SearchTagCondition)
                {
                    state.Add(NAVIGATE_KEY_SEARCH_CONDITION_TAG, this._SearchCondition.GetParameter());
                }
            }

            // The checked tag IDs are joined with PAGE_PARAM_SEP. The key is omitted when none are
            // checked.
            IEnumerable<string> selectedTagList = from item in this._ViewTagData where (item.IsUsed != null && item.IsUsed.Value == true) select (item.TagId);

            StringBuilder tagIds = new StringBuilder();
            foreach (string tagId in selectedTagList)
            {
                if (0 < tagIds.Length) tagIds.Append(PAGE_PARAM_SEP);
                tagIds.Append(tagId);
            }
            if (0 < tagIds.Length) state.Add(NAVIGATE_KEY_TAGS, tagIds.ToString());

            List<double> scrollState = GetScrollState();
            state.Add(NAVIGATE_KEY_SCROLL_STATE, scrollState);

            return state;
        }
        
        /// <summary>
        /// データ初期化処理
        /// </summary>
        private void DataInitialize()
        {
            // Fresh-visit setup. It loads the caches if the session has not done so yet, sets the
            // sort label, fills the tag list with nothing checked and decides servicer visibility.
            // _IsProcessing is held for the whole run.
            this._IsProcessing = true;
            string errorMsg = null;

            // The cache is loaded only once per session. On a failure the message is shown and the
            // method returns before tags and sort label are set up.
            if (!SessionEntity.IsInitCache)
            {
                StartProgress(ResourceManager.GetMessage("WDVI0007"), true);

                try
                {
                    LocalCacheManager.InitCacheAsync();
                }
                catch (DDCServerException ex)
                {
                    // Server errors are reported with their detail code, other exceptions with
                    // their message text.
                    errorMsg = ResourceManager.GetMessage("WDVE0108", ex.ErrorDetailCode);
                }
                catch (Exception ex)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0107", ex.Message);
                }
                if (errorMsg != null)
                {
                    MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    StopProgress(true);
                    this._IsProcessing = false;
                    return;
                }
                
            }

            // Shows the label for the current session sorting key on the sort button. The
            // dispatcher call is waited on so the label is set before continuing.
            SortConditionData tempSortCond = new SortConditionData() { SortKind = SessionEntity.SortingKey };
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                SortAppBarButton.Content = tempSortCond.DisplayPageLabel;
            })).Wait();

            // An empty tag condition leaves every tag unchecked.
            SearchTagCondition tagCond = new SearchTagCondition();
            this.InitTagInfo(tagCond);

            // キャッシュクリア等で放置している場合を考慮
            if (LocalCacheManager.ServicerListCache == null)
            {
                _IsViewServicerCommand = false;
            }
            else
            {
                _IsViewServicerCommand = false;
                foreach (ServicerListData servicer in LocalCacheManager.ServicerListCache.Servicers)
                {
                    if (DDCCode.IsSupportServicer(servicer.ServicerId))
                    {
                        _IsViewServicerCommand = true;
                        break;
                    }
                }
                
            }

            // Ends the progress indicator and releases the busy flag on the normal path. The error
            // path above does the same before returning.
            StopProgress();
            this._IsProcessing = false;
        }

        /// <summary>
        /// タグ情報を初期化します。
        /// </summary>
        /// <param name="tagCondition">選択状態にするタグの条件</param>
        private void InitTagInfo(SearchTagCondition tagCondition)
        {
            // Builds a new row collection on each call. System tags come first, in the order
            // SessionEntity lists them. User tags follow, sorted by text, without tags waiting for
            // or under deletion. Rows are checked when the given condition lists their ID.
            this._ViewTagData = new ObservableCollection<TagEditDataSource>();

            // システムタグの表示
            foreach (String sysTagId in SessionEntity.GetSystemTagIdList())
            {
                // System tag IDs with no entry in the tag cache are skipped.
                TagListData sysTag = LocalCacheManager.GetTagListData(sysTagId);
                if (sysTag != null)
                {
                    this.AddViewData(sysTag, tagCondition);
                }
            }


            // ユーザータグの表示
            IEnumerable<TagListData> userTagList = from item in LocalCacheManager.GetTagList().GetInternalTagData().Values where (!item.DDC_tlist_IsSystemTag && item.DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete && item.DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete) select item;

            // Orders user tags by display text with the default string comparer.
            foreach (TagListData tag in userTagList.OrderBy(item => item.DDC_tlist_tagText))
            {
                this.AddViewData(tag, tagCondition);
            }

            // Rebinding the list to the new collection drops all check states from the previous
            // one.
            this.TagSelectList.ItemsSource = this._ViewTagData;
            
        }

        // リストビュー用データの追加
        private void AddViewData(TagListData data, SearchTagCondition condition)
        {
            // A row is checked only when a condition is given and it contains the tag's ID. IsNew
            // is false for every tag loaded from the cache, which marks these rows as existing
            // tags for the tag-editing code.
            bool isUsed = (condition != null && condition.TagIdList.Contains(data.DDC_tlist_tagId));
            TagEditDataSource viewData = new TagEditDataSource() { TagId = data.DDC_tlist_tagId, TagName = data.DDC_tlist_tagText, IsUsed = isUsed, IsNew = false };
            this._ViewTagData.Add(viewData);
        }

        #region Progress

        /// <summary>
        /// Wraps the main window's progress display and swallows any exception. Worker tasks as
        /// well as UI handlers call this.
        /// </summary>
        private void StartProgress(string message, bool isHiddenAppbar = true)
        {
            try
            {
                MainWindow.GetInstance().StartProgress(message, isHiddenAppbar);
            }
            catch { }
        }

        /// <summary>
        /// Wraps the main window's stop call and swallows any exception, like StartProgress.
        /// </summary>
        private void StopProgress(bool isError = false)
        {
            try
            {
                MainWindow.GetInstance().StopProgress(false);
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Returns null and sets condition when the input is usable. Otherwise it returns the
        /// message to show, and condition may be null or partly filled. The tag tab and the title
        /// tab are validated separately.
        /// </summary>
        private string CheckInput(out AbstractSearchCondition condition)
        {
            condition = null;

            if (this.TagTab.IsSelected)
            {
                IEnumerable<string> list = from item in this._ViewTagData where (item.IsUsed != null && item.IsUsed.Value == true) select (item.TagId);
                int count = list.Count();

                // Zero checked tags and more than ten checked tags each return their own message.
                // Ten is accepted.
                if (count == 0)
                {
                    return ResourceManager.GetMessage("WDVW0009");
                }
                else if (10 < count)  //[Define NUMBER_10 "10"]
                {
                    return ResourceManager.GetMessage("WDVW0016", 10.ToString());
                }

                // Checked tags are combined with OR, so a note matches when it carries any one of
                // them.
                condition = new SearchTagCondition();
                ((SearchTagCondition)condition).ConditionBranch = DDCCode.TagSearchCondBranchType.OrCondition;
                foreach (string tagId in list)
                {
                    ((SearchTagCondition)condition).AddTagList(tagId);
                }

            }
            else
            {
                // isNull is set to true once a title or any date part is present. If it stays
                // false, the message at the end is returned because nothing was entered.
                bool isNull = false;
                condition = new SearchNotebookCondition();

                if (!TitleName.IsNoneInput && !String.IsNullOrEmpty(TitleName.Text))
                {
                    string titleValue = TitleName.Text;
                    char[] trimChars = { ' ', '\t' };
                    // Only trailing spaces and tabs are removed. A title made only of those counts
                    // as no title, while leading blanks stay in the search text.
                    titleValue = titleValue.TrimEnd(trimChars);
                    if (0 < titleValue.Length)
                    {
                        ((SearchNotebookCondition)condition).NotebookTitle = titleValue;
                        isNull = true;
                    }
                }

                string startYear = GetSelectedComboBoxItem(StartYear);
                string startMonth = GetSelectedComboBoxItem(StartMonth);
                string startDay = GetSelectedComboBoxItem(StartDay);
                string endYear = GetSelectedComboBoxItem(EndYear);
                string endMonth = GetSelectedComboBoxItem(EndMonth);
                string endDay = GetSelectedComboBoxItem(EndDay);

                string startDate = null;
                string endDate = null;

                // If any start part is chosen, the missing parts default to the current year,
                // January and day 1. The day is clamped to the month's length, so year 2023, month
                // 2, day 31 becomes 2023/02/28.
                if (startYear != null || startMonth != null || startDay != null)
                {
                    if (startYear == null)
                    {
                        startYear = DateTime.Today.Year.ToString();
                    }
                    if (startMonth == null)
                    {
                        startMonth = "1";
                    }
                    if (startDay == null)
                    {
                        startDay = "1";
                    }
                    int startMonthDay = DateTime.DaysInMonth(int.Parse(startYear), int.Parse(startMonth));
                    if (startMonthDay < int.Parse(startDay))
                    {
                        startDay = startMonthDay.ToString();
                    }
                    // The filled or clamped values are written back to the combos so the screen
                    // shows the date that is actually searched.
                    SetComboBoxIndex(StartYear, startYear);
                    SetComboBoxIndex(StartMonth, startMonth);
                    SetComboBoxIndex(StartDay, startDay);

                    // Builds a yyyy/MM/dd string, e.g. "2023/02/28". The radio button decides
                    // whether it goes into the created-date or the updated-date bound.
                    startDate = string.Format("{0}/{1:D2}/{2:D2}", startYear, int.Parse(startMonth), int.Parse(startDay));
                    if (CreateDateButton.IsChecked.Value)
                    {
                        ((SearchNotebookCondition)condition).CreateDateFrom = startDate;
                    }
                    else
                    {
                        ((SearchNotebookCondition)condition).UpdateDateFrom = startDate;
                    }
                    isNull = true;
                }

                // If any end part is chosen, the missing year defaults to this year, the month to
                // 12 and the day to the month's last day. Picking only 2024 as end year therefore
                // gives 2024/12/31, and a day past the month's end is clamped the same way.
                if (endYear != null || endMonth != null || endDay != null)
                {
                    if (endYear == null)
                    {
                        endYear = DateTime.Today.Year.ToString();
                    }
                    if (endMonth == null)
                    {
                        endMonth = "12";
                    }
                    int endMonthDay = DateTime.DaysInMonth(int.Parse(endYear), int.Parse(endMonth));
                    if (endDay == null)
                    {
                        endDay = endMonthDay.ToString();
                    }
                    if (endMonthDay < int.Parse(endDay))
                    {
                        endDay = endMonthDay.ToString();
                    }
                    SetComboBoxIndex(EndYear, endYear);
                    SetComboBoxIndex(EndMonth, endMonth);
                    SetComboBoxIndex(EndDay, endDay);

                    // Formatted like the start date and placed into the created-date or
                    // updated-date upper bound by the same radio button.
                    endDate = string.Format("{0}/{1:D2}/{2:D2}", endYear, int.Parse(endMonth), int.Parse(endDay));
                    if (CreateDateButton.IsChecked.Value)
                    {
                        ((SearchNotebookCondition)condition).CreateDateTo = endDate;
                    }
                    else
                    {
                        ((SearchNotebookCondition)condition).UpdateDateTo = endDate;
                    }
                    isNull = true;
                }

                if (startDate != null || endDate != null)
                {
                    // An open start becomes DateTime.MinValue and an open end DateTime.MaxValue,
                    // so a one-sided range always passes the order check.
                    DateTime startDateTime = DateTime.MinValue;
                    if (startDate != null)
                    {
                        try
                        {
                            // Parsing failures of the start and the end date return different
                            // messages.
                            startDateTime = DateTime.Parse(startDate);
                        }
                        catch (FormatException)
                        {
                            return ResourceManager.GetMessage("WDVW0018");
                        }
                    }
                    DateTime endDateTime = DateTime.MaxValue;
                    if (endDate != null)
                    {
                        try
                        {
                            endDateTime = DateTime.Parse(endDate);
                        }
                        catch (FormatException)
                        {
                            return ResourceManager.GetMessage("WDVW0019");
                        }
                    }

                    // A start after the end is rejected. Equal dates are allowed, so a single-day
                    // range works.
                    int ret = DateTime.Compare(startDateTime, endDateTime);
                    if (0 < ret)
                    {
                        return ResourceManager.GetMessage("WDVW0017");
                    }
                }

                // Reached with nothing entered: no usable title and no date part on either side.
                if (!isNull)
                {
                    return ResourceManager.GetMessage("WDVW0020");
                }

            }
            return null;
        }

        /// <summary>
        /// The Delete key clears a date combo by selecting its blank item, the one whose Tag is
        /// null.
        /// </summary>
        private void KeyDown_DateComboBox(object sender, System.Windows.Input.KeyEventArgs args)
        {
            if (args.Key == System.Windows.Input.Key.Delete)
            {
                if (sender is ComboBox)
                {
                    ComboBox target = (ComboBox)sender;
                    SetComboBoxIndex(target, null);
                }
            }
        }

        /// <summary>
        /// ComboBoxのSelectionChangedイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectionChanged_DateComboBox(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the horizontal and vertical layouts in step. "StartYear" maps to
            // "StartYearVertical" and back. Assigning the same index again does not raise
            // SelectionChanged, so the mirroring stops after one hop.
            ComboBox sourceComboBox = sender as ComboBox;
            if (sourceComboBox == null)
            {
                return;
            }

            String verticalSuffix = "Vertical";
            String sourceName = sourceComboBox.Name;
            // 横版画面の名前から縦版の名前を取得
            String destName = (0 <= sourceName.IndexOf(verticalSuffix)) ? 
                                sourceName.Substring(0, sourceName.IndexOf(verticalSuffix)) : 
                                sourceName + verticalSuffix;

            // Returns quietly when no control of the derived name exists, or when it is not a
            // ComboBox.
            object destObj = this.FindName(destName);
            if (destObj == null)
            {
                return;
            }
            ComboBox destComboBox = destObj as ComboBox;
            if (destComboBox == null)
            {
                return;
            }
            destComboBox.SelectedIndex = sourceComboBox.SelectedIndex;
        }
        
        /// <summary>
        /// 縦版と横版の更新日と作成日の選択状態を合わせる処理
        /// </summary>
        /// <param name="sender">イベントが発行された要素</param>
        /// <param name="e">イベント情報</param>
        private void Click_DateRadioButton(object sender, System.Windows.RoutedEventArgs e)
        {
            // Keeps the created/updated choice the same in both layouts. Clicking
            // "UpdateDateButtonVertical" unchecks "CreateDateButtonVertical" and checks
            // "UpdateDateButton". Clicking a horizontal button unchecks the other horizontal
            // button and checks its own vertical twin.
            RadioButton sourceRadioButton = sender as RadioButton;
            if (sourceRadioButton == null)
            {
                return;
            }
            if (sourceRadioButton.IsChecked.HasValue == false)
            {
                return;
            }
            String verticalSuffix = "Vertical";
            String sourceName = sourceRadioButton.Name;
            //ボタン名
            String createName = "CreateDateButton";
            String updateName = "UpdateDateButton";
            String unclickedBtnName = String.Empty;
            String clickedBtnName = String.Empty;
            //作成日更新日ボタンどちらか
            if (0 <= sourceName.IndexOf(verticalSuffix))
            {
                //選択されない縦版のボタン名
                unclickedBtnName = ((0 <= sourceName.IndexOf(createName)) ? updateName : createName) + verticalSuffix;
                //選択された横版のボタン名
                clickedBtnName = sourceName.Substring(0, sourceName.IndexOf(verticalSuffix));
            }
            else
            {
                //選択されない横版のボタン名
                unclickedBtnName = (0 <= sourceName.IndexOf(createName)) ? updateName : createName;
                clickedBtnName = sourceName + verticalSuffix;
                
            }

            // The clicked button is forced to checked, so clicking an already checked button
            // leaves the choice unchanged.
            sourceRadioButton.IsChecked = true;

            //選択されないボタン処理
            Object unclickedBtnObj = this.FindName(unclickedBtnName);
            if (unclickedBtnObj != null)
            {
                RadioButton unclickedBtn = unclickedBtnObj as RadioButton;
                if (unclickedBtn != null)
                {
                    unclickedBtn.IsChecked = false;
                }
            }
            //選択されたボタン処理
            Object clickedBtnObj = this.FindName(clickedBtnName);
            if (clickedBtnObj != null)
            {
                RadioButton clickedBtn = clickedBtnObj as RadioButton;
                if (clickedBtn != null)
                {
                    clickedBtn.IsChecked = true;
                }
            }

        }

        /// <summary>
        /// Selects the first item whose Tag text equals value. A null or empty value selects the
        /// blank item, which has a null Tag. If nothing matches, the current selection stays. Tags
        /// are unpadded integers, so month 2 matches "2".
        /// </summary>
        private void SetComboBoxIndex(ComboBox combo, string value)
        {
            foreach (ComboBoxItem item in combo.Items)
            {
                if (item.Tag == null)
                {
                    if ((value == null) || (value.Length == 0))
                    {
                        combo.SelectedItem = item;
                        break;
                    }
                }
                else
                {
                    string tag = item.Tag.ToString();
                    if (value == tag)
                    {
                        combo.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Tag text of the selected item, such as "2024". It returns null for no
        /// selection, a non-ComboBoxItem, or the blank item, and CheckInput treats each of these as
        /// "not chosen".
        /// </summary>
        private string GetSelectedComboBoxItem(ComboBox combo)
        {
            if (combo == null)
            {
                return null;
            }

            if (combo.SelectedItem == null)
            {
                return null;
            }

            ComboBoxItem item = combo.SelectedItem as ComboBoxItem;
            if (item == null)
            {
                return null;
            }

            if (item.Tag == null)
            {
                return null;
            }

            return item.Tag.ToString();
        }

        /// <summary>
        /// Each date combo starts with a blank item at index 0, which means "not chosen". Years run
        /// from 2000 to the current year, months from 1 to 12, and days always from 1 to 31;
        /// impossible days are clamped later by CheckInput. This must run only once, since it adds
        /// items without clearing.
        /// </summary>
        private void SetDateComboBoxItems(SearchNotebookCondition condition)
        {
            this.StartYear.Items.Add(new ComboBoxItem() { Content = "", Tag = null });
            for (int year = 2000; year <= DateTime.Today.Year; year++)
            {
                this.StartYear.Items.Add(new ComboBoxItem() { Content = ResourceManager.GetMessage("SearchYearFormat", year.ToString()), Tag = year });
            }
            this.StartMonth.Items.Add(new ComboBoxItem() { Content = "", Tag = null });
            for (int month = 1; month <= 12; month++)
            {
                this.StartMonth.Items.Add(new ComboBoxItem() { Content = ResourceManager.GetMessage("SearchMonthFormat", month.ToString()), Tag = month });
            }
            this.StartDay.Items.Add(new ComboBoxItem() { Content = "", Tag = null });
            for (int day = 1; day <= 31; day++)
            {
                this.StartDay.Items.Add(new ComboBoxItem() { Content = ResourceManager.GetMessage("SearchDayFormat", day.ToString()), Tag = day });
            }
            this.EndYear.Items.Add(new ComboBoxItem() { Content = "", Tag = null });
            for (int year = 2000; year <= DateTime.Today.Year; year++)
            {
                this.EndYear.Items.Add(new ComboBoxItem() { Content = ResourceManager.GetMessage("SearchYearFormat", year.ToString()), Tag = year });
            }
            this.EndMonth.Items.Add(new ComboBoxItem() { Content = "", Tag = null });
            for (int month = 1; month <= 12; month++)
            {
                this.EndMonth.Items.Add(new ComboBoxItem() { Content = ResourceManager.GetMessage("SearchMonthFormat", month.ToString()), Tag = month });
            }
            this.EndDay.Items.Add(new ComboBoxItem() { Content = "", Tag = null });
            for (int day = 1; day <= 31; day++)
            {
                this.EndDay.Items.Add(new ComboBoxItem() { Content = ResourceManager.GetMessage("SearchDayFormat", day.ToString()), Tag = day });
            }

            // With no condition, or one without any date bound, created date is preselected.
            // Otherwise the bounds that are present decide which kind is checked and which dates
            // are filled in.
            if (condition == null)
            {
                this.CreateDateButton.IsChecked = true;
            }
            else
            {
                if ((condition.CreateDateFrom != null) || (condition.CreateDateTo != null))
                {
                    this.CreateDateButton.IsChecked = true;
                    this.SetDateComboBoxIndex(this.StartYear, this.StartMonth, this.StartDay, condition.CreateDateFrom);
                    this.SetDateComboBoxIndex(this.EndYear, this.EndMonth, this.EndDay, condition.CreateDateTo);
                }
                else if ((condition.UpdateDateFrom != null) || (condition.UpdateDateTo != null))
                {
                    this.UpdateDateButton.IsChecked = true;
                    this.SetDateComboBoxIndex(this.StartYear, this.StartMonth, this.StartDay, condition.UpdateDateFrom);
                    this.SetDateComboBoxIndex(this.EndYear, this.EndMonth, this.EndDay, condition.UpdateDateTo);
                }
                else
                {
                    this.CreateDateButton.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Resets all three combos to blank, then fills them from a "year/month/day" string. Null
        /// input, or a string that does not split into exactly three parts, leaves them blank. Each
        /// part is matched separately and falls back to blank if the match throws.
        /// </summary>
        private void SetDateComboBoxIndex(ComboBox year, ComboBox month, ComboBox day, string dateValue)
        {
            // 初期化
            year.SelectedIndex = 0;
            month.SelectedIndex = 0;
            day.SelectedIndex = 0;

            // パースして再設定
            if (dateValue == null) return;

            string[] values = dateValue.Split('/');
            if (values.Length != 3) return;

            // A blank or whitespace-only part leaves that combo on its blank item.
            if (0 < values[0].Trim().Length)
            {
                try
                {
                    SetComboBoxIndex(year, values[0]);
                }
                catch
                {
                    year.SelectedIndex = 0;
                }
            }
            else
            {
                year.SelectedIndex = 0;
            }

            if (0 < values[1].Trim().Length)
            {
                try
                {
                    SetComboBoxIndex(month, values[1]);
                }
                catch
                {
                    month.SelectedIndex = 0;
                }
            }
            else
            {
                month.SelectedIndex = 0;
            }

            if (0 < values[2].Trim().Length)
            {
                try
                {
                    SetComboBoxIndex(day, values[2]);
                }
                catch
                {
                    day.SelectedIndex = 0;
                }
            }
            else
            {
                day.SelectedIndex = 0;
            }
        }
        #endregion

        #region イベント処理

        #region 検索画面
        /// <summary>
        /// Searchボタンのクリックイベント
        /// </summary>
        private void Click_SearchButton(object sender, RoutedEventArgs args)
        {
            // A second click while any operation is running is ignored. The search buttons are
            // disabled at once and turned back on by the finally block below, one second later, on
            // every exit path.
            if (_IsProcessing)
            {
                return;
            }
            _IsProcessing = true;
            TitleSearchButton.IsEnabled = false;
            TagSearchButton.IsEnabled = false;
            string errorMsg = null;
            try
            {
                AbstractSearchCondition condition;
                // Validation decides both the error text and the concrete condition type used
                // below.
                errorMsg = this.CheckInput(out condition);

                // The message goes to the error label of the active tab. The other tab's label is
                // left as it was.
                if (errorMsg != null)
                {
                    if (TagTab.IsSelected)
                    {
                        TagConditionErrorMessage.Text = errorMsg;
                    }
                    else
                    {
                        TitleConditionErrorMessage.Text = errorMsg;
                    }
                    _IsProcessing = false;
                    return;
                }
                else
                {
                    if (TagTab.IsSelected)
                    {
                        TagConditionErrorMessage.Text = "";
                    }
                    else
                    {
                        TitleConditionErrorMessage.Text = "";
                    }
                }

                // A notebook condition without drawer or binder IDs takes them from the local
                // cache. This lets the search run for a user who is not logged in.
                if (condition is SearchNotebookCondition)
                {
                    SearchNotebookCondition temp = (SearchNotebookCondition)condition;
                    //非ログイン中に検索対象がない場合のために
                    if ((temp.DrawerId == null) || (temp.DrawerId.Length == 0))
                    {
                        temp.DrawerId = LocalCacheManager.DrawerId.ToString();
                    }
                    if ((temp.BinderId == null) || (temp.BinderId.Length == 0))
                    {
                        temp.BinderId = LocalCacheManager.BinderId.ToString();
                    }
                }

                StartProgress(ResourceManager.GetMessage("WDVI0013"), true);
                bool loginFlg = false;

                try
                {
                    // Checks login first. Normal marks online, AuthError marks not logged in, and
                    // Offline ends a tag search with a message while a notebook search goes on as
                    // offline. Other results leave loginFlg false.
                    DDCCode.DataControlResultType result = CertificationControl.LoginCheckAsync();

                    switch (result)
                    {
                        // 成功
                        case DDCCode.DataControlResultType.Normal:
                            loginFlg = true;
                            break;
                        // 認証エラー
                        // ログインできなかったので未ログイン
                        case DDCCode.DataControlResultType.AuthError:
                            loginFlg = false;
                            break;
                        //ネットワーク断
                        case DDCCode.DataControlResultType.Offline:
                            if (condition is SearchTagCondition)
                            {
                                StopProgress(true);
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                {
                                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0089"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                                })).Wait();
                                _IsProcessing = false;
                                return;
                            }
                            else //notebook検索はログインしなくていい
                            {
                                loginFlg = false;
                            }
                            break;
                    }

                }
                catch
                {
                    // Any exception from the login check is treated as not logged in rather than
                    // aborting the search.
                    loginFlg = false;
                }
                
                //タグ検索でログインできなかった場合、ログインを試す
                if ((!loginFlg) && (condition is SearchTagCondition))
                {

                    // Tag search needs a login, so a modal login dialog is shown. Closing it with
                    // result None ends the search with a message. Any other result counts as
                    // logged in.
                    LoginDialog dialog = new LoginDialog(false);
                    dialog.ShowDialog();
                    LoginControl.LoginResultType retresult = dialog.LoginResult;
                    #region
                    if (retresult == LoginControl.LoginResultType.None)
                    {
                        NotifyMessage.Text = "";
                        StopProgress(true);
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0088"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        })).Wait();
                        _IsProcessing = false;
                        return;
                    }
                    #endregion
                    loginFlg = true;
                }

                // The condition is stored before ExecSearchAsync starts, because the worker task
                // reads it from the field.
                _SearchCondition = condition;

                // loginFlg becomes isOnlineSearch. For a tag search it is always true here,
                // because the failure paths above returned.
                ExecSearchAsync(loginFlg);
            }
            finally
            {
                // The finally block runs even after the early returns above. A worker waits one
                // second, then the buttons are enabled again on the UI thread, which spaces out
                // repeated searches.
                Task.Factory.StartNew(() => {
                    App.InitThread();

                    // [MCLB-1557]このボタンをクリック直後にタブを移動すると予期せぬエラーメッセージが表示される不具合
                    // 連続的な通信を防ぎたいので仮対策
                    System.Threading.Thread.Sleep(1000);
                })
                .ContinueWith((t) => {
                    App.InitThread();

                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => { TitleSearchButton.IsEnabled = true; TagSearchButton.IsEnabled = true; })).Wait();
                });
            }
        }

        /// <summary>
        /// 非同期での検索実行メソッド
        /// </summary>
        private void ExecSearchAsync(bool isOnlineSearch)
        {
            // Runs the search stored in _SearchCondition on a worker task, then shows the results
            // from a continuation. taskResult, searchResult and errorMsg are locals captured by
            // both delegates, and the continuation does nothing unless the worker reached the end
            // successfully.
            Utility.Collect_FullGC();

            StartProgress(ResourceManager.GetMessage("WDVI0011"), true);
            bool taskResult = false;
            SearchResultEntity searchResult = null;
            string errorMsg = null;

            // 非同期で検索するとUIがブロッキングされないため、表示リストは非同期。
            Task.Factory.StartNew(() =>
            {
                App.InitThread();

                int resultCnt = 0;

                try
                {
                    // The search method is chosen by the condition's runtime type. A tag search
                    // also checks connectivity first and always calls SearchTagAsync with false.
                    if (_SearchCondition is SearchNotebookCondition)
                    {
                        searchResult = SearchControl.SearchNotebookAsync((SearchNotebookCondition)_SearchCondition, isOnlineSearch);
                    }
                    else if (_SearchCondition is SearchTagCondition)
                    {
                        if (Utility.IsOnline() == false)
                        {
                            errorMsg = ResourceManager.GetMessage("WDVE0089");
                        }
                        else
                        {
                            searchResult = SearchControl.SearchTagAsync((SearchTagCondition)_SearchCondition, false);
                        }
                    }
                    else
                    {
                        // A null or unknown condition shows its message, stops progress and
                        // returns with taskResult still false.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0081"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        })).Wait();
                        StopProgress(true);
                        _IsProcessing = false;
                        return;
                    }
                }
                catch (DDCServerException ex)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0083", ex.ReturnMessage, ex.ErrorDetailCode);
                }
                catch (DDCControlException ex)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0143", ex.Message);
                }
                catch (Exception ex)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0082", ex.Message);
                }

                // An exception from either search shows its message, stops progress and leaves
                // taskResult false, so the previous results stay on screen.
                if (errorMsg != null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    })).Wait();
                    this.StopProgress(true);
                    this._SearchResultList.Add(errorMsg);
                    _IsProcessing = false;
                    return;
                }

                // 総数は、返却された情報のみでカウント
                if (searchResult.resultNotebookList != null)
                {
                    // The count covers every returned entry, including notes later dropped for
                    // deletion status.
                    resultCnt = searchResult.resultNotebookList.Count;
                }

                errorMsg = null;
                // Each result code other than Normal maps to a message. AuthError is accepted when
                // notes were still returned and rejected only when the list is empty.
                switch (searchResult.Result)
                {
                    case DDCCode.DataControlResultType.Normal:
                        break;
                    case DDCCode.DataControlResultType.UnknownUserId:
                        errorMsg = ResourceManager.GetMessage("WDVE0079");
                        break;
                    case DDCCode.DataControlResultType.AuthError:
                        if (resultCnt == 0)
                        {
                            errorMsg = ResourceManager.GetMessage("WDVE0084");
                        }
                        break;
                    case DDCCode.DataControlResultType.NonePrerequisite:
                        errorMsg = ResourceManager.GetMessage("WDVE0085");
                        break;
                    case DDCCode.DataControlResultType.SearchResultNumLimitError:
                        errorMsg = ResourceManager.GetMessage("WDVE0086");
                        break;
                    case DDCCode.DataControlResultType.Offline:
                        errorMsg = ResourceManager.GetMessage("WDVE0089");
                        break;
                    default:
                        errorMsg = ResourceManager.GetMessage("WDVE0087");
                        break;
                }

                if (errorMsg != null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    })).Wait();
                    this.StopProgress(true);
                    this._IsProcessing = false;
                    return;
                }

                // 検索結果を保存
                this._StoreData = new List<NotebookListData>();
                this._SearchResultList = new List<string>();
                if (0 < resultCnt)
                {
                    StartProgress(ResourceManager.GetMessage("WDVI0009"), true);
                    foreach (NotebookListData data in searchResult.resultNotebookList)
                    {
                        if (data != null 
                            && data.DDC_nlist_status != DDCCode.NotebookSyncStatus.WaitDelete
                            && data.DDC_nlist_status != DDCCode.NotebookSyncStatus.UnderDelete
                            )
                        {
                            this._StoreData.Add(data);
                        }
                    }
                }
                taskResult = true;
            }).ContinueWith(new Action<Task>(tt =>
            {
                App.InitThread();

                // Stops here when the worker returned early because of an error.
                if (!taskResult) return;

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    // Rebuilds the panel for every successful search, including an empty one. The
                    // page offset in _StartItemCount is kept, and SortList clamps it to the new
                    // result count.
                    if (0 <= this._StoreData.Count)
                    {
                        this._IsViewReflesh = true;
                        this.SortList();
                    }

                    // Builds the summary from the condition. Title "memo" with created dates from
                    // 2024/01/01 to 2024/03/31 becomes "memo", the separator, "2024/01/01", the
                    // time separator and "2024/03/31". A range with only an end date starts with
                    // the separator and the time separator.
                    if ((_SearchCondition is SearchNotebookCondition))
                    {
                        SearchNotebookCondition con = (this._SearchCondition as SearchNotebookCondition);
                        StringBuilder sb = new StringBuilder();
                        if (con.NotebookTitle != null)
                        {
                            sb.Append(con.NotebookTitle);
                        }
                        if (con.CreateDateFrom != null)
                        {
                            if (0 < sb.Length) sb.Append(_SearchResultMsgSep);
                            sb.Append(con.CreateDateFrom);
                            sb.Append(_SearchResultMsgTimeSep);
                        }
                        if (con.CreateDateTo != null)
                        {
                            if (con.CreateDateFrom == null)
                            {
                                if (0 < sb.Length) sb.Append(_SearchResultMsgSep);
                                sb.Append(_SearchResultMsgTimeSep);
                            }
                            sb.Append(con.CreateDateTo);
                        }
                        if (con.UpdateDateFrom != null)
                        {
                            if (0 < sb.Length) sb.Append(_SearchResultMsgSep);
                            sb.Append(con.UpdateDateFrom);
                            sb.Append(_SearchResultMsgTimeSep);
                        }
                        if (con.UpdateDateTo != null)
                        {
                            if (con.UpdateDateFrom == null)
                            {
                                if (0 < sb.Length) sb.Append(_SearchResultMsgSep);
                                sb.Append(_SearchResultMsgTimeSep);
                            }
                            sb.Append(con.UpdateDateTo);
                        }
                        this.NotifyMessage.Text = ResourceManager.GetMessage("WDVI0012", sb.ToString());
                    }
                    else if ((_SearchCondition is SearchTagCondition))
                    {
                        // For a tag search the summary lists the names of the tags currently
                        // checked in the list, joined with the result separator.
                        IEnumerable<string> selectedTagList = from item in this._ViewTagData where (item.IsUsed != null && item.IsUsed.Value == true) select (item.TagName);

                        StringBuilder sb = new StringBuilder();
                        foreach (string tagName in selectedTagList)
                        {
                            if (0 < sb.Length) sb.Append(_SearchResultMsgSep);
                            sb.Append(tagName);
                        }
                        this.NotifyMessage.Text = ResourceManager.GetMessage("WDVI0012", sb.ToString());
                    }
                    else
                    {
                        this.NotifyMessage.Text = "";
                    }
                })).Wait();

                // With no stored results the progress indicator is stopped here.
                if (this._StoreData.Count == 0)
                {
                    this.StopProgress(true);
                }

                Utility.Collect_FullGC();
                // The busy flag is released only after the panel rebuild and the message update
                // have run on the UI thread.
                this._IsProcessing = false;
            }));
        }
        #endregion

        #region アプリケーションバー

        /// <summary>
        /// 削除ボタンのクリックイベント
        /// </summary>
        /// <param name="sender">イベントを発行した要素</param>
        /// <param name="args">イベント引き数</param>
        public void Click_DeleteNoteAppBarButton(object sender, RoutedEventArgs args)
        {
            // Does nothing while the button is hidden, and nothing when no note is selected. The
            // user must confirm with Yes; the dialog defaults to No.
            if (DeleteNoteAppBarButton.Visibility != Visibility.Visible) return;

            string errorMsg = null;
            bool isOfflineMode = false;
            int syncNoteNum = 0;
            int deleteNum = 0;
            this._IsProcessing = true;

            if (_SelectNoteList.Count == 0)
            {
                this._IsProcessing = false;
                return;
            }

            // キーボードフォーカスを設定
            this.SetFocusListGrid();

            // 削除確認
            MessageBoxResult confirm = MessageBox.Show(MainWindow.GetInstance(),
                ResourceManager.GetMessage("WDVI0006", _SelectNoteList.Count.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            // Any answer other than Yes releases the busy flag and leaves the notes as they are.
            if (MessageBoxResult.Yes != confirm)
            {
                this._IsProcessing = false;
                return;
            }

            //1件でも本登録ノートブックがあったら
            bool isAllTemporaryId = true;
            // When every selected note still has a temporary ID, no server is involved and the
            // delete runs in offline mode without a login check.
            foreach (NotebookListData noteData in _SelectNoteList)
            {
                if (!Numbering.IsTemporaryId(noteData.DDC_nlist_notebookId))
                {
                    isAllTemporaryId = false;
                    this._IsProcessing = false;
                    break;
                }
            }

                // ただのオフラインモード
                if (isAllTemporaryId)
                {
                    isOfflineMode = true;
                }
                else
                {
                StartProgress(ResourceManager.GetMessage("WDVI0013"), false);

                    DDCCode.DataControlResultType resultLogin = DDCCode.DataControlResultType.Normal;
                    errorMsg = null;
                    try
                    {
                        resultLogin = CertificationControl.LoginCheckAsync();
                    }
                    catch (DDCServerException ex)
                    {
                        errorMsg = ResourceManager.GetMessage("WDVE0051", ex.ReturnMessage, ex.ErrorDetailCode);
                    }
                    catch (DDCControlException ex)
                    {
                        errorMsg = ResourceManager.GetMessage("WDVE0140", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        errorMsg = ResourceManager.GetMessage("WDVE0050", ex.Message);
                    }

                    if (errorMsg != null)
                    {
                        MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        this.StopProgress();
                        this._IsProcessing = false;
                        return;
                    }

                    // Normal means online. AuthError without a stored auth key means offline; with
                    // a key, a login dialog is shown, and closing it with None means offline.
                    // Offline means offline. Any other result ends the delete with a message.
                    switch (resultLogin)
                    {
                        // 成功
                        case DDCCode.DataControlResultType.Normal:
                            isOfflineMode = false;
                            break;
                        // 認証エラー
                        case DDCCode.DataControlResultType.AuthError:
                            if (SessionEntity.AuthKey == null || SessionEntity.AuthKey.Length == 0)
                            {
                                isOfflineMode = true;
                            }
                            else
                            {
                                LoginDialog dialog = new LoginDialog(false);
                                dialog.ShowDialog();
                                LoginControl.LoginResultType ret = dialog.LoginResult;

                                if (ret == LoginControl.LoginResultType.None)
                                {
                                    isOfflineMode = true;
                                }
                                else
                                {
                                    isOfflineMode = false;
                                }
                            }
                            break;
                        // ネットワーク断
                        case DDCCode.DataControlResultType.Offline:
                            isOfflineMode = true;
                            break;
                        default:
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0052"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            this._IsProcessing = false;
                            this.StopProgress();
                            return;
                    }
                }

                this.StartProgress(ResourceManager.GetMessage("WDVI0025"), true);

                syncNoteNum = 0;
                deleteNum = 0;
                errorMsg = null;
                // Deletes on a worker task, one note at a time, in selection order. Each note's
                // outcome decides whether it leaves the list. The loop stops after the first note
                // that sets an error message.
                Task.Factory.StartNew(() =>
                {
                    App.InitThread();

                    List<NotebookListData> deleteNoteList = new List<NotebookListData>();
                    // 代表的な異常系のみメッセージを捺す
                    foreach (NotebookListData deleteNote in this._SelectNoteList)
                    {
                        DDCCode.DataControlResultType result = DDCCode.DataControlResultType.Normal;
                        bool isDeleteList = false;
                        try
                        {
                            // The true flag is passed to the delete for every note.
                            result = NotebookControl.DeleteNoteBookAsync(deleteNote.DDC_nlist_notebookId, true);
                        }
                        catch (DDCServerException ex)
                        {
                            errorMsg = ResourceManager.GetMessage("WDVE0051", ex.ReturnMessage, ex.ErrorDetailCode);
                            isDeleteList = true;
                        }
                        catch (DDCControlException ex)
                        {
                            errorMsg = ResourceManager.GetMessage("WDVE0140", ex.Message);
                            isDeleteList = true;
                        }
                        catch (Exception ex)
                        {
                            errorMsg = ResourceManager.GetMessage("WDVE0050", ex.Message);
                        }


                        // Normal, NoneTemporaryIdNote and AuthError remove the note from the list.
                        // UpdateThreadConflict only counts the note and moves on, leaving it in
                        // place. The remaining codes set a message without removing the note.
                        if (errorMsg == null)
                    {
                            switch (result)
                        {
                            case DDCCode.DataControlResultType.Normal:
                                isDeleteList = true;
                                break;
                            case DDCCode.DataControlResultType.NoneTemporaryIdNote:
                                isDeleteList = true;
                                break;
                            case DDCCode.DataControlResultType.AuthError:
                                    errorMsg = ResourceManager.GetMessage("WDVE0053");
                                    isDeleteList = true;
                                    break;
                            case DDCCode.DataControlResultType.NoneNotebookCache:
                                    errorMsg = ResourceManager.GetMessage("WDVE0054");
                                    break;
                            case DDCCode.DataControlResultType.UpdateThreadConflict:
                                    syncNoteNum++;
                                    continue;
                            case DDCCode.DataControlResultType.UnknownUserId:
                                    errorMsg = ResourceManager.GetMessage("WDVE0054");
                                    break;
                            default:
                                    errorMsg = ResourceManager.GetMessage("WDVE0052");
                                    break;
                        }
                    }
                    // A removed note leaves the stored results and the session selection at once.
                    // _SelectNoteList is changed only after the loop, because the loop is
                    // enumerating it.
                    if (isDeleteList)
                    {
                            deleteNoteList.Add(deleteNote);

                            // 削除データは明示的に消去
                            this._StoreData.Remove(deleteNote);
                            SessionEntity.RemoveSelectedNotebookListData(deleteNote);
                            deleteNum++;
                        }

                        if (errorMsg != null) break;
                    }

                    foreach (NotebookListData deleteNote in deleteNoteList)
                    {
                        // Matches by reference, so only the exact objects deleted above are
                        // removed from the selection.
                        this._SelectNoteList.RemoveAll(target => object.ReferenceEquals(target, deleteNote));
                    }
                }).ContinueWith(new Action<Task>(tt =>
                {
                    App.InitThread();

                    bool isSorted = false;

                    this.StartProgress(ResourceManager.GetMessage("WDVI0009"), true);

                    // The panel is rebuilt only when at least one note was removed. Otherwise the
                    // progress indicator is stopped at the end instead.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        if (0 < deleteNum)
                        {
                            this.SortList();
                            isSorted = true;
                        }

                }
                )).Wait();


                    // An error message has priority. Otherwise the count of notes skipped for
                    // update conflicts is reported, e.g. two conflicting notes give a message with
                    // "2".
                    if (errorMsg == null)
                    {
                        if (0 < syncNoteNum)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW0001", syncNoteNum.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);

                            })).Wait();
                        }
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);

                        })).Wait();
                    }

                    // Upload sync starts only when this delete ran in online mode.
                    if (!isOfflineMode)
                    {
                        SynchronizationControl.StartSaveSyncAsync();
                    }
                    
                    if (!isSorted)
                    {
                        this.StopProgress();
                    }


                this._IsProcessing = false;

                }));
            }

        /// <summary>
        /// ダウンロードボタンのクリックイベント
        /// </summary>
        private void OnDownloadAppBarButton()
        {
            // Copies, for each selected note, its first attachment and the text of its first
            // handwritten page into a folder the user picks. It runs on the UI thread, and the
            // copying continues on a worker task with a progress dialog the user can cancel.
            string errorMsg = null;

            if (_SelectNoteList.Count == 0)
            {
                this._IsProcessing = false;
                return;
            }

            StartProgress(ResourceManager.GetMessage("WDVI0028"), false);

            bool needNetworkAccess = false;
            // needNetworkAccess is set when any selected note has DDC_nlist_isNeedAttDownload
            // false. That flag is set to true further down after an attachment is copied.
            foreach (NotebookListData noteData in _SelectNoteList)
            {
                if (noteData != null && !noteData.DDC_nlist_isNeedAttDownload)
                {
                    needNetworkAccess = true;
                    break;
                }
            }

            // ネットワークアクセスが必要な場合
            if (needNetworkAccess)
            {
                StartProgress(ResourceManager.GetMessage("WDVI0013"), false);
                DDCCode.DataControlResultType result = DDCCode.DataControlResultType.Normal;
                errorMsg = null;
                try
                {
                    result = CertificationControl.LoginCheckAsync();
                }
                catch (DDCServerException ex)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0091", ex.ReturnMessage, ex.ErrorDetailCode);
                }
                catch (DDCControlException ex)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0144", ex.Message);
                }
                catch (Exception ex)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0090", ex.Message);
                }
                StopProgress();

                if (errorMsg != null)
                {
                    MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    this._IsProcessing = false;
                    return;
                }
                
                // AuthError opens a login dialog, and closing it with None ends the download.
                // Offline and every other code end it with their own messages.
                switch (result)
                {
                    // 成功
                    case DDCCode.DataControlResultType.Normal:
                        break;
                    // 認証エラー
                    case DDCCode.DataControlResultType.AuthError:
                        LoginDialog loginDialog = new LoginDialog(false);
                        loginDialog.ShowDialog();
                        LoginControl.LoginResultType ret = loginDialog.LoginResult;
                        if (ret == LoginControl.LoginResultType.None)
                        {
                            this._IsProcessing = false;
                            return;
                        }
                        break;
                    // ネットワーク断
                    case DDCCode.DataControlResultType.Offline:
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0093"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        this._IsProcessing = false;
                        return;
                    default:
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0092"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        this._IsProcessing = false;
                        return;
                }
            }

            // Without a current user or a user cache folder the download ends silently after
            // clearing the busy flag and the progress indicator.
            UserSettingEntity user = UserSettingManager.GetCurrentUser();
            if (user == null)
            {
                // 異常な処理
                this._IsProcessing = false;
                this.StopProgress();
                return;
            }

            StorageFolder cacheFolder = null;
            // ダウンロード処理
            try
            {
                cacheFolder = CacheDirectoryAccesor.GetUserCacheDirAsync(user.UserId, false);
            }
            catch { }
            if (cacheFolder == null)
            {
                this._IsProcessing = false;
                this.StopProgress();
                return;
            }

            // The folder dialog opens at the last folder used in this session, or at the Pictures
            // folder the first time.
            string initialDirectory = SessionEntity.FolderPath;
            if (initialDirectory == null)
            {
                initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            // フォルダーの選択ダイアログを表示させる
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = ResourceManager.GetMessage("LABEL_SELECT_FOLDER"),
                RootFolder = System.Environment.SpecialFolder.Desktop,
                SelectedPath = initialDirectory,
                ShowNewFolderButton = true
            };

            StorageFolder outFolder = null;
            System.Windows.Forms.DialogResult dlgRet = dialog.ShowDialog();
            // Cancelling the dialog, failing to open the chosen path, or lacking write access each
            // end the download. The last two show a message first.
            if (dlgRet == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    outFolder = new StorageFolder(dialog.SelectedPath);
                }
                catch { }

                if (outFolder == null)
                {
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0138"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    this._IsProcessing = false;
                    this.StopProgress();
                    return;
                }

            }
            else
            {
                this._IsProcessing = false;
                this.StopProgress();
                return;
            }

            if (!Utility.CheckWriteAccessAsync(outFolder))
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0138"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                this._IsProcessing = false;
                this.StopProgress();
                return;
            }

            // Remembers the chosen folder for the next download, taking Name when set and Path
            // otherwise.
            if (outFolder.Name != null) 
            {
                SessionEntity.FolderPath = outFolder.Name;
            }
            else if (outFolder.Path != null)
            {
                SessionEntity.FolderPath = outFolder.Path;
            }
            // current, writeSeq and isDownloaded are captured by the worker and its nested
            // continuations, and the final message depends on isDownloaded.
            int maxCount = this._SelectNoteList.Count;
            int current = 0;
            int writeSeq = 0;
            bool isDownloaded = false;
            ProgressDialog progress = new ProgressDialog(0, maxCount, ResourceManager.GetMessage("WDVI0014", maxCount.ToString(), current.ToString()));
            // Queued without Wait because ShowDialog blocks until the dialog closes. The worker
            // below updates and closes the dialog through the dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => { progress.ShowDialog(); }));

            Task.Factory.StartNew(() =>
            {
                App.InitThread();

                // Notes are handled in selection order. Cancel is checked before each note, so the
                // note being copied when the user cancels still finishes.
                foreach (NotebookListData selectNote in this._SelectNoteList)
                {
                    if (progress.IsCancel)
                    {
                        break;
                    }
                    bool isSeqCountup = false;
                    current++;
                    this.StartProgress("");

                    NoteData noteData = null;
                    // 失敗しても一切の副作用なし
                    try
                    {
                        // A note that fails to load is skipped and nothing is written for it.
                        noteData = LocalCacheManager.LoadNotebookDataAsync(selectNote.DDC_nlist_notebookId);
                    }
                    catch 
                    {
                        continue;
                    }

                    if (noteData != null)
                    {
                        // 添付ファイルとして先頭に電子付箋か添付ファイルがある
                        NotePageData targetWritingPageData = null;
                        AttachmentPropertyData targetAttachmentData = null;
                        string title = (noteData.DDC_note_notebookTitle == null) ? "" : noteData.DDC_note_notebookTitle;

                        // Scans the pages in order for the first page with writing contents and
                        // the first page with attachments, which may be different pages. The scan
                        // stops once both are found.
                        foreach (NotePageData page in noteData.DDC_note_get_all_pages())
                        {
                            // 最初にみつかった電子付箋
                            if (targetWritingPageData == null && page.DDC_page_writingContentsId != null && 0 < page.DDC_page_writingContentsId.Length)
                            {
                                targetWritingPageData = page;
                            }

                            // 最初にみつかった添付ファイル
                            if (targetAttachmentData == null && 0 < page.DDC_page_attachmentCount)
                            {
                                targetAttachmentData = (new List<AttachmentPropertyData>(page.DDC_page_get_all_attachs()))[0];
                            }

                            if (targetWritingPageData != null && targetAttachmentData != null) break;
                        }

                        // ノートフォルダ取得
                        StorageFolder noteFoloder = null;
                        // The note folder is located inside the user's cache under the note's
                        // drawer. A note whose folder cannot be resolved is skipped.
                        try
                        {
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
                            // The first task posts the progress update. The continuation, attached
                            // to its parent, does the copying. Wait blocks the outer loop, so
                            // notes are processed strictly one after another.
                            Task.Factory
                            .StartNew(() => {
                                App.InitThread();

                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                {
                                    // The bar shows current - 1, the number of notes finished
                                    // before this one, while the text names the note being
                                    // processed.
                                    progress.UpdateProgress(current - 1, ResourceManager.GetMessage("WDVI0014", maxCount.ToString(), current.ToString()));
                                }));
                            })
                            .ContinueWith((t) =>
                            {
                                App.InitThread();

                                // Uses the cached attachment file when it exists, and otherwise
                                // fetches it from the server into the note folder. Failures on
                                // either path are swallowed and leave file null.
                                if (targetAttachmentData != null && targetAttachmentData.DDC_attach_fileName != null && 0 < targetAttachmentData.DDC_attach_fileName.Length)
                                {
                                    StorageFile file = null;
                                    // ローカルの添付ファイル
                                    try
                                    {
                                        file = CacheDirectoryAccesor.GetAttachmentFileAsync(noteFoloder, targetAttachmentData, false);
                                    }
                                    catch { }

                                    if (file == null)
                                    {
                                        // サーバの添付ファイル
                                        try
                                        {
                                            RestFileResultEntity ret = RestControle.DDC_REST_getAttachmentFile(noteData.DDC_note_drawerId, noteData.DDC_note_binderId, selectNote.DDC_nlist_notebookId, targetAttachmentData.DDC_attach_contentsId, noteFoloder, targetAttachmentData.DDC_attach_fileName);
                                            file = ret.OutFile;
                                        }
                                        catch { }
                                    }

                                    if (file != null)
                                    {
                                        // isSeqCountup makes writeSeq rise at most once per note,
                                        // even when both an attachment and text are written.
                                        if (!isSeqCountup)
                                        {
                                            isSeqCountup = true;
                                            writeSeq++;
                                        }

                                        string cName = file.Name;
                                        // Removes the "att_" prefix, so "att_photo.jpg" is saved
                                        // as "photo.jpg".
                                        if (cName.StartsWith("att_"))
                                        {
                                            cName = cName.Substring("att_".Length);
                                        }
                                        string desiredName = Utility.ChopFilenameAsync(outFolder, cName);

                                        try
                                        {
                                            // GenerateUniqueName keeps an existing file in the
                                            // output folder from being overwritten.
                                            file.CopyAsync(outFolder, desiredName, NameCollisionOption.GenerateUniqueName);
                                            isDownloaded = true;
                                        }
                                        catch { }

                                        // Under the notebook list update lock, the note is marked
                                        // with DDC_nlist_isNeedAttDownload true. That changes the
                                        // network check above for later downloads of the same
                                        // note.
                                        NotebookListData targetNoteList = null;
                                        if (LocalCacheManager.GetUpdateNoteListData(noteData.DDC_note_notebookId, ref targetNoteList))
                                        {
                                            targetNoteList.DDC_nlist_isNeedAttDownload = true;
                                            LocalCacheManager.ReleaseNotebookListUpdate(noteData.DDC_note_notebookId);
                                        }
                                    }
                                }

                                // The handwritten page is loaded from cache or from the server.
                                // Its text is written only when it is not empty.
                                if (targetWritingPageData != null && targetWritingPageData.DDC_page_writingFileName != null && 0 < targetWritingPageData.DDC_page_writingFileName.Length)
                                {
                                    WritingPage page = null;
                                    // ローカルの手書き
                                    try
                                    {
                                        page = LocalCacheManager.LoadWritingPageAsync(noteData, targetWritingPageData);
                                    }
                                    catch { }

                                    if (page == null)
                                    {
                                        // サーバの手書き
                                        try
                                        {
                                            RestFileResultEntity ret = RestControle.DDC_REST_getWritingPage(noteData.DDC_note_drawerId, noteData.DDC_note_binderId, selectNote.DDC_nlist_notebookId, targetWritingPageData.DDC_page_writingContentsId, noteFoloder, targetWritingPageData.DDC_page_writingFileName);
                                            if (ret.OutFile != null)
                                            {
                                                page = WritingPage.LoadAsync(ret.OutFile);
                                            }
                                        }
                                        catch { }
                                    }

                                    if (page != null && 0 < page.TextInfo.Length)
                                    {
                                        if (!isSeqCountup)
                                        {
                                            isSeqCountup = true;
                                            writeSeq++;
                                        }

                                    // The text file is named after the notebook title, or ".txt"
                                    // alone when the title is null. A unique name is generated if
                                    // the file already exists.
                                    string desiredName = string.Format("{0}.txt", title);
                                    desiredName = Utility.ChopFilenameAsync(outFolder, desiredName);

                                    try
                                    {
                                        StorageFile outFile = outFolder.CreateFileAsync(desiredName, CreationCollisionOption.GenerateUniqueName);

                                        using (FileStream stream = new FileStream(outFile.Path, FileMode.OpenOrCreate))
                                        {
                                            // Converts "\n" to "\r\n" and writes UTF-8 without a
                                            // byte order mark, so "a\nb" is stored as "a\r\nb".
                                            byte[] data = System.Text.Encoding.UTF8.GetBytes(page.TextInfo.Replace("\n", "\r\n"));
                                            stream.Write(data, 0, data.Length);
                                            stream.Flush();
                                        }

                                            isDownloaded = true;
                                        }
                                        catch { }
                                    }
                                }
                            }, TaskContinuationOptions.AttachedToParent)
                            .Wait();
                        }
                    }
                }
            }).ContinueWith(new Action<Task>(tt =>
            {
                App.InitThread();

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    // On the UI thread this waits 300 ms, closes the progress dialog and then
                    // reports: cancelled, something written, or nothing written.
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(300));
                    progress.Close();

                    if (progress.IsCancel)
                    {
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI5005"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else if(isDownloaded)
                    {
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI0018"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW0022"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                })).Wait();

                try
                {
                    // Saves the notebook list because the DDC_nlist_isNeedAttDownload flags may
                    // have changed. A failure here is ignored.
                    LocalCacheManager.SaveNotebookListAsync();
                }
                catch { }

                this.StopProgress();

                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));

                this._IsProcessing = false;
            }));
        }

        /// <summary>
        /// 複写ボタンのクリックイベント
        /// </summary>
        private void OnCopyNoteAppBarButton()
        {
            // Copies every selected note on a worker task after a login check. It adds each copy
            // to the stored results, rebuilds the panel if anything was copied, and turns the
            // advantage button back on one second after finishing.
            string errorMsg = null;

            if (_SelectNoteList.Count == 0)
            {
                this._IsProcessing = false;
                return;
            }

	        this._IsProcessing = true;
            AdvantageAppBarButton.IsEnabled = false;

            Task.Factory.StartNew(() =>
            {
                App.InitThread();

                StartProgress(ResourceManager.GetMessage("WDVI0013"), false);
                DDCCode.DataControlResultType result = DDCCode.DataControlResultType.Normal;
                errorMsg = null;
                try
                {
                    result = CertificationControl.LoginCheckAsync();
                }
                catch (DDCServerException ex)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0056", ex.ReturnMessage, ex.ErrorDetailCode);
                }
                catch (DDCControlException ex)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0141", ex.Message);
                }
                catch (Exception ex)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0055", ex.Message);
                }

                if (errorMsg != null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    })).Wait();
                    this.StopProgress();
                    this._IsProcessing = false;
                    return;
                }

                bool isOfflineMode = false;
                // Same login mapping as in delete: AuthError without an auth key means offline,
                // with a key a login dialog is shown on the UI thread, and None from the dialog
                // means offline. Unknown codes end the copy.
                switch (result)
                {
                    case DDCCode.DataControlResultType.Normal:
                        isOfflineMode = false;
                        break;
                    // 認証エラー
                    case DDCCode.DataControlResultType.AuthError:
                        if (SessionEntity.AuthKey == null || SessionEntity.AuthKey.Length == 0)
                        {
                            isOfflineMode = true;
                        }
                        else
                        {
                            LoginControl.LoginResultType ret = LoginControl.LoginResultType.None;
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                LoginDialog dialog = new LoginDialog(false);
                                dialog.ShowDialog();
                                ret = dialog.LoginResult;
                            })).Wait();

                            if (ret == LoginControl.LoginResultType.None)
                            {
                                isOfflineMode = true;
                            }
                            else
                            {
                                isOfflineMode = false;
                            }
                        }
                        break;
                    // ネットワーク断
                    case DDCCode.DataControlResultType.Offline:
                        isOfflineMode = true;
                        break;
                    default:
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0057"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        })).Wait();
                        this.StopProgress();
                        this._IsProcessing = false;
                        return;
                }



                this.StartProgress(ResourceManager.GetMessage("WDVI0026"), true);

                int cnt = 0;

                errorMsg = null;
                // 代表的な異常系のみメッセージを捺す
                foreach (NotebookListData noteData in this._SelectNoteList)
                {
                    // A null entry in the selection removes itself from the lists and ends the
                    // whole copy with a message. Notes copied before it stay copied.
                    if (null == noteData)
                    {
                        //DBから消えてる場合
                        this._StoreData.Remove(noteData);
                        this._SelectNoteList.Remove(noteData);
                        SessionEntity.RemoveSelectedNotebookListData(noteData);

                        this.StartProgress(ResourceManager.GetMessage("WDVI0009"));
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            SortList();
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0062"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            this._IsProcessing = false;
                        })).Wait();

                        return;
                    }

                    NotebookResultEntity entity = null;
                    errorMsg = null;
                    try
                    {
                        // isOfflineMode tells the copy whether to work offline.
                        entity = NotebookControl.CopyNoteBookAsync(noteData, isOfflineMode);
                    }
                    catch (DDCServerException ex)
                    {
                        errorMsg = ResourceManager.GetMessage("WDVE0056", ex.ReturnMessage, ex.ErrorDetailCode);
                    }
                    catch (DDCControlException ex)
                    {
                        errorMsg = ResourceManager.GetMessage("WDVE0141", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        errorMsg = ResourceManager.GetMessage("WDVE0055", ex.Message);
                    }

                    if (errorMsg != null)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            this._IsProcessing = false;
                        })).Wait();
                        this.StopProgress();
                        return;
                    }

                    errorMsg = null;
                    // Each result code maps to a message. CreateNumLimitError uses a different
                    // message depending on whether a copy was still produced. NoneTarget removes
                    // the source note from the page and ends at once.
                    switch (entity.Result)
                    {
                        case DDCCode.DataControlResultType.Normal:
                            break;
                        case DDCCode.DataControlResultType.AuthError:
                            errorMsg = ResourceManager.GetMessage("WDVE0058");
                            break;
                        case DDCCode.DataControlResultType.CreateNumLimitError:
                            if (entity.resultNoteData == null)
                            {
                                errorMsg = ResourceManager.GetMessage("WDVE0060");
                            }
                            else
                            {
                                errorMsg = ResourceManager.GetMessage("WDVE0182");
                            }
                            break;
                        case DDCCode.DataControlResultType.StorageAmountUsedError:
                            errorMsg = ResourceManager.GetMessage("WDVE0061");
                            break;
                        case DDCCode.DataControlResultType.NoneNotebookCache:
                            errorMsg = ResourceManager.GetMessage("WDVE0059");
                            break;
                        case DDCCode.DataControlResultType.NoneTagCache:
                            errorMsg = ResourceManager.GetMessage("WDVE0059");
                            break;
                        case DDCCode.DataControlResultType.UpdateThreadConflict:
                            errorMsg = ResourceManager.GetMessage("WDVW0002");
                            break;
                        case DDCCode.DataControlResultType.UnknownUserId:
                            errorMsg = ResourceManager.GetMessage("WDVE0059");
                            break;
                        case DDCCode.DataControlResultType.NoneAttachmentFile:
                        case DDCCode.DataControlResultType.NoneWritingFile:
                            errorMsg = ResourceManager.GetMessage("WDVE0130");
                            break;
                        case DDCCode.DataControlResultType.NowEdit:
                            errorMsg = ResourceManager.GetMessage("WDVE0131");
                            break;
                        case DDCCode.DataControlResultType.NoneTarget:
                            //複写対象の削除
                            this._StoreData.Remove(noteData);
                            this._SelectNoteList.Remove(noteData);
                            SessionEntity.RemoveSelectedNotebookListData(noteData);

                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                SortList();
                                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0132"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                                this._IsProcessing = false;
                            }
                            )).Wait();
                            return;
                        case DDCCode.DataControlResultType.Offline:
                            errorMsg = ResourceManager.GetMessage("WDVE0133");
                            break;
                        default:
                            errorMsg = ResourceManager.GetMessage("WDVE0057");
                            break;
                    }

                    // An error stops the loop, but copies made before it are still added to the
                    // list and synced below.
                    if (errorMsg != null)
                    {
                        break;
                    }

                    // The copy is looked up in the notebook list cache by its new ID. It is
                    // counted even if the lookup fails, and added to the page only if found.
                    if (entity.resultNoteData != null)
                    {
                        NotebookListData addNotebook = LocalCacheManager.GetNoteListData(entity.resultNoteData.DDC_note_notebookId);
                        if (addNotebook != null)
                        {
                            this._StoreData.Add(addNotebook);
                        }
                        cnt++;
                    }
                }
                bool isSorted = false;
                // The panel is rebuilt and upload sync started only when at least one copy was
                // made. Sync is skipped in offline mode.
                if (0 < cnt)
                {
                    this.StartProgress(ResourceManager.GetMessage("WDVI0009"), true);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        this.SortList();
                    })).Wait();
                    isSorted = true;

                    if (!isOfflineMode)
                    {
                        SynchronizationControl.StartSaveSyncAsync();
                    }
                }

                if (errorMsg != null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    })).Wait();
                }
                if (!isSorted)
                {
                    this.StopProgress();
                }
                this._IsProcessing = false;
            }).ContinueWith(new Action<Task>(tt =>
            {
                App.InitThread();

                // Waits one second before turning the advantage button back on, which spaces out
                // repeated copy requests.
                System.Threading.Thread.Sleep(1000);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => { this.AdvantageAppBarButton.IsEnabled = true; })).Wait();
            }));
        }


        /// <summary>
        /// Photobook遷移ボタン
        /// </summary>
        /// <param name="sender">イベントを発行した要素</param>
        /// <param name="args">イベント引き数</param>
        private void Click_PhotobookAppBarButton(object sender, RoutedEventArgs args)
        {
            // Ignored while busy or when no servicer list is cached. Otherwise it takes the first
            // supported servicer whose ID maps to Digibook and opens PhotobookPage with that ID,
            // saving this page's state first.
            if (LocalCacheManager.ServicerListCache == null) return;
            if (this._IsProcessing) return;

            ServicerListData photobook = null;
            foreach (ServicerListData servicer in LocalCacheManager.ServicerListCache.Servicers)
            {
                if (!DDCCode.IsSupportServicer(servicer.ServicerId)) continue;
                DDCCode.ServicerIdType myserv = DDCCode.String2ServicerIdType(servicer.ServicerId);
                if (DDCCode.ServicerIdType.Digibook == myserv)
                {
                    photobook = servicer;
                    break;
                }
            }
            if (photobook == null) return;

            Dictionary<string, object> nextPageState = this.SavePageState();

            List<object> nextPageParameter = new List<object>();
            nextPageParameter.Add(photobook.ServicerId);
            MainWindow.GetInstance().NavigatePage(typeof(PhotobookPage), nextPageParameter, nextPageState);
        }

        /// <summary>
        /// 全て選択ボタンのクリックイベント
        /// </summary>
        /// <param name="sender">イベントを発行した要素</param>
        /// <param name="args">イベント引き数</param>
        public void Click_AllSelectAppBarButton(object sender, RoutedEventArgs args)
        {
            // An empty panel list is ignored. Otherwise every note is selected through the panel,
            // whose selection events keep _SelectNoteList and the session in sync.
            if (0 == noteListPanel.NoteList.Count)
            {
                return;
            }

            //画面上からノートリストへ
            this.noteListPanel.AllNoteSelect();
            this.UpdateAppbarButton();
        }

        /// <summary>
        /// 全て解除ボタンのクリックイベント
        /// </summary>
        /// <param name="sender">イベントを発行した要素</param>
        /// <param name="args">イベント引き数</param>
        public void Click_AllResetAppBarButton(object sender, RoutedEventArgs args)
        {
            // Deselection goes through the panel as well, so the SelectedChanged handler removes
            // the notes from both selection lists.
            this.noteListPanel.AllNoteDeselect();
            this.UpdateAppbarButton();
        }
        #endregion

        #region ソートメソッド
        /// <summary>
        /// ソートをした場合のリクエスト
        /// </summary>
        private void OnSelectSortCondFinish(SortConditionData selectCondition)
        {
            // Choosing the current sorting key does nothing. A new key is stored in the session,
            // shown on the sort button, and the list goes back to the first page before it is
            // rebuilt.
            if (SessionEntity.SortingKey == selectCondition.SortKind)
            {
                return;
            }

            StartProgress(ResourceManager.GetMessage("WDVI0009"), false);

            SessionEntity.SortingKey = selectCondition.SortKind;
            //ソートの内容をソート条件メニューに出力
            SortAppBarButton.Content = selectCondition.DisplayPageLabel;

            _StartItemCount = 0;
            // リストを書き換え
            this.SortList();
        }
        #endregion

        #region ソート条件メニュー
        /// <summary>
        /// ソート条件設定メニューのクリックイベント
        /// </summary>
        /// <param name="sender">イベント引き数</param>
        /// <param name="args">イベント引き数</param>
        private void Click_SortAppBarButton(object sender, RoutedEventArgs args)
        {
            // The dialog opens with the current key and reports the choice through
            // OnSelectSortCondFinish.
            SortDialog dialog = new SortDialog(SessionEntity.SortingKey, this.SortAppBarButton, DDCCode.NotebookKind.Unknown);
            dialog.OnSelectSortCondFinish += new SortDialog.OnSelectSortCondFinishDelegate(OnSelectSortCondFinish);
            dialog.Show();
        }

        #endregion

        #region お気に入り
        /// <summary>
        /// お気に入りボタンのクリックイベント
        /// </summary>
        /// <param name="sender">イベントを発行した要素</param>
        /// <param name="args">イベント引き数</param>
        private void Click_FavoriteAppBarButton(object sender, RoutedEventArgs args)
        {
            // Toggles the favorite mark on all selected notes. If any selected note is not a
            // favorite, all become favorites; if every one already is, all lose the mark. With
            // three notes of which two are favorites, all three end up marked.
            if (_SelectNoteList.Count == 0)
            {
                return;
            }

            // Refused with a warning while the app update has not completed.
            if (AppUpdateControl.IsUpdateComplete == false)
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW0031"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Task.Factory.StartNew(() =>
            {
                App.InitThread();

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    MainWindow.GetInstance().StartFavoriteVisible();
                    this._IsProcessing = true;
                })).Wait();

                // The favorite tag is found by its text in the tag cache. If it is missing, a new
                // tag is created and marked as favorite and waiting for registration.
                string favoriteTagText = DDCCode.GetFavoriteTagText();
                IEnumerable<TagListData> tagList = from item in LocalCacheManager.GetTagList().GetInternalTagData().Values where (item.DDC_tlist_tagText == favoriteTagText) select item;
                // 存在しないはずはないが
                TagListData favoriteTag = null;
                if (tagList.Count() == 0)
                {
                    favoriteTag = TagControl.CreateNewTagAsync(favoriteTagText, null);
                    if (favoriteTag == null)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0184", 1000.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        })).Wait();
                        this._IsProcessing = false;
                        this.StopProgress();
                        return;
                    }
                    favoriteTag.DDC_tlist_isFavoriteTag = true;
                    favoriteTag.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;
                }
                else
                {
                    favoriteTag = tagList.ToArray()[0];
                }

                // Null entries are ignored when deciding whether every selected note is already a
                // favorite.
                bool isAllFavorite = true;
                foreach (NotebookListData selectNote in this._SelectNoteList)
                {
                    if (selectNote != null && !selectNote.DDC_nlist_isFavorite)
                    {
                        isAllFavorite = false;
                        break;
                    }
                }

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    if (isAllFavorite)
                    {
                        AnimationHelper.ResetFavoriteAnimation(MainWindow.GetInstance().FavoriteGrid);
                    }
                    else
                    {
                        AnimationHelper.SetFavoriteAnimation(MainWindow.GetInstance().FavoriteGrid);
                    }
                })).Wait();

                // Sync is suspended while note data and the notebook list are changed, and resumed
                // after the loop.
                SynchronizationControl.SuspendAllSyncAndWait();

                int errorCount = 0;

                // トグル
                bool newTipIsUsed = !isAllFavorite;
                bool isAnimation = false;
                foreach (NotebookListData selectNote in this._SelectNoteList)
                {
                    // The progress indicator is started only when no favorite animation is
                    // running, and only once.
                    if (!AnimationHelper.IsRuntime && !isAnimation)
                    {
                        this.StartProgress(ResourceManager.GetMessage("WDVI5008"), true);
                        isAnimation = true;
                    }

                    NotebookListData ListData = null;
                    bool isUpdateListData = false;
                    // Tries to take the notebook list update lock for the note up to five times,
                    // 100 ms apart, so about half a second. A note that never gets it is counted
                    // as an error.
                    for (int retryCount = 0; retryCount < 5; retryCount++)
                    {
                        if (LocalCacheManager.GetUpdateNoteListData(selectNote.DDC_nlist_notebookId, ref ListData))
                        {
                            isUpdateListData = true;
                            break;
                        }
                        System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));
                    }

                    if (!isUpdateListData)
                    {
                        errorCount++;
                        continue;
                    }

                    try
                    {
                        if (ListData == null)
                        {
                            continue;
                        }
                        // A note already in the target state is skipped; the finally block still
                        // releases its lock.
                        if (newTipIsUsed == ListData.DDC_nlist_isFavorite)
                        {
                            continue;
                        }

                        NoteData note = LocalCacheManager.LoadNotebookDataAsync(selectNote.DDC_nlist_notebookId);

                        if (note == null)
                        {
                            continue;
                        }

                        // The list entry's flag, the note's tag set and the cached tag index are
                        // all updated together, and the note is then marked as waiting for update
                        // so sync uploads it.
                        ListData.DDC_nlist_isFavorite = newTipIsUsed;

                        if (newTipIsUsed)
                        {
                            note.DDC_note_add_tagid(favoriteTag.DDC_tlist_tagId);

                            bool isChange;
                            // 追加があればキャッシュ上のノート一覧のインデックス情報も更新しておく
                            if (!TagControl.AddTagListIndexSingle(note, favoriteTag.DDC_tlist_tagId, out isChange))
                            {
                            }
                        }
                        else
                        {
                            note.DDC_note_remove_tagid(favoriteTag.DDC_tlist_tagId);

                            // キャッシュ上のノート一覧のインデックス情報から削除
                            TagControl.RemoveTagListIndexSingleAsync(note, favoriteTag.DDC_tlist_tagId);
                        }

                        ListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);

                        try
                        {
                            LocalCacheManager.SaveNotebookDataAsync(note);
                            LocalCacheManager.SaveNotebookListAsync();
                        }
                        catch
                        {
                            errorCount++;
                            continue;
                        }
                    }
                    finally
                    {
                        // The lock taken above is released on every path, including each continue.
                        LocalCacheManager.ReleaseNotebookListUpdate(selectNote.DDC_nlist_notebookId);
                    }
                }


                try
            {
                    LocalCacheManager.SaveTaglistAsync();
                }
                catch
                {
                    //お気に入りの保存は内部的には失敗している
                }
                SynchronizationControl.ResumeSync();

                // Upload sync starts only when online and an auth key is stored.
                if (Utility.IsOnline() && SessionEntity.AuthKey != null && 0 < SessionEntity.AuthKey.Length)
                {
                    SynchronizationControl.StartSaveSyncAsync();
                }

                if (0 < errorCount)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0185", errorCount.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    })).Wait();
                }

                // [MCLB-2710]アニメーション終了まで待つ
                while (AnimationHelper.IsRuntime)
                {
                    // Polls every 100 ms until the favorite animation finishes, so the overlay is
                    // not hidden while it still plays.
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));
                }

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    MainWindow.GetInstance().StopFavoriteVisible();
                    this._IsProcessing = false;
                })).Wait();
            });
        }
        #endregion

        #region タグ編集
        /// <summary>
        /// タグ編集ボタンのクリックイベント
        /// </summary>
        /// <param name="sender">イベントを発行した要素</param>
        /// <param name="args">イベント引き数</param>
        private void Click_TagEditAppBarButton(object sender, RoutedEventArgs args)
        {
            // Opens the tag editor for the selected notes as a modal dialog and hands its result
            // list to OnTagEditFinish. The list is null when the editor returns nothing.
            if (_IsProcessing)
            {
                return;
            }
            if (_SelectNoteList.Count == 0)
            {
                return;
            }
            TagEditDialog dialog = new TagEditDialog(_SelectNoteList);
            dialog.ShowDialog();
            this.OnTagEditFinish(dialog.ViewListData);
        }
        #endregion

        #region 検索条件クリア
        /// <summary>
        /// クリアボタンのクリックイベント
        /// </summary>
        /// <param name="sender">イベントを発行した要素</param>
        /// <param name="args">イベント引き数</param>
        private void Click_ClearConditionButton(object sender, RoutedEventArgs args)
        {
            // The tag clear button unchecks every tag row. The title clear button empties the
            // title (showing its watermark again) and sets all six date combos back to their blank
            // item.
            if (sender == ClearTagConditionButton)
            {
                foreach (TagEditDataSource viewData in this._ViewTagData)
                {
                    viewData.IsUsed = false;
                }
            }
            else if (sender == ClearTitleConditionButton)
            {
                this.TitleName.Text = "";
                this.TitleName.InitializeArea();
                this.StartYear.SelectedIndex = 0;
                this.StartMonth.SelectedIndex = 0;
                this.StartDay.SelectedIndex = 0;
                this.EndYear.SelectedIndex = 0;
                this.EndMonth.SelectedIndex = 0;
                this.EndDay.SelectedIndex = 0;
            }
        }
        #endregion

        #region アドバンテージ
        /// <summary>
        /// アドバンテージボタンのクリックイベント
        /// </summary>
        /// <param name="sender">イベント引き数</param>
        /// <param name="args">イベント引き数</param>
        private void Click_AdvantageAppBarButton(object sender, RoutedEventArgs args)
        {
            //ダブルクリック防止 
            if (_IsProcessing)
            {
                return;
            }
            // The busy flag is cleared in finally as soon as Show returns. The choice arrives
            // later through OnAdvantageSelectFinish.
            try
            {
                _IsProcessing = true;
                AdvantageDialog dialog = new AdvantageDialog(AdvantageAppBarButton);
                dialog.OnAdvantageSelectFinish += new AdvantageDialog.OnAdvantageSelectFinishDelegate(OnAdvantageSelectFinish);
                dialog.Show();
            }
            finally
            {
                _IsProcessing = false;
            }
        }

        /// <summary>
        /// アドバンテージ選択完了時
        /// </summary>
        /// <param name="result"></param>
        private void OnAdvantageSelectFinish(DDCCode.AdvantageKindType result)
        {
            // 処理の振り分け
            // Only download and copy are handled. Other kinds are ignored.
            switch (result)
            {
                // Download and copy check their own preconditions, such as an empty selection, so
                // they can be called directly from this callback.
                case DDCCode.AdvantageKindType.Download:
                    OnDownloadAppBarButton();
                    break;
                case DDCCode.AdvantageKindType.Copy:
                    OnCopyNoteAppBarButton();
                    break;
            }
        }
        #endregion

        #region 戻るボタン
        /// <summary>
        /// 戻るボタンのクリックイベント
        /// </summary>
        /// <param name="sender">イベントを発行した要素</param>
        /// <param name="args">イベント引き数</param>
        public void Click_BackButton(object sender, RoutedEventArgs args)
        {
            // Goes back without passing any page state.
            MainWindow.GetInstance().NavigatePreviousPage(null);
        }
        #endregion

        #region ウインドウ
        /// <summary>
        /// ウインドウサイズを変更した際に呼ばれる
        /// </summary>
        /// <param name="sender">イベントを発行した要素</param>
        /// <param name="e">イベント引き数</param>
        private void SizeChanged_NoteListPanel(object sender, SizeChangedEventArgs e)
        {
            if (this.noteListPanel != null)
            {
                // Passes the container's current size so the panel can lay itself out again.
                this.noteListPanel.Display(this.stackSearchResult.ActualHeight, this.stackSearchResult.ActualWidth);
            }
        }
        #endregion

        #region タグ選択
        /// <summary>
        /// The Space key toggles the selected tag row like a click on its check box. A row whose
        /// IsUsed is null stays null.
        /// </summary>
        private void KeyDown_TagSelectList(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Key.Space != e.Key) return;
            TagEditDataSource select = TagSelectList.SelectedItem as TagEditDataSource;
            if (select == null) return;

            // スペースキーで同じようにチェックのON/OFFを
            select.IsUsed = (select.IsUsed != null) ? (!select.IsUsed) : null;
        }

        /// <summary>
        /// When the list gets focus with no selection, the first row is selected so keyboard
        /// toggling has a target.
        /// </summary>
        private void GotFocus_TagSelectList(object sender, System.Windows.RoutedEventArgs e)
        {
            if (-1 == TagSelectList.SelectedIndex)
            {
                TagSelectList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Finds the row whose TagId equals the check box's Tag, then focuses and selects it, so
        /// the clicked row also becomes the keyboard selection.
        /// </summary>
        private void Click_TagCheckBox(object sender, RoutedEventArgs e)
        {
            CheckBox senderImpl = sender as CheckBox;
            if (senderImpl == null) return;

            IEnumerable<TagEditDataSource> lines = from item in this._ViewTagData where (senderImpl.Tag.ToString() == item.TagId) select (item);

            if (0 == lines.Count()) return;

            // クリックした行を選択状態にする
            TagEditDataSource line = lines.ToArray()[0];
            ((UIElement)(TagSelectList.ItemContainerGenerator.ContainerFromItem(line))).Focus();
            TagSelectList.SelectedItem = line;

        }


        /// <summary>
        /// タグ編集完了後に呼ばれる
        /// </summary>
        /// <param name="afterEditList">編集後のタグリスト</param>
        private void OnTagEditFinish(List<TagEditDataSource> afterEditList)
        {
            // A null list releases the busy flag and returns. An empty selection or an unfinished
            // app update also stop before any change.
            if (afterEditList == null)
            {
                this._IsProcessing = false;
                return;
            }

            if (_SelectNoteList.Count == 0)
            {
                return;
            }

            // 同じことするのでリクエスト時のチェックだけ
            if (AppUpdateControl.IsUpdateComplete == false)
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW0031"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Applies the edit on a worker task. The finally block clears the progress indicator
            // and the busy flag on every exit, including the early return when creating a tag
            // fails.
            Task.Factory.StartNew(() =>
            {
                App.InitThread();

                try
                {
                    this._IsProcessing = true;
                    this.StartProgress(ResourceManager.GetMessage("WDVI0033"), true);

                // New tags are created first so that their IDs exist before any note is changed.
                // If one cannot be created, a message is shown and no note is touched.
                IEnumerable<TagEditDataSource> destList = from item in afterEditList where (true == item.IsNew) select (item);
                foreach (TagEditDataSource item in destList.ToArray())
                {
                    //先にIDを抜いておいてから編集する
                    TagListData dest = TagControl.CreateNewTagAsync(item.TagName, null);
                    if (null == dest)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0184", 1000.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        })).Wait();
                        return;
                    }
                    item.TagId = dest.DDC_tlist_tagId;
                }


                // 反映予定のタグIDリスト
                IEnumerable<TagEditDataSource> addList = from item in afterEditList where ((true == item.IsUsed) == true) select (item);
                // 削除予定のタグIDリスト
                IEnumerable<TagEditDataSource> deleteList = from item in afterEditList where ((false == item.IsUsed) == true) select (item);

                // お気に入りのタグIDを取得。アニメーションを出す際に比較に使う
                string favoriteTagId = "";
                // The favorite tag's ID is looked up by its text, so checking or unchecking that
                // tag in the editor also sets or clears the note's favorite flag.
                string favoriteTagText = DDCCode.GetFavoriteTagText();
                IEnumerable<TagListData> favoriteTagList = from item in LocalCacheManager.GetTagList().GetInternalTagData().Values where (item.DDC_tlist_tagText == favoriteTagText) select item;
                if (favoriteTagList.Count() > 0)
                {
                    favoriteTagId = favoriteTagList.ElementAt(0).DDC_tlist_tagId;
                }


                SynchronizationControl.SuspendAllSyncAndWait();

                int errorCount = 0;

                // For each selected note, under the same five-try lock as the favorite toggle,
                // tags with IsUsed true are added if missing and tags with IsUsed false are
                // removed if present. Rows with IsUsed null are left untouched.
                foreach (NotebookListData selectNoteImpl in this._SelectNoteList)
                {
                    NotebookListData ListData = null;
                    bool isUpdateListData = false;
                    for (int retryCount = 0; retryCount < 5; retryCount++)
                    {
                        if (LocalCacheManager.GetUpdateNoteListData(selectNoteImpl.DDC_nlist_notebookId, ref ListData))
                        {
                            isUpdateListData = true;
                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                    }

                    if (!isUpdateListData)
                    {
                        errorCount++;
                        continue;
                    }

                    try
                    {

                        if (ListData == null)
                        {
                            continue;
                        }

                        NoteData tempSelectNote = LocalCacheManager.LoadNotebookDataAsync(selectNoteImpl.DDC_nlist_notebookId);
                        if (tempSelectNote == null)
                    {
                            continue;
                        }

                        //ユーザータグ使用有無
                        bool isUseTag = false;
                        //反映処理
                        foreach (TagEditDataSource addTagIdVIewDataSourceImpl in addList)
                        {
                            if (null == addTagIdVIewDataSourceImpl) continue;

                            if (false == tempSelectNote.DDC_note_exist_tagId(addTagIdVIewDataSourceImpl.TagId))
                    {
                                tempSelectNote.DDC_note_add_tagid(addTagIdVIewDataSourceImpl.TagId);

                                bool isChange;

                                // 追加があればキャッシュ上のノート一覧のインデックス情報も更新しておく
                                if (!TagControl.AddTagListIndexSingle(tempSelectNote, addTagIdVIewDataSourceImpl.TagId, out isChange))
                                {
                                }
                            }

                            //お気に入りマークされているか
                            if (addTagIdVIewDataSourceImpl.TagId == favoriteTagId)
                            {
                                ListData.DDC_nlist_isFavorite = true;
                            }
                            else if (addTagIdVIewDataSourceImpl.IsNotSystemTag)
                            {
                                isUseTag = true;
                            }
                        }

                        // isUseTag is true when at least one checked tag is neither the favorite
                        // tag nor a system tag. It is set whether or not that tag was already on
                        // the note.
                        ListData.DDC_nlist_isUseTag = isUseTag;

                        //除外処理
                        foreach (TagEditDataSource deleteTagIdVIewDataSourceImpl in deleteList)
                        {
                            if (null == deleteTagIdVIewDataSourceImpl) continue;
                            if (tempSelectNote.DDC_note_exist_tagId(deleteTagIdVIewDataSourceImpl.TagId))
                        {
                                tempSelectNote.DDC_note_remove_tagid(deleteTagIdVIewDataSourceImpl.TagId);

                                // キャッシュ上のノート一覧のインデックス情報から削除
                                TagControl.RemoveTagListIndexSingleAsync(tempSelectNote, deleteTagIdVIewDataSourceImpl.TagId);

                                if (deleteTagIdVIewDataSourceImpl.TagId.Equals(favoriteTagId))
                                {
                                    ListData.DDC_nlist_isFavorite = false;
                                }
                            }
                        }

                        // Every note that got this far is marked as waiting for update and the
                        // session is told note data changed, even if no tag was actually added or
                        // removed.
                        ListData.SetStatus(DDCCode.NotebookSyncStatus.WaitUpdate);

                        SessionEntity.IsChangeNoteData = true;

                        try
                        {
                            LocalCacheManager.SaveNotebookDataAsync(tempSelectNote);
                            LocalCacheManager.SaveNotebookListAsync();
                                    }
                        catch
                                    {
                            errorCount++;
                            continue;
                        }
                    }
                    finally
                    {
                        LocalCacheManager.ReleaseNotebookListUpdate(selectNoteImpl.DDC_nlist_notebookId);
                    }
                }

                try
                {
                    LocalCacheManager.SaveTaglistAsync();
                        }
                catch
                        {
                    //タグ一覧の保存は内部的には失敗している
                }
                // Sync is resumed after the tag list is saved. Upload sync starts only when online
                // with a stored auth key, as in the favorite toggle.
                SynchronizationControl.ResumeSync();

                if (Utility.IsOnline() && SessionEntity.AuthKey != null && 0 < SessionEntity.AuthKey.Length)
                {
                    SynchronizationControl.StartSaveSyncAsync();
                }

                if (0 < errorCount)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0185", errorCount.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    })).Wait();
                }
            }
            finally
            {
                this.StopProgress();
                this._IsProcessing = false;
            }
        });
            
        }

        #endregion

        #endregion

        #region ソート

        /// <summary>
        /// ノートリストのソートメソッド
        /// </summary>
        private void SortList()
        {
            // Sorts _StoreData with the session key, picks the page to show, and builds a new
            // NoteListPanel with that page plus previous/next button items. Panel initialization
            // runs on a BackgroundWorker, and noteListPanel_InitializeCompleted then inserts and
            // shows the panel.
            List<AbstractListData> viewList = new List<AbstractListData>();
            IEnumerable<NotebookListData> filterNotes = NotebookControl.SortNoteList(SessionEntity.SortingKey, this._StoreData);

            if (SessionEntity.RestoreViewNotebookId != null)
            {
                // Under sorting keys other than Unknown and last-view-date-descending, the page is
                // moved to the one that contains the note to return to.
                if ((SessionEntity.SortingKey != DDCCode.SortingKey.Unknown) && (SessionEntity.SortingKey != DDCCode.SortingKey.LASTVIEWDATE_DESCENDING))
                {
                    int viewIndex = -1;
                    for (int i = 0; i < filterNotes.Count(); i++)
                    {
                        NotebookListData notebook = filterNotes.ElementAt(i);
                        if (notebook.DDC_nlist_notebookId == SessionEntity.RestoreViewNotebookId)
                        {
                            viewIndex = i;
                            break;
                        }
                    }

                    if (viewIndex != -1)
                    {
                        this._StartItemCount = (int)Math.Floor(((double)viewIndex / PAGINATION_NUM)) * PAGINATION_NUM;
                        if (this._StartItemCount < 0)
                        {
                            this._StartItemCount = 0;
                        }
                    }
                }
            }
            else if (this._PageState != null && this._PageState.ContainsKey(NAVIGATE_KEY_SCROLL_STATE))
            {
                List<double> state = this._PageState[NAVIGATE_KEY_SCROLL_STATE] as List<double>;
                // Otherwise the page offset comes from the saved scroll values. Element 4 is the
                // _StartItemCount that GetScrollState appended.
                if (state != null && 5 <= state.Count)
                {
                    this._StartItemCount = (int)state[4];
                }
            }

            // 該当IDは表示範囲外でも全選択はする
            //ノート一覧の全件（ページング処理前）
            this._AllIdList = (from item in filterNotes select (item.DDC_nlist_notebookId)).ToList();

            // Moves the start to the page holding the note to return to, whatever the sorting key:
            // index 257 gives floor(2.57) × 100 = 200.
            if (SessionEntity.RestoreViewNotebookId != null)
            {
                int viewIndex = -1;
                for (int i = 0; i < filterNotes.Count(); i++)
                {
                    NotebookListData notebook = filterNotes.ElementAt(i);
                    if (notebook.DDC_nlist_notebookId == SessionEntity.RestoreViewNotebookId)
                    {
                        viewIndex = i;
                        break;
                    }
                }

                if (viewIndex != -1)
                {
                    this._StartItemCount = (int)Math.Floor(((double)viewIndex / PAGINATION_NUM)) * PAGINATION_NUM;
                    if (this._StartItemCount < 0)
                    {
                        this._StartItemCount = 0;
                    }
                }
            }

            // _AllIdList, assigned just above, and this count cover every sorted result, not only
            // the page shown.
            this._ViewDataCount = filterNotes.Count();
            // ページネーション処理
            int itemNum = PAGINATION_NUM;
            // Clamps a start beyond the data. With 250 results and start 300, it becomes start 200
            // with 50 items. With 200 results and start 200, it becomes start 100 with 100 items.
            // With no results, both are 0.
            if (this._ViewDataCount < this._StartItemCount + PAGINATION_NUM)
            {
                itemNum = this._ViewDataCount - this._StartItemCount;
                if (itemNum <= 0)
                {
                    if (this._ViewDataCount == 0)
                    {
                        itemNum = 0;
                        this._StartItemCount = 0;
                    }
                    else
                    {
                        int pageNum = this._ViewDataCount / PAGINATION_NUM;
                        if ((this._ViewDataCount % PAGINATION_NUM) == 0)
                        {
                            this._StartItemCount = (pageNum - 1) * PAGINATION_NUM;
                            itemNum = PAGINATION_NUM;
                        }
                        else
                        {
                            this._StartItemCount = pageNum * PAGINATION_NUM;
                            itemNum = (this._ViewDataCount % PAGINATION_NUM);
                        }

                    }
                }
            }
            // Cuts out the page. Start and count are within range here after the clamping above.
            filterNotes = filterNotes.ToList().GetRange(this._StartItemCount, itemNum);


            // A previous-page item is added when the page does not start at 0. A next-page item is
            // added when items exist beyond this page.
            ButtonListData buttonData = new ButtonListData();
            //前ページが存在する場合
            if (this._StartItemCount != 0)
            {
                ButtonListData previousPageButton = new ButtonListData() { ButtonKind = buttonData.GetListkindFromParent("PreviousPageButton") };
                viewList.Add(previousPageButton);
            }
            foreach (NotebookListData filterNote in filterNotes)
            {
                filterNote.RowSpan = LIST_ROW_SPAN;
                filterNote.ColumnSpan = LIST_COLUMN_SPAN;
                viewList.Add(filterNote);
            }
            //次ページが存在する場合
            if (this._StartItemCount + PAGINATION_NUM < this._ViewDataCount)
            {
                ButtonListData nextPageButton = new ButtonListData() { ButtonKind = buttonData.GetListkindFromParent("NextPageButton") };
                viewList.Add(nextPageButton);
            }

            // The old panel is taken out of the container before the new one is created. The new
            // panel stays collapsed until its initialization finishes.
            this.stackSearchResult.Children.Remove(this.noteListPanel);
            this.stackSearchResult.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.noteListPanel = new NoteListPanel(DDCCode.ListDisplayMode.List, viewList, this.stackSearchResult.ActualHeight, this.stackSearchResult.ActualWidth);
            //ノートリストパネル初期化完了
            this.noteListPanel.InitializeCompleted += new NoteListPanel.InitializeCompletedEventHandler(noteListPanel_InitializeCompleted);
            //ノートリストパネルの全件表示完了
            this.noteListPanel.DisplayCompleted += new NoteListPanel.DisplayCompletedEventHandler(noteListPanel_DisplayCompleted);
            //ノートリストパネルでのノートオブジェクトダブルクリックイベント
            this.noteListPanel.DoubleClick += new NoteListPanel.DoubleClickEventHandler(noteListPanel_DoubleClick);
            // ページネーションハンドラ
            this.noteListPanel.PreviousPageClick += new NoteListPanel.PreviousPageClickEventHandler(noteListPanel_PreviousPageCommand);
            this.noteListPanel.NextPageClick += new NoteListPanel.NextPageClickEventHandler(noteListPanel_NextPageCommand);

            this.noteListPanel.Visibility = Visibility.Collapsed;

            // Runs bw_DoWork, which initializes the panel off the UI thread and then refreshes the
            // app bar.
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerAsync();

        }
        #endregion

        #region ソート以外のロジック

        /// <summary>
        /// 選択リストに格納したノートをリストビューで選択
        /// </summary>
        /// <param name="isResetSelect">選択を一度解除するか</param>
        private void SetSelectedNotebookIdList(bool isResetSelect)
        {
            // Selects every note in SessionEntity's selection by ID in the current panel, after
            // optionally clearing the selection first. IDs not on the current page are left for
            // the panel to handle.
            if (isResetSelect)
            {
                noteListPanel.AllNoteDeselect();
            }

            List<string> noteIdList = (from item in SessionEntity.SelectedNotebookListData select (item.DDC_nlist_notebookId)).ToList();
            foreach (string noteId in noteIdList)
            {
                noteListPanel.SelectByNoteId(noteId);
            }
        }

        #endregion

        #region Button状態制御

        /// <summary>
        /// AppBarのボタン、テキストを更新する。
        /// </summary>
        private void UpdateAppbarButton()
        {
            // Runs synchronously on the UI thread, so worker threads may call it. With no results
            // only the back button stays visible. With results but none selected, sort and
            // select-all are shown. With one or more selected, delete, deselect, favorite, tag
            // edit and advantage are added. The servicer button always follows
            // _IsViewServicerCommand.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                int selectedNum = this._SelectNoteList.Count();

                if (this._StoreData.Count == 0)
                {
                    BackButton.Visibility = Visibility.Visible;
                    LeftSpliter.Visibility = Visibility.Collapsed;
                    DeleteNoteAppBarButton.Visibility = Visibility.Collapsed;
                    SortAppBarButtonGrid.Visibility = Visibility.Collapsed;
                    ServicerAppBarButton.Visibility = Visibility.Collapsed;
                    AllSelectAppBarButton.Visibility = Visibility.Collapsed;
                    AllResetAppBarButton.Visibility = Visibility.Collapsed;
                    FavoriteAppBarButton.Visibility = Visibility.Collapsed;
                    TagEditAppBarButton.Visibility = Visibility.Collapsed;
                    AdvantageAppBarButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    LeftSpliter.Visibility = Visibility.Visible;
                    switch (selectedNum)
                    {
                        case 0:
                            BackButton.Visibility = Visibility.Visible;
                            DeleteNoteAppBarButton.Visibility = Visibility.Collapsed;
                            SortAppBarButtonGrid.Visibility = Visibility.Visible;
                            if (_IsViewServicerCommand)
                            {
                                ServicerAppBarButton.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                ServicerAppBarButton.Visibility = Visibility.Collapsed;
                            }
                            AllSelectAppBarButton.Visibility = Visibility.Visible;
                            AllResetAppBarButton.Visibility = Visibility.Collapsed;
                            FavoriteAppBarButton.Visibility = Visibility.Collapsed;
                            TagEditAppBarButton.Visibility = Visibility.Collapsed;
                            AdvantageAppBarButton.Visibility = Visibility.Collapsed;

                            break;
                        case 1:
                            BackButton.Visibility = Visibility.Visible;
                            DeleteNoteAppBarButton.Visibility = Visibility.Visible;
                            SortAppBarButtonGrid.Visibility = Visibility.Visible;
                            if (_IsViewServicerCommand)
                            {
                                ServicerAppBarButton.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                ServicerAppBarButton.Visibility = Visibility.Collapsed;
                            }

                            AllSelectAppBarButton.Visibility = Visibility.Visible;
                            AllResetAppBarButton.Visibility = Visibility.Visible;
                            FavoriteAppBarButton.Visibility = Visibility.Visible;
                            TagEditAppBarButton.Visibility = Visibility.Visible;
                            AdvantageAppBarButton.Visibility = Visibility.Visible;
                            break;
                        default:
                            BackButton.Visibility = Visibility.Visible;
                            DeleteNoteAppBarButton.Visibility = Visibility.Visible;
                            SortAppBarButtonGrid.Visibility = Visibility.Visible;
                    if (_IsViewServicerCommand)
                    {
                        ServicerAppBarButton.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                ServicerAppBarButton.Visibility = Visibility.Collapsed;
                            }

                            AllSelectAppBarButton.Visibility = Visibility.Visible;
                            AllResetAppBarButton.Visibility = Visibility.Visible;
                            FavoriteAppBarButton.Visibility = Visibility.Visible;
                            TagEditAppBarButton.Visibility = Visibility.Visible;
                            AdvantageAppBarButton.Visibility = Visibility.Visible;
                            break;
                    }
                }
            }));
        }

        #endregion


        /// <summary>
        /// リストビューにフォーカスを設定
        /// プログラムからの制御用
        /// </summary>
        public void SetFocusListGrid()
        {
            // Moves keyboard focus to the panel's list grid. Delete calls this before showing its
            // confirmation dialog.
            noteListPanel.ListGrid.Focus();
        }
    }
}
