/*
 * Hosts a list of note items in one of four ListBoxes, chosen by the display mode, and reports
 * loading, selection, double-click and paging actions to its owner through events. A caller
 * constructs it with a mode and list data, then calls Initialize, which builds one Note per data
 * item (directly when already on the main window's dispatcher thread, otherwise queued there at
 * Background priority) and binds the shared NoteList to the CollectionViewSource for the mode;
 * InitializeCompleted fires once the number of built notes reaches the number of data items.
 * Setting DisplayMode rebinds the same NoteList, shows the matching ListBox and collapses the
 * others. Selection changes are filtered so that items which must not be selected are dropped
 * again, and the accepted additions and the removals are passed to SelectedChanged. Each ListBox's
 * inner ScrollViewer is looked up on resize, and its vertical offset is kept per mode so it can be
 * restored after a resize or saved and reapplied as percentages.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Component;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages;
using System.Windows.Data;
/*----------------------------------------------------------------------------*/
/*----------------------------------------------------------------------------*/
using System.Windows.Automation.Provider;
using System.Windows.Automation.Peers;
/*----------------------------------------------------------------------------*/

namespace Pelvitia.MyCloudBoard.Device.Desktop
{
    /// <summary>
    /// NoteListPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class NoteListPanel : UserControl
    {
        /// <summary>
        /// Raised through InitializeCompleted when the count of built notes reaches the number of
        /// stored data items, or at once from Initialize when there is no data.
        /// </summary>
        public delegate void InitializeCompletedEventHandler(NoteListPanel sender, EventArgs e);
        /// <summary>
        /// Raised through DisplayCompleted from page_Loaded, which detaches itself before raising
        /// it, so the owner hears of it once per panel.
        /// </summary>
        public delegate void DisplayCompletedEventHandler(NoteListPanel sender, EventArgs e);
        /// <summary>
        /// Besides the raw ListBox event data, handlers get the data items that became selected and
        /// those that stopped being selected; items the panel refuses (calendar, spacer, page
        /// buttons, notebooks whose details are not downloaded, summaries not parsed) never appear
        /// in the added list.
        /// </summary>
        public delegate void SelectedChangedEventHandler(NoteListPanel sender, SelectedChangedEventArgs e,List<Data.AbstractListData> additemList,List<Data.AbstractListData> removeItemList);
        /// <summary>
        /// Raised when a notebook or summary Note reports a double click, with that Note in the
        /// event data.
        /// </summary>
        public delegate void DoubleClickEventHandler(NoteListPanel sender, DoubleClickEventArgs e);
        /// <summary>
        /// Both paging events are relayed from page-button items: a click on the item, Enter in
        /// ListKeyUp through the note's click handler, or selection while Space is held in
        /// ListBox_SelectionChanged; the panel is passed as sender.
        /// </summary>
        public delegate void PreviousPageClickEventHandler(NoteListPanel sender, EventArgs e);
        public delegate void NextPageClickEventHandler(NoteListPanel sender, EventArgs e);

        /// <summary>
        /// Fixed item sizes for the random, thumbnail and list layouts, in WPF device-independent
        /// units.
        /// </summary>
        public const double NoteRandomHeight = 155;
        public const double NoteRandomWidth = 155;

        public const double NoteThumbnailHeight = 220;
        public const double NoteThumbnailWidth = 220;

        public const double NoteListHeight = 80;
        public const double NoteListWidth = 300;

        public const double NoteRandomMargin = 5;
        public const double NoteThumbnailMargin = 5;
        public const double NoteListMargin = 5;

        public const double NoteListLabelHeight = 20;

        public const double NoteSpacing = 10;

        /// <summary>
        /// Size handed in by the sizing constructors and by Display; the constructor without sizes
        /// leaves both at 0.
        /// </summary>
        private double NoteListPanelHeight;
        private double NoteListPanelWidth;

        /// <summary>
        /// 初期化完了の通知を受けるイベントハンドラを定義。
        /// </summary>
        public event InitializeCompletedEventHandler InitializeCompleted;
        /// <summary>
        /// 複数のNoteのロード完了の通知を受けるイベントハンドラを定義。
        /// </summary>
        public event DisplayCompletedEventHandler DisplayCompleted;
        /// <summary>
        /// 選択中NoteListの内容が変更されたイベント
        /// </summary>
        public event SelectedChangedEventHandler SelectedChanged;
        /// <summary>
        /// ダブルクリックイベント
        /// </summary>
        public event DoubleClickEventHandler DoubleClick;

        public event PreviousPageClickEventHandler PreviousPageClick;

        public event NextPageClickEventHandler NextPageClick;

        /// <summary>
        /// Inner ScrollViewer of each ListBox, filled in by scrollBarSetting once the templates
        /// exist and null until then; the wheel, save and restore paths check for null before use.
        /// </summary>
        private ScrollViewer scrollBarThumbnailGroup = null;
        private ScrollViewer scrollBarThumbnail = null;
        private ScrollViewer scrollBarList = null;
        private ScrollViewer scrollBarSummarize = null;
        /// <summary>
        /// Last vertical offset seen in each mode, written by ScrollChanged_ScrollViewer and
        /// reapplied by SizeChanged_ScrollViewer after the viewer is resized.
        /// </summary>
        private double scrollBarThumbnailGroupVerticalOffset;
        private double scrollBarThumbnailVerticalOffset;
        private double scrollBarListVerticalOffset;
        private double scrollBarSummarizeVerticalOffset;
        /// <summary>
        /// ChangedListBox is set to the ListBox for the current display mode, looked up again
        /// rather than taken from the event sender; args is the unchanged WPF selection event.
        /// </summary>
        public class SelectedChangedEventArgs : EventArgs
        {
            public ListBox ChangedListBox { get; set; }
            public SelectionChangedEventArgs args { get; set; }
        }
        public class DoubleClickEventArgs : EventArgs
        {
            public Note DoubleClickedNote { get; set; }
        }

        /// <summary>
        /// ノート集描画方法
        /// </summary>
        private DDCCode.ListDisplayMode _DisplayMode { set; get; }
        /// <summary>
        /// The constructors assign _DisplayMode directly, so StyleChange, which swaps the visible
        /// ListBox and rebinds NoteList, runs only when a caller sets this property; the setter
        /// waits until StyleChange has run on the dispatcher.
        /// </summary>
        public DDCCode.ListDisplayMode DisplayMode
        {
            get { return _DisplayMode; }
            set
            {
                _DisplayMode = value;
                StyleChange();
            }
        }

        /// <summary>
        /// ノート集の内容
        /// </summary>
        private List<Note> noteList = new List<Note>();


        /// <summary>
        /// ノートが選択されているか
        /// </summary>
        private bool isNoteSelected;
        public bool IsNoteSelected
        {
            get { return this.isNoteSelected; }
        }

        /// <summary>
        /// The same list instance is bound as the CollectionViewSource source and walked by
        /// StyleChange and ControlComment, so a caller that changes it changes what those see.
        /// </summary>
        public List<Note> NoteList
        {
            get { return noteList; }
        }

        /// <summary>
        /// 選択中ノートのIDを返す
        /// </summary>
        public List<string> SelectedNoteIdList
        {
            // Only notebook notes are included, because GetSelectedItems drops every other kind;
            // the order follows the active ListBox's SelectedItems.
            get
            {
                List<string> resultId = new List<string>();
                List<Note> selectedNote = GetSelectedItems();
                foreach (var target in selectedNote)
                {
                    resultId.Add(target.NotebookId);
                }
                return resultId;
            }
        }

        /// <summary>
        /// Data items that Initialize turns into notes, one Note per entry in order; its Count is
        /// the target the completion counter is compared against.
        /// </summary>
        private List<AbstractListData> _StoreData = new List<AbstractListData>();
        public List<AbstractListData> StoreData
        {
            get { return _StoreData; }
        }

        /// <summary>
        /// Listbox表示数(スクロールで見えていないNote除く)
        /// </summary>
        private int noteCounter { set; get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="displayMode"></param>
        public NoteListPanel(DDCCode.ListDisplayMode displayMode)
        {
            // This overload sets no panel size and keeps the empty initial _StoreData, so a later
            // Initialize builds no notes and raises InitializeCompleted at once.
            InitializeComponent();
            this._DisplayMode = displayMode;
            this.noteList = new List<Note>();

            // 選択された個数
            this.isNoteSelected = false;

            // The same handlers serve all four ListBoxes: Enter handling acts on the ListBox that
            // raised the key, while wheel handling picks the scroll viewer from _DisplayMode.
            ThumbnailViewGroupList.KeyUp += new KeyEventHandler(this.ListKeyUp);
            ThumbnailViewList.KeyUp += new KeyEventHandler(this.ListKeyUp);
            ListViewList.KeyUp += new KeyEventHandler(this.ListKeyUp);
            SummarizeViewList.KeyUp += new KeyEventHandler(this.ListKeyUp);

            ThumbnailViewGroupList.PreviewMouseWheel += new MouseWheelEventHandler(List_PreviewMouseWheel);
            ThumbnailViewList.PreviewMouseWheel += new MouseWheelEventHandler(List_PreviewMouseWheel);
            ListViewList.PreviewMouseWheel += new MouseWheelEventHandler(List_PreviewMouseWheel);
            SummarizeViewList.PreviewMouseWheel += new MouseWheelEventHandler(List_PreviewMouseWheel);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="displayMode"></param>
        public NoteListPanel(DDCCode.ListDisplayMode displayMode, List<NotebookListData> argStoreData, double height, double width)
        {
            this.NoteListPanelHeight = height;
            this.NoteListPanelWidth = width;

            InitializeComponent();

            // Copies the caller's items into the panel's own list, so later changes to
            // argStoreData do not reach the panel.
            this._StoreData.Clear();

            foreach (var item in argStoreData)
            {
                this._StoreData.Add(item);
            }
            this._DisplayMode = displayMode;
            this.noteList = new List<Note>();

            // 選択された個数
            this.isNoteSelected = false;

            ThumbnailViewGroupList.KeyUp += new KeyEventHandler(this.ListKeyUp);
            ThumbnailViewList.KeyUp += new KeyEventHandler(this.ListKeyUp);
            ListViewList.KeyUp += new KeyEventHandler(this.ListKeyUp);
            SummarizeViewList.KeyUp += new KeyEventHandler(this.ListKeyUp);

            ThumbnailViewGroupList.PreviewMouseWheel += new MouseWheelEventHandler(List_PreviewMouseWheel);
            ThumbnailViewList.PreviewMouseWheel += new MouseWheelEventHandler(List_PreviewMouseWheel);
            ListViewList.PreviewMouseWheel += new MouseWheelEventHandler(List_PreviewMouseWheel);
            SummarizeViewList.PreviewMouseWheel += new MouseWheelEventHandler(List_PreviewMouseWheel);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="displayMode"></param>
        public NoteListPanel(DDCCode.ListDisplayMode displayMode, List<AbstractListData> argStoreData, double height, double width)
        {
            this.NoteListPanelHeight = height;
           this.NoteListPanelWidth = width;

            InitializeComponent();

            // Unlike the NotebookListData overload, this keeps the caller's list itself, so items
            // the caller adds or removes afterwards change what Initialize builds and the count
            // that completion waits for.
            this._StoreData = argStoreData;
            this._DisplayMode = displayMode;
            this.noteList = new List<Note>();

            // 選択された個数
            this.isNoteSelected = false;

            ThumbnailViewGroupList.KeyUp += new KeyEventHandler(this.ListKeyUp);
            ThumbnailViewList.KeyUp += new KeyEventHandler(this.ListKeyUp);
            ListViewList.KeyUp += new KeyEventHandler(this.ListKeyUp);
            SummarizeViewList.KeyUp += new KeyEventHandler(this.ListKeyUp);

            ThumbnailViewGroupList.PreviewMouseWheel += new MouseWheelEventHandler(List_PreviewMouseWheel);
            ThumbnailViewList.PreviewMouseWheel += new MouseWheelEventHandler(List_PreviewMouseWheel);
            ListViewList.PreviewMouseWheel += new MouseWheelEventHandler(List_PreviewMouseWheel);
            SummarizeViewList.PreviewMouseWheel += new MouseWheelEventHandler(List_PreviewMouseWheel);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            App.InitThread();

            // Resets the completion counter so that a repeated Initialize counts afresh against
            // _StoreData.Count.
            this.noteCounter = 0;

            // Queued at Render priority on the panel's own dispatcher, so the top-left alignment
            // is applied after the current work there rather than at this point.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                this.HorizontalAlignment = HorizontalAlignment.Left;
                this.VerticalAlignment = VerticalAlignment.Top;
            }));

            int index = 0;
            try
            {
                // Notes are always built on the main window's dispatcher thread, since each Note
                // carries WPF elements; the loop only decides whether to build now or to queue.
                Dispatcher dis = MainWindow.GetInstance().Dispatcher;
                foreach (AbstractListData notebookListData in this._StoreData)
                {
                    Action act = null;
                    // When already on that thread each note is built synchronously in data order;
                    // example: three items give NoteInitialize(0), (1) and (2) before the loop
                    // ends.
                    if (dis.CheckAccess())
                    {
                        // 指定したスレッドがDispatcherのスレッドである場合指定されたコードを同期実行します。
                        // このケースでは直接指定スレッドを呼び出します
                        NoteInitialize(index, notebookListData);
                    }
                    else
                    {
                        // 非同期で指定した優先順位にてイベントキューの一番後尾にデリゲートを登録。
                        int noteIndex = index;
                        AbstractListData noteData = notebookListData;
                        // The lambda uses noteIndex and noteData, copies made inside this
                        // iteration, because index is incremented after queuing; capturing index
                        // itself would give every queued call its value at the time the call
                        // finally runs.
                        act = new Action(() => NoteInitialize(noteIndex, noteData));
                        // Background priority runs below input and rendering, so queued notes are
                        // built while the UI keeps responding; calls queued at equal priority run
                        // in queue order, which keeps the notes in data order.
                        dis.BeginInvoke(act, DispatcherPriority.Background);
                    }
                    index++;
                }
                // Queued after every note at the same Background priority, so when the loop ran
                // off-thread the binding happens only after all queued notes are in NoteList.
                // Thumbnail modes fall to default and bind NormalGroupListSource, as StyleChange
                // does, and the sources the mode doesn't use are cleared.
                dis.BeginInvoke(new Action(() =>
                {
                    //ラジオボタンクリック時の表示切替
                    switch (this._DisplayMode)
                    {
                        case DDCCode.ListDisplayMode.ThumbnailGroup:
                            ((CollectionViewSource)Resources["CalendarGroupListSource"]).Source = NoteList;
                            ((CollectionViewSource)Resources["NormalGroupListSource"]).Source = null;
                            ((CollectionViewSource)Resources["SummarizeListSource"]).Source = null;
                            break;
                        case DDCCode.ListDisplayMode.Summarize:
                            ((CollectionViewSource)Resources["CalendarGroupListSource"]).Source = null;
                            ((CollectionViewSource)Resources["NormalGroupListSource"]).Source = null;
                            ((CollectionViewSource)Resources["SummarizeListSource"]).Source = NoteList;
                            break;
                        case DDCCode.ListDisplayMode.List:
                        default:
                            ((CollectionViewSource)Resources["CalendarGroupListSource"]).Source = null;
                            ((CollectionViewSource)Resources["NormalGroupListSource"]).Source = NoteList;
                            ((CollectionViewSource)Resources["SummarizeListSource"]).Source = null;
                            break;
                    }
                }), DispatcherPriority.Background);
            }
            catch (Exception)
            {
            }

            // With no data no NoteInitialize ever runs, so the counter is advanced here once: 0 <=
            // 1 holds and InitializeCompleted is raised.
            if(this._StoreData.Count == 0)
            {
                note_NoteInitializeCompleted(null, null);
            }
        }

        /// <summary>
        /// 全選択処理
        /// </summary>
        public void AllNoteSelect()
        {
            // Selects every item in the active ListBox; the resulting SelectionChanged passes
            // through ListBox_SelectionChanged, which takes calendar, spacer and page-button items
            // and unready notebooks or summaries out again, so the final selection can be smaller
            // than the list. Modes not listed do nothing.
            switch (this._DisplayMode)
            {
                case DDCCode.ListDisplayMode.ThumbnailGroup:
                    ThumbnailViewGroupList.SelectAll();
                    break;

                case DDCCode.ListDisplayMode.Thumbnail:
                case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                case DDCCode.ListDisplayMode.ThumbnailPhotobook:
                    ThumbnailViewList.SelectAll();
                    break;

                case DDCCode.ListDisplayMode.List:
                case DDCCode.ListDisplayMode.Summarize2List:
                    ListViewList.SelectAll();
                    break;

                case DDCCode.ListDisplayMode.Summarize:
                    SummarizeViewList.SelectAll();
                    break;
            }
        }
        /// <summary>
        /// 全選択解除処理
        /// </summary>
        public void AllNoteDeselect()
        {
            // Clearing the active ListBox raises SelectionChanged with the removed items, which
            // lets ListBox_SelectionChanged hide their selection icons and report them to
            // SelectedChanged.
            switch (this._DisplayMode)
            {
                case DDCCode.ListDisplayMode.ThumbnailGroup:
                    ThumbnailViewGroupList.UnselectAll();
                    break;
                case DDCCode.ListDisplayMode.Thumbnail:
                case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                case DDCCode.ListDisplayMode.ThumbnailPhotobook:
                    ThumbnailViewList.UnselectAll();
                    break;
                case DDCCode.ListDisplayMode.List:
                case DDCCode.ListDisplayMode.Summarize2List:
                    ListViewList.UnselectAll();
                    break;
                case DDCCode.ListDisplayMode.Summarize:
                    SummarizeViewList.UnselectAll();
                    break;
            }
        }

        /// <summary>
        /// Shows each notebook's summary panel according to its DDC_nlist_isViewSummary flag,
        /// converted to a Visibility by HomeSummaryVisibilityConverter; every non-notebook item has
        /// its summary panel collapsed.
        /// </summary>
        public void ControlComment()
        {
            var converter = new HomeSummaryVisibilityConverter();
            foreach (Note target in NoteList)
            {
                if (target.ListData.IsNotebook)
                {
                    // this.Visibility.GetType() yields typeof(Visibility), passed as the
                    // converter's target type; parameter and culture are passed as null.
                    target.SummaryPanel.Visibility = (Visibility)converter.Convert(((NotebookListData)target.ListData).DDC_nlist_isViewSummary,
                                                                                   this.Visibility.GetType(), null, null);
                }
                else
                {
                    target.SummaryPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Builds one Note for a data item with the panel's current mode, hooks the handler for its
        /// kind, appends it to NoteList and advances the completion counter; items that match none
        /// of the kind checks get no handler.
        /// </summary>
        private void NoteInitialize(int index, AbstractListData data)
        {
            Note note = new Note(this._DisplayMode, data);

            if (data.IsNotebook || data.IsSummarize)
            {
                // ダブルクリック時のイベントハンドル
                note.NoteDoubleClick += new Note.NoteDoubleClickEventHandler(note_NoteDoubleClick);
            }
            else if (data.IsPreviousPageButton)
            {
                note.NoteClick += Click_PreviousPageCommand;
            }
            else if (data.IsNextPageButton)
            {
                note.NoteClick += Click_NextPageCommand;
            }
            // Index is the item's position in _StoreData, taken from Initialize's loop counter; it
            // matches the position in NoteList as long as notes are built in data order.
            note.Index = index;

            this.NoteList.Add(note);

            // The Note is complete as soon as its constructor returns, so it is counted here
            // directly; the counter ignores sender and args.
            note_NoteInitializeCompleted(null, null);

            note = null;
        }
        /// <summary>
        /// 単一ノートのロード完了イベントを受けて、全てのノートのロードが完了した時にDisplayCompletedイベントを上げる。
        /// </summary>
        /// <param name="sender">recipeListNoteのnote</param>
        /// <param name="e"></param>
        private void note_NoteInitializeCompleted(Note sender, EventArgs e)
        {
            // ノートがロード完了した個数+1
            if (this._StoreData.Count <= ++noteCounter)
            {
                // The counter is incremented before the comparison, so with three items the calls
                // see 1, 2 and 3 and the third raises InitializeCompleted; any call after the
                // count has been reached raises it again.
                EventArgs args = new EventArgs();
                this.InitializeCompleted(this, args);
            }
        }

        /// <summary>
        /// 表示完了を通知するためのLoadedイベント
        /// </summary>
        private void page_Loaded(object sender, EventArgs e)
        {
            // 一度だけ通知するため解除
            this.ListGrid.Loaded -= this.page_Loaded;

            EventArgs args = new EventArgs();
            this.DisplayCompleted(this, args);
        }

        private void note_NoteDoubleClick(Note sender, Note.NoteDoubleClickEventArgs e)
        {
            // Relays a note's double click as the panel's own event, with the note as
            // DoubleClickedNote and the panel as sender.
            DoubleClickEventArgs args = new DoubleClickEventArgs();
            args.DoubleClickedNote = sender;
            this.DoubleClick(this, args);
            args = null;
        }

        /// <summary>
        /// Both page handlers drop the incoming sender and report the panel instead, passing the
        /// received EventArgs through unchanged.
        /// </summary>
        private void Click_PreviousPageCommand(object sender,EventArgs e)
        {
            this.PreviousPageClick(this, e);
        }
        private void Click_NextPageCommand(object sender, EventArgs e)
        {
            this.NextPageClick(this, e);
        }

        /// <summary>
        /// ListのKeyUpイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListKeyUp(object sender, KeyEventArgs e)
        {
            // Handles only Enter, and only while the main window shows HomePage or SearchPage; if
            // the current page type can't be read the key is ignored.
            ListBox senderListBox = (ListBox)sender;
            Type currentPage;

            // Enterキー押下時
            try
            {
                currentPage = MainWindow.GetInstance().GetCurrentPageType();
            }
            catch
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Return: //Enterキー押下時
                    if (typeof(HomePage) == currentPage ||
                        typeof(SearchPage) == currentPage)
                    {
                        if (senderListBox.SelectedItems.Count == 0)
                        {
                            return;
                        }
                        // When several items are selected, only the last entry of SelectedItems is
                        // acted on.
                        Note selectTarget = (Note)senderListBox.SelectedItems[senderListBox.SelectedItems.Count - 1];
                        // Notebook items are opened through the note's own double-click handler
                        // and page buttons through its click handler, so Enter takes the same path
                        // as the mouse; summary items and other kinds do nothing here.
                        if (selectTarget.ListData.IsNotebook)
                        {
                            //遷移処理
                            selectTarget.Note_MouseDoubleClick(selectTarget, new RoutedEventArgs());
                        }
                        else if(selectTarget.ListData.IsPreviousPageButton || selectTarget.ListData.IsNextPageButton)
                        {
                            selectTarget.Note_MouseClick(selectTarget, new RoutedEventArgs());
                        }
                        break;
                    }
                    else
                    {
                        return;
                    }

                default:
                    return;
            }
        }
        /// <summary>
        /// Scrolls the active mode's viewer by the wheel delta with its sign flipped, so a positive
        /// delta (wheel turned away from the user) lowers the offset; example: offset 300 and delta
        /// 120 give 180. The horizontal offset is reset to 0 on every step, and nothing happens
        /// until scrollBarSetting has found the viewer.
        /// </summary>
        private void List_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            switch (this._DisplayMode)
            {
                case DDCCode.ListDisplayMode.ThumbnailGroup:
                    if (scrollBarThumbnailGroup != null)
                    {
                        scrollBarThumbnailGroup.ScrollToHorizontalOffset(0);
                        scrollBarThumbnailGroup.ScrollToVerticalOffset(scrollBarThumbnailGroup.VerticalOffset + e.Delta * -1);
                    }
                    break;
                case DDCCode.ListDisplayMode.Thumbnail:
                case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                case DDCCode.ListDisplayMode.ThumbnailPhotobook:
                    if (scrollBarThumbnail != null)
                    {
                        scrollBarThumbnail.ScrollToHorizontalOffset(0);
                        scrollBarThumbnail.ScrollToVerticalOffset(scrollBarThumbnail.VerticalOffset + e.Delta * -1);
                    }
                    break;
                case DDCCode.ListDisplayMode.List:
                case DDCCode.ListDisplayMode.Summarize2List:
                    if (scrollBarList != null)
                    {
                        scrollBarList.ScrollToHorizontalOffset(0);
                        scrollBarList.ScrollToVerticalOffset(scrollBarList.VerticalOffset + e.Delta * -1);
                    }
                    break;
                case DDCCode.ListDisplayMode.Summarize:
                    if (scrollBarSummarize != null)
                    {
                        scrollBarSummarize.ScrollToHorizontalOffset(0);
                        scrollBarSummarize.ScrollToVerticalOffset(scrollBarSummarize.VerticalOffset + e.Delta * -1);
                    }
                    break;
            }
        }

        /// <summary>
        /// スタイル変更用
        /// </summary>
        public void StyleChange()
        {
            // Runs on the panel's dispatcher at Render priority, and the caller waits until it has
            // run, so the switch is in place when this method returns.
            this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
            {
                // 新リスト表示形式でリストビューを作成する。
                switch (this._DisplayMode)
                {
                    // Setting Source to null and then back to the same NoteList makes the
                    // CollectionViewSource build a fresh view; assigning the same reference alone
                    // would not count as a change.
                    case DDCCode.ListDisplayMode.ThumbnailGroup:
                        ((CollectionViewSource)Resources["CalendarGroupListSource"]).Source = null;
                        ((CollectionViewSource)Resources["CalendarGroupListSource"]).Source = NoteList;
                        // Exactly one of the four ListBoxes is left visible for each handled mode;
                        // a mode outside these cases leaves sources and visibility as they were.
                        ThumbnailViewGroupList.Visibility = Visibility.Visible;
                        ThumbnailViewList.Visibility = Visibility.Collapsed;
                        ListViewList.Visibility = Visibility.Collapsed;
                        SummarizeViewList.Visibility = Visibility.Collapsed;
                        break;
                    case DDCCode.ListDisplayMode.Thumbnail:
                    case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                    case DDCCode.ListDisplayMode.ThumbnailPhotobook:
                        ((CollectionViewSource)Resources["NormalGroupListSource"]).Source = null;
                        ((CollectionViewSource)Resources["NormalGroupListSource"]).Source = NoteList;
                        ThumbnailViewGroupList.Visibility = Visibility.Collapsed;
                        ThumbnailViewList.Visibility = Visibility.Visible;
                        ListViewList.Visibility = Visibility.Collapsed;
                        SummarizeViewList.Visibility = Visibility.Collapsed;
                        break;
                    case DDCCode.ListDisplayMode.List:
                    case DDCCode.ListDisplayMode.Summarize2List:
                        ((CollectionViewSource)Resources["NormalGroupListSource"]).Source = null;
                        ((CollectionViewSource)Resources["NormalGroupListSource"]).Source = NoteList;
                        ThumbnailViewGroupList.Visibility = Visibility.Collapsed;
                        ThumbnailViewList.Visibility = Visibility.Collapsed;
                        ListViewList.Visibility = Visibility.Visible;
                        SummarizeViewList.Visibility = Visibility.Collapsed;
                        break;
                    case DDCCode.ListDisplayMode.Summarize:
                        ((CollectionViewSource)Resources["SummarizeListSource"]).Source = null;
                        ((CollectionViewSource)Resources["SummarizeListSource"]).Source = NoteList;
                        ThumbnailViewGroupList.Visibility = Visibility.Collapsed;
                        ThumbnailViewList.Visibility = Visibility.Collapsed;
                        ListViewList.Visibility = Visibility.Collapsed;
                        SummarizeViewList.Visibility = Visibility.Visible;
                        break;
                }
                // Each Note is given the new mode too, so every note holds the same mode as the
                // panel.
                foreach (Note target in NoteList)
                {
                    target.DisplayMode = _DisplayMode;
                }

                // Stretch alignment with NaN height and width lets the panel take the size its
                // parent gives it, replacing the top-left alignment that Initialize sets.
                this.HorizontalAlignment = HorizontalAlignment.Stretch;
                this.VerticalAlignment = VerticalAlignment.Stretch;
                this.Height = double.NaN;
                this.Width = double.NaN;
            }));
        }

