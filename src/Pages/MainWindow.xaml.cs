/*
 * Hosts the application's single main window. It keeps a stack of PageNavigationEntity records
 * that mirrors the page shown as the only child of MainCanvas, and every forward, back or refresh
 * navigation swaps that child, sizes it to the canvas and issues a full GC. Files that arrive by
 * drag-and-drop or through the inter-process Receive event are filtered by member class, type and
 * size, turned into notes through NotebookControl, and reported in dialogs. Sync events, keyboard
 * shortcut commands and header buttons are forwarded to whichever page is current. ProgressGrid's
 * visibility serves as the busy flag that most handlers and the close path test. Closing is
 * refused while received files are pending, progress is visible or an edited note is unsaved;
 * otherwise the window's position and size are saved to the common settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.IO;
using System.Windows.Threading;
using System.Reflection;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Threading.Tasks;

using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;
using Pelvitia.MyCloudBoard.Device.Desktop.Properties;

using Pelvitia.MyCloudBoard.Device.Desktop.Pages;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// 保存して終了したかどうか
        private bool IsSavedClose;
        /// アプリケーション終了中かどうか
        private bool IsAppClosing;
        /// 最小化前のウインドウ状態
        private WindowState BeforeMinimizeWindowState;

        /// 画面遷移情報
        private List<PageNavigationEntity> _PageNavigationList = new List<PageNavigationEntity>();
        /// インスタンス
        private static MainWindow _Instance = null;

        #region 静的変数
        /// F1キー押下イベント
        public static readonly RoutedCommand Command_F1 = new RoutedCommand();
        /// F2キー押下イベント
        public static readonly RoutedCommand Command_F2 = new RoutedCommand();
        /// Ctrl+Aキー押下イベント
        public static readonly RoutedCommand Command_Ctrl_A = new RoutedCommand();
        /// Ctrl+Fキー押下イベント
        public static readonly RoutedCommand Command_Ctrl_F = new RoutedCommand();
        /// Ctrl+Sキー押下イベント
        public static readonly RoutedCommand Command_Ctrl_S = new RoutedCommand();
        /// Deleteキー押下イベント
        public static readonly RoutedCommand Command_Delete = new RoutedCommand();
        /// F5キー押下イベント
        public static readonly RoutedCommand Command_F5 = new RoutedCommand();
        /// Alt ←キー押下イベント
        public static readonly RoutedCommand Command_Alt_Left = new RoutedCommand();
        /// Ctrl+Oキー押下イベント
        public static readonly RoutedCommand Command_Ctrl_O = new RoutedCommand();
        /// Ctrl+Nキー押下イベント
        public static readonly RoutedCommand Command_Ctrl_N = new RoutedCommand();
        /// PageUpキー押下イベント
        public static readonly RoutedCommand Command_PageUp = new RoutedCommand();
        /// PageDownキー押下イベント
        public static readonly RoutedCommand Command_PageDown = new RoutedCommand();

        // ファイル追加処理待ちのキュー数を保持する変数
        private static int RecieveQueueCount = 0;
        // ドロップでのファイル新規登録処理にて新規登録件数を保持する変数
        private static int AppendFileCount = 0;
        // ドロップ対象の拡張子除外ファイルリスト
        private static List<string> RecieveUnsupportFileExtList = new List<string>();
        // ドロップ対象のファイルサイズ除外ファイルリスト
        private static List<string> RecieveUnsupportFileSizeList = new List<string>();
        // ドロップ対象のフォルダリスト
        private static List<string> RecieveUnsupportDirectoryList = new List<string>();

        // ファイル追加処理をロックするセマフォ
        public static AsyncLock RecieveFileLock = new AsyncLock();

        /// <summary>
        /// 印刷手順ガイド
        /// </summary>
        private static PhotobookGuideDialog _PhotobookGuideDialog = null;
        /// <summary>
        /// Serializes ShowPhotobookGuideDialog and ClosePhotobookGuideDialog, so the static dialog
        /// reference is replaced or cleared by only one caller at a time.
        /// </summary>
        private static object _PhotobookGuideDialogLock = new object();
        #endregion

        /// <summary>
        /// ページ遷移時のイベントハンドラ
        /// </summary>
        public delegate void RecoveryPageEventHandler();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            // Must run before the constructor touches SettingMenuButton and HelpMenuButton,
            // because those elements only exist once the XAML has been loaded.
            InitializeComponent();

            // Stores this window as the static instance that GetInstance returns. Dialogs and
            // background continuations elsewhere in this class use it as their owner. Constructing
            // a second MainWindow would silently replace it.
            _Instance = this;

            // 同期開始・停止・完了イベントフック
            SynchronizationControl.SyncStarted += SyncStarted;
            // Every sync handler marshals its UI work through Dispatcher.BeginInvoke, so
            // SynchronizationControl may raise these events from any thread.
            SynchronizationControl.SyncStopped += SyncStopped;
            SynchronizationControl.SyncCompleted += SyncCompleted;

            // アプリ間I/F：制御フック
            App.IpcRemoteObject.Receive += RecieveFile;

            // アイコンタイトル設定
            SetResourceReference(IconProperty, "Icon_App");
            // The title and both tooltips are read from ResourceManager message keys, so this text
            // follows the loaded resource set rather than any text in the markup.
            Title = ResourceManager.GetMessage("APP_NAME");

            SettingMenuButton.ToolTip = new ToolTip()
            {
                Content = ResourceManager.GetMessage("LABEL_SETTING"),
            };
            HelpMenuButton.ToolTip = new ToolTip()
            {
                Content = ResourceManager.GetMessage("LABEL_HELP"),
            };

        }

        /// <summary>
        /// 表示開始
        /// </summary>
        public void Show(Type firstPage)
        {
            // InitWindow later reuses these minimums as the fixed size for WelcomePage and
            // GuidePage, so changing them also changes the size of those pages.
            MinHeight = 658;
            MinWidth = 636;
            // Restores the saved state and position before the window is first shown.
            // NavigateFirstPage then calls InitWindow, which for the welcome or guide page forces
            // the Normal state and the minimum size over the restored values.
            InitWindowSize(firstPage);

            // タスクトレイ初期化
            TaskTrayManager.Init();

            // Clears the navigation stack, closes the splash screen and builds the first page. The
            // null parameter list reaches that page's constructor unchanged.
            NavigateFirstPage(firstPage, null);

            // ログイン中のユーザの表記を書き換え
            if (firstPage != typeof(WelcomePage))
            {
                // After NavigateFirstPage, the current page type is firstPage. UpdateLoginUserName
                // therefore takes one of its settings, user or session branches instead of its
                // welcome-page collapse branch.
                UpdateLoginUserName();
            }

            Visibility = Visibility.Visible;
            // Calls Window.Show from the base class, because this overload hides it. Visibility is
            // set first so the window appears in its visible state.
            base.Show();
        }

        /// <summary>
        /// インスタンスの取得
        /// </summary>
        /// <returns>メインウィンドウのインスタンス</returns>
        public static MainWindow GetInstance()
        {
            // Returns the most recently constructed window, or null if no MainWindow has been
            // constructed yet.
            return _Instance;
        }

        /// <summary>
        /// 初期画面表示
        /// </summary>
        /// <param name="firstPageType">初期画面</param>
        /// <param name="paramList">パラメータ一覧</param>
        public void NavigateFirstPage(Type firstPageType, List<object> paramList)
        {
            // Clearing and replacing the list both leave an empty stack. The following
            // NavigatePage call therefore sees a count of 0 and records no state for a previous
            // page.
            _PageNavigationList.Clear();
            _PageNavigationList = new List<PageNavigationEntity>();

            // スプラッシュ画面を停止する。
            App.CloseSplashScreen();

            // With an empty stack, NavigatePage has no previous entry. isCurrentPageDelete
            // defaults to true, so any page still on the canvas is disposed rather than kept for
            // later reuse.
            NavigatePage(firstPageType, paramList);
        }

        /// <summary>
        /// 次の画面へページ遷移処理
        /// </summary>
        /// <param name="nextPageType">遷移先</param>
        /// <param name="paramList">パラメータ一覧</param>
        /// <param name="pageState">遷移前画面の状態</param>
        /// <param name="isCurrentPageDelete">前画面を消すかどうか（true：消す　false：消さない）</param>
        public void NavigatePage(System.Type nextPageType, List<object> paramList, Dictionary<string, object> pageState = null, bool isCurrentPageDelete = true, RecoveryPageEventHandler recoveryEvent = null)
        {
            // Stays null when the stack is empty. Otherwise it becomes the top entry before the
            // push, which is the page being left.
            PageNavigationEntity currentPageParam = null;

            int pageIndex = _PageNavigationList.Count;
            if (0 < pageIndex)
            {
                // Example: a stack of [Home, Search] has a count of 2, so index 1 picks Search as
                // the page being left.
                currentPageParam = _PageNavigationList[pageIndex - 1];
            }

            // 前画面の状態設定（nullは前画面の状態なし）
            if (null != pageState)
            {
                // NavigatePreviousPage passes this saved state to the page's constructor when it
                // rebuilds the page. Callers must only pass pageState while a page is already on
                // the stack, because currentPageParam is dereferenced here.
                currentPageParam.PageState = pageState;
            }

            // 遷移画面の設定
            PageNavigationEntity nextPageParam = new PageNavigationEntity(nextPageType, paramList);
            // The new entry is pushed before the canvas is swapped and before the page is
            // constructed. GetCurrentPageType therefore already reports the new type during the
            // page constructor and InitWindow.
            _PageNavigationList.Add(nextPageParam);

            //
            // ページ遷移
            //

            // 遷移ページの作成
            object deletePage;
            // MainCanvas is treated as holding at most one child, and index 0 is taken as the page
            // currently displayed.
            if (0 < MainCanvas.Children.Count)
            {
                deletePage = MainCanvas.Children[0];

                // Detaching the old control first keeps it out of the visual tree in both
                // branches, whether it is then disposed or stored.
                MainCanvas.Children.Clear();

                // Passing false keeps the live control instead of disposing it. A later back
                // navigation can then reattach the same instance, with its in-memory state intact,
                // instead of constructing a new one.
                if (isCurrentPageDelete)
                {
                    // 現ページの開放
                    (deletePage as IDisposable).Dispose();
                    deletePage = null;
                }
                else
                {
                    // The kept instance is stored on the entry of the page being left.
                    // NavigatePreviousPage reuses it when the field is non-null and then clears
                    // it.
                    currentPageParam.PageInstanse = deletePage as UserControl;

                    // パラメータ（遷移前画面）のイベントハンドラ除去
                    currentPageParam.RemoveEventHandler();
                    // パラメータ（遷移前画面）の保存データリカバリイベントの登録
                    if (null != recoveryEvent)
                    {
                        // The recovery handler is attached to the entry being left. It is invoked
                        // through RunRecoveryPageEvent when NavigatePreviousPage reattaches the
                        // kept instance.
                        currentPageParam.RecoveryPageEvent += recoveryEvent;
                    }
                }
            }

            // ページ生成
            UserControl content = Activator.CreateInstance(nextPageType, new object[] { paramList, null }) as UserControl;

            // ウインドウの初期化
            InitWindow(nextPageType);

            // Forces a layout pass after InitWindow has changed header visibility and possibly the
            // window size. This makes MainCanvas.ActualHeight and ActualWidth current before they
            // are copied to the new page.
            this.UpdateLayout();

            // 子画面のサイズを指定
            content.Height = MainCanvas.ActualHeight;
            // The size is set explicitly because a Canvas does not stretch its children.
            // SizeChanged_Window repeats this copy on every window resize.
            content.Width = MainCanvas.ActualWidth;

            // ページの追加
            MainCanvas.Children.Add(content);

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// 前画面へページ遷移処理
        /// </summary>
        public void NavigatePreviousPage(List<object> paramList = null)
        {
            // Going back needs at least two entries: the page being left and the page to return
            // to.
            if (false == CanNavigatePreviousPage())
            {
                return;
            }

            // Example: for a stack of [Home, Note], the count is 2, so index 1 (Note) is removed,
            // and the decremented index 0 then selects Home as the return target.
            int prePageIndex = _PageNavigationList.Count - 1;

            // 既存の現画面情報を削除
            PageNavigationEntity currentPageParam = _PageNavigationList[prePageIndex];
            currentPageParam.RemoveEventHandler();
            // Removes the entry by reference. It is always the last entry, so the stack shrinks by
            // exactly one.
            _PageNavigationList.Remove(currentPageParam);
            prePageIndex--;

            // 戻り先画面情報取得
            PageNavigationEntity narrativePageParam = _PageNavigationList[prePageIndex];
            if (null != paramList)
            {
                // Only a non-null paramList replaces the target's stored parameters. A null value
                // keeps whatever the entry held when it was pushed or last updated.
                narrativePageParam._PageParam = paramList;
            }

            // 遷移ページの作成
            object deletePage;
            // Unlike NavigatePage, this path always disposes the page being left. Its entry has
            // already been popped, so nothing could reattach the control later.
            if (0 < MainCanvas.Children.Count)
            {
                deletePage = MainCanvas.Children[0];

                MainCanvas.Children.Clear();

                // 現ページの開放
                (deletePage as IDisposable).Dispose();
                deletePage = null;
            }

            // ページ生成
            UserControl content;
            // Marks the reattach path, in which the stored recovery handlers must run once the
            // reused page is back on the canvas.
            bool isEventReset = false;
            // A null instance means the page was disposed when it was left. The page is rebuilt
            // from the stored type with two constructor arguments, parameters and saved state.
            // This is the same shape NavigatePage uses with a null state.
            if (null == narrativePageParam.PageInstanse)
            {
                content = Activator.CreateInstance(narrativePageParam.PageType, narrativePageParam.PageParam, narrativePageParam.PageState) as UserControl;
            }
            else
            {
                content = narrativePageParam.PageInstanse;
                narrativePageParam.PageInstanse = null;
                // Clears the stored reference so the entry no longer holds the control. A later
                // return to this entry rebuilds the page unless NavigatePage keeps the control
                // again.
                isEventReset = true;
            }

            // ウインドウの初期化
            InitWindow(content.GetType());

            // Same layout pass as in NavigatePage. It brings the canvas size up to date after
            // InitWindow and before that size is copied to the page.
            UpdateLayout();

            // 子画面のサイズを指定
            content.Height = MainCanvas.ActualHeight;
            content.Width = MainCanvas.ActualWidth;

            // ページの追加
            MainCanvas.Children.Add(content);

            // 呼び出し先のイベントハンドラをすべて削除
            if (isEventReset)
            {
                // Recovery handlers run only after the page is in the tree and sized. They are
                // removed immediately afterwards so they fire once per reattachment.
                narrativePageParam.RunRecoveryPageEvent();
                narrativePageParam.RemoveEventHandler();
            }
            
            // The saved state is consumed once the page is showing again. The next NavigatePage
            // away from this page supplies fresh state if the caller passes any.
            narrativePageParam.ClearPageState();

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// 現画面へページ遷移処理
        /// </summary>
        /// <param name="paramList">パラメータ一覧</param>
        public void NavigateCurrentPage(List<object> paramList)
        {
            // 現画面の情報更新（表示しなおすのでpreference情報の更新は行わない）
            PageNavigationEntity currentPageParam = _PageNavigationList[_PageNavigationList.Count - 1];
            // Replaces only the parameters of the top entry and keeps its PageState. The caller
            // must ensure the stack is non-empty, because index Count-1 is read directly.
            currentPageParam.PageParam = paramList;

            // 遷移ページの作成
            object deletePage;
            // The page type does not change here, so InitWindow and UpdateLayout are skipped. The
            // new instance takes the canvas size left by the last layout.
            if (0 < MainCanvas.Children.Count)
            {
                deletePage = MainCanvas.Children[0];

                MainCanvas.Children.Clear();

                // 現ページの開放
                (deletePage as IDisposable).Dispose();
                deletePage = null;
            }

            // ページ生成
            UserControl content = Activator.CreateInstance(currentPageParam.PageType, currentPageParam.PageParam, currentPageParam.PageState) as UserControl;

            // 子画面のサイズを指定
            content.Height = MainCanvas.ActualHeight;
            // Uses the current ActualWidth and ActualHeight of the canvas, which are the values
            // the disposed page was already sized to.
            content.Width = MainCanvas.ActualWidth;

            // ページの追加
            MainCanvas.Children.Add(content);

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// 前頁へのページ遷移が行えるかどうか
        /// </summary>
        /// <returns>true：遷移できる　false：遷移できない</returns>
        public Boolean CanNavigatePreviousPage()
        {
            // Example: a count of 0 or 1 returns false, and a count of 2 or more returns true.
            if (1 < _PageNavigationList.Count)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 現表示画面のパラメータを削除
        /// </summary>
        public void DeleteCurrentPageParam()
        {
            int pageIndex = _PageNavigationList.Count;
            if (0 < pageIndex)
            {
                // Nulls the stored parameters of the page on top. A later rebuild of this entry,
                // whether by back navigation without a paramList or by NavigateCurrentPage,
                // constructs the page without its original parameters.
                _PageNavigationList[pageIndex - 1].PageParam = null;
            }
        }

        /// <summary>  
        /// 現在表示しているページを取得
        /// </summary>
        /// <returns>現在表示しているページ</returns>
        public System.Type GetCurrentPageType()
        {
            // Returns null while the stack is empty. The shortcut handlers treat null as "no page
            // shown" and do nothing.
            System.Type ret = null;

            int pageIndex = _PageNavigationList.Count;
            if (0 < pageIndex)
            {
                ret = _PageNavigationList[pageIndex - 1].PageType;
            }

            return ret;
        }

        /// <summary>
        /// ドラッグオーバー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragOver_Window(object sender, DragEventArgs e)
        {
            // Recomputes AllowDrop on every drag movement. Drops are allowed on HomePage, on
            // NoteDetailsPage only in edit mode, and on no other page.
            Type currentPageType = GetCurrentPageType();

            if (typeof(HomePage) == currentPageType)
            {
                // ホーム
                AllowDrop = true;
            }
            else if (typeof(NoteDetailsPage) == currentPageType)
            {
                // ノート詳細
                if (0 == MainCanvas.Children.Count)
                {
                    AllowDrop = false;
                    return;
                }
                NoteDetailsPage notePage = MainCanvas.Children[0] as NoteDetailsPage;
                if (null == notePage)
                {
                    AllowDrop = false;
                    return;
                }

                // Only EditMode enables dropping. Any other mode of the note page turns dropping
                // off.
                AllowDrop = (notePage.Mode == MainPageModeType.EditMode);
            }
            else
            {
                AllowDrop = false;
            }

            // Returning here leaves e.Handled false, so the drag event continues to route
            // normally.
            if (false == AllowDrop)
            {
                return;
            }

            // プログレス表示中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                // While the progress overlay is shown, the event is left unhandled.
                return;
            }

            // ファイル以外は取り込まない
            string[] fileNames = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
            // FileDrop data arrives as an array of paths. Any other data format yields null, and
            // dropping is then switched off for this drag.
            if (fileNames == null)
            {
                AllowDrop = false;
                return;
            }

            // このイベントが処理済みであることをマークする。
            e.Handled = true;
        }

        /// <summary>
        /// ドロップ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Drop_Window(object sender, DragEventArgs e)
        {
            // Non-file data is ignored before any page check, so nothing is started for it.
            string[] fileNames = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
            if (fileNames == null)
            {
                return;
            }

            Type currentPageType = GetCurrentPageType();

            // ホーム画面（フォルダ表示画面）が表示されている時はフォルダ取込。
            if (typeof(HomePage) == currentPageType)
            {
                // プログレス表示中はドラッグ＆ドロップを無効化
                if (Visibility.Visible == ProgressGrid.Visibility)
                {
                    return;
                }

                // A single dropped folder is handed to HomePage.RegistFolder instead of being
                // imported as files. Several items, or one file, fall through to note creation,
                // where folders are only counted.
                if (1 == fileNames.Length && Directory.Exists(fileNames[0]))
                {
                    // Assumes the canvas child matches the stack top, which is HomePage in this
                    // branch.
                    HomePage homePage = MainCanvas.Children[0] as HomePage;
                    homePage.RegistFolder(fileNames[0], false);
                    return;
                }
            }
            else
            {
                // On every page other than home, the window-level drop does nothing at all.
                return;
            }

            // Shows the overlay and sets AllowDrop to false until the continuation calls
            // StopProgress.
            StartProgress(ResourceManager.GetMessage("WDVI0036"));

            // These locals are written only by the background task and read only by its
            // continuation, which starts after the task has finished.
            List<string> createList = new List<string>();
            List<string> unSupportFileList = new List<string>();
            List<string> unSupportSizeList = new List<string>();
            bool isSpecFolder = false;
            StringBuilder notifyInfoMsg = new StringBuilder();
            string errorMsg = null;
            List<string> appendIdList = new List<string>();

            // Filtering and note creation run off the UI thread. ContinueWith is given no options,
            // so the continuation runs whether the task completes or faults.
            Task.Factory.StartNew(() =>
            {
                // Each worker thread is prepared with App.InitThread before it uses application
                // services. The continuation repeats the call because it can run on a different
                // thread.
                App.InitThread();

                // ユーザ会員種別取得
                CFJMemberClassType memberClass = CFJMemberClassType.Basic;
                // If reading the user throws or returns null, memberClass stays Basic. That value
                // decides both which file types are allowed and which size limits apply.
                try
                {
                    UserSettingEntity user = UserSettingManager.GetCurrentUser();
                    if (null != user)
                    {
                        memberClass = user.MemberClass;
                    }
                }
                catch
                {
                }

                // ノートために使用できるかどうか判定
                foreach (string fileName in fileNames)
                {
                    // フォルダは除外
                    if (Directory.Exists(fileName))
                    {
                        // Folders are only flagged. A single warning is shown after the result
                        // dialogs, whatever number of folders was dropped.
                        isSpecFolder = true;
                        continue;
                    }

                    // 未サポートのファイル形式を除外
                    if (false == DDCCode.IsSupportFile(memberClass, fileName))
                    {
                        // Whether a type is supported depends on the member class, so the same
                        // file can pass for one user and be rejected for another.
                        unSupportFileList.Add(fileName);
                        continue;
                    }

                    // サイズ0バイトの画像を除外
                    StorageFile uploadFile = new StorageFile(fileName);
                    // The size stays 0 if opening or reading the stream fails. An unreadable file
                    // therefore ends up in the size-rejected list next to empty files.
                    ulong fileSize = 0;
                    try
                    {
                        using (IRandomAccessStream stream = uploadFile.OpenReadAsync())
                        {
                            fileSize = stream.Size;
                        }
                    }
                    catch
                    {
                    }
                    if (fileSize == 0)
                    {
                        unSupportSizeList.Add(fileName);
                        continue;
                    }

                    // サイズ上限を超えるファイルを除外
                    MimeType fileType = DDCCode.FileName2MimeType(uploadFile.Name);
                    // The limit depends on the member class and the MIME type derived from the
                    // name. Example: with a limit of L bytes, a file of L+1 bytes is rejected,
                    // while exactly L bytes passes because the comparison is strict.
                    ulong supportMaxSize = DDCCode.GetSupportFileSize(memberClass, fileType);
                    if (supportMaxSize < fileSize)
                    {
                        unSupportSizeList.Add(fileName);
                        continue;
                    }

                    // Only files that pass the folder, type, zero-size and maximum-size checks
                    // reach the creation loop.
                    createList.Add(fileName);
                }

                // ノート登録処理
                foreach (string fileName in createList)
                {
                    // Second pass: each accepted path is wrapped again and turned into a note.
                    StorageFile uploadFile = new StorageFile(fileName);

                    // ドキュメントファイルの場合
                    if (true == File.Exists(fileName))
                    {
                        // 文書のタイトル
                        //  原本名
                        //  ファイル名の先頭255文字を登録
                        String title;
                        // Example: a 300-character file name is cut to its first 255 characters,
                        // and a 40-character name is used unchanged.
                        if (255 < Path.GetFileName(uploadFile.Name).Length)
                        {
                            title = Path.GetFileName(uploadFile.Name).Substring(0, 255);
                        }
                        else
                        {
                            title = Path.GetFileName(uploadFile.Name);
                        }

                        // ノートの新規登録
                        NoteData createNote = null;
                        // Any exception other than OutOfMemoryException is swallowed, leaving
                        // createNote null. That file is then listed neither as created nor as
                        // rejected.
                        try
                        {
                            createNote = NotebookControl.CreateNewNotebookAsync(uploadFile, title, NotebookKind.Unknown);

                            // 一覧画面の情報を更新する。
                            NotebookListData data = null;
                            // Each successful GetUpdateNoteListData is paired with
                            // ReleaseNotebookListUpdate for the same notebook id after the list
                            // data has been used.
                            if (LocalCacheManager.GetUpdateNoteListData(createNote.DDC_note_notebookId, ref data))
                            {
                                ImageControl.Resize(createNote, data);
                                LocalCacheManager.ReleaseNotebookListUpdate(createNote.DDC_note_notebookId);
                            }
                        }
                        catch (OutOfMemoryException)
                        {
                            // Running out of memory stops the loop. Notes already created are
                            // kept, but the continuation then shows only this error and skips
                            // every other report.
                            errorMsg = ResourceManager.GetMessage("WDVE0175");
                            break;
                        }
                        catch
                        {
                        }

                        // Only notes that were created successfully get a status change, get
                        // registered, and are counted.
                        if (null != createNote)
                        {
                            // ノートのステータスを変更
                            NotebookListData notebookListData = null;
                            if (LocalCacheManager.GetUpdateNoteListData(createNote.DDC_note_notebookId, ref notebookListData))
                            {
                                // The cached list entry is set to WaitRegist before
                                // CreateNotebookAsync is called for the same note.
                                notebookListData.SetStatus(NotebookSyncStatus.WaitRegist);
                                LocalCacheManager.ReleaseNotebookListUpdate(createNote.DDC_note_notebookId);
                            }

                            // ノートの登録
                            NotebookControl.CreateNotebookAsync(createNote, true);

                            // The id count decides between the error dialog and the success
                            // dialog. The path is listed in the success message.
                            appendIdList.Add(createNote.DDC_note_notebookId);
                            notifyInfoMsg.AppendLine(fileName);
                        }
                    }
                }
            }).ContinueWith(tt =>
            {
                // The continuation marshals all reporting onto the UI thread and waits on the
                // dispatcher operation before it finishes.
                App.InitThread();

                // UIスレッドで実行
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    // プログレス表示非表示
                    StopProgress(false);

                    // An error ends reporting at once, so the rejected lists and the folder
                    // warning are not shown in this case.
                    if (null != errorMsg)
                    {
                        MessageBox.Show(
                            GetInstance(),
                            errorMsg,
                            ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // infoMsg collects the rejected files. notifyErrMsg is used only when no note
                    // was created at all.
                    StringBuilder infoMsg = new StringBuilder();

                    StringBuilder notifyErrMsg = new StringBuilder();
                    if (0 < unSupportFileList.Count)
                    {
                        // Each rejection group is written as a counted header message followed by
                        // one path per line.
                        infoMsg.AppendLine(ResourceManager.GetMessage("WDVW0032", unSupportFileList.Count.ToString()));
                        foreach (string fileName in unSupportFileList)
                        {
                            infoMsg.AppendLine(fileName);
                        }
                    }
                    if (0 < unSupportSizeList.Count)
                    {
                        infoMsg.AppendLine(ResourceManager.GetMessage("WDVW0033", unSupportSizeList.Count.ToString()));
                        foreach (string fileName in unSupportSizeList)
                        {
                            infoMsg.AppendLine(fileName);
                        }
                    }

                    // Example: three dropped files, two over the size limit and one of an
                    // unsupported type, give a count of 0. The error dialog then lists both groups
                    // followed by the error text.
                    int appendIdCount = appendIdList.Count;
                    if (0 == appendIdCount)
                    {
                        // すべて空の場合はエラー
                        if (0 < infoMsg.Length)
                        {
                            notifyErrMsg.AppendLine(infoMsg.ToString());
                        }
                        notifyErrMsg.AppendLine(ResourceManager.GetMessage("WDVE0102"));
                        // 他者が現在の情報を参照することを阻止し、
                        // ディスパッチャへ同期して、呼び出しを処理する
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            // The dialog is owned by the main window instance, so it stays in
                            // front of the window.
                            MultiLineMessageDialog errDialog = new MultiLineMessageDialog(GetInstance(),
                                ResourceManager.GetMessage("APP_NAME"), notifyErrMsg.ToString());
                            errDialog.ShowDialog();

                        })).Wait();
                    }
                    else if (typeof(HomePage) == GetCurrentPageType())
                    {
                        // ホーム
                        NavigateCurrentPage(null);

                        // Reached only when HomePage is still current. NavigateCurrentPage(null)
                        // has just rebuilt it so that the new notes appear. On any other page, no
                        // success dialog is shown.
                        StringBuilder dialogMsg = new StringBuilder();
                        if (0 < infoMsg.Length)
                        {
                            dialogMsg.AppendLine(infoMsg.ToString());
                        }
                        // The success text combines the created count with the list of created
                        // paths, appended after any rejection lists.
                        dialogMsg.Append(ResourceManager.GetMessage("WDVI5007", appendIdCount.ToString(), notifyInfoMsg.ToString()));

                        // 他者が現在の情報を参照することを阻止し、
                        // ディスパッチャへ同期して、呼び出しを処理する
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MultiLineMessageDialog infoDialog = new MultiLineMessageDialog(GetInstance(),
                                ResourceManager.GetMessage("APP_NAME"), dialogMsg.ToString());
                            infoDialog.ShowDialog();

                        })).Wait();
                    }

                    // The folder warning follows whichever result dialog was shown, including
                    // after a partial success.
                    if (isSpecFolder)
                    {
                        MessageBox.Show(
                            GetInstance(),
                            ResourceManager.GetMessage("WDVW5011"),
                            ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                })).Wait();
            });
        }

        /// <summary>
        /// ドキュメント受け取り
        /// </summary>
        public void RecieveFile(RemoteObject.RemoteEventArgs e)
        {
            // アプリケーションが終了する場合はキャンセル
            if (IsAppClosing)
            {
                // IsAppClosing is set by Closing_Window. Incoming files are dropped while a close
                // is in progress.
                return;
            }

            // プログレス表示中はドラッグ＆ドロップを無効化
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                // Files sent while the progress overlay is showing are discarded without any
                // notice.
                return;
            }

            // ファイル追加実行待ち数 +1
            RecieveQueueCount++;

            // The pending counter is raised before the lock is requested. A call that has not yet
            // entered this block therefore already counts as pending, both for Closing_WindowImpl
            // and for the final report check. The Releaser is disposed when the block exits.
            using (Control.Common.Releaser releaser = RecieveFileLock.LockAsync())
            {
                // 未認証
                // セッション情報を元に再接続を試みる
                if (false == CertificationControl.CheckProfile(true))
                {
                    // A count of 0 means no page has been shown yet, for example when files arrive
                    // before login. The window is then shown on the welcome page with a warning.
                    // If a page is already showing, the call returns silently.
                    if (0 == _PageNavigationList.Count)
                    {
                        // ログインページへ遷移
                        Show(typeof(WelcomePage));

                        MessageBox.Show(
                            this,
                            ResourceManager.GetMessage("WDVW0026"),
                            ResourceManager.GetMessage("APP_NAME"),
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    // ファイル追加実行待ち数 -1
                    RecieveQueueCount--;
                    // Every return after the increment is preceded by a decrement. Otherwise
                    // Closing_WindowImpl would keep reporting pending work and refuse to close.
                    return;
                }

                string cacheErrorMsg = null;
                // The cache is loaded lazily, only while the session reports it as uninitialised,
                // so later calls skip this step.
                if (false == SessionEntity.IsInitCache)
                {
                    // 差分同期APIにてキャッシュフォルダの情報を再取得する。
                    try
                    {
                        LocalCacheManager.InitCacheAsync();
                    }
                    catch (DDCServerException ex)
                    {
                        // Server failures report their detail code and any other exception reports
                        // its message. The more specific catch clause comes first.
                        cacheErrorMsg = ResourceManager.GetMessage("WDVE0108", ex.ErrorDetailCode);
                    }
                    catch (Exception ex)
                    {
                        cacheErrorMsg = ResourceManager.GetMessage("WDVE0107", ex.Message);
                    }
                    if (null != cacheErrorMsg)
                    {
                        // As with the authentication failure, the error is shown only when no page
                        // has been shown yet.
                        if (0 == _PageNavigationList.Count)
                        {
                            // ログインページへ遷移
                            Show(typeof(WelcomePage));

                            MessageBox.Show(
                                this,
                                cacheErrorMsg,
                                ResourceManager.GetMessage("APP_NAME"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        // ファイル追加実行待ち数 -1
                        RecieveQueueCount--;
                        return;
                    }
                }

                string errorMsg = null;

                List<string> createList = new List<string>();
                List<string> unSupportFileList = new List<string>();
                List<string> unSupportSizeList = new List<string>();
                // ユーザ会員種別取得
                CFJMemberClassType memberClass = CFJMemberClassType.Basic;
                // Same Basic fallback as in Drop_Window, used when the user cannot be read.
                try
                {
                    UserSettingEntity user = UserSettingManager.GetCurrentUser();
                    if (null != user)
                    {
                        memberClass = user.MemberClass;
                    }
                }
                catch
                {
                }

                // ノートために使用できるかどうか判定
                foreach (string fileName in e.CommandArgs)
                {
                    // フォルダは除外
                    if (Directory.Exists(fileName))
                    {
                        // Unlike Drop_Window's local lists, rejections go into static lists. These
                        // accumulate across queued calls and are reported and reset only by the
                        // call that drains the queue.
                        RecieveUnsupportDirectoryList.Add(fileName);
                        continue;
                    }

                    // 未サポートのファイル形式を除外
                    if (false == DDCCode.IsSupportFile(memberClass, fileName))
                    {
                        // The extension rejection is accumulated for the combined report.
                        RecieveUnsupportFileExtList.Add(fileName);
                        continue;
                    }

                    // サイズ0バイトの画像を除外
                    StorageFile uploadFile = new StorageFile(fileName);
                    ulong fileSize = 0;
                    try
                    {
                        using (IRandomAccessStream stream = uploadFile.OpenReadAsync())
                        {
                            fileSize = stream.Size;
                        }
                    }
                    catch
                    {
                    }
                    if (fileSize == 0)
                    {
                        // Empty and unreadable files share the size-rejected list with oversized
                        // files.
                        RecieveUnsupportFileSizeList.Add(fileName);
                        continue;
                    }

                    // サイズ上限を超えるファイルを除外
                    MimeType fileType = DDCCode.FileName2MimeType(uploadFile.Name);
                    ulong supportMaxSize = DDCCode.GetSupportFileSize(memberClass, fileType);
                    if (supportMaxSize < fileSize)
                    {
                        // Oversized files are added to the same static size list, so one combined
                        // header covers both cases.
                        RecieveUnsupportFileSizeList.Add(fileName);
                        continue;
                    }

                    // Accepted paths stay local to this call, because creation happens within the
                    // lock.
                    createList.Add(fileName);
                }

                StringBuilder notifyInfoMsg = new StringBuilder();
                List<string> appendIdList = new List<string>();

                // ノート登録処理
                foreach (string fileName in createList)
                {
                    StorageFile uploadFile = new StorageFile(fileName);

                    // 文書のタイトル
                    //  原本名
                    //  ファイル名の先頭255文字を登録
                    String title;
                    // Titles are truncated to 255 characters in the same way as in Drop_Window.
                    if (255 < Path.GetFileName(uploadFile.Name).Length)
                    {
                        title = Path.GetFileName(uploadFile.Name).Substring(0, 255);
                    }
                    else
                    {
                        title = Path.GetFileName(uploadFile.Name);
                    }

                    // ノートの新規登録
                    NoteData createNote = null;
                    // Failures other than running out of memory skip the file silently.
                    try
                    {
                        createNote = NotebookControl.CreateNewNotebookAsync(uploadFile, title, NotebookKind.Unknown);

                        // 一覧画面の情報を更新する。
                        NotebookListData data = null;
                        if (LocalCacheManager.GetUpdateNoteListData(createNote.DDC_note_notebookId, ref data))
                        {
                            ImageControl.Resize(createNote, data);
                            LocalCacheManager.ReleaseNotebookListUpdate(createNote.DDC_note_notebookId);
                        }
                    }
                    catch (OutOfMemoryException)
                    {
                        // Stops creating notes for this call. The report then shows only this
                        // error, and only when no page is displayed.
                        errorMsg = ResourceManager.GetMessage("WDVE0175");
                        break;
                    }
                    catch
                    {
                    }

                    // Created notes are marked WaitRegist, registered, and counted toward
                    // AppendFileCount.
                    if (null != createNote)
                    {
                        // ノートのステータスを変更
                        NotebookListData notebookListData = null;
                        if (LocalCacheManager.GetUpdateNoteListData(createNote.DDC_note_notebookId, ref notebookListData))
                        {
                            notebookListData.SetStatus(NotebookSyncStatus.WaitRegist);
                            LocalCacheManager.ReleaseNotebookListUpdate(createNote.DDC_note_notebookId);
                        }

                        // ノートの登録
                        NotebookControl.CreateNotebookAsync(createNote, true);

                        appendIdList.Add(createNote.DDC_note_notebookId);
                        notifyInfoMsg.AppendLine(fileName);
                    }
                }

                // ファイル追加実行待ち数 -1
                RecieveQueueCount--;
                // ファイル追加件数計算
                AppendFileCount = AppendFileCount + appendIdList.Count;

                // ファイル追加実行待ち数が0より大きいか場合、処理を行わない。
                if (0 < RecieveQueueCount)
                {
                    // Only the last queued call reports. Example: two senders arrive together. The
                    // first finishes with the count at 1 and returns, and the second brings the
                    // count to 0 and shows the combined totals from both calls.
                    return;
                }

                // UIスレッドで実行
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    // USBから送られた場合は最小化されている可能性があるため、最小化を戻す
                    if (WindowState.Minimized == WindowState)
                    {
                        // Restores the state recorded by StateChanged_Window. That handler never
                        // records Minimized, so this gives back the last Normal or Maximized
                        // state.
                        WindowState = BeforeMinimizeWindowState;
                        Activate();
                    }

                    // With an error, the message is shown only when no page is displayed yet; in
                    // every other case the callback just returns.
                    if (null != errorMsg)
                    {
                        if (0 == _PageNavigationList.Count)
                        {
                            // ログインページへ遷移
                            Show(typeof(WelcomePage));

                            MessageBox.Show(
                                this,
                                errorMsg,
                                ResourceManager.GetMessage("APP_NAME"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        return;
                    }

                    // Builds the report from the accumulated static lists, so rejections from all
                    // queued calls appear together.
                    StringBuilder infoMsg = new StringBuilder();

                    StringBuilder notifyErrMsg = new StringBuilder();
                    if (0 < RecieveUnsupportFileExtList.Count)
                    {
                        infoMsg.AppendLine(ResourceManager.GetMessage("WDVW0032", RecieveUnsupportFileExtList.Count.ToString()));
                        foreach (string fileName in RecieveUnsupportFileExtList)
                        {
                            infoMsg.AppendLine(fileName);
                        }
                    }
                    if (0 < RecieveUnsupportFileSizeList.Count)
                    {
                        infoMsg.AppendLine(ResourceManager.GetMessage("WDVW0033", RecieveUnsupportFileSizeList.Count.ToString()));
                        foreach (string fileName in RecieveUnsupportFileSizeList)
                        {
                            infoMsg.AppendLine(fileName);
                        }
                    }

                    // AppendFileCount holds the total number of created notes across every call
                    // since the last reset.
                    int appendIdCount = AppendFileCount;
                    // When nothing was created and no page is shown yet, HomePage is shown first
                    // so that the dialog has a visible owner.
                    if (0 == appendIdCount)
                    {
                        // すべて空の場合はエラー
                        if (0 == _PageNavigationList.Count)
                        {
                            // ホームへ遷移
                            Show(typeof(HomePage));
                        }
                        if (0 < infoMsg.Length)
                        {
                            notifyErrMsg.AppendLine(infoMsg.ToString());
                        }
                        notifyErrMsg.AppendLine(ResourceManager.GetMessage("WDVE0102"));
                        // 他者が現在の情報を参照することを阻止し、
                        // ディスパッチャへ同期して、呼び出しを処理する
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MultiLineMessageDialog errDialog = new MultiLineMessageDialog(GetInstance(),
                                ResourceManager.GetMessage("APP_NAME"), notifyErrMsg.ToString());
                            errDialog.ShowDialog();

                        })).Wait();
                    }
                    else
                    {
                        // On success, a window with no page yet is shown on HomePage. A home page
                        // that is already open is notified through FinishSynchromized, the same
                        // call SyncCompleted makes.
                        if (0 == _PageNavigationList.Count)
                        {
                            // ホームへ遷移
                            Show(typeof(HomePage));
                        }
                        else if (typeof(HomePage) == GetCurrentPageType())
                        {
                            // フォルダ一覧表示中の場合は、全表示する。
                            HomePage homePage = MainCanvas.Children[0] as HomePage;
                            if (null != homePage)
                            {
                                // Other pages are left untouched, and the success dialog still
                                // follows.
                                homePage.FinishSynchromized();
                            }
                        }

                        StringBuilder dialogMsg = new StringBuilder();
                        if (0 < infoMsg.Length)
                        {
                            dialogMsg.AppendLine(infoMsg.ToString());
                        }
                        // The count shown is the accumulated AppendFileCount.
                        dialogMsg.Append(ResourceManager.GetMessage("WDVI5007", AppendFileCount.ToString(), notifyInfoMsg.ToString()));

                        // 他者が現在の情報を参照することを阻止し、
                        // ディスパッチャへ同期して、呼び出しを処理する
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            MultiLineMessageDialog infoDialog = new MultiLineMessageDialog(GetInstance(),
                                ResourceManager.GetMessage("APP_NAME"), dialogMsg.ToString());
                            infoDialog.ShowDialog();

                        })).Wait();
                    }

                    // Folders are reported in a separate dialog after the result dialog.
                    if (0 < RecieveUnsupportDirectoryList.Count)
                    {
                        StringBuilder directoryMsg = new StringBuilder();
                        foreach (string s in RecieveUnsupportDirectoryList)
                        {
                            directoryMsg.AppendLine(s);
                        }
                        MultiLineMessageDialog dialog = new MultiLineMessageDialog(GetInstance(),
                            ResourceManager.GetMessage("APP_NAME"), ResourceManager.GetMessage("WDVW5004", directoryMsg.ToString()));
                        // This callback already runs on the UI thread, so the dialog is shown
                        // directly without another dispatch.
                        dialog.ShowDialog();
                    }
                    // Resets all shared accumulators after reporting, so the next batch of
                    // received files starts from zero. New lists are assigned instead of clearing
                    // the old ones.
                    AppendFileCount = 0;
                    RecieveUnsupportFileExtList = new List<string>();
                    RecieveUnsupportFileSizeList = new List<string>();
                    RecieveUnsupportDirectoryList = new List<string>();
                }));
            }


        }

        /// <summary>
        /// 閉じる前
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Closing_Window(object sender, CancelEventArgs e)
        {
            // アプリ終了フラグON
            IsAppClosing = true;

            // 終了処理
            e.Cancel = Closing_WindowImpl() == false;
            // 終了しない場合
            if (e.Cancel)
            {
                // 終了しない場合、アプリ終了フラグをOFFにする
                if (false == IsSavedClose)
                {
                    // A refused close reopens the window to incoming files. When IsSavedClose is
                    // set, the flag stays on, because a save-then-close is already under way and
                    // will call Close again.
                    IsAppClosing = false;
                }
                return;
            }
            // The tray icon is torn down only once the close is certain.
            TaskTrayManager.Fin();

            // ウインドウ設定を保存
            CommonSettingEntity commonSetting;
            try
            {
                // If the settings fail to load, saving is skipped, but the close still goes ahead
                // because e.Cancel is already false.
                commonSetting = CommonSettingManager.LoadAsync();
            }
            catch
            {
                return;
            }
            // The raw state is stored. InitWindowSize maps a saved Minimized state to Normal on
            // the next start.
            commonSetting.BeforeWindowState = WindowState;

            StringBuilder sb = new StringBuilder();
            sb.Append(Left);
            sb.Append(',');
            sb.Append(Top);
            sb.Append(',');
            sb.Append(Width);
            sb.Append(',');
            sb.Append(Height);
            // Example: Left 100, Top 50, Width 1024 and Height 768 give "100,50,1024,768".
            // InitWindowSize splits this on commas and requires exactly four parts.
            commonSetting.BeforeWindowSize = sb.ToString();
            
            try
            {
                // Save failures are ignored and do not stop the window from closing.
                CommonSettingManager.SaveAsync(commonSetting);
            }
            catch 
            {
            }
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        public bool Closing_WindowImpl()
        {
            // ファイル追加処理を実行している時は、終了を中止する
            if (0 < RecieveQueueCount)
            {
                // Refuses to close while received files are queued or being processed, as counted
                // in RecieveQueueCount.
                MessageBox.Show(
                    GetInstance(),
                    ResourceManager.GetMessage("WDVW5008"),
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // プログレス表示中はアプリケーション終了できない
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                // The overlay marks a background operation, so closing is refused until
                // StopProgress hides it.
                MessageBox.Show(
                    GetInstance(),
                    ResourceManager.GetMessage("WDVW5009"),
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // 未保存や未登録のままアプリケーション終了する場合
            if (false == CheckModifier2Closing())
            {
                // 画面に戻る
                return false;
            }

            // 同期を停止し、終了するまで待つ
            SynchronizationControl.SuspendAllSyncAndWait(true);

            // 印刷手順ガイドダイアログを閉じる
            ClosePhotobookGuideDialog();

            // Returns true only after the unsaved check has passed, all syncs have been suspended
            // and awaited, and the guide dialog has been closed, in that order.
            return true;
        }
        
        // 未保存を確認して、未保存ダイアログ表示
        private Boolean CheckModifier2Closing()
        {
            // Only NoteDetailsPage can hold unsaved work. Every other page allows the close at
            // once.
            Type currentPageType = GetCurrentPageType();
            if (typeof(NoteDetailsPage) != currentPageType)
            {
                return true;
            }
            if( 0 == MainCanvas.Children.Count )
            {
                return true;
            }
            NoteDetailsPage notePage = MainCanvas.Children[0] as NoteDetailsPage;
            if (null == notePage)
            {
                return true;
            }
            // 編集モード以外はチェック不要
            if (notePage.Mode == MainPageModeType.ViewMode)
            {
                // Only ViewMode is exempt. Every other mode goes on to the modification check.
                return true;
            }
            // ダイアログ「保存せずに終了する。」で、終了する時は再チェック不要
            if (IsSavedClose)
            {
                // Set only after a successful save-then-close, so the second Close call is not
                // asked the same question again.
                return true;
            }

            // If the result code is neither Save nor Regist, result stays No and the close
            // proceeds without any dialog.
            NoteDetailsPage.CheckModifiedNotebookResultCode checkResult = notePage.CheckModifiedNotebook();
            MessageBoxResult result = MessageBoxResult.No;
            if (NoteDetailsPage.CheckModifiedNotebookResultCode.Save == checkResult)
            {
                // 未保存警告ダイアログを表示
                result = MessageBox.Show(
                GetInstance(),
                ResourceManager.GetMessage("WDVI0005"),
                ResourceManager.GetMessage("APP_NAME"),
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
            }
            else if (NoteDetailsPage.CheckModifiedNotebookResultCode.Regist == checkResult)
            {
                // 未登録警告ダイアログを表示
                result = MessageBox.Show(
                GetInstance(),
                ResourceManager.GetMessage("WDVI0022"),
                ResourceManager.GetMessage("APP_NAME"),
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
            }
            // Cancel keeps the window open, Yes saves and closes later, and No closes without
            // saving.
            switch (result)
            {
                case MessageBoxResult.Cancel: // 何もしない
                    return false;
                case MessageBoxResult.Yes:
                    {
                        // 保存して終了
                        StartProgress(ResourceManager.GetMessage("WDVI0023"));

                        // Written by the save task and read by its continuation, which runs after
                        // the save has finished.
                        bool res = false;
                        Task.Factory.StartNew(() =>
                        {
                            App.InitThread();

                            res = notePage.SaveNotebook(false, true, false);
                        }).ContinueWith(tt =>
                        {
                            App.InitThread();

                            // UIスレッドで実行
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                // 保存に失敗すると、MainCanvasが変更されるため、メッセージ表示が終わった後に終了する
                                StopProgress();

                                // StopProgress runs before Close because Closing_WindowImpl
                                // refuses to close while ProgressGrid is visible. A failed save
                                // leaves the window open.
                                if (res)
                                {
                                    IsSavedClose = true;
                                    // Re-enters Closing_Window. This time IsSavedClose lets
                                    // CheckModifier2Closing pass straight through.
                                    Close() ;
                                }
                            }));
                        });
                    }
                    // The current close is always cancelled on the Yes path. The actual close
                    // happens later from the continuation.
                    return false;
                case MessageBoxResult.No: // 保存せずに終了
                    // Falls through to return true, so the window closes and the edits are
                    // discarded.
                    break;
            }
            return true;
        }

        /// <summary>
        /// ウインドウサイズ変更後
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SizeChanged_Window(object sender, SizeChangedEventArgs e)
        {
            // 画面を再配置する
            if (0 < MainCanvas.Children.Count)
            {
                // Keeps the single page child filling the canvas, because a Canvas never resizes
                // its children.
                UserControl control = MainCanvas.Children[0] as UserControl;
                if (null == control)
                {
                    return;
                }
                control.Width = MainCanvas.ActualWidth;
                control.Height = MainCanvas.ActualHeight;
            }

            // ヘッダに張り出す部品の最大長さを制限する。
            double width = e.NewSize.Width;
            // Example: a new window width of 800 gives a tag button limit of 385 and a user button
            // limit of 301.
            SelectTagCustomButton.MaxWidth = width / 2 - 15; // ボタンのマージン 10pix 分
            LoginUserButton.MaxWidth = width / 2 - 99; // sizeboxの大きさ 84pix 分
        }

        /// <summary>
        /// ウインドウの状態変更後
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StateChanged_Window(object sender, EventArgs e)
        {
            // ウインドウの状態を保持
            // タスクトレイから戻る場合、最小化から戻るため
            // Minimizedが保持されているかもしれないので、その場合は更新しない
            if (WindowState != WindowState.Minimized)
            {
                // Only non-minimized states are recorded, so RecieveFile can restore from a
                // minimized window to the last real state.
                BeforeMinimizeWindowState = WindowState;
            }
        }

        /// <summary>  
        /// アカウントを押したときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_LoginUserButton(object sender, RoutedEventArgs e)
        {
            var accountDialog = new AccountDialog(LoginUserButton);
            accountDialog.OnAccountSelectFinish += OnAccountSelectFinish;

            // Shown modelessly. The choice comes back through OnAccountSelectFinish.
            accountDialog.Show();
        }

        /// <summary>  
        /// アカウントダイアログでボタンをクリックした時の処理
        /// </summary>
        /// <param name="result"></param>
        private void OnAccountSelectFinish(AccountKindType result)
        {
            // Any other AccountKindType value is ignored.
            switch (result)
            {
                case AccountKindType.Account:
                    OnAccountAppBarButton();
                    break;

                case AccountKindType.Logout:
                    OnLogoutAppBarButton();
                    break;
            }
        }

        /// <summary>  
        /// ログアウト処理
        /// </summary>
        private void OnLogoutAppBarButton()
        {
            // ログアウト
            if (null != SessionEntity.AuthKey && 0 < SessionEntity.AuthKey.Length)
            {
                // A non-empty AuthKey means the session is logged in. The confirmation defaults to
                // No, so dismissing it keeps the user logged in.
                MessageBoxResult result = MessageBox.Show(
                    this,
                    ResourceManager.GetMessage("WDVI0002"),
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (MessageBoxResult.Yes == result)
                {
                    // Passing true for both arguments makes AcceptLougout navigate back to the
                    // welcome page and tells LogoutAsync to clear the login information.
                    GetInstance().AcceptLougout(true, true);
                }
            }

            else
            {
                // ログイン
                var _loginDialog = new LoginDialog(false);
                // Without a session, the same menu item opens the login dialog instead.
                _loginDialog.ShowDialog();
            }
        }

        /// <summary>  
        /// ユーザ設定ボタン押下処理
        /// </summary>
        private void OnAccountAppBarButton()
        {
            // Opens the settings dialog modally on its Account menu. Click_SettingMenuButton opens
            // the same dialog on its Setting menu.
            var _settingDialog = new SettingDialog(SettingDialog.ActivateMenuKindType.Account);
            _settingDialog.ShowDialog();
        }

        /// <summary>  
        /// 設定ボタンを押したときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_SettingMenuButton(object sender, RoutedEventArgs e)
        {
            var _settingDialog = new SettingDialog(SettingDialog.ActivateMenuKindType.Setting);
            _settingDialog.ShowDialog();
        }

        /// <summary>  
        /// ヘルプボタンを押したときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_HelpMenuButton(object sender, RoutedEventArgs e)
        {
            // Help files are resolved relative to the folder of the executing assembly. The
            // generic help file is used when no page-specific file applies.
            string basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string path = Path.Combine(basePath, Properties.Resources.DIR_HELP, Properties.Resources.FILE_HELP);

            Type currentPageType = GetCurrentPageType();
            if (null != currentPageType)
            {
                if (typeof(WelcomePage) == currentPageType)
                {
                    path = Path.Combine(basePath, Properties.Resources.DIR_HELP, Properties.Resources.FILE_HELP_LOGIN);
                }
                else if (typeof(HomePage) == currentPageType)
                {
                    path = Path.Combine(basePath, Properties.Resources.DIR_HELP, Properties.Resources.FILE_HELP_HOME);
                }
                else if (typeof(NoteDetailsPage) == currentPageType)
                {
                    // For the note page, the help file depends on ProcClass. Any other ProcClass
                    // value keeps the generic file.
                    NoteDetailsPage notePage = MainCanvas.Children[0] as NoteDetailsPage;
                    if (null != notePage)
                    {
                        switch (notePage.GetProcClass)
                        {
                            case NoteDetailsPage.ProcClass.View:
                                path = Path.Combine(basePath, Properties.Resources.DIR_HELP, Properties.Resources.FILE_HELP_MAIN_BROWZER);
                                break;
                            case NoteDetailsPage.ProcClass.Create:
                            case NoteDetailsPage.ProcClass.Update:
                                path = Path.Combine(basePath, Properties.Resources.DIR_HELP, Properties.Resources.FILE_HELP_MAIN_EDITER);
                                break;
                        }
                    }
                }
                else if (typeof(SearchPage) == currentPageType)
                {
                    path = Path.Combine(basePath, Properties.Resources.DIR_HELP, Properties.Resources.FILE_HELP_SEARCH);
                }
            }

            // Building a Uri from an absolute local path yields a file URI string, which is what
            // is passed to the external program. Existence is checked on the plain path.
            Uri uri = new Uri(path);
            string uriStr = uri.ToString();

            if (false == File.Exists(path))
            {
                MessageBox.Show(
                    GetInstance(),
                    ResourceManager.GetMessage("WDVE5009"),
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A false return means no program could be started, and it is reported as an error.
            bool ret = Utility.OpenExternalProgram(uriStr);
            if (false == ret)
            {
                MessageBox.Show(
                    GetInstance(),
                    ResourceManager.GetMessage("WDVE5008"),
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>  
        /// タグ選択ボタン押下処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_SelectTagButton(object sender, RoutedEventArgs e)
        {
            if (0 == MainCanvas.Children.Count)
            {
                return;
            }
            // Forwards the click only when the canvas child is a HomePage; otherwise the click is
            // ignored.
            if (false == MainCanvas.Children[0] is HomePage)
            {
                return;
            }

            ((HomePage)MainCanvas.Children[0]).Click_SelectTagButton(sender, e);
        }

        #region 同期
        /// <summary>
        /// 同期開始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SyncStarted(object sender, SyncEventArgs e)
        {
            // UIスレッドで実行
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // ホーム画面の場合
                Type currentPageType = GetCurrentPageType();
                // Both the stack top and the canvas child must be HomePage before the page is told
                // that a sync has started.
                if (typeof(HomePage) == currentPageType)
                {
                    if (0 == MainCanvas.Children.Count)
                    {
                        return;
                    }
                    if (false == MainCanvas.Children[0] is HomePage)
                    {
                        return;
                    }
                    ((HomePage)MainCanvas.Children[0]).StartSynchoronized();
                }
            }));
        }

        /// <summary>
        /// 同期中断
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SyncStopped(object sender, SyncEventArgs e)
        {
            // UIスレッドで実行
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // ホーム画面の場合
                Type currentPageType = GetCurrentPageType();
                // Same guard as in SyncStarted; the home page is told that the sync has stopped.
                if (typeof(HomePage) == currentPageType)
                {
                    if (0 == MainCanvas.Children.Count)
                    {
                        return;
                    }
                    if (false == MainCanvas.Children[0] is HomePage)
                    {
                        return;
                    }
                    ((HomePage)MainCanvas.Children[0]).StopSynchronized();
                }
            }));
        }

        /// <summary>
        /// 同期完了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SyncCompleted(object sender, SyncEventArgs e)
        {
            // ユーザによる認証が行われていない場合は、表示処理を行わない
            UserSettingEntity user = UserSettingManager.GetCurrentUser();
            // Checked on the raising thread before any dispatch. Without a current user, login id
            // and auth key, the result is not shown at all.
            if ((null == user) || (0 == SessionEntity.LoginUserId.Length)
             || (null == SessionEntity.AuthKey) || (0 == SessionEntity.AuthKey.Length))
            {
                return;
            }

            // UIスレッドで実行
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // A success is announced in the tray only when IsNotifyComplete is set, while a
                // failure always produces a tray error.
                if (e.Success)
                {
                    // タスクトレイへ通知
                    if (e.IsNotifyComplete)
                    {
                        TaskTrayManager.ShowInfomation(e.Message);
                    }
                }
                else
                {
                    TaskTrayManager.ShowError(ResourceManager.GetMessage("WDVE5005", e.Message));
                }

                // ホーム画面の場合
                Type currentPageType = GetCurrentPageType();
                // The home page is refreshed through FinishSynchromized whether the sync succeeded
                // or failed.
                if (typeof(HomePage) == currentPageType)
                {
                    if (0 == MainCanvas.Children.Count)
                    {
                        return;
                    }
                    if (false == MainCanvas.Children[0] is HomePage)
                    {
                        return;
                    }
                    ((HomePage)MainCanvas.Children[0]).FinishSynchromized();
                }
            }));
        }
        #endregion

        /// <summary>
        /// ログアウト処理本体
        /// </summary>
        public void AcceptLougout(bool isNavigateFirstPage, bool isLoginInfoClear)
        {
            // StartProgress uses Dispatcher.Invoke, so the overlay is up before the worker starts.
            StartProgress(ResourceManager.GetMessage("WDVI5006"));

            Task.Factory.StartNew(() =>
            {
                App.InitThread();

                try
                {
                    // ログアウト
                    try
                    {
                        // Logout errors are swallowed, so the client always proceeds as if it had
                        // logged out.
                        CertificationControl.LogoutAsync(true, isLoginInfoClear);
                    }
                    catch
                    {
                    }
                }
                finally // ※例外が発生したとしても、クライアント側は、ログアウトしたことにする。
                {
                    // StopProgress blocks the worker until the UI thread has hidden the overlay,
                    // so the navigation below starts with the window enabled.
                    StopProgress();
                }
                // ウエルカムページへ遷移
                if (isNavigateFirstPage)
                {
                    // The synchronous Invoke rebuilds the navigation stack from WelcomePage before
                    // the worker finishes.
                    Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        GetInstance().NavigateFirstPage(typeof(WelcomePage), null);
                    }));
                }
            });
     
        }

        /// <summary>
        /// 印刷手順ガイド
        /// </summary>
        public static void ShowPhotobookGuideDialog()
        {
            lock (_PhotobookGuideDialogLock)
            {
                // Each call creates a new dialog and overwrites the stored reference.
                // ClosePhotobookGuideDialog acts only on the dialog stored last.
                _PhotobookGuideDialog = new PhotobookGuideDialog();
                _PhotobookGuideDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                _PhotobookGuideDialog.Show();
                _PhotobookGuideDialog.Activate();
            }        
        }

        /// <summary>
        /// 印刷手順ガイドを閉じる
        /// </summary>
        public static void ClosePhotobookGuideDialog()
        {
            lock (_PhotobookGuideDialogLock)
            {
                // After this runs, the reference is null, so a repeated call does nothing.
                if (null != _PhotobookGuideDialog)
                {
                    _PhotobookGuideDialog.Close();
                    _PhotobookGuideDialog = null;
                }
            }   
        }

        #region キーボードフック
        /// <summary>
        /// 「F1」ヘルプ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Run_Command_F1(object sender, RoutedEventArgs e)
        {
            // プログレス中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                // Like the other shortcut handlers, F1 is ignored while the progress overlay is
                // visible.
                return;
            }

            // ヘルプ起動
            Click_HelpMenuButton(sender, new RoutedEventArgs());

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// 「F2」
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Run_Command_F2(object sender, RoutedEventArgs e)
        {
            // Guard shared by the shortcut handlers: the command is ignored while the canvas is
            // empty, progress is shown, or no page type is on the stack.
            if (0 == MainCanvas.Children.Count)
            {
                return;
            }

            // プログレス中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                return;
            }

            Type currentPageType = GetCurrentPageType();
            if (null == currentPageType)
            {
                // ページが未表示
                return;
            }

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// 「F5」更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Run_Command_F5(object sender, RoutedEventArgs e)
        {
            // F5 starts a sync through the home page's sync button handler and does nothing on
            // other pages.
            if (0 == MainCanvas.Children.Count)
            {
                return;
            }

            // プログレス中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                return;
            }

            Type currentPageType = GetCurrentPageType();
            if (null == currentPageType)
            {
                // ページが未表示
                return;
            }

            // ホーム画面
            if (typeof(HomePage) == currentPageType)
            {
                // フォルダ画面
                HomePage homePage = MainCanvas.Children[0] as HomePage;
                if (null != homePage)
                {
                    // Calls the button's click handler directly, so the shortcut behaves the same
                    // as clicking the button.
                    homePage.Click_SyncAppBarButton(this, new RoutedEventArgs());
                }
            }

            // GCの発行
            Utility.Collect_FullGC();
        }
        
        /// <summary>
        /// 「Delete」
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Run_Command_Delete(object sender, RoutedEventArgs e)
        {
            if (0 == MainCanvas.Children.Count)
            {
                return;
            }

            // プログレス中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                return;
            }

            Type currentPageType = GetCurrentPageType();
            if (null == currentPageType)
            {
                // ページが未表示
                return;
            }

            // Delete is routed to the home, search or photobook page. The note page and all other
            // pages ignore it.
            if (typeof(HomePage) == currentPageType)
            {
                // ホーム画面
                HomePage homePage = MainCanvas.Children[0] as HomePage;
                if (null != homePage)
                {
                    homePage.Click_DeleteNoteAppBarButton(this, new RoutedEventArgs());
                }
            }
            else if (typeof(SearchPage) == currentPageType)
            {
                // 検索画面
                SearchPage searchPage = MainCanvas.Children[0] as SearchPage;
                if (null != searchPage)
                {
                    searchPage.Click_DeleteNoteAppBarButton(this, new RoutedEventArgs());
                }
            }
            else if (typeof(PhotobookPage) == currentPageType)
            {
                // 写真集画面
                PhotobookPage photoPage = MainCanvas.Children[0] as PhotobookPage;
                if (null != photoPage)
                {
                    photoPage.Click_DeleteNoteAppBarButton(this, new RoutedEventArgs());
                }
            }

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// 「PageUp」（画面遷移「前」）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Run_Command_PageUp(object sender, RoutedEventArgs e)
        {
            if (0 == MainCanvas.Children.Count)
            {
                return;
            }

            // プログレス中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                return;
            }

            Type currentPageType = GetCurrentPageType();
            if (null == currentPageType)
            {
                // ページが未表示
                return;
            }

            // PageUp moves the list back one page on the list pages and goes to the previous page
            // on the note page.
            if (typeof(HomePage) == currentPageType)
            {
                // ホーム画面
                HomePage homePage = MainCanvas.Children[0] as HomePage;
                if (null != homePage)
                {
                    homePage.noteListPanel_PreviousPageCommand(this, new RoutedEventArgs());
                }
            }
            else if (typeof(SearchPage) == currentPageType)
            {
                // 検索画面
                SearchPage searchPage = MainCanvas.Children[0] as SearchPage;
                if (null != searchPage)
                {
                    searchPage.noteListPanel_PreviousPageCommand(this, new RoutedEventArgs());
                }
            }
            else if (typeof(PhotobookPage) == currentPageType)
            {
                // 写真集画面
                PhotobookPage photoPage = MainCanvas.Children[0] as PhotobookPage;
                if (null != photoPage)
                {
                    photoPage.noteListPanel_PreviousPageCommand(this, new RoutedEventArgs());
                }
            }
            else if (typeof(NoteDetailsPage) == currentPageType)
            {
                // ノート詳細
                NoteDetailsPage notePage = MainCanvas.Children[0] as NoteDetailsPage;
                if (null != notePage)
                {
                    notePage.Click_PreviousPageCommand(this, new RoutedEventArgs());
                }
            }

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// 「PageDown」（画面遷移「次」）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Run_Command_PageDown(object sender, RoutedEventArgs e)
        {
            if (0 == MainCanvas.Children.Count)
            {
                return;
            }

            // プログレス中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                return;
            }

            Type currentPageType = GetCurrentPageType();
            if (null == currentPageType)
            {
                // ページが未表示
                return;
            }

            // PageDown mirrors PageUp and calls the matching next-page handler on each page.
            if (typeof(HomePage) == currentPageType)
            {
                // ホーム画面
                HomePage homePage = MainCanvas.Children[0] as HomePage;
                if (null != homePage)
                {
                    homePage.noteListPanel_NextPageCommand(this, new RoutedEventArgs());
                }
            }
            else if (typeof(SearchPage) == currentPageType)
            {
                // 検索画面
                SearchPage searchPage = MainCanvas.Children[0] as SearchPage;
                if (null != searchPage)
                {
                    searchPage.noteListPanel_NextPageCommand(this, new RoutedEventArgs());
                }
            }
            else if (typeof(PhotobookPage) == currentPageType)
            {
                // 写真集画面
                PhotobookPage photoPage = MainCanvas.Children[0] as PhotobookPage;
                if (null != photoPage)
                {
                    photoPage.noteListPanel_NextPageCommand(this, new RoutedEventArgs());
                }
            }
            else if (typeof(NoteDetailsPage) == currentPageType)
            {
                // ノート詳細
                NoteDetailsPage notePage = MainCanvas.Children[0] as NoteDetailsPage;
                if (null != notePage)
                {
                    notePage.Click_NextPageCommand(this, new RoutedEventArgs());
                }
            }

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// 「Ctrl + A」全選択
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Run_Command_Ctrl_A(object sender, RoutedEventArgs e)
        {
            if (0 == MainCanvas.Children.Count)
            {
                return;
            }

            // プログレス中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                return;
            }

            Type currentPageType = GetCurrentPageType();
            if (null == currentPageType)
            {
                // ページが未表示
                return;
            }

            if (typeof(HomePage) == currentPageType)
            {
                // ホーム画面
                HomePage homePage = MainCanvas.Children[0] as HomePage;
                if (null != homePage)
                {
                    homePage.Click_AllSelectAppBarButton(this, new RoutedEventArgs());
                }
            }
            else if (typeof(SearchPage) == currentPageType)
            {
                // 検索画面
                SearchPage searchPage = MainCanvas.Children[0] as SearchPage;
                if (null != searchPage)
                {
                    searchPage.Click_AllSelectAppBarButton(this, new RoutedEventArgs());
                }
            }
            else if (typeof(PhotobookPage) == currentPageType)
            {
                // 写真集画面
                PhotobookPage photoPage = MainCanvas.Children[0] as PhotobookPage;
                if (null != photoPage)
                {
                    // The photobook page is selected through AllSelect rather than a button
                    // handler.
                    photoPage.AllSelect();
                }
            }

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// 「Ctrl + F」検索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Run_Command_Ctrl_F(object sender, RoutedEventArgs e)
        {
            if (0 == MainCanvas.Children.Count)
            {
                return;
            }

            // プログレス中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                return;
            }

            Type currentPageType = GetCurrentPageType();
            if (null == currentPageType)
            {
                // ページが未表示
                return;
            }

            if (typeof(HomePage) == currentPageType)
            {
                // ホーム画面
                // フォトブック作成モードは検索非対応
                if (SessionEntity.PBCreateMode)
                {
                    // Search is unavailable in photobook creation mode.
                    return;
                }
                // リスト（ノート）表示モード以外は非対応
                switch (SessionEntity.HomePageDisplayMode)
                {
                    // Only the Thumbnail, ThumbnailGroup and List display modes allow search. Any
                    // other mode returns without searching.
                    case ListDisplayMode.Thumbnail:
                    case ListDisplayMode.ThumbnailGroup:
                    case ListDisplayMode.List:
                        break;
                    default:
                        return;
                }

                HomePage homePage = MainCanvas.Children[0] as HomePage;
                if (null != homePage)
                {
                    homePage.Click_SearchAppBarButton(this, new RoutedEventArgs());
                }
            }

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// Ctrl+O
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Run_Command_Ctrl_O(object sender, RoutedEventArgs e)
        {
            if (0 == MainCanvas.Children.Count)
            {
                return;
            }

            // プログレス中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                return;
            }

            Type currentPageType = GetCurrentPageType();
            if (null == currentPageType)
            {
                // ページが未表示
                return;
            }

            if (typeof(HomePage) == currentPageType)
            {
                // ホーム画面
                HomePage homePage = MainCanvas.Children[0] as HomePage;
                if (null != homePage)
                {
                    // Ctrl+O lets the user pick files to create notes from, and works on the home
                    // page only.
                    homePage.CreateNoteFromSelectFiles();
                }
            }

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// Ctrl+N
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Run_Command_Ctrl_N(object sender, RoutedEventArgs e)
        {
            if (0 == MainCanvas.Children.Count)
            {
                return;
            }

            // プログレス中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                return;
            }

            Type currentPageType = GetCurrentPageType();
            if (null == currentPageType)
            {
                // ページが未表示
                return;
            }

            if (typeof(HomePage) == currentPageType)
            {
                // ホーム画面
                HomePage homePage = MainCanvas.Children[0] as HomePage;
                if (null != homePage)
                {
                    // Ctrl+N creates a simple note, and works on the home page only.
                    homePage.CreateSimpleNote();
                }
            }

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// Ctrl+S
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Run_Command_Ctrl_S(object sender, RoutedEventArgs e)
        {
            if (0 == MainCanvas.Children.Count)
            {
                return;
            }

            // プログレス中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                return;
            }

            Type currentPageType = GetCurrentPageType();
            if (null == currentPageType)
            {
                // ページが未表示
                return;
            }

            if (typeof(NoteDetailsPage) == currentPageType)
            {
                // ノート詳細
                NoteDetailsPage notePage = MainCanvas.Children[0] as NoteDetailsPage;
                if (null != notePage)
                {
                    // Ctrl+S saves only on the note details page.
                    notePage.SaveNotebookFromShortcut();
                }
            }

            // GCの発行
            Utility.Collect_FullGC();
        }

        /// <summary>
        /// Alt+←
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Run_Command_Alt_Left(object sender, RoutedEventArgs e)
        {
            if (0 == MainCanvas.Children.Count)
            {
                return;
            }

            // プログレス中は無効
            if (Visibility.Visible == ProgressGrid.Visibility)
            {
                return;
            }

            Type currentPageType = GetCurrentPageType();
            if (null == currentPageType)
            {
                // ページが未表示
                return;
            }

            if (typeof(HomePage) == currentPageType)
            {
                // ホーム画面
                HomePage homePage = MainCanvas.Children[0] as HomePage;
                if (null != homePage)
                {
                    // On home, Alt+Left acts only while the back button is visible. The other
                    // pages always go back.
                    if (Visibility.Visible == homePage.BackAppBarButton.Visibility)
                    {
                        homePage.Click_BackButton(this, new RoutedEventArgs());
                    }
                }
            }
            else if (typeof(SearchPage) == currentPageType)
            {
                // 検索画面
                SearchPage searchPage = MainCanvas.Children[0] as SearchPage;
                if (null != searchPage)
                {
                    searchPage.Click_BackButton(this, new RoutedEventArgs());
                }
            }
            else if (typeof(PhotobookPage) == currentPageType)
            {
                // 写真集画面
                PhotobookPage photoPage = MainCanvas.Children[0] as PhotobookPage;
                if (null != photoPage)
                {
                    photoPage.Click_BackButton(this, new RoutedEventArgs());
                }
            }
            else if (typeof(NoteDetailsPage) == currentPageType)
            {
                // ノート詳細（画面遷移「前」）
                NoteDetailsPage notePage = MainCanvas.Children[0] as NoteDetailsPage;
                if (null != notePage)
                {
                    notePage.GoBack(this, new RoutedEventArgs());
                }
            }

            // GCの発行
            Utility.Collect_FullGC();
        }
        #endregion

        /// <summary>
        /// 初期表示画面に応じてウインドウサイズを決める
        /// </summary>
        private void InitWindowSize(Type firstPage)
        {
            CommonSettingEntity commonSetting;
            try
            {
                // If the settings cannot be loaded, the window starts maximized and no saved
                // position or size is applied.
                commonSetting = CommonSettingManager.LoadAsync();
            }
            catch
            {
                WindowState = WindowState.Maximized;
                return;
            }
            // The welcome and guide pages always start in the Normal state.
            if ((typeof(WelcomePage) == firstPage) || (typeof(GuidePage) == firstPage))
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                // A saved Minimized state is turned into Normal so that the window never starts
                // minimized.
                if (WindowState.Minimized == commonSetting.BeforeWindowState)
                {
                    WindowState = WindowState.Normal;
                }
                else
                {
                    WindowState = commonSetting.BeforeWindowState;
                }
            }

            if (null == commonSetting.BeforeWindowSize)
            {
                return;
            }

            string[] windowSize = commonSetting.BeforeWindowSize.Split(',');
            // Anything other than exactly four comma-separated parts leaves the position and size
            // at their defaults.
            if (4 != windowSize.Length)
            {
                return;
            }

            double srcVal;
            if (double.TryParse(windowSize[0], out srcVal))
            {
                // Left is applied only when it is at least 0 and less than the primary working
                // area width. Example: with a width of 1920, both 2000 and -10 are ignored.
                if (0.0 <= srcVal)
                {
                    System.Drawing.Rectangle scRect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                    if (srcVal < (scRect.Width))
                    {
                        Left = srcVal;
                    }
                }
            }
            if (double.TryParse(windowSize[1], out srcVal))
            {
                if (0.0 <= srcVal)
                {
                    // Top follows the same rule against the height of the primary working area.
                    if (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height > srcVal)
                    {
                        Top = srcVal;
                    }
                }
            }
            // On the welcome and guide pages, the position is restored but the size is not.
            // InitWindow fixes their size anyway.
            if ((typeof(WelcomePage) == firstPage) || (typeof(GuidePage) == firstPage))
            {
                // 初期表示がウエルカム、ガイドの場合は、保存値を使用しない。
            }
            else
            {
                if (double.TryParse(windowSize[2], out srcVal))
                {
                    // Width and Height are not range-checked. MinWidth and MinHeight, set in Show,
                    // still bound the rendered size from below.
                    Width = srcVal;
                }
                if (double.TryParse(windowSize[3], out srcVal))
                {
                    Height = srcVal;
                }
            }
        }

        /// <summary>
        /// ログインユーザ名表示更新
        /// </summary>
        public void UpdateLoginUserName()
        {
            // Branches in order: the welcome page and a failed settings load hide the button, and
            // an unregistered setting shows the trial label. A missing user or name hides the
            // button. An empty AuthKey shows the offline labels, and otherwise the login labels
            // are shown.
            if (typeof(WelcomePage) == GetCurrentPageType())
            {
                LoginUserButton.Visibility = Visibility.Collapsed;
                LoginUserButton.Content = "";
                LoginUserButton.Tag = "";
                return;
            }

            CommonSettingEntity commonSetting;
            try
            {
                commonSetting = CommonSettingManager.LoadAsync();
            }
            catch
            {
                LoginUserButton.Visibility = Visibility.Collapsed;
                LoginUserButton.Content = "";
                LoginUserButton.Tag = "";
                return;
            }
            if (false == commonSetting.IsRegistCFJ)
            {
                // CFJ未登録
                LoginUserButton.Visibility = Visibility.Visible;
                // The trial branch leaves the tooltip as it was; only the offline and login
                // branches replace it.
                LoginUserButton.Content = ResourceManager.GetMessage("LABEL_USER_TRIAL");
                LoginUserButton.Tag = "";
                return;
            }

            UserSettingEntity user = UserSettingManager.GetCurrentUser();
            if (null == user)
            {
                LoginUserButton.Visibility = Visibility.Collapsed;
                LoginUserButton.Content = "";
                LoginUserButton.Tag = "";
                return;
            }

            string name = user.UserName;
            if (null == name || 0 == name.Length)
            {
                LoginUserButton.Visibility = Visibility.Collapsed;
                LoginUserButton.Content = "";
                LoginUserButton.Tag = "";
                return;
            }

            // A user name without an auth key means offline mode. The name is still shown, with an
            // offline tag and tooltip.
            if (null == SessionEntity.AuthKey || 0 == SessionEntity.AuthKey.Length)
            {
                LoginUserButton.Visibility = Visibility.Visible;
                LoginUserButton.Content = ResourceManager.GetMessage("LABEL_USER_SANPLUS", name);
                LoginUserButton.Tag = ResourceManager.GetMessage("LABEL_INFO_OFFLINE");
                LoginUserButton.ToolTip = new ToolTip()
                {
                    Content = ResourceManager.GetMessage("LABEL_USER_OFFLINE", name),
                };
                return;
            }

            LoginUserButton.Visibility = Visibility.Visible;
            LoginUserButton.Content = ResourceManager.GetMessage("LABEL_USER_SANPLUS", name);
            LoginUserButton.Tag = ResourceManager.GetMessage("LABEL_INFO_LOGIN");
            LoginUserButton.ToolTip = new ToolTip()
            {
                Content = ResourceManager.GetMessage("LABEL_USER_LOGIN", name),
            };
        }

        /// <summary>
        /// ウインドウの初期化
        /// </summary>
        /// <param name="pageType">遷移先</param>
        public void InitWindow(Type pageType = null)
        {
            // pageType が null の場合はデフォルトで現在の画面をセットする
            if (null == pageType)
            {
                // If the stack is also empty, pageType stays null and the else branch runs: the
                // header is shown, the window is resizable, and the tag button is hidden.
                pageType = GetCurrentPageType();
            }

            // Welcome and guide hide the header and the tray settings menu, and lock the window to
            // its minimum size.
            if ((typeof(WelcomePage) == pageType) || (typeof(GuidePage) == pageType))
            {
                HeaderGrid.Visibility = Visibility.Collapsed;
                TaskTrayManager.DisableSettingMenu();
                // サイズを最小サイズに固定、リサイズ不可
                WindowState = WindowState.Normal;
                ResizeMode = System.Windows.ResizeMode.NoResize;
                Height = MinHeight;
                Width = MinWidth;

                // Updates the layout so the fixed size is in effect before the caller sizes the
                // new page to the canvas.
                UpdateLayout();
            }
            else
            {
                HeaderGrid.Visibility = Visibility.Visible;
                SettingMenuButton.Visibility = Visibility.Visible;
                TaskTrayManager.EnableSettingMenu();

                // リサイズ可
                ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;

                // The tag selection button appears only on HomePage.
                if (typeof(HomePage) == pageType)
                {
                    SelectTagCustomButton.Visibility = Visibility.Visible;
                }
                else
                {
                    SelectTagCustomButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// プログレス表示
        /// </summary>
        /// <param name="message">プログレスメッセージ</param>
        /// <param name="isHiddenAppbar">アプリケーションバー非表示するかどうか</param>
        public void StartProgress(string message, Boolean isHiddenAppbar = true)
        {
            // UIスレッドで実行
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // Dispatcher.Invoke makes this synchronous from any thread. Disabling the grids
                // and drops, and showing ProgressGrid, sets the busy flag that other handlers
                // test.
                BaseGrid.IsEnabled = false;
                MainCanvas.IsEnabled = false;
                AllowDrop = false;

                ProgressGrid.Visibility = Visibility.Visible;
                FavoriteGrid.Visibility = Visibility.Collapsed;
                // A null message is shown as empty text.
                if (null == message)
                {
                    message = "";
                }
                progressMessage.Text = message;
            }));
        }

        /// <summary>
        /// プログレス非表示
        /// </summary>
        public void StopProgress(bool isError = false)
        {
            // UIスレッドで実行
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // Re-enables input and turns drops back on for every page. DragOver then
                // recomputes AllowDrop on the next drag.
                BaseGrid.IsEnabled = true;
                MainCanvas.IsEnabled = true;
                AllowDrop = true;

                ProgressGrid.Visibility = Visibility.Collapsed;
                FavoriteGrid.Visibility = Visibility.Collapsed;
                progressMessage.Text = "";
            })); 
        }

        /// <summary>
        /// お気に入り登録中のプログレス表示
        /// </summary>
        public void StartFavoriteVisible()
        {
            // UIスレッドで実行
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // Disables input like StartProgress, but shows FavoriteGrid instead. Handlers that
                // test ProgressGrid do not treat this state as busy.
                BaseGrid.IsEnabled = false;
                MainCanvas.IsEnabled = false;
                AllowDrop = false;

                ProgressGrid.Visibility = Visibility.Collapsed;
                FavoriteGrid.Visibility = Visibility.Visible;
            })); 
        }

        /// <summary>
        /// お気に入り登録中のプログレス非表示
        /// </summary>
        public void StopFavoriteVisible()
        {
            // プログレス非表示
            StopProgress();
        }
    }
}
