/*
 * Shows one list entry (a notebook, a summary item, a calendar month, a title initial or a
 * previous/next page button) as a WPF user control with four alternative tile layouts, chosen by
 * its display mode. The constructor binds the data item as DataContext and wires input by item
 * kind. Notebook and summary items turn a mouse double click, or two touches within 500 ms, into a
 * NoteDoubleClick event. Paging buttons forward their Click to NoteClick. The double click and
 * touch handlers share one timestamp and two flags to drop repeated or overlapping gestures, and
 * GroupingKey builds a key from the current page, the session sort order and the item kind.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using System.Windows.Threading;

namespace Pelvitia.MyCloudBoard.Device.Desktop
{
    /// <summary>
    /// Note.xaml の相互作用ロジック
    /// </summary>
    public partial class Note : UserControl
    {
        /// <summary>
        /// ノートダブルクリックイベントの個別データ
        /// </summary>
        public class NoteDoubleClickEventArgs : EventArgs { 
            /// <summary>
            /// 対象ノートデータ
            /// </summary>
            public Note DoubleClickedNote { get; set; }
        }

        /// <summary>
        /// ノート選択状態変更イベントの個別データ
        /// </summary>
        public class NoteSelectedChangedEventArgs : EventArgs
        {
            /// <summary>
            /// 選択状態(true:選択、false:非選択)
            /// </summary>
            public Boolean IsSelected { get; set; }
        }

        /// <summary>
        /// ノートダブルクリックイベントのデリゲート
        /// </summary>
        /// <param name="sender">対象ノートデータ</param>
        /// <param name="e">イベント個別データ</param>
        public delegate void NoteDoubleClickEventHandler(Note sender, NoteDoubleClickEventArgs e);
        /// <summary>
        /// ノートクリックイベントのデリゲート
        /// </summary>
        /// <param name="sender">対象ノートデータ</param>
        /// <param name="e">イベント個別データ</param>
        public delegate void NoteClickEventHandler(Note sender, RoutedEventArgs e);

        /// <summary>
        /// ノート選択状態変更イベントのデリゲート
        /// </summary>
        /// <param name="sender">対象ノートデータ</param>
        /// <param name="e">イベント個別データ</param>
        public delegate void NoteSelectedChangedEventHandler(Note sender, NoteSelectedChangedEventArgs e);

        /// <summary>
        /// ノートダブルクリックイベント
        /// </summary>
        public event NoteDoubleClickEventHandler NoteDoubleClick;
        /// <summary>
        /// ノートクリックイベント
        /// </summary>
        public event NoteClickEventHandler NoteClick;

        /// <summary>
        /// ノートの表示モード
        /// </summary>
        public ListDisplayMode DisplayMode {
            get { return _DisplayMode; }
            // Assigning a mode redraws at once: StyleChange swaps the visible tile and does not
            // return until the dispatcher has applied it.
            set { _DisplayMode = value; StyleChange(); }
        }
        /// <summary>
        /// Backing field. The constructor writes it directly, so no StyleChange runs until
        /// DisplayMode is assigned, and the tiles keep their XAML visibility until then.
        /// </summary>
        private ListDisplayMode _DisplayMode;

        /// <summary>
        /// データ
        /// </summary>
        public AbstractListData ListData{
            get { return _ListData; }
        }
        /// <summary>
        /// Set only by the constructor, and also used as the DataContext the XAML binds to.
        /// </summary>
        private AbstractListData _ListData;

        /// <summary>
        /// リスト内のインデックス
        /// </summary>
        public Int32 Index { get; set; }
        /// <summary>
        /// ノートブックID,ノートブック以外は空文字
        /// </summary>
        public String NotebookId
        {
            // Returns the notebook's ID when the item is a NotebookListData, otherwise the empty
            // string, so callers can test for a notebook without a type check.
            get
            {
                if (this.ListData is NotebookListData)
                {
                    return ((NotebookListData)this.ListData).DDC_nlist_notebookId;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// タグID,おまかせ以外は空文字
        /// </summary>
        public String TagId
        {
            // Same pattern as NotebookId: the tag ID for a SummarizeListData item, otherwise the
            // empty string.
            get
            {
                if (this.ListData is SummarizeListData)
                {
                    return ((SummarizeListData)this.ListData).TagId;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// リストのグループ化に利用するキー
        /// </summary>
        public String GroupingKey
        {
            // Recomputed on every read from the live page type and session settings, so the same
            // note can yield a different key after the page or sort order changes.
            get
            {
                String key;
                // Any exception in here, such as a failure getting the main window or a null
                // ListData, is caught below and turns the key into the empty string.
                try
                {
                //大元のクラスのタイプを判定
                Type pageType = Pelvitia.MyCloudBoard.Device.Desktop.Pages.MainWindow.GetInstance().GetCurrentPageType();
                //検索結果の場合
                if (pageType == typeof(Pelvitia.MyCloudBoard.Device.Desktop.Pages.SearchPage) ||
                    pageType == typeof(Pelvitia.MyCloudBoard.Device.Desktop.Pages.PhotobookPage))
                {
                    // On the search and photobook pages, items group by their kind name (the enum
                    // value's text), whatever the session sort order is.
                    key = this.ListData.GetListKind().ToString();
                }
                else
                {
                    //セッション内のホーム画面の並び順
                    SortingKey sessionSortingKey =
                            (SessionEntity.HomePageDisplayMode == ListDisplayMode.Summarize2Thumbnail || SessionEntity.HomePageDisplayMode == ListDisplayMode.Summarize2List)
                            ? SortingKey.CREATEDATE_DESCENDING : SessionEntity.SortingKey;

                    // In the two Summarize2 home modes the session sort order is ignored and
                    // creation date descending is used. For example, HomePageDisplayMode
                    // Summarize2List with SessionEntity.SortingKey TITLE_ASCENDING still takes the
                    // date branch below.
                    switch (sessionSortingKey)
                    {
                        case SortingKey.LASTVIEWDATE_ASCENDING:
                        case SortingKey.LASTVIEWDATE_DESCENDING:
                        case SortingKey.CREATEDATE_ASCENDING:
                        case SortingKey.CREATEDATE_DESCENDING:
                        case SortingKey.UPDATEDATE_ASCENDING:
                        case SortingKey.UPDATEDATE_DESCENDING:
                        case SortingKey.SHOOTDATE_ASCENDING:
                        case SortingKey.SHOOTDATE_DESCENDING:
                            //ノートブック
                            if (this.ListData is NotebookListData)
                            {
                                //ノートブックの年月取得
                                switch (sessionSortingKey) {
                                    // A notebook groups by the year-month field that matches the
                                    // active date sort. For example, LASTVIEWDATE_ASCENDING reads
                                    // readYearMonth, not createYearMonth.
                                    case SortingKey.CREATEDATE_ASCENDING:
                                    case SortingKey.CREATEDATE_DESCENDING:
                                        key = ((NotebookListData)this.ListData).createYearMonth;
                                        break;
                                    case SortingKey.LASTVIEWDATE_ASCENDING:
                                    case SortingKey.LASTVIEWDATE_DESCENDING:
                                        key = ((NotebookListData)this.ListData).readYearMonth;
                                        break;
                                    case SortingKey.SHOOTDATE_ASCENDING:
                                    case SortingKey.SHOOTDATE_DESCENDING:
                                        key = ((NotebookListData)this.ListData).shootYearMonth;
                                        break;
                                    case SortingKey.UPDATEDATE_ASCENDING:
                                    case SortingKey.UPDATEDATE_DESCENDING:
                                        key = ((NotebookListData)this.ListData).updateYearMonth;
                                        break;
                                    default:
                                        key = "";
                                        break;
                                }
                            }
                            else if (this.ListData is CalendarListData)
                            {
                                //カレンダー
                                key = ((CalendarListData)this.ListData).yearMonth;
                            }else if (this.ListData is ButtonListData)
                            {
                                // Paging buttons get fixed keys ("000000" and "999999" here) so
                                // each button sits in a group of its own under date sorting. Any
                                // other button kind gets the empty key.
                                if (this.ListData.GetListKind() == AbstractListData.ListDataKind.PREVIOUS_PAGE_BUTTON)
                                {
                                    //前ページ矢印ボタン
                                    key = "000000";
                                }
                                else if (this.ListData.GetListKind() == AbstractListData.ListDataKind.NEXT_PAGE_BUTTON)
                                {
                                    //次ページ矢印ボタン
                                    key = "999999";
                                }
                                else
                                {
                                    key = "";
                                }
                            }
                            else
                            {
                                key = "";
                            }
                            break;
                        // Title sorting groups a notebook by its titleInitial and a
                        // TitleInitialListData header by its TitleInitial. Paging buttons use "<"
                        // and ">". Calendar and other items fall to the empty key.
                        case SortingKey.TITLE_ASCENDING:
                        case SortingKey.TITLE_DESCENDING:
                            if (this.ListData is NotebookListData)
                            {
                                key = ((NotebookListData)this.ListData).titleInitial;
                            }
                            else if (this.ListData is TitleInitialListData)
                            {
                                key = ((TitleInitialListData)this.ListData).TitleInitial;
                            }
                            else if (this.ListData is ButtonListData)
                            {
                                if (this.ListData.GetListKind() == AbstractListData.ListDataKind.PREVIOUS_PAGE_BUTTON)
                                {
                                    //前ページ矢印ボタン
                                    key = "<";
                                }
                                else if (this.ListData.GetListKind() == AbstractListData.ListDataKind.NEXT_PAGE_BUTTON)
                                {
                                    //次ページ矢印ボタン
                                    key = ">";
                                }
                                else
                                {
                                    key = "";
                                }
                            }
                            else
                            {
                                key = "";
                            }
                            break;
                        // Size sorting groups only by item kind, so all notebooks share one group
                        // regardless of size.
                        case SortingKey.SIZE_ASCENDING:
                        case SortingKey.SIZE_DESCENDING:
                            key = this.ListData.GetListKind().ToString();
                            break;
                        // Any sort order not listed above, and every unmatched item type in the
                        // branches above, yields the empty string rather than null.
                        default:
                            key = "";
                            break;
                    }
                }
                }
                catch
                {
                    // Swallows every exception so that reading the property never throws.
                    key = "";
                }
                return key;
            }
        }

        /// <summary>
        /// Reads ListData directly, so unlike GroupingKey this throws if ListData is null.
        /// </summary>
        public AbstractListData.ListDataKind ListItemType
        {
            get {
                return this.ListData.GetListKind();
            }
        }

        /// <summary>
        /// 選択状態
        /// </summary>
        public Boolean IsSelected { get; set; }

        /// <summary>
        /// Set while NoteDoubleClick is being raised. Both gesture handlers return early while it
        /// is true, so a gesture arriving during a subscriber's work does not start a second event.
        /// </summary>
        private Boolean isDoubleClick = false; // MouseDoubleClick 重複処理対応フラグ
        /// <summary>
        /// True only while Note_TouchDown calls Note_MouseDoubleClick. It lets that call skip the
        /// one-second mouse debounce.
        /// </summary>
        private Boolean isDoubleTouch = false;
        /// <summary>
        /// Time of the last accepted touch or double click. It starts at DateTime.MinValue, so the
        /// first gesture is always far outside both the 500 ms and 1000 ms windows.
        /// </summary>
        private DateTime beforeTouchTime = new DateTime();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="displayMode">表示モード</param>
        /// <param name="listData">リストデータ</param>
        public Note(ListDisplayMode displayMode, AbstractListData listData)
        {
            // Must run first: the named tiles and buttons used below exist only after the XAML is
            // loaded.
            this.InitializeComponent();
            this._DisplayMode = displayMode;
            this._ListData = listData;
            // The XAML bindings read from the data item itself, not from this control.
            this.DataContext = listData;

            // Only notebook and summary items react to double click and touch. Calendar and
            // title-initial items get no input handlers at all.
            if (listData.IsNotebook || listData.IsSummarize)
            {
                //イベントハンドラ登録：マウスによる操作を前提とし、即時に倍ダブルクリックイベントを発火させる
                this.MouseDoubleClick += this.Note_MouseDoubleClick;
                this.TouchDown += this.Note_TouchDown;
            }
            else if (listData.IsPreviousPageButton)
            {
                // Each layout has its own copy of the button, so all four copies share one handler
                // and one localized label, whichever tile is visible.
                this.PreviousPageButton.Click += this.Note_MouseClick;
                this.ListPreviousPageButton.Click += this.Note_MouseClick;
                this.PreviousPageButtonPhotobook.Click += this.Note_MouseClick;
                this.SummarizePreviousPageButton.Click += this.Note_MouseClick;
                String text = ResourceManager.GetMessage("MainPagePreviousPageButton_Content");
                this.PreviousPageButton.Content = text;
                this.ListPreviousPageButton.Content = text;
                this.PreviousPageButtonPhotobook.Content = text;
                this.SummarizePreviousPageButton.Content = text;
            }
            else if (listData.IsNextPageButton)
            {
                // Mirrors the previous-page branch for the four next-page button copies.
                this.NextPageButton.Click += this.Note_MouseClick;
                this.ListNextPageButton.Click += this.Note_MouseClick;
                this.NextPageButtonPhotobook.Click += this.Note_MouseClick;
                this.SummarizeNextPageButton.Click += this.Note_MouseClick;
                String text = ResourceManager.GetMessage("MainPageNextPageButton_Content");
                this.NextPageButton.Content = text;
                this.ListNextPageButton.Content = text;
                this.NextPageButtonPhotobook.Content = text;
                this.SummarizeNextPageButton.Content = text;
            }

            // Runs after the handlers are wired. It sets the border and resets the selection state
            // and localized labels, whatever the item kind.
            this.Initialize();
            this.IsSelected = false;
            this.CreateDateLabel.Text = ResourceManager.GetMessage("CreateDateLabel_Text");
            this.PhotoDateLabel.Text = ResourceManager.GetMessage("PhotoDateLabel_Text");
            this.FileSizeLabel.Text = ResourceManager.GetMessage("FileSizeLabel_Text");

        }

        /// <summary>
        /// ダブルクリックイベントハンドラ
        /// </summary>
        /// <param name="sender">送信元インスタンス</param>
        /// <param name="e">ダブルクリックイベント引数</param>
        public void Note_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            //処理が重複して呼出される場合はこの判定処理で弾かれる
            if (this.isDoubleClick != false)
            {
                return;
            }

            // Drops a mouse double click that comes within one second of the last recorded
            // gesture, unless it comes from Note_TouchDown. For example, a touch at 0 ms followed
            // by a mouse double click at 800 ms is ignored, but the same double click at 1200 ms
            // proceeds.
            if ((DateTime.Now - this.beforeTouchTime).TotalMilliseconds <= 1000 && !this.isDoubleTouch)
            {
                return;
            }
            // Recorded before the download check below, so a rejected attempt still restarts both
            // timing windows.
            this.beforeTouchTime = DateTime.Now;

            NotebookListData nListData = this.ListData as NotebookListData;
            // A notebook whose detail download has not finished cannot be opened. Summary items
            // have no such check because the cast yields null.
            if (nListData != null && !nListData.DDC_nlist_isCompleteDownloadDetail)
            {
                return;
            }
            this.isDoubleClick = true;

            //ダブルクリックのイベントハンドラ一時掃除
            this.MouseDoubleClick -= this.Note_MouseDoubleClick;
            // Detaching both handlers while subscribers run means gestures raised during the event
            // (for example, by a modal dialog) do not reach this control. The isDoubleClick flag
            // covers the same case.
            this.TouchDown -= this.Note_TouchDown;
            //ダブルクリックイベントハンドラをコール
            NoteDoubleClickEventArgs ev = new NoteDoubleClickEventArgs();
            // Subscribers receive this note as sender and can read it from the args as well.
            NoteDoubleClick(this, ev);
            ev = null;

            //ダブルクリックのイベントハンドラ復活
            this.MouseDoubleClick += this.Note_MouseDoubleClick;
            // Re-attached in the same order they were removed, and only after subscribers return,
            // so the note accepts gestures again only once handling is done.
            this.TouchDown += this.Note_TouchDown;

            //フラグを降ろす
            this.isDoubleClick = false;
        }

        /// <summary>
        /// タッチダウンイベントハンドラ
        /// </summary>
        /// <param name="sender">送信元インスタンス</param>
        /// <param name="e">タッチダウンイベント引数</param>
        private void Note_TouchDown(object sender, TouchEventArgs e)
        {
            //処理が重複して呼出される場合はこの判定処理で弾かれる
            if (this.isDoubleClick != false)
            {
                return;
            }

            // A second touch within 500 ms of the last recorded one counts as a double tap. For
            // example, touches at 0 ms and 400 ms fire it, while touches at 0 ms and 600 ms only
            // move the timestamp to 600 ms.
            if ((DateTime.Now - this.beforeTouchTime).TotalMilliseconds <= 500)
            {
                // Raising the flag lets Note_MouseDoubleClick bypass its one-second check, which
                // would otherwise reject this call because the previous touch is under 500 ms old.
                this.isDoubleTouch = true;
                this.Note_MouseDoubleClick(this, new RoutedEventArgs());
                this.isDoubleTouch = false;
                return;
            }
            // Only a single touch updates the timestamp here. After a double tap,
            // Note_MouseDoubleClick has already set it.
            this.beforeTouchTime = DateTime.Now;
        }

        /// <summary>
        /// クリックイベントハンドラ
        /// </summary>
        /// <param name="sender">送信元インスタンス</param>
        /// <param name="args">クリックイベント引数</param>
        public void Note_MouseClick(object sender, RoutedEventArgs args)
        {
                // Passes the original button args through but reports this note as the sender, so
                // listeners see the paging item, not the inner button.
                NoteClick(this, args);
        }

        /// <summary>
        /// ノートの初期化
        /// </summary>
        private void Initialize()
        {
            // Fixed border width shared by every item kind.
            this.BorderThickness = new Thickness(5);
        }

        /// <summary>
        /// UIの設定を行う(上記set入っているので非同期で)
        /// </summary>
        private void StyleChangeAsync()
        {
                // Calls StyleChange directly, so despite its name it also blocks until the
                // dispatcher has applied the layout.
                this.StyleChange();
        }

        /// <summary>
        /// UIの設定を行う
        /// </summary>
        private void StyleChange()
        {
                // Queues the layout change on this control's dispatcher, then Wait() blocks the
                // caller until the delegate has run, so tile visibility matches the mode when
                // DisplayMode's setter returns.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                
                    // Exactly one of the four tiles becomes Visible. The rest are set to Hidden,
                    // which in WPF still reserves their layout space rather than collapsing it.
                    switch(this._DisplayMode) {
                        case ListDisplayMode.Thumbnail:
                        case ListDisplayMode.ThumbnailGroup:
                        case ListDisplayMode.Summarize2Thumbnail:
                            this.ThumnailViewTile.Visibility = Visibility.Visible;
                            this.ThumnailPhotobookViewTile.Visibility = Visibility.Hidden;
                            this.ListViewTile.Visibility = Visibility.Hidden;
                            this.SummarizeViewTile.Visibility = Visibility.Hidden;
                            break;
                        case ListDisplayMode.ThumbnailPhotobook:
                            this.ThumnailViewTile.Visibility = Visibility.Hidden;
                            this.ThumnailPhotobookViewTile.Visibility = Visibility.Visible;
                            this.ListViewTile.Visibility = Visibility.Hidden;
                            this.SummarizeViewTile.Visibility = Visibility.Hidden;
                            break;
                        case ListDisplayMode.List:
                        case ListDisplayMode.Summarize2List:
                            this.ThumnailViewTile.Visibility = Visibility.Hidden;
                            this.ThumnailPhotobookViewTile.Visibility = Visibility.Hidden;
                            this.ListViewTile.Visibility = Visibility.Visible;
                            this.SummarizeViewTile.Visibility = Visibility.Hidden;
                            break;
                        case ListDisplayMode.Summarize:
                            this.ThumnailViewTile.Visibility = Visibility.Hidden;
                            this.ThumnailPhotobookViewTile.Visibility = Visibility.Hidden;
                            this.ListViewTile.Visibility = Visibility.Hidden;
                            this.SummarizeViewTile.Visibility = Visibility.Visible;
                            break;
                        // An unlisted mode leaves every tile's visibility as it was.
                        default:
                            break;
                    }
                })).Wait();
        }

     
    }
}