        /// <summary>
        /// リスト表示を作成する
        /// </summary>
        public void Display(double height, double width)
        {
            // Stores the given size and switches the panel to stretch with automatic size; unlike
            // StyleChange it changes neither the bound list nor the visible ListBox, and it runs
            // on the caller's thread.
            this.NoteListPanelHeight = height;
            this.NoteListPanelWidth = width;

            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.Height = double.NaN;
            this.Width = double.NaN;
        }

        /// <summary>
        /// 指定のnoteが表示される位置までスクロールをさせる
        /// </summary>
        /// <param name="item"></param>
        public void ScrollIntoView(Note item)
        {
            // For the non-group lists the item is first made the current item of the list's view
            // and then scrolled to; in ThumbnailGroup mode it is only scrolled to. Any exception
            // is swallowed and the call simply returns.
            try
            {
                switch (this._DisplayMode)
                {
                    case DDCCode.ListDisplayMode.ThumbnailGroup:
                        ThumbnailViewGroupList.ScrollIntoView(item);
                        break;
                    case DDCCode.ListDisplayMode.Thumbnail:
                    case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                    case DDCCode.ListDisplayMode.ThumbnailPhotobook:
                        ThumbnailViewList.Items.MoveCurrentTo(item);
                        ThumbnailViewList.ScrollIntoView(item);
                        break;
                    case DDCCode.ListDisplayMode.List:
                    case DDCCode.ListDisplayMode.Summarize2List:
                        ListViewList.Items.MoveCurrentTo(item);
                        ListViewList.ScrollIntoView(item);
                        break;
                    case DDCCode.ListDisplayMode.Summarize:
                        SummarizeViewList.Items.MoveCurrentTo(item);
                        SummarizeViewList.ScrollIntoView(item);
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 指定のnoteが表示される位置までスクロールをさせる
        /// </summary>
        /// <param name="targetId"></param>
        public void ScrollIntoView(string targetId)
        {
            // Null or empty ids are ignored; otherwise the first item whose id matches is scrolled
            // into view, comparing NotebookId for notebook items and TagId for summary items, so
            // each kind is matched only on its own id.
            if (targetId == null || targetId.Length == 0)
            {
                return;
            }
            ListBox list = GetListBoxByDisplayMode();
            try
            {
                if (list != null)
                {
                    for (int i = 0; i < list.Items.Count; i++)
                    {
                        Note targetNote = (Note)list.Items[i];
                        if (targetNote.ListData.IsNotebook && targetId == targetNote.NotebookId)
                        {
                            list.ScrollIntoView(targetNote);
                            break;
                        }
                        else if (targetNote.ListData.IsSummarize && targetId == targetNote.TagId)
                        {
                            list.ScrollIntoView(targetNote);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Maps the mode to the ListBox that StyleChange makes visible; any other mode returns
        /// null, which the lookup and selection methods treat as having no list.
        /// </summary>
        private ListBox GetListBoxByDisplayMode()
        {
            switch (this._DisplayMode)
            {
                case DDCCode.ListDisplayMode.ThumbnailGroup:
                    return ThumbnailViewGroupList;
                case DDCCode.ListDisplayMode.Thumbnail:
                case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                case DDCCode.ListDisplayMode.ThumbnailPhotobook:
                    return ThumbnailViewList;
                case DDCCode.ListDisplayMode.List:
                case DDCCode.ListDisplayMode.Summarize2List:
                    return ListViewList;
                case DDCCode.ListDisplayMode.Summarize:
                    return SummarizeViewList;
            }
            return null;
        }

        

        /// <summary>
        /// 指定したnoteIdで、一致するnoteを選択状態にする
        /// （UI複数選択非対応のため、サーバ側２回読み込み時のみ使用）
        /// </summary>
        /// <param name="idList"></param>
        public void SelectByNoteId(List<string> idList)
        {
            //重複を避けるため、別領域を作成
            List<string> targetIdList = new List<string>();
            // The ids are copied before the loop, so if idList is changed while selections are
            // being added, for example inside a SelectedChanged handler, the enumeration does not
            // throw.
            foreach (string targetId in idList)
            {
                targetIdList.Add(targetId);
            }

            //選択データを追加する
            foreach (string targetId in targetIdList)
            {
                // Each id selects at most one item, and ids without a match are skipped.
                SelectByNoteId(targetId);
            }
        }

        /// <summary>
        /// 指定したnoteIdで、一致するnoteを選択状態にする
        /// </summary>
        /// <param name="noteId"></param>
        public void SelectByNoteId(string noteId)
        {
            // Matches NotebookId on every item regardless of kind and stops at the first hit.
            // Adding to SelectedItems raises SelectionChanged, so ListBox_SelectionChanged may
            // take the item out again, for example a notebook whose details have not finished
            // downloading.
            ListBox list = GetListBoxByDisplayMode();
            if (list != null)
            {
                for (int i = 0; i < list.Items.Count; i++)
                {
                    Note targetNote = (Note)list.Items[i];
                    if (noteId == targetNote.NotebookId)
                    {
                        //選択データを追加する
                        list.SelectedItems.Add(list.Items[i]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 指定したnoteIdの選択を解除する
        /// </summary>
        /// <param name="idList"></param>
        public void UnSelectByNoteId(List<string> idList)
        {
            // Same copy-then-loop as SelectByNoteId, but any exception, including the one from a
            // null idList, is swallowed.
            try
            {
                //重複を避けるため、別領域を作成
                List<string> targetIdList = new List<string>();
                foreach (string targetId in idList)
                {
                    targetIdList.Add(targetId);
                }

                //選択データを削除する
                foreach (string targetId in targetIdList)
                {
                    UnSelectByNoteId(targetId);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 指定したnoteIdの選択を解除する
        /// </summary>
        /// <param name="noteId"></param>
        public void UnSelectByNoteId(string noteId)
        {
            // Removes the first item whose NotebookId matches from the selection; the removal
            // passes through ListBox_SelectionChanged, which hides the selection icons and reports
            // the item as removed. Exceptions are swallowed.
            ListBox list = GetListBoxByDisplayMode();
            try
            {
                if (list != null)
                {
                    for (int i = 0; i < list.Items.Count; i++)
                    {
                        Note targetNote = (Note)list.Items[i];
                        if (noteId == targetNote.NotebookId)
                        {
                            //選択データを削除する
                            list.SelectedItems.Remove(list.Items[i]);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 選択されているNotebookListData情報を返却します。
        /// </summary>
        public List<NotebookListData> GetSelectedNotebookListData()
        {
            // Returns the NotebookListData behind each selected item in SelectedItems order;
            // summary items and other kinds are skipped, and a mode without a ListBox gives an
            // empty list.
            List<NotebookListData> result = new List<NotebookListData>();

            ListBox list = GetListBoxByDisplayMode();

            if (list == null)
            {
                return result;
            }
            foreach (object obj in list.SelectedItems)
            {
                Note note = obj as Note;

                if (note != null)
                {
                    NotebookListData data = note.ListData as NotebookListData;

                    if (data != null)
                    {
                        result.Add(data);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 指定したtagIdで、一致するnoteを選択状態にする
        /// </summary>
        /// <param name="tagId"></param>
        public void SelectByTagId(string tagId)
        {
            // Same search as SelectByNoteId but comparing TagId, so it finds summary items; only
            // the first match is added.
            ListBox list = GetListBoxByDisplayMode();
            if (list != null)
            {
                for (int i = 0; i < list.Items.Count; i++)
                {
                    Note targetNote = (Note)list.Items[i];
                    if (tagId == targetNote.TagId)
                    {
                        //選択データを追加する
                        list.SelectedItems.Add(list.Items[i]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Collects the non-empty TagIds of the selected items. The walk over SelectedItems runs
        /// synchronously on the panel's dispatcher, so a caller on another thread still gets a
        /// filled list; the ListBox lookup itself runs on the caller's thread.
        /// </summary>
        public List<string> GetSelectedTagIdList()
        {
            List<string> result = new List<string>();

            // 2016.12.02 スレッドセーフ
            var activeList = GetListBoxByDisplayMode();
            if (activeList == null)
            {
                return result;
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                foreach (object obj in activeList.SelectedItems)
                {
                    Note note = obj as Note;

                    if (note != null)
                    {
                        string tagId = note.TagId;
                        if (tagId != null && tagId.Length != 0)
                        {
                            result.Add(note.TagId);
                        }
                    }
                }
            }));

            return result;
        }

        /// <summary>
        /// ノートリストの表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Added items are filtered before they are reported: calendar and spacer items are
            // deselected at once, page buttons are deselected unless Space is held, notebooks need
            // DDC_nlist_isCompleteDownloadDetail and summaries IsParseEnd or they are deselected
            // too. Accepted items show their selection icons and go into additemList.
            List<Data.AbstractListData> additemList = new List<Data.AbstractListData>();

            // スペースキー押下判定
            var keyStates = Keyboard.GetKeyStates(Key.Space);
            // Space held at the moment of the change marks keyboard activation of a page button:
            // the page command runs and the handler returns at once, so SelectedChanged is not
            // raised and the remaining added and removed items of this change are not processed.
            var spaceKeyDown = keyStates.HasFlag(KeyStates.Down);

            //AddItem追加
            foreach (object noteElem in e.AddedItems)
            {
                if (noteElem != null && noteElem is Note)
                {
                    Data.AbstractListData abstractData = ((Note)noteElem).ListData;

                    switch (abstractData.GetListKind())
                    {
                        // カレンダーは何もしない。選択を解除
                        case Data.AbstractListData.ListDataKind.CALENDAR:
                            ((ListBox)sender).SelectedItems.Remove(noteElem);
                            break;

                        // 何もしない。選択を解除
                        case Data.AbstractListData.ListDataKind.SPACER:
                            ((ListBox)sender).SelectedItems.Remove(noteElem);
                            break;


                        // 前へボタン、前へイベント処理
                        case Data.AbstractListData.ListDataKind.PREVIOUS_PAGE_BUTTON:
                            if (spaceKeyDown)
                            {
                                Click_PreviousPageCommand(noteElem, new EventArgs());
                                return;
                            }
                            else
                            {
                                ((ListBox)sender).SelectedItems.Remove(noteElem);
                            }
                            break;

                        // 次へボタン、次へイベント処理
                        case Data.AbstractListData.ListDataKind.NEXT_PAGE_BUTTON:
                            if (spaceKeyDown)
                            {
                                Click_NextPageCommand(noteElem, new EventArgs());
                                return;
                            }
                            else
                            {
                                ((ListBox)sender).SelectedItems.Remove(noteElem);
                            }
                            break;


                        // ブックの場合は、選択したアイテムを格納する
                        case Data.AbstractListData.ListDataKind.NOTEBOOK:
                            NotebookListData notebookListData = abstractData as NotebookListData;

                            if (notebookListData == null)
                            {
                                // continue moves on to the next added item, so a notebook-kind
                                // item without NotebookListData stays selected but gets no icons
                                // and is not reported; break only leaves the switch.
                                continue;
                            }

                            // A notebook whose details are not fully downloaded can't stay
                            // selected; example: SelectAll over three notebooks with one still
                            // downloading leaves two selected and puts two entries in additemList.
                            if (!notebookListData.DDC_nlist_isCompleteDownloadDetail)
                            {
                                //アイテム取得が未完了の場合は、選択済状態にしない
                                ((ListBox)sender).SelectedItems.Remove(noteElem);
                                continue;
                            }
                            ((Note)noteElem).SelectedIconThumbnail.Visibility = Visibility.Visible;
                            ((Note)noteElem).SelectedIconThumbnailPhotobook.Visibility = Visibility.Visible;
                            ((Note)noteElem).SelectedIconList.Visibility = Visibility.Visible;
                            ((Note)noteElem).NoteTileIcon.Visibility = Visibility.Hidden;
                            //ツールボタンの表示切替
                            additemList.Add(notebookListData);
                            break;

                        // サマリの場合は、選択したアイテムを格納する
                        case Data.AbstractListData.ListDataKind.SUMMARIZE:
                            Data.SummarizeListData summarizeListData = abstractData as Data.SummarizeListData;

                            if (summarizeListData == null)
                            {
                                continue;
                            }

                            // A summary is accepted only once its parse has ended; until then it
                            // is taken out of the selection like an unready notebook.
                            if (!summarizeListData.IsParseEnd)
                            {
                                //アイテム取得が未完了の場合は、選択済状態にしない
                                ((ListBox)sender).SelectedItems.Remove(noteElem);
                                continue;
                            }
                            Note target = noteElem as Note;
                            if (target != null)
                            {
                                target.SelectedIconSummarize.Visibility = Visibility.Visible;
                                target.SelectedIconSummarizeNoData.Visibility = Visibility.Visible;
                            }

                            //ツールボタンの表示切替
                            additemList.Add(summarizeListData);
                            break;
                    }
                }
            }

            //RemoveItem追加
            List<Data.AbstractListData> removeItemList = new List<Data.AbstractListData>();
            // Removed notebooks and summaries get their selection icons hidden and are reported in
            // removeItemList; removed items of any other kind are passed over.
            foreach (object noteElem in e.RemovedItems)
            {
                if (noteElem != null && noteElem is Note)
                {
                    Data.AbstractListData abstractData = ((Note)noteElem).ListData;
                    if (null != abstractData)
                    {
                        switch (abstractData.GetListKind())
                        {
                            case Data.AbstractListData.ListDataKind.NOTEBOOK:
                                ((Note)noteElem).SelectedIconThumbnail.Visibility = Visibility.Hidden;
                                ((Note)noteElem).SelectedIconThumbnailPhotobook.Visibility = Visibility.Hidden;
                                ((Note)noteElem).SelectedIconList.Visibility = Visibility.Hidden;
                                ((Note)noteElem).NoteTileIcon.Visibility = Visibility.Visible;
                                //ツールボタンの表示切替
                                NotebookListData notebookListData = ((Note)noteElem).ListData as NotebookListData;
                                if (notebookListData != null)
                                {
                                    removeItemList.Add(notebookListData);
                                }
                                break;

                            case Data.AbstractListData.ListDataKind.SUMMARIZE:
                                Note target = noteElem as Note;
                                if (target != null)
                                {
                                    target.SelectedIconSummarize.Visibility = Visibility.Hidden;
                                    target.SelectedIconSummarizeNoData.Visibility = Visibility.Hidden;
                                }
                                Data.SummarizeListData summarizeListData = abstractData as Data.SummarizeListData;
                                if (summarizeListData != null)
                                {
                                    removeItemList.Add(summarizeListData);
                                }
                                break;
                        }
                    }
                }
            }

            // Raised only when a handler is attached; ChangedListBox is the ListBox for the
            // current mode, which is the sender whenever the visible list raised the change.
            if (SelectedChanged != null)
            {
                SelectedChangedEventArgs args = new SelectedChangedEventArgs();
                args.args = e;
                args.ChangedListBox = GetListBoxByDisplayMode();

                //選択状態が変更された時のイベントハンドラに、第三引数として、追加アイテム集を、第四引数を除去アイテム集を登録を噛ます
                //本体側で、どれが追加され、どれが除去されたかを判断させる
                SelectedChanged(this, args, additemList, removeItemList);

                args = null;
            }
        }

        /// <summary>
        /// 選択されているItem情報を返却します。
        /// </summary>
        public List<Note> GetSelectedItems()
        {
            // Only notebook notes are returned; every selected entry is cast to Note, so the
            // active list is expected to hold Note objects only.
            List<Note> notes = new List<Note>();
            ListBox list = GetListBoxByDisplayMode();

            if (list != null)
            {
                for (int i = 0; i < list.SelectedItems.Count; i++)
                {
                    if (((Note)list.SelectedItems[i]).ListData.IsNotebook)
                    {
                        notes.Add((Note)list.SelectedItems[i]);
                    }
                }
            }

            return notes;
        }
        /// <summary>
        /// スクロールバー移動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SizeChanged_ScrollViewer(object sender, SizeChangedEventArgs e)
        {
            // On a viewer resize, reapplies the offset last stored for the current mode so the
            // list stays where the user left it; it uses the mode's viewer field, not the sender.
            switch (this._DisplayMode)
            {
                case DDCCode.ListDisplayMode.ThumbnailGroup:
                    scrollBarThumbnailGroup.ScrollToVerticalOffset(scrollBarThumbnailGroupVerticalOffset);
                    break;
                case DDCCode.ListDisplayMode.Thumbnail:
                case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                case DDCCode.ListDisplayMode.ThumbnailPhotobook:
                    scrollBarThumbnail.ScrollToVerticalOffset(scrollBarThumbnailVerticalOffset);
                    break;
                case DDCCode.ListDisplayMode.List:
                case DDCCode.ListDisplayMode.Summarize2List:
                    scrollBarList.ScrollToVerticalOffset(scrollBarListVerticalOffset);
                    break;
                case DDCCode.ListDisplayMode.Summarize:
                    scrollBarSummarize.ScrollToVerticalOffset(scrollBarSummarizeVerticalOffset);
                    break;
            }
        }

        /// <summary>
        /// スクロール時の表示位置を記録する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollChanged_ScrollViewer(object sender, ScrollChangedEventArgs e)
        {
            // Recipe等、標準のスクロールバー以上に下端までスクロールされるのを防ぐ
            ScrollViewer scrollBar = sender as ScrollViewer;
            // When the content fits (ScrollableHeight 0 or less) the view is sent to the top, so
            // no leftover offset remains after the content shrinks.
            if (scrollBar != null)
            {
                if (scrollBar.ScrollableHeight <= 0)
                {
                    scrollBar.ScrollToTop();
                }
                // The offset is stored per display mode so that a later resize can restore that
                // mode's position.
                switch (this._DisplayMode)
                {
                    case DDCCode.ListDisplayMode.ThumbnailGroup:
                        scrollBarThumbnailGroupVerticalOffset = scrollBar.VerticalOffset;
                        break;
                    case DDCCode.ListDisplayMode.Thumbnail:
                    case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                    case DDCCode.ListDisplayMode.ThumbnailPhotobook:
                        scrollBarThumbnailVerticalOffset = scrollBar.VerticalOffset;
                        break;
                    case DDCCode.ListDisplayMode.List:
                    case DDCCode.ListDisplayMode.Summarize2List:
                        scrollBarListVerticalOffset = scrollBar.VerticalOffset;
                        break;
                    case DDCCode.ListDisplayMode.Summarize:
                        scrollBarSummarizeVerticalOffset = scrollBar.VerticalOffset;
                        break;
                }
            }
        }

        /// <summary>
        /// 指定した要素からタイプに合致する個所のを取得する
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private T FindSimpleVisualChild<T>(DependencyObject element) where T : class
        {
            // Follows only the first child at each level, starting with element itself, and
            // returns the first T on that path; a T in any other branch is not found and reaching
            // a leaf gives null, so this depends on each ListBox template putting its ScrollViewer
            // on the first-child chain.
            while (element != null)
            {
                if (element is T)
                    return element as T;
                if (VisualTreeHelper.GetChildrenCount(element) == 0)
                    return null;
                element = VisualTreeHelper.GetChild(element, 0);
            }
            return null;
        }

        /// <summary>
        /// スクロールバー調整
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkScrollBar(object sender, SizeChangedEventArgs e)
        {
            // Every size change repeats the lookup, because the viewers exist only once the
            // templates have been applied and the found viewer may change later.
            scrollBarSetting();
        }

        /// <summary>
        /// 各コンポーネントとスクロールバーを紐付ける
        /// </summary>
        private void scrollBarSetting()
        {
            // Handlers are attached when a different, non-null viewer is found and detached when
            // the viewer disappears; detaching with a new delegate works because delegates compare
            // equal by target and method. A viewer that is still the same is left alone, so its
            // handlers are not attached twice.
            ScrollViewer scrollBarThumbnailGroup2 = this.FindSimpleVisualChild<ScrollViewer>(ThumbnailViewGroupList);
            ScrollViewer scrollBarThumbnail2 = this.FindSimpleVisualChild<ScrollViewer>(ThumbnailViewList);
            ScrollViewer scrollBarList2 = this.FindSimpleVisualChild<ScrollViewer>(ListViewList);
            ScrollViewer scrollBarSummarize2 = this.FindSimpleVisualChild<ScrollViewer>(SummarizeViewList);

            if (scrollBarThumbnailGroup2 != scrollBarThumbnailGroup)
            {
                if (scrollBarThumbnailGroup2 != null)
                {
                    scrollBarThumbnailGroup = scrollBarThumbnailGroup2;
                    scrollBarThumbnailGroup.SizeChanged += new SizeChangedEventHandler(SizeChanged_ScrollViewer);
                    scrollBarThumbnailGroup.ScrollChanged += new ScrollChangedEventHandler(ScrollChanged_ScrollViewer);
                }
                else
                {
                    scrollBarThumbnailGroup.SizeChanged -= new SizeChangedEventHandler(SizeChanged_ScrollViewer);
                    scrollBarThumbnailGroup.ScrollChanged -= new ScrollChangedEventHandler(ScrollChanged_ScrollViewer);
                    scrollBarThumbnailGroup = scrollBarThumbnailGroup2;
                }
            }
            if (scrollBarThumbnail2 != scrollBarThumbnail)
            {
                if (scrollBarThumbnail2 != null)
                {
                    scrollBarThumbnail = scrollBarThumbnail2;
                    scrollBarThumbnail.SizeChanged += new SizeChangedEventHandler(SizeChanged_ScrollViewer);
                    scrollBarThumbnail.ScrollChanged += new ScrollChangedEventHandler(ScrollChanged_ScrollViewer);
                }
                else
                {
                    scrollBarThumbnail.SizeChanged -= new SizeChangedEventHandler(SizeChanged_ScrollViewer);
                    scrollBarThumbnail.ScrollChanged -= new ScrollChangedEventHandler(ScrollChanged_ScrollViewer);
                    scrollBarThumbnail = scrollBarThumbnail2;
                }
            }
            if (scrollBarList2 != scrollBarList)
            {
                if (scrollBarList2 != null)
                {
                    scrollBarList = scrollBarList2;
                    scrollBarList.SizeChanged += new SizeChangedEventHandler(SizeChanged_ScrollViewer);
                    scrollBarList.ScrollChanged += new ScrollChangedEventHandler(ScrollChanged_ScrollViewer);
                }
                else
                {
                    scrollBarList.SizeChanged -= new SizeChangedEventHandler(SizeChanged_ScrollViewer);
                    scrollBarList.ScrollChanged -= new ScrollChangedEventHandler(ScrollChanged_ScrollViewer);
                    scrollBarList = scrollBarList2;
                }
            }
            if (scrollBarSummarize2 != scrollBarSummarize)
            {
                if (scrollBarSummarize2 != null)
                {
                    scrollBarSummarize = scrollBarSummarize2;
                    scrollBarSummarize.SizeChanged += new SizeChangedEventHandler(SizeChanged_ScrollViewer);
                    scrollBarSummarize.ScrollChanged += new ScrollChangedEventHandler(ScrollChanged_ScrollViewer);
                }
                else
                {
                    scrollBarSummarize.SizeChanged -= new SizeChangedEventHandler(SizeChanged_ScrollViewer);
                    scrollBarSummarize.ScrollChanged -= new ScrollChangedEventHandler(ScrollChanged_ScrollViewer);
                    scrollBarSummarize = scrollBarSummarize2;
                }
            }
        }

        /// <summary>
        /// スクロールバーの位置を記録するのに必要な情報を返却する
        /// </summary>
        /// <returns>スクロールバーの位置を記録するのに必要な情報</returns>
        public List<double> GetScrollBarState()
        {
            // Reads the active viewer's position through its UI Automation scroll pattern; returns
            // null for a mode not listed, a viewer not yet found, or a peer without a scroll
            // pattern.
            ScrollViewer scrollBar;

            switch (this.DisplayMode)
            {
                case DDCCode.ListDisplayMode.List:
                case DDCCode.ListDisplayMode.Summarize2List:
                    scrollBar = this.scrollBarList;
                    break;

                case DDCCode.ListDisplayMode.Thumbnail:
                case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                case DDCCode.ListDisplayMode.ThumbnailPhotobook:
                    scrollBar = this.scrollBarThumbnail;
                    break;

                case DDCCode.ListDisplayMode.ThumbnailGroup:
                    scrollBar = this.scrollBarThumbnailGroup;
                    break;

                case DDCCode.ListDisplayMode.Summarize:
                    scrollBar = this.scrollBarSummarize;
                    break;

                default:
                    return null;
            }

            if (scrollBar == null)
            {
                return null;
            }

            AutomationPeer scrollViewerAutomationPeer = UIElementAutomationPeer.CreatePeerForElement(scrollBar);
            IScrollProvider scrollPattern = scrollViewerAutomationPeer.GetPattern(PatternInterface.Scroll) as IScrollProvider;

            if (scrollPattern == null)
            {
                return null;
            }

            // The list is [horizontal percent, window width, vertical percent, window height];
            // percentages run from 0 to 100, or -1 for an axis that can't scroll, and the window
            // size is recorded so SetScrollBarState can refuse a state taken at another size.
            return new List<double>()
            {
                scrollPattern.HorizontalScrollPercent,
                MainWindow.GetInstance().ActualWidth,
                scrollPattern.VerticalScrollPercent,
                MainWindow.GetInstance().ActualHeight
            };
        }

        /// <summary>
        /// スクロールバーの状態を指定のリストから設定する
        /// </summary>
        /// <param name="state">スクロールバーの情報</param>
        /// <returns>成功・失敗</returns>
        public bool SetScrollBarState(List<double> state)
        {
            // Needs all four entries in the order GetScrollBarState writes them; entries past the
            // fourth are ignored.
            if (state == null || 4 > state.Count)
            {
                return false;
            }

            ScrollViewer scrollBar;

            switch (this.DisplayMode)
            {
                case DDCCode.ListDisplayMode.List:
                case DDCCode.ListDisplayMode.Summarize2List:
                    scrollBar = this.scrollBarList;
                    break;

                case DDCCode.ListDisplayMode.Thumbnail:
                case DDCCode.ListDisplayMode.Summarize2Thumbnail:
                case DDCCode.ListDisplayMode.ThumbnailPhotobook:
                    scrollBar = this.scrollBarThumbnail;
                    break;

                case DDCCode.ListDisplayMode.ThumbnailGroup:
                    scrollBar = this.scrollBarThumbnailGroup;
                    break;

                case DDCCode.ListDisplayMode.Summarize:
                    scrollBar = this.scrollBarSummarize;
                    break;

                default:
                    return false;
            }

            if (scrollBar == null)
            {
                return false;
            }

            AutomationPeer scrollViewerAutomationPeer = UIElementAutomationPeer.CreatePeerForElement(scrollBar);
            IScrollProvider scrollPattern = scrollViewerAutomationPeer.GetPattern(PatternInterface.Scroll) as IScrollProvider;

            // The main window must have exactly the width and height recorded, since the same
            // percentage lands on different content at another size; example: a state of [0, 1280,
            // 50, 720] is applied only while the window is 1280 by 720.
            if ((scrollPattern == null) ||
                (MainWindow.GetInstance().ActualWidth != state[1]) ||
                (MainWindow.GetInstance().ActualHeight != state[3]))
            {
                return false;
            }

            double nowX = state[0];

            double nowY = state[2];

            try
            {
                // Exceptions from the scroll provider, such as for a percentage outside the
                // allowed range, turn into a false result instead of propagating.
                scrollPattern.SetScrollPercent(nowX, nowY);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
