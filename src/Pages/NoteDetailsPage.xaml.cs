/// ● ディジタルドキュメントのメモの詳細画面コードビハインド定義(NoteDetailsPage.xaml.cs) ///
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;

using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ImageControl;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Component;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// {*}
    /// クラス名：NoteDetailsPage
    /// 概要：ディジタルドキュメントのメモの詳細画面
    /// {/*}
    /// </summary>
    public partial class NoteDetailsPage : IDisposable
    {
        private const int DATE_LENGTH                   = 10;
        private const int DATETIME_LENGTH               = 16;
        private const int DATETIMESEC_LENGTH            = 19;
        private const int NON_SCROLL_PIXEL_VALUE        = 4; // 画素数補正値
        private const int SCROLL_BAR_PIXEL_VALUE        = 20;// スクロールバーの高さ

        /// <summary>
        /// {*}
        /// 再起動時の状態保存キー：ノートブックID
        /// { / *}
        /// </summary>
        private const string NAVIGATE_KEY_NOTEBOOK_ID = "NotebookID";

        // 画像表示範囲に対する倍率：一定表示と拡大縮小を意識したサイズ
        private readonly float[] SPAN_ZOOM_FACTOR = new float[]{
            1f,
            1.5f, 2f , 2.5f,  3f,  3.5f,  4f,  4.5f,  5f,  5.5f,
              6f, 6.5f, 7f, 7.5f,  8f, 8.5f,  9f,  9.5f, 10f
        };

        /// <summary>
        /// {*}
        /// 初期表示時のズーム倍率
        /// {/*}
        /// </summary>
        private const float INITIAL_ZOOM_FACTOR = 1f;

        /// <summary>
        /// {*}
        /// RotateCommand で指定する角度 （ 90度 で固定の為、このパラメータに設定）
        /// {/*}
        /// </summary>
        private const RotateAngle ROTATECOMMAND_ANGLE = RotateAngle.Rotate90;

        /// <summary>
        /// {*}
        /// 回転済み添付ファイルを左右スクロールバーの位置を加味しながら伸張比率で指示する
        /// { / *}
        /// </summary>
        // 一時的に保持する左側のスクロールバーの比率（横）
        private double scrollViewRatioW = 0.5D;
        // 一時的に保持する左側のスクロールバーの比率（縦）
        private double scrollViewRatioH = 0.5D;
        /// <summary>退避：画面幅（横）</summary>
        private double displayScreenW;
        /// <summary>退避：画面幅（縦）</summary>
        private double displayScreenH;
        /// <summary>退避：画面幅（横）</summary>
        private double beforeDisplayScreenW;
        /// <summary>退避：画面幅（縦）</summary>
        private double beforeDisplayScreenH;
        /// <summary>退避：スクロールビューオフセット（横）</summary>
        private double scrollViewOffsetW;
        /// <summary>退避：スクロールビューオフセット（縦）</summary>
        private double scrollViewOffsetH;

        /// <summary>退避：スプリッターバーの表示状態</summary>
        private Visibility _SplitterBarVisibilitySaving = Visibility.Collapsed;

        private bool _IsProcessing;

        /// <summary>
        /// {*}
        /// 添付保存先StorageFile参照
        /// { / *}
        /// </summary>
        private StorageFile _attachStorageFile;
        /// <summary>
        /// {*}
        /// メモのお気に入り指定の有無
        /// { / *}
        /// </summary>
        private bool _isFavorite;
        /// <summary>
        /// {*}
        /// 添付ファイルの初期角度
        /// { / *}
        /// </summary>
        private System.Int32 _initImageAngle;
        /// <summary>
        /// {*}
        /// 添付ファイルの角度
        /// { / *}
        /// </summary>
        private System.Int32 _imageAngle;
        /// <summary>
        /// {*}
        /// タグ情報更新の有無
        /// { / *}
        /// </summary>
        private bool _updateTagInfo;
        /// <summary>
        /// {*}
        /// お気に入り情報の初期値
        /// { / *}
        /// </summary>
        private bool _initIsFavorite;

        /// <summary>
        /// {*}
        /// ノートブックＩＤ
        /// { / *}
        /// </summary>
        private string _notebookId;
        /// <summary>
        /// {*}
        /// プログレスの表示有無
        /// { / *}
        /// </summary>
        private bool _showProgress;

        /// <summary>
        /// {*}
        /// 添付ファイルの初期パス
        /// { / *}
        /// </summary>
        private string _initAttachFilePath = string.Empty;
        /// <summary>
        /// {*}
        /// Body初期値(文書版)
        /// { / *}
        /// </summary>
        private string _initWritingPageBody = string.Empty;
        /// <summary>
        /// {*}
        /// タイトル初期値(文書版)
        /// { / *}
        /// </summary>
        private string _initWritingPageTitle = string.Empty;

        /// <summary>
        /// {*}
        /// 編集ページに切り替える時の添付ファイルの表示／非表示
        /// { / *}
        /// </summary>
        private bool _showAttach;

        /// <summary>
        /// {*}
        /// NoteDataの情報をセット
        /// { / *}
        /// </summary>
        private NoteData _noteData;

        /// <summary>
        /// {*}
        /// NotePageDataのページ データリスト情報をセット
        /// { / *}
        /// </summary>
        private NotePageData _notePageData;

        /// <summary>
        /// {*}
        /// WritingPage情報をセット
        /// { / *}
        /// </summary>
        private WritingPage _writingPage;

        /// <summary>
        /// {*}
        /// 添付ファイルを変更する
        /// { / *}
        /// </summary>
        private bool _updateAttachFile;

        /// <summary>
        /// {*}
        /// 添付ファイルResize情報
        /// { / *}
        /// </summary>
        private bool _attachFileInResizeTempDir;

        /// <summary>
        /// {*}
        /// 添付ファイルが選択されているかどうか
        /// { / *}
        /// </summary>
        private bool _IsSelectAttachment;

        public MainPageModeType Mode
        {
            get
            {
                return this._Mode;
            }
        }

        /// <summary>{*}モードS{/*}</summary>
        private MainPageModeType _Mode;

        /// <summary>
        /// {*}
        /// ノートブック一覧画面から移動した際に保存を行ったかどうかの判定
        /// { / *}
        /// </summary>
        private bool _savedNotebook; //true:保存を行った false:保存していない

        /// <summary>
        /// {*}
        /// 詳細画面を実行した画面情報
        /// { / *}
        /// </summary>
        private ModifyDataEntity _ModifyData;

        /// <summary>
        /// {*}
        /// 直前画面で実行したModeを保持
        /// { / *}
        /// </summary>
        public ProcClass GetProcClass
        {
            get
            {
                return procClass;
            }
        }

        private ProcClass procClass;

        /// <summary>
        /// {*}
        /// ノートブック一覧(ノートブックＩＤのみのList)
        /// { / *}
        /// </summary>
        private List<string> _NotebookIdList;

        /// <summary>
        /// {*}
        /// 文字列一致のタグ一覧追加時の文字列(前後スペース削除後に渡して貰う事)
        /// { / *}
        /// </summary>
        private string _AppendNewNoteTagText;

        /// <summary>
        /// {*}
        /// 横位置について
        /// { / *}
        /// </summary>
        private double imageW;
        private double imageH;
        private double imageScaleW;
        /// <summary>
        /// {*}
        /// 縦位置について
        /// { / *}
        /// </summary>
        private double imageScaleH;

        /// <summary>
        /// {*}
        /// 自動保存タイマー
        /// { / *}
        /// </summary>
        private DispatcherTimer _AutoSaveTimer;

        /// <summary>
        /// バックススレッド起動による保存中断フラグ
        /// </summary>
        private static Boolean _isBackSyncSave;

        /// <summary>
        /// 保存失敗後に画面を再表示する為のノートブックID
        /// </summary>
        private string _BeforeViewNotebookId;

        /// <summary>
        /// {*}
        /// イメージスケーリングスライダーパネル
        /// { / *}
        /// </summary>
        public ImageScaleSliderPanel scaleSliderPanel;

        /// <summary>
        /// {*}
        /// イメージのスケーリングスライダーコントロールの有効／無効
        /// { / *}
        /// </summary>
        private bool imageScaleSliderActiveFlag = false;

        /// <summary>
        /// {*}
        /// スライダ追従制御クラス
        /// { / *}
        /// </summary>
        private ImageSliderBinding ImageScaleSlider;
        /// <summary>
        /// {*}
        /// 回転ボタン追従制御クラス
        /// { / *}
        /// </summary>
        private ImageSliderButtonBinding RotateAttachmentButton;
        /// <summary>
        /// {*}
        /// 差し替えボタンン追従制御クラス
        /// { / *}
        /// </summary>
        private ImageSliderButtonBinding ReplaceAttachmentButton;
        /// <summary>
        /// {*}
        /// 削除ボタン追従制御クラス
        /// { / *}
        /// </summary>
        private ImageSliderButtonBinding DeleteAttachmentButton;
        /// <summary>
        /// {*}
        /// 編集ボタン追従制御クラス
        /// { / *}
        /// </summary>
        private ImageSliderButtonBinding EditPanel;
        /// <summary>
        /// {*}
        /// 編集パネル追従制御クラス
        /// { / *}
        /// </summary>
        private ImageSliderPanelBinding ImageScallPanel;

        /// <summary>
        /// {*}
        /// 現在表示しているノートブックID
        /// { / *}
        /// </summary>
        private string CurrentNotebookId;

        /// <summary>
        /// {*}
        /// 現在表示しているノートブック情報
        /// { / *}
        /// </summary>
        private NotebookListData CurrentNotebookListData;

        /// <summary>
        /// {*}
        /// ノートブック詳細クラスの初期化処理
        /// { / *}
        /// </summary>
        /// <param name="pageParamList">画面パス用のパラメータ</param>
        /// 
        public NoteDetailsPage(List<object> pageParamList, Dictionary<string, object> pageState)
        {
            // InitializeComponent has to run first, because every named element touched below
            // (LeftScrollViewer, the app bar buttons, gridDetailText, PanelCanvas) is only
            // assigned once the XAML has been loaded.
            InitializeComponent();

            // Loaded subscribes to the main window's Activated/Deactivated events and starts
            // auto-save. Unloaded stops auto-save and removes those handlers, so the two handlers
            // must stay paired.
            Loaded += NoteDetailsPage_Loaded;
            Unloaded += NoteDetailsPage_Unloaded;

            // Expected layout of pageParamList: [0] ProcClass, [1] notebook ID string, [2] tag
            // text (read only for Create), [3] List<string> of notebook IDs, and an optional [4]
            // ModifyDataEntity. With 3 entries this throws an ArgumentException that carries no
            // message.
            if (4 > pageParamList.Count)
            {
                // 引数の不足なのでArgumentExceptionを使用しています。
                throw new ArgumentException();
            }

            // 実行処理区分の退避
            this.procClass = (ProcClass)pageParamList[0];

            // 表示対象のノートブックID
            this.CurrentNotebookId = (string)pageParamList[1];
            // _notebookId starts equal to CurrentNotebookId. It is the ID passed to GetNoteData
            // and searched for in _NotebookIdList by DisplayMoveNotebookButton.
            this._notebookId = this.CurrentNotebookId;

            // Createの時のみ情報が来る
            if (this.procClass == ProcClass.Create)
            {
                // Slot 2 must hold a string or null when creating; for View and Update the slot is
                // never read, so any value there is ignored.
                this._AppendNewNoteTagText = (string)pageParamList[2];
            }
            else
            {
                // Any mode other than Create leaves the tag text null even if the caller supplied
                // slot 2.
                this._AppendNewNoteTagText = null;
            }

            // キャッシュに対して一連の処理の識別情報をセット
            SessionEntity.RestoreViewNotebookId = this.CurrentNotebookId;

            // ノートブック一覧
            this._NotebookIdList = new List<string>((List<string>)pageParamList[3]);

            // 画面情報退避
            if (5 <= pageParamList.Count)
            {
                // Slot 4 is optional. With exactly 4 parameters _ModifyData keeps its default of
                // null.
                this._ModifyData = (ModifyDataEntity)pageParamList[4];
            }

            // 再起動対策
            if (null != pageState)
            {
                // A saved page state takes precedence over pageParamList[1]. The restored ID
                // replaces CurrentNotebookId, _notebookId and SessionEntity.RestoreViewNotebookId
                // together so all three stay in step; a state without the key keeps the argument's
                // ID.
                if (pageState.ContainsKey(NAVIGATE_KEY_NOTEBOOK_ID))
                {
                    this.CurrentNotebookId = (string)pageState[NAVIGATE_KEY_NOTEBOOK_ID];
                    this._notebookId = this.CurrentNotebookId;
                    SessionEntity.RestoreViewNotebookId = this.CurrentNotebookId;
                }
            }

            // 閲覧と編集の区分の確認
            if (this.procClass == ProcClass.View)
            {
                // View is the only read-only case. Any other ProcClass value, including Create and
                // Update, takes the else branch and becomes EditMode.
                this._Mode = MainPageModeType.ViewMode;
                // Dropping files onto the image area and the unsupported-file icon is refused
                // while only viewing.
                this.LeftScrollViewer.AllowDrop = false;
                this.UnsupportedIconGrid.AllowDrop = false;
            }
            else
            {
                this._Mode = MainPageModeType.EditMode;
                this.LeftScrollViewer.AllowDrop = true;    // ドラッグアンドドロップしたファイルを受付し易くする
                this.UnsupportedIconGrid.AllowDrop = true; // ドラッグアンドドロップしたファイルを受付し易くする
            }

            // コンテンツ部の表示設定
            this.SelectAttachmentData.Content = ResourceManager.GetMessage("MainPageSelectAttachmentLabel_Content");          // 添付選択
            this.DeleteButton.Content = ResourceManager.GetMessage("DeleteNoteAppBarButton_Content");          // ノート削除ボタン
            this.PropertyButton.Content = ResourceManager.GetMessage("PropertyNoteAppBarButton_Content");       // ノートプロパティボタン
            this.EditAppBarButton.Content = ResourceManager.GetMessage("EditAppBarButton_Content");               // 編集ボタン
            this.TagEditButton.Content = ResourceManager.GetMessage("TagEditAppBarButton_Content");               // タグ編集ボタン
            // Uses the same resource key as TagEditButton, so both tag buttons show the same
            // label.
            this.TagEditOnButton.Content = ResourceManager.GetMessage("TagEditAppBarButton_Content");               // タグ編集確定ボタン
            this.EditFinishButton.Content = ResourceManager.GetMessage("EditFinishButton_Content");               // 編集完了ボタン
            this.EditCancelButton.Content = ResourceManager.GetMessage("EditCancelButton_Content");               // 編集キャンセルボタン
            this.PreviousPageAppBarButton.Content = ResourceManager.GetMessage("PreviousPageAppBarButton_Content");// 前ページボタン
            this.NextPageAppBarButton.Content = ResourceManager.GetMessage("NextPageAppBarButton_Content");        // 次ページボタン
            this.BackButton.Content = ResourceManager.GetMessage("BackAppBarButton_Content");               // 戻るボタン
            this.SeeUriButton.Content = ResourceManager.GetMessage("SeeUriButton_Content");                  // ブラウザ起動ボタン
            this.FavoriteAppBarButton.Content = ResourceManager.GetMessage("FavoriteAppBarButton_Content");       // お気に入りON・OFFボタン
            // Shares the key used for FavoriteAppBarButton, so both favorite buttons show one
            // label.
            this.FavoriteOnAppBarButton.Content = ResourceManager.GetMessage("FavoriteAppBarButton_Content");       // お気に入りON・OFFボタン
            this.AdvantageAppBarButton.Content = ResourceManager.GetMessage("AdvantageAppBarButton_Content");       // 高機能編集ボタン
            this.RotateAppBarButton.Content = ResourceManager.GetMessage("MainPageImageRotateButton_Content");    // 編集画面で添付ファイルが表示されているときのみ表示される回転ボタン
            this.LeftImageIconOpen.Content = ResourceManager.GetMessage("LeftImageIconOpen_Content");          // 外部プログラムを起動して添付ファイルを開く文言
            // The edit-attachment button gets its text as a tooltip instead of as Content.
            this.EditAttachmentButton.ToolTip = new ToolTip() { Content = ResourceManager.GetMessage("ToolTip_EditAttachmentButton") };

            // ディスプレイ情報を初期化
            this.DisplayInitialize();

            // イメージのスケーリングスライダーの初期化
            CreateSliderPanel();

            // データ情報を初期化
            this.DataInitialize();

            // プログレス表示
            this.StartProgress(ResourceManager.GetMessage("WDVI0024"), true);
            // resultCode is captured by both delegates below. The first task writes it and the
            // continuation reads it; it starts as Normal.
            var resultCode = InternalResultCode.Normal;
            // Loading runs on a pool thread, so the constructor returns before the note is loaded.
            // The progress display started just above covers the wait, and BusyMode(true) from
            // DisplayInitialize blocks input until the continuation calls BusyMode(false).
            Task.Factory.StartNew(() =>
            {
                // Each worker delegate calls App.InitThread as its first step, and the
                // continuation below does the same, since it may run on a different thread.
                App.InitThread();

                // ノート情報取得
                resultCode = this.GetNoteData(this._notebookId, 0);
                // GetNoteData is asked for the note with a second argument of 0. Any result other
                // than Normal takes the leave-the-screen path here, and the continuation then
                // skips all display work.
                if (InternalResultCode.Normal != resultCode)
                {
                    // 取得に失敗した場合は、前画面に戻す処理を行う。
                    this._IsProcessing = false;
                    // Wait on the DispatcherOperation blocks this worker until the cancel handler
                    // has finished on the UI thread. Only after that is progress stopped and
                    // memory collected.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        this.Click_EditCancelButton(this, null);
                    })).Wait();
                    this.StopProgress(false);      // プログレス表示停止

                    // A full collection after abandoning the load.
                    Utility.Collect_FullGC();
                }
            }).ContinueWith(tt =>
            {
                // ContinueWith is used without options, so this delegate runs once the first task
                // has finished, whatever its outcome.
                App.InitThread();

                // The failure was already handled inside the first task (cancel, stop progress,
                // GC), so nothing is left to do here.
                if (InternalResultCode.Normal != resultCode)
                {
                    return;
                }

                // All display work is marshalled to the UI thread in a fixed order: show the
                // notebook, fill the information area, force layout, size the image, record the
                // read date, unlock input, stop progress, then store the scroll ratios. The worker
                // waits for the whole sequence to finish.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    //画面情報の表示
                    var displayResultCode = this.DisplayNotebook(CurrentNotebookId);
                    //前ページ情報の取得失敗:添付ファイルの取得失敗
                    if (InternalResultCode.Normal != displayResultCode)
                    {
                        // 取得に失敗した場合は、前画面に戻す処理を行う。
                        this.Click_EditCancelButton(null, null);

                        // The cancel handler is called here with a null sender, whereas the
                        // failure path above passes this.
                        Utility.Collect_FullGC();
                    } else {
                        //ノートブック詳細情報部を表示
                        this.InformationAreaSetting();

                        // Forces a synchronous layout pass so that ActualWidth/ActualHeight
                        // reflect the newly shown content before the image-sizing step that
                        // follows.
                        this.UpdateLayout();

                        // 左側スクロールバーサイズ調整、画像の拡大縮小を行う
                        this.SetLeftImageSize(this._attachStorageFile, true);

                        // 読取日時の設定を行う
                        this.UpdateReadDate();

                        // モード切り替えを行う
                        this.BusyMode(false);            // 通常モードかキャンセル画面の場合は、操作可

                        // プログレスバー表示停止
                        this.StopProgress(false);

                        // 表示ページ移動時に添付ファイルの割合保存を行う(右側のスライダーが追従しないのを防止するため)
                        this.UpdateLeftAndRightRatio();
                        // A full collection once the page is fully shown.
                        Utility.Collect_FullGC();
                    }
                })).Wait();
            });
        }

        /// <summary>
        /// An explicit implementation, reachable only through an IDisposable reference, and it
        /// releases nothing itself. The timer and window event handlers are detached in
        /// NoteDetailsPage_Unloaded instead.
        /// </summary>
        void IDisposable.Dispose()
        {
        }

        /// <summary>
        /// パネル位置計算、パネル表示処理
        /// </summary>
        private void SetPositionSliderPanel()
        {
            // Places scaleSliderPanel on PanelCanvas. It works out the panel's target point in
            // screen coordinates from whichever left-side element is showing, then subtracts the
            // canvas's own screen origin to get Canvas.Left/Top values.
            double leftScrollViewerWidth;
            double leftScrollViewerHeight;

            var canvasZeroPoint = new Point(0d, 0d);
            // Screen position of the canvas's top-left corner; every result below is made relative
            // to this point.
            var scaleSliderPanelZeroPoint = this.PanelCanvas.PointToScreen(canvasZeroPoint);
            double scaleSliderPanelLeftMargin;
            double scaleSliderPanelTopMargin;

            // When the scroll viewer is visible, the panel is centred horizontally and sits inside
            // the viewer's bottom edge. Otherwise it is centred under the LeftImageIcon.
            if (Visibility.Visible == this.LeftScrollViewer.Visibility)
            {
                var leftPosition = this.LeftScrollViewer.PointToScreen(canvasZeroPoint);
                // Before the first layout pass gridMain reports zero size. Forcing layout and
                // copying RenderSize into explicit Width/Height gives the centring math below real
                // dimensions.
                if (0 >= this.scaleSliderPanel.gridMain.ActualWidth || 0 >= this.scaleSliderPanel.gridMain.ActualHeight)
                {
                    // SliderPanelに高さ幅実測値がまだ来ていないので、初期サイズの取得を行う。
                    this.scaleSliderPanel.UpdateLayout();
                    var tRenderSize = this.scaleSliderPanel.RenderSize;
                    this.scaleSliderPanel.Width = tRenderSize.Width;
                    this.scaleSliderPanel.Height = tRenderSize.Height;
                }

                // Example: viewer width 801 and panel width 300 give 400.5 - 150 = 250.5, which
                // the int cast truncates to 250 as the horizontal offset. Only the width term is
                // truncated; the height term keeps its fraction.
                leftScrollViewerWidth = (int)(this.LeftScrollViewer.ActualWidth / 2 - this.scaleSliderPanel.gridMain.ActualWidth / 2);
                // Example: viewer height 600 and panel height 60 put the panel's top at 540, so
                // its bottom edge lines up with the viewer's bottom edge.
                leftScrollViewerHeight = this.LeftScrollViewer.ActualHeight - this.scaleSliderPanel.gridMain.ActualHeight;

                scaleSliderPanelLeftMargin = leftPosition.X + leftScrollViewerWidth;
                scaleSliderPanelTopMargin = leftPosition.Y + leftScrollViewerHeight;

                // When the panel is wider than the viewer the centred offset is negative. Clamping
                // to the viewer's left edge keeps the panel from starting to the left of the
                // viewer.
                if (scaleSliderPanelLeftMargin < leftPosition.X)
                {//下の位置がCanvas領域外の時、マージンのみ考慮した位置に調整
                    scaleSliderPanelLeftMargin = leftPosition.X;
                }
                // A positive ScrollableWidth means the content is wider than the viewport, so a
                // horizontal scroll bar is present. The panel is lifted 20 pixels (540 becomes 520
                // in the example above) to sit above the bar.
                if (0 < this.LeftScrollViewer.ScrollableWidth)
                {
                    scaleSliderPanelTopMargin -= SCROLL_BAR_PIXEL_VALUE;
                }
            }
            else
            {
                // Icon case: the icon is anchored instead of the scroll viewer, using the same
                // first-measure fallback.
                var leftPosition = this.LeftImageIcon.PointToScreen(canvasZeroPoint);
                if (0 >= this.scaleSliderPanel.gridMain.ActualWidth || 0 >= this.scaleSliderPanel.gridMain.ActualHeight)
                {
                    // SliderPanelに高さ幅実測値がまだ来ていないので、初期サイズの取得を行う。
                    this.scaleSliderPanel.UpdateLayout();
                    var tRenderSize = this.scaleSliderPanel.RenderSize;
                    this.scaleSliderPanel.Width = tRenderSize.Width;
                    this.scaleSliderPanel.Height = tRenderSize.Height;
                }
                // Dividing by 2.0 or by 2 gives the same double result here; the int cast
                // truncates as in the viewer case.
                leftScrollViewerWidth = (int)(this.LeftImageIcon.ActualWidth / 2.0 - this.scaleSliderPanel.gridMain.ActualWidth / 2);

                scaleSliderPanelLeftMargin = leftPosition.X + leftScrollViewerWidth;
                // Unlike the viewer case, the top is the icon's bottom edge, so the panel is
                // placed just below the icon rather than overlapping it. No scroll-bar adjustment
                // applies.
                scaleSliderPanelTopMargin = leftPosition.Y + this.LeftImageIcon.ActualHeight;

                // Same clamp as the viewer case: a panel wider than the icon starts at the icon's
                // left edge.
                if (scaleSliderPanelLeftMargin < leftPosition.X)
                {//下の位置がCanvas領域外の時、マージンのみ考慮した位置に調整
                    scaleSliderPanelLeftMargin = leftPosition.X;
                }
            }

            // Canvasの開始地点からのマージンに変換
            double leftMargin = scaleSliderPanelLeftMargin - scaleSliderPanelZeroPoint.X;
            // Subtracting the canvas origin converts both screen positions into offsets inside
            // PanelCanvas.
            double topMargin = scaleSliderPanelTopMargin - scaleSliderPanelZeroPoint.Y;

            // The offsets only take effect because scaleSliderPanel is a direct child of
            // PanelCanvas, as set up in CreateSliderPanel.
            Canvas.SetLeft(this.scaleSliderPanel, leftMargin);
            Canvas.SetTop(this.scaleSliderPanel, topMargin);
        }

        /// <summary>
        /// Every slider value change re-runs the same image sizing call the constructor makes after
        /// display, with true as the second argument, so the image follows the slider immediately.
        /// </summary>
        public void ImageScaleSlider_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.SetLeftImageSize(this._attachStorageFile, true);
        }

        /// <summary>
        /// 画面読込
        /// </summary>
        private void NoteDetailsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // 本体側入力遮断
            MainWindow window = MainWindow.GetInstance();
            // The window handlers are added on each Loaded and removed in Unloaded.
            window.Activated += Activated_Window;
            window.Deactivated += Deactivated_Window;
            // The flag records that the window handlers are attached; Unloaded only detaches them
            // when it is set, then clears it.
            this.imageScaleSliderActiveFlag = true;

            //自動保存タイマスタート
            StartAutoSave();
        }

        /// <summary>
        /// 画面終了
        /// </summary>
        private void NoteDetailsPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // 自動保存タイマストップ
            StopAutoSave();

            // 本体側入力遮断
            if (this.imageScaleSliderActiveFlag)
            {
                // Detaching from the singleton main window keeps the window from holding
                // references to this page after it leaves the tree.
                MainWindow window = MainWindow.GetInstance();
                window.Activated -= Activated_Window;
                window.Deactivated -= Deactivated_Window;
                this.imageScaleSliderActiveFlag = false;
            }
        }

        /********************************************************/
        // 初期表示
        private void DisplayInitialize()
        {
            // Builds the mode-specific UI. View gets a DetailDisplay and the browsing buttons
            // (edit, advanced edit, property, delete, rotate). Create and Update get a DetailEdit,
            // the always-visible footer and finish/cancel buttons. A ProcClass value outside these
            // three adds no detail area. Both steps after the switch run for every mode.
            switch (this.procClass)
            {
                // Viewing hides the footer along with the finish/cancel buttons and the
                // edit-attachment button.
                case ProcClass.View:  // 閲覧モードの場合
                    DetailDisplay displayArea = new DetailDisplay();
                    this.gridDetailText.Children.Add(displayArea);

                    this.BackButton.Visibility = Visibility.Visible;          // 戻るボタン
                    this.EditAppBarButton.Visibility = Visibility.Visible;        // 編集モードボタン
                    this.AdvantageAppBarButton.Visibility = Visibility.Visible;   // 高機能編集ボタン
                    this.PropertyButton.Visibility = Visibility.Visible;   // プロパティボタン
                    this.DeleteButton.Visibility = Visibility.Visible;           // 削除ボタン
                    this.FavoriteAppBarButton.Visibility = Visibility.Visible;    // お気に入りボタン
                    this.TagEditButton.Visibility = Visibility.Visible;       // タグ編集ボタン
                    this.RotateAppBarButton.Visibility = Visibility.Visible;      // 画像回転ボタン

                    this.EditAttachmentButton.Visibility = Visibility.Collapsed; //左画像エリア起動ボタン 

                    this.FooterGrid.Visibility = Visibility.Collapsed;

                    this.EditFinishButton.Visibility = Visibility.Collapsed;     // 編集完了ボタン
                    this.EditCancelButton.Visibility = Visibility.Collapsed;     // 編集キャンセルボタン

                    break;
                // Create and Update set the same visibilities except EditAttachmentButton, which
                // only Update shows.
                case ProcClass.Create:  // 新規追加
                    {
                        DetailEdit editArea = new DetailEdit();
                        using (editArea)
                        {
                            this.gridDetailText.Children.Add(editArea);
                        }

                        this.BackButton.Visibility = Visibility.Visible;          // 戻るボタン
                        this.EditAppBarButton.Visibility = Visibility.Collapsed;     // 編集モードボタン
                        this.AdvantageAppBarButton.Visibility = Visibility.Collapsed;    // 高機能編集ボタン
                        this.PropertyButton.Visibility = Visibility.Collapsed;    // プロパティボタン
                        this.DeleteButton.Visibility = Visibility.Collapsed;            // 削除ボタン
                        this.FavoriteAppBarButton.Visibility = Visibility.Visible;    // お気に入りボタン
                        this.TagEditButton.Visibility = Visibility.Visible;       // タグ編集ボタン
                        this.RotateAppBarButton.Visibility = Visibility.Collapsed;       // 画像回転ボタン

                        this.EditAttachmentButton.Visibility = Visibility.Collapsed; //左画像エリア起動ボタン 

                        // フッダは常時表示
                        this.FooterGrid.Visibility = Visibility.Visible;

                        this.EditFinishButton.Visibility = Visibility.Visible;    // 編集完了ボタン
                        this.EditCancelButton.Visibility = Visibility.Visible;    // 編集キャンセルボタン

                        break;
                    }
                case ProcClass.Update:  // 編集
                    {
                        DetailEdit editArea = new DetailEdit();
                        using (editArea)
                        {
                            this.gridDetailText.Children.Add(editArea);
                        }

                        this.BackButton.Visibility = Visibility.Visible;           // 戻るボタン
                        this.EditAppBarButton.Visibility = Visibility.Collapsed;      // 編集モードボタン
                        this.AdvantageAppBarButton.Visibility = Visibility.Collapsed;     // 高機能編集ボタン
                        this.PropertyButton.Visibility = Visibility.Collapsed;     // プロパティボタン
                        this.DeleteButton.Visibility = Visibility.Collapsed;             // 削除ボタン
                        this.FavoriteAppBarButton.Visibility = Visibility.Visible;     // お気に入りボタン
                        this.TagEditButton.Visibility = Visibility.Visible;        // タグ編集ボタン
                        this.RotateAppBarButton.Visibility = Visibility.Collapsed;        // 画像回転ボタン

                        // Only an existing note being edited exposes the button that opens the
                        // left image area.
                        this.EditAttachmentButton.Visibility = Visibility.Visible; //左画像エリア起動ボタン 

                        // フッダは常時表示
                        this.FooterGrid.Visibility = Visibility.Visible;

                        this.EditFinishButton.Visibility = Visibility.Visible;     // 編集完了ボタン
                        this.EditCancelButton.Visibility = Visibility.Visible;     // 編集キャンセルボタン

                        break;
                    }
            }

            // ページ移動ボタンの表示状態を決定する
            this.DisplayMoveNotebookButton();


            // モード切り替えを行う
            this.BusyMode(true);            // 編集モード操作停止
        }

        /// <summary>
        /// ページ移動ボタンの表示状態を決定する
        /// </summary>
        private void DisplayMoveNotebookButton()
        {
            // In View mode, the previous/next buttons are shown according to where _notebookId
            // sits in _NotebookIdList. Other modes collapse both buttons because page movement is
            // not offered while editing.
            switch (this.procClass)
            {
                case ProcClass.View:
                    //存在しないエラーの起きたノートIDの場合、現在のノートのインデックスが取得できない。この為、リストの一番先頭以外は常に表示する。
                    var index = this._NotebookIdList.IndexOf(this._notebookId);
                    if (0 == index)
                    {
                        // Hidden, unlike Collapsed, keeps the button's layout space, so the
                        // remaining button does not shift position.
                        this.PreviousPageAppBarButton.Visibility = Visibility.Hidden;//非表示
                        this.NextPageAppBarButton.Visibility = Visibility.Visible;
                    }
                    else if (this._NotebookIdList.Count - 1 == index)
                    {
                        this.PreviousPageAppBarButton.Visibility = Visibility.Visible;
                        this.NextPageAppBarButton.Visibility = Visibility.Hidden;//非表示
                    }
                    else
                    {
                        this.PreviousPageAppBarButton.Visibility = Visibility.Visible;
                        this.NextPageAppBarButton.Visibility = Visibility.Visible;
                    }
                    break;

                case ProcClass.Create:
                case ProcClass.Update:
                default:
                    // Collapsed here removes the buttons from layout entirely in the editing
                    // modes.
                    this.PreviousPageAppBarButton.Visibility = Visibility.Collapsed;//非表示
                    this.NextPageAppBarButton.Visibility = Visibility.Collapsed;//非表示
                    break;
            }//switch (this.procClass)
        }//private void DisplayMoveNotebookButton()

        /// <summary>
        /// {*}
        /// イメージのスケーリングスライダー部を作成
        /// { / *}
        /// </summary>
        private void CreateSliderPanel()
        {
            // Builds the scaling slider panel once, from the constructor, before data
            // initialisation. The panel receives this page, starts collapsed, and reports
            // keyboard-focus changes back to the page.
            this.scaleSliderPanel = new ImageScaleSliderPanel(this);
            this.scaleSliderPanel.Visibility = Visibility.Collapsed;
            this.scaleSliderPanel.IsKeyboardFocusWithinChanged += this.IsKeyboardFocusWithinChanged_scaleSliderPanel;

            // Clearing first leaves the canvas holding only this panel, so calling this again
            // replaces the panel instead of stacking another one on top.
            this.PanelCanvas.Children.Clear();
            this.PanelCanvas.Children.Add(this.scaleSliderPanel);

            // Each binding object wraps the new panel or one of its buttons (rotate, replace,
            // delete, edit), so it must be created after the panel exists and is replaced whenever
            // the panel is.
            this.ImageScaleSlider = new ImageSliderBinding(this.scaleSliderPanel);
            this.RotateAttachmentButton = new ImageSliderButtonBinding(this.scaleSliderPanel.RotateAttachmentButton);
            this.ReplaceAttachmentButton = new ImageSliderButtonBinding(this.scaleSliderPanel.ReplaceAttachmentButton);
            this.DeleteAttachmentButton = new ImageSliderButtonBinding(this.scaleSliderPanel.DeleteAttachmentButton);
            this.EditPanel = new ImageSliderButtonBinding(this.scaleSliderPanel.EditButton);
            this.ImageScallPanel = new ImageSliderPanelBinding(this.scaleSliderPanel);
        }
    }
}
