/*
 * Shows the notes chosen for a photobook, keeps the ones that the servicer named by the single
 * page parameter can take, and hands them to that servicer by opening a browser with a multipart
 * POST. The constructor runs DataInitialize on a pool task, which reads the servicer from the
 * local cache and splits the session's selected notes into _StoreData and an unsupported count. It
 * may then check the login, start a save sync and run the startup save-data check, and it ends by
 * calling SortList on the UI thread. SortList pages _StoreData 100 at a time into a new
 * NoteListPanel that a BackgroundWorker initializes, and the panel's InitializeCompleted event
 * puts it on screen. Importing local files, deselecting, sorting and linking all change
 * _StoreData, _SelectNoteList and the session selection, using _IsProcessing to keep long
 * operations apart, while the save-data confirmation reports through SessionEntity and static
 * flags guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Threading;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// PhotobookPage.xaml の相互作用ロジック
    /// </summary>
    public partial class PhotobookPage : UserControl, IDisposable
    {
        #region 定数
        /// <summary>NavigatePage遷移時のパラメータのキー</summary>
        private const string NAVIGATE_KEY_DISPLAY_MODE = "DisplayMode";
        /// <summary>ページパラメータの区切り文字</summary>
        private const Char PAGE_PARAM_SEP = ',';
        /// <summary>日時文字列の長さ</summary>
        private const Int32 DATETIME_LENGTH = 16;
        /// <summary>ウィンドウの表示状態(最小化以外)</summary>
        private const Int32 SW_SHOWNOACTIVATE = 4;
        /// <summary>一覧に表示するカラム数</summary>
        private const Int32 LIST_COLUMN_SPAN = 5;
        /// <summary>一覧に表示する行数</summary>
        private const Int32 LIST_ROW_SPAN = 1;
        /// <summary>保存確認(能動)の最大待ち回数</summary>
        private const Int32 SAVEDATA_CONFIRM_WAIT_RETRY_MAX = 300;
        /// <summary>保存確認(能動)の待ち時間(ms)</summary>
        private const Int32 SAVEDATA_CONFIRM_WAIT_RETRY_TIME = 100;
        /// <summary>一覧の1ページの表示件数</summary>
        private const Int32 PAGINATION_NUM = 100;
        #endregion
        #region メンバー
        /// <summary>再生エンジンの保存確認(能動)中</summary>
        private static object _IsRuntimeConfirmSaveDataLock = new object();
        /// <summary>再生エンジンの保存確認(能動)中</summary>
        private static bool _IsRuntimeConfirmSaveData = false;
        /// <summary>再生エンジンの保存確認(能動)がタイムアウト済み</summary>
        private static bool _IsRuntimeConfirmSaveDataTimeout = false;
        /// <summary>取得したノートデータリスト</summary>
        private List<NotebookListData> _StoreData = new List<NotebookListData>();
        /// <summary>サービス接続先情報</summary>
        private ServicerListData _TargetServicer;
        /// <summary>ノート一覧表示モード</summary>
        private DDCCode.ListDisplayMode _DisplayMode = DDCCode.ListDisplayMode.ThumbnailPhotobook;
        /// <summary>連携先サービスで登録(編集)できるノートの最大数</summary>
        private int _MaxNotebookNum = Int32.MaxValue;
        /// <summary>処理中ガード</summary>
        private bool _IsProcessing = false;
        /// <summary>連携先の名称</summary>
        private string _ViewServicerName = null;
        /// <summary>連携先で登録(編集)するための最小ノートサンプル数</summary>
        private int _MinNotebookNum = 0;
        /// <summary>連携先のアプリ種別</summary>
        private string _AppKind = null;
        /// <summary>一覧に表示するデータ件数</summary>
        private int _ViewDataCount = 0;
        /// <summary>一覧に表示する開始位置(0始まり)</summary>
        private int _StartItemCount = 0;
        /// <summary>選択したノートのリスト</summary>
        private List<NotebookListData> _SelectNoteList = new List<NotebookListData>();
        /// <summary>ファイル一覧からのノート作成時の選択したファイル情報</summary>
        private List<SelectFileDataList> _SelectFilesInfo = null;
        /// <summary>一覧に表示する必要がある</summary>
        private bool _IsViewReflesh = false;
        /// <summary>ノートページを戻った場合に選択状態を復元するための一覧に表示されているノートの識別キーリスト</summary>
        private List<String> SelectedNotebookIdList = new List<String>();
        /// <summary>連携先サービスのサービスID</summary>
        private String ServicerId;
        /// <summary>フォトブック作成に含まれなかったノートの数</summary>
        private int _UnSupportNoteSelectCount = 0;
        /// <summary>ノート一覧</summary>
        private NoteListPanel noteListPanel;
        #endregion

        #region Dispose
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        void IDisposable.Dispose()
        {
        }
        #endregion

        #region 関数
        #region 初期化
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PhotobookPage(List<Object> pageParamList, Dictionary<String, Object> pageState)
        {
            // InitializeComponent comes first because the following lines set text on named
            // elements that it creates from the XAML.
            InitializeComponent();
            // Exactly one page parameter is accepted: the servicer id string stored in ServicerId.
            // Any other count throws ArgumentException, and a first item that is not a string
            // fails at the cast below.
            if (pageParamList.Count != 1)
            {
                // Framework側の不正です。
                throw new ArgumentException();
            }
            // 連携先ID
            ServicerId = (String)pageParamList[0];
            this.PreviewMouseWheel += ServicerConfirm_PreviewMouseWheel;
            // Every caption is read from ResourceManager by key, so the displayed wording comes
            // from the resource entries.
            SearvicerPageTitle.Text = ResourceManager.GetMessage("SearvicerPageTitle_Text");
            BackButton.Content = ResourceManager.GetMessage("BackAppBarButton_Content");
            LinkageServiceButton.Content = ResourceManager.GetMessage("LinkageServiceButton_Content");
            UnSelectNoteAppBarButton.Content = ResourceManager.GetMessage("UnSelectNoteAppBarButton_Content");
            PhotobookDetail.Content = ResourceManager.GetMessage("PhotobookDetail_Content");
            AddPhotoButton.Content = ResourceManager.GetMessage("AddPhotoButton_Content");
            // フォトブック一覧では必ずPhotobookのサムネイル表示
            _DisplayMode = DDCCode.ListDisplayMode.ThumbnailPhotobook;
            stackServicerResult.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The progress started here is ended by whichever later step finishes the load: an
            // error path in DataInitialize, or the InitializeCompleted or DisplayCompleted handler
            // of the list that SortList builds.
            StartProgress(ResourceManager.GetMessage("WDVI0009"));
            // DataInitialize runs on a pool task because it can block on the login check, on login
            // dialogs and on WaitRequestSaveDataConfirm, which may poll for up to 300 × 100 ms =
            // 30 seconds. Each UI access inside it goes through
            // Dispatcher.BeginInvoke(...).Wait(), so the task pauses until that UI work has run.
            Task.Factory.StartNew(() =>
            {
                DataInitialize();
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // Runs only after DataInitialize has returned, including its finally block
                    // that waited for SortList, so the window init and the app bar state follow
                    // the loaded data.
                    MainWindow.GetInstance().InitWindow();
                    UpdateAppbarButton();
                }
                )).Wait();
            });
            // メモリを解放
            Utility.Collect_FullGC();
        }

        void ServicerConfirm_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
        /// <summary>
        /// 一覧表示初期化完了イベントハンドラ
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void noteListPanel_InitializeCompleted(NoteListPanel sender, EventArgs e)
        {
            // The panel is attached on the UI thread, and Wait makes the code below run only after
            // that work has finished. Each SortList call creates a new panel and leaves the old
            // one's handlers attached, so a late event from a replaced panel is dropped by the
            // sender check.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // 置き換え済みの古い一覧の完了通知は無視する
                if (sender != noteListPanel)
                {
                    return;
                }
                // 一覧に表示したノートが選択された時に選択/非選択を一括処理するイベント・ハンドラを追加
                noteListPanel.SelectedChanged += NoteListPanel_NoteSelectedChanged;
                // 表示モード設定
                noteListPanel.DisplayMode = _DisplayMode;
                // SortList created the panel collapsed; it joins the stack and becomes visible
                // only here, after its initialization has completed.
                stackServicerResult.Children.Add(noteListPanel);
                stackServicerResult.HorizontalAlignment = HorizontalAlignment.Stretch;
                noteListPanel.Visibility = Visibility.Visible;
                // Both branches restore the highlighted items from _SelectNoteList. The paging
                // branch also clears _IsViewReflesh, which the previous-page and next-page
                // handlers set before rebuilding.
                if (_IsViewReflesh)
                {
                    SetSelectedNotebookIdList();
                    _IsViewReflesh = false;
                }
                else
                {
                    SetSelectedNotebookIdList();
                }
            })).Wait();
            // Reached even for an event from a replaced panel, because the early return only
            // leaves the dispatched action.
            StopProgress();
        }
        /// <summary>
        /// 一覧ダブルクリックイベントハンドラ
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void noteListPanel_DoubleClick(NoteListPanel sender, NoteListPanel.DoubleClickEventArgs e)
        {
            // 「サービス連携」画面での一覧ダブルクリック操作は何もしない。
        }
        /// <summary>
        /// 画面表示完了を通知するイベントハンドラ
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void noteListPanel_DisplayCompleted(NoteListPanel sender, EventArgs e)
        {
            // Progress may be stopped both here and in noteListPanel_InitializeCompleted for the
            // same list build, so MainWindow's StopProgress can be reached more than once.
            StopProgress();
        }
        /// <summary>
        /// ノート選択/非選択時のイベント・ハンドラ.
        /// 追加と削除された選択項目に対する処理を行う.
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        /// <param name="addItemList">選択された項目が追加リスト</param>
        /// <param name="removeItemList">選択された項目が削除リスト</param>
        private void NoteListPanel_NoteSelectedChanged(NoteListPanel sender, NoteListPanel.SelectedChangedEventArgs e, List<AbstractListData> addItemList, List<AbstractListData> removeItemList)
        {
            // 選択解除(削除リスト)処理
            foreach (AbstractListData removeItem in removeItemList)
            {
                // Removals are processed before additions, so an item that appears in both lists
                // ends up selected. Entries that are not NotebookListData fail the as-cast and are
                // skipped in both loops.
                NotebookListData noteData = removeItem as NotebookListData;
                if (null != noteData)
                {
                    // セッションから削除
                    SessionEntity.RemoveSelectedNotebookListData(noteData);
                    // RemoveAll drops every entry that compares equal to noteData with ==, which
                    // keeps _SelectNoteList in step with the session list just updated.
                    _SelectNoteList.RemoveAll((NotebookListData target)  => 
                    {
                        return target == noteData;
                    });
                }
            }

            // 選択処理
            foreach (AbstractListData addItem in addItemList)
            {
                NotebookListData noteData = addItem as NotebookListData;
                if (null != noteData)
                {
                    // セッションに追加
                    SessionEntity.AddSelectedNotebookListData(noteData);
                    // The session add runs for every added note, but Contains keeps
                    // _SelectNoteList free of duplicates, so the count shown by
                    // Click_DeleteNoteAppBarButton matches the distinct notes.
                    if (!_SelectNoteList.Contains(noteData))
                    {
                        _SelectNoteList.Add(noteData);
                    }
                }
            }
            // Refreshed after every change because UpdateAppbarButton chooses the button
            // visibility from _SelectNoteList.Count.
            UpdateAppbarButton();
        }
        /// <summary>
        /// バックグラウンドワーカスレッド処理
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">スレッド処理の引数</param>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            ((NoteListPanel)e.Argument).Initialize();
            // Initialize has run on the BackgroundWorker thread against the panel passed as the
            // argument, not the noteListPanel field, so a rebuild started in the meantime does not
            // redirect it. UpdateAppbarButton already uses Dispatcher.Invoke; wrapping it in
            // BeginInvoke and Wait makes the worker finish only after the app bar is updated.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                UpdateAppbarButton();
            })).Wait();
        }
        /// <summary>
        /// バックグラウンドワーカースレッド完了イベントハンドラ
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">スレッド完了の引数</param>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        /// <summary>
        /// データの初期化
        /// </summary>
        private void DataInitialize()
        {
            // The guard stays set for the whole load. Until the finally block clears it,
            // FinishSynchronized does not rebuild the list and the add, delete and linkage buttons
            // ignore clicks.
            _IsProcessing = true;
            try
            {
                // 遷移されてきたページパラメータから連携サービス情報(サービス種別)を取得
                String servicerId = ServicerId;
                // The servicer is looked up by ServicerId in the local cache. When none matches,
                // an error text is shown and the method returns early, but the finally block still
                // runs SortList and SetNormalMessage over the empty _StoreData.
                IEnumerable<ServicerListData> tmpResultDatas = LocalCacheManager.ServicerListCache.Servicers.Where
                    (item => item.ServicerId == servicerId);
                if (tmpResultDatas.Count() == 0)
                {
                    // 対象の連携先情報が見つからないのは想定されないため、エラーを表示して、一覧表示をクリア
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        NotifyMessage.Text = ResourceManager.GetMessage("WDVE0125");
                    })).Wait();
                    StopProgress();

                    _IsProcessing = false;
                    return;
                }
                // A SortConditionData built from SessionEntity.SortingKey supplies the sort button
                // label, so the button matches the order that SortList will apply.
                SortConditionData tempSortCond = new SortConditionData();
                tempSortCond.SortKind = SessionEntity.SortingKey;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // ソートボタン
                    SortAppBarButton.Content = tempSortCond.DisplayPageLabel;
                })).Wait();

                // These calls fill the servicer, its display name, its app kind and the minimum
                // and maximum note counts. SetNormalMessage compares _StoreData.Count with that
                // range, and LinkageServicerAsync uses the servicer and the app kind.
                _TargetServicer = tmpResultDatas.ElementAt<ServicerListData>(0);
                _ViewServicerName = DDCCode.GetServicerName(servicerId);
                _AppKind = DDCCode.GetServicerAppKind(servicerId);
                DDCCode.GetServicerNotebookNum(servicerId, out _MinNotebookNum, out _MaxNotebookNum);

                // 一覧表示内容の取得
                _TargetServicer = tmpResultDatas.ElementAt<ServicerListData>(0);
                _ViewServicerName = DDCCode.GetServicerName(servicerId);
                _AppKind = DDCCode.GetServicerAppKind(servicerId);
                DDCCode.GetServicerNotebookNum(servicerId, out _MinNotebookNum, out _MaxNotebookNum);

                // 未登録ノートの有無
                Boolean isTemporaryNote = false;
                List<NotebookListData> removeFormatError = new List<NotebookListData>();
                // Each non-null selected note is judged twice. The first check is whether it still
                // needs server registration, which sets isTemporaryNote. The second is whether the
                // servicer supports its MIME type, which decides between _StoreData and the
                // exclusion list.
                foreach (NotebookListData data in SessionEntity.SelectedNotebookListData)
                {
                    if (null != data)
                    {
                        // 登録済みのノートがあるかを確認
                        // １つでも未登録のノートがあった場合は、この先の処理で登録を行う.
                        if (Numbering.IsTemporaryId(data.DDC_nlist_notebookId))
                        {
                            // A temporary id marks a note that has not yet been registered on the
                            // server.
                            isTemporaryNote = true;
                        }

                        // Synchronized, Unsynchronized and WaitDownload are the same three states
                        // that Click_LinkageServiceButton accepts for linking; any other status
                        // also sets isTemporaryNote. Such notes still enter _StoreData if their
                        // type is supported.
                        switch (data.DDC_nlist_status)
                        {
                            // 同期完了の場合は、サービス連携を可能にする
                            case DDCCode.NotebookSyncStatus.Synchronized:
                            // 上書きアップロード待ちの場合は、サービス連携を可能にする
                            case DDCCode.NotebookSyncStatus.Unsynchronized:
                            // サーバ保存済み(ダウンロード前)
                            case DDCCode.NotebookSyncStatus.WaitDownload:
                                break;
                            default:
                                isTemporaryNote = true;
                                break;
                        }
                        // サービスで取り込めない形式は除外する
                        if (!DDCCode.IsServicerSupportNote(servicerId, data.DDC_nlist_mimeType))
                        {
                            // Excluded notes are counted for SetNormalMessage, which reports a
                            // total of _StoreData.Count plus this count. With five selected notes
                            // of which two are unsupported, _StoreData holds three and the message
                            // shows five and two.
                            _UnSupportNoteSelectCount++;
                            removeFormatError.Add(data);
                        }
                        else
                        {
                            _StoreData.Add(data);
                        }
                    }
                }
                // The unsupported notes are removed from the session only after the loop, so
                // SessionEntity.SelectedNotebookListData is not changed while it is being
                // enumerated.
                foreach (NotebookListData data in removeFormatError)
                {
                    SessionEntity.RemoveSelectedNotebookListData(data);
                }

                // 選択ノートに未登録ノートが含まていた場合は、
                // ノート登録を可能な状態にして、連携サービス選択になった時に選択ノートの登録を行う。
                if (isTemporaryNote == true)
                {
                    // 「お待ちください」メッセージを表示
                    StartProgress(ResourceManager.GetMessage("WDVI0013"));

                    //セッションIDチェック
                    DDCCode.DataControlResultType checkResult = DDCCode.DataControlResultType.Normal;
                    // checkError turns any exception from the login check into a ready message:
                    // server exceptions become WDVE0127 with the return message and detail code,
                    // control exceptions become WDVE0146, and anything else becomes WDVE0126.
                    String checkError = null;
                    try
                    {
                        // LoginCheckAsync returns the result type directly, so this pool thread
                        // waits for the check to finish.
                        checkResult = CertificationControl.LoginCheckAsync();
                    }
                    catch (DDCServerException dse)
                    {
                        checkError = ResourceManager.GetMessage("WDVE0127", new string[] { dse.ReturnMessage, dse.ErrorDetailCode });
                    }
                    catch (DDCControlException dce)
                    {
                        checkError = ResourceManager.GetMessage("WDVE0146", new string[] { dce.Message });
                    }
                    catch (Exception checkException)
                    {
                        checkError = ResourceManager.GetMessage("WDVE0126", new string[] { checkException.Message });
                    }
                    // On a failed check the error is shown and the method returns; the finally
                    // block still rebuilds the list.
                    if (checkError != null)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), checkError, ResourceManager.GetMessage("APP_NAME"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        })).Wait();
                        StopProgress();
                        _IsProcessing = false;
                        return;
                    }
                    checkError = null;

                    Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls.LoginControl.LoginResultType loginCheckResult;
                    // AuthError opens the login dialog and continues only when its result is
                    // Logined. Offline and any unlisted result show an error and return. Normal
                    // goes on to the synchronization step.
                    switch (checkResult)
                    {
                        case DDCCode.DataControlResultType.AuthError:
                            loginCheckResult = Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls.LoginControl.LoginResultType.None;
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                // 認証エラー発生によるログインダイアログを表示
                                Pages.Dialogs.LoginDialog loginDialog = new Pages.Dialogs.LoginDialog(false);
                                loginDialog.ShowDialog();
                                // loginCheckResult is assigned inside the UI-thread lambda, and
                                // the Wait after it makes sure the assignment has happened before
                                // the check below reads it.
                                loginCheckResult = loginDialog.LoginResult;
                            })).Wait();
                            if (Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls.LoginControl.LoginResultType.Logined != loginCheckResult)
                            {
                                // 認証エラー発生によるログインキャンセル
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0129"),
                                        ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                                })).Wait();
                                _IsProcessing = false;
                                return;
                            }
                            break;
                        case DDCCode.DataControlResultType.Offline:
                            // オフラインによるログインキャンセル
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0129"),
                                    ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            })).Wait();
                            _IsProcessing = false;
                            return;
                        case DDCCode.DataControlResultType.Normal:
                            break;
                        default:
                            // 想定外のエラー発生によるログインキャンセル
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0128"),
                                    ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            })).Wait();
                            _IsProcessing = false;
                            return;
                    }

                    // オンラインかつログイン済み状態の場合は、保存同期を開始する
                    if (Utility.IsOnline() && (SessionEntity.AuthKey != null && 0 < SessionEntity.AuthKey.Length))
                    {
                        // The save synchronization starts only when Utility.IsOnline() is true and
                        // SessionEntity.AuthKey is non-empty. Otherwise notes in other states keep
                        // blocking Click_LinkageServiceButton until their status changes.
                        SynchronizationControl.StartSaveSyncAsync();
                    }
                }

                // 保存確認
                if (!this.CheckStartupSaveData())
                {
                    // CheckStartupSaveData returns true only when it has itself launched the
                    // servicer to resume saved work; in every other case the guide is offered.
                    OpenGuideDialog();
                }

                // Set after the startup check and the guide have run. CheckStartupSaveData and
                // OpenGuideDialog both do nothing while PBCreateMode is true, so they run on entry
                // only until Click_BackButton clears the flag again.
                SessionEntity.PBCreateMode = true;

            }
            finally
            {
                // The finally block runs on every exit, including the early returns above. The
                // guard is cleared, and the list and message are rebuilt on the UI thread whatever
                // happened.
                _IsProcessing = false;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SortList();
                    SetNormalMessage();
                })).Wait();
            }
        }
        /// <summary>
        /// Paging steps by PAGINATION_NUM items (100 per page). From a start of
        /// 200 this moves to 100, and from 0 the guard leaves the page as it is.
        /// </summary>
        public void noteListPanel_PreviousPageCommand(object sender, EventArgs e)
        {
            if (_StartItemCount - PAGINATION_NUM >= 0)
            {
                // The false argument keeps the application bar visible while the new page loads,
                // and _IsViewReflesh marks the rebuild as a page change for
                // noteListPanel_InitializeCompleted.
                StartProgress(ResourceManager.GetMessage("WDVI0009"), false);
                _StartItemCount -= PAGINATION_NUM;
                _IsViewReflesh = true;
                SortList();
            }
        }
        public void noteListPanel_NextPageCommand(object sender, EventArgs e)
        {
            // The test uses <=, so with 200 notes and a start of 100 the start becomes 200.
            // SortList then finds no items there and, because 200 is an exact multiple of 100,
            // moves the start back to 100. The next-page entry is added only while start + 100 <
            // total, so it does not appear on the last page.
            if (_StartItemCount + PAGINATION_NUM <= _ViewDataCount)
            {
                StartProgress(ResourceManager.GetMessage("WDVI0009"), false);
                _StartItemCount += PAGINATION_NUM;
                _IsViewReflesh = true;
                SortList();
            }
        }

        /// <summary>
        /// 同期停止時の処理
        /// </summary>
        public void StopSynchronized()
        {
            // Stopping and finishing a synchronization take the same refresh path.
            FinishSynchronized();
        }
        /// <summary>
        /// 同期完了時の処理
        /// </summary>
        public void FinishSynchronized()
        {
            // While a load, deletion, file import or linkage holds _IsProcessing, the refresh is
            // skipped entirely; nothing is queued to run it later.
            if (_IsProcessing)
            {
                // 連携アプリに選択ノートを渡す作業中は再表示を実施しない
                return;
            }
            try
            {

                Boolean isUnsupportRemove = false;
                // ToList makes the loop run over a copy, so removing from _StoreData inside the
                // loop does not break the enumeration.
                foreach (NotebookListData data in _StoreData.ToList())
                {
                    // After a sync, a stored note the servicer cannot take is dropped from the
                    // list and the session, and it is counted as unsupported.
                    if (!DDCCode.IsServicerSupportNote(_TargetServicer.ServicerId, data.DDC_nlist_mimeType))
                    {
                        _StoreData.Remove(data);
                        _UnSupportNoteSelectCount++;
                        SessionEntity.RemoveSelectedNotebookListData(data);
                        isUnsupportRemove = true;
                    }
                }
                // One tray notice is shown however many notes were dropped.
                if (isUnsupportRemove)
                {
                    TaskTrayManager.ShowInfomation(ResourceManager.GetMessage("WDVE0197"));
                }
            }
            finally
            {
                // メッセージを元に戻す
                this.SetNormalMessage();
                // SortList sits in the finally block, so the list is rebuilt after each
                // synchronization stop or finish, even if the check above threw.
                SortList();
            }
        }

        /// <summary>
        /// カーソル起動の開始
        /// </summary>
        /// <param name="message">カーソル下に表示する文字列</param>
        /// <param name="isHiddenAppbar">アプリケーションバーを非表示にする場合はTrue</param>
        private void StartProgress(String message, Boolean isHiddenAppbar = true)
        {
            // Both progress helpers forward to the MainWindow singleton. isHiddenAppbar defaults
            // to true; paging and sorting pass false so the application bar stays usable.
            MainWindow.GetInstance().StartProgress(message, isHiddenAppbar);
        }
        /// <summary>
        /// カーソル起動の終了
        /// </summary>
        private void StopProgress(Boolean isError = false)
        {
            MainWindow.GetInstance().StopProgress(isError);
        }
        /// <summary>
        /// データの並び替え
        /// </summary>
        private void SortList()
        {
            // Rebuilds the visible page. _StoreData is sorted by SessionEntity.SortingKey, the
            // start index may move to the page holding SessionEntity.RestoreViewNotebookId and is
            // clamped to the data, one page is cut out with paging entries around it, and a new
            // NoteListPanel is made for it. It touches stackServicerResult, so its callers reach
            // it on the UI thread.
            List<AbstractListData> displayList = new List<AbstractListData>();
            // 並び替えを行ったノートリスト
            List<NotebookListData> sortedNoteList = NotebookControl.SortNoteList(SessionEntity.SortingKey, _StoreData).ToList();

            // ノートページから戻った場合は、表示開始位置のノートが一覧の先頭に来るように、表示開始位置を設定しなおす
            if (SessionEntity.RestoreViewNotebookId != null)
            {
                // 復元の必要がある場合、今の表示開始位置を算出する
                int recStartItemCount = -1;
                // Linear search for the note to restore. If the note is not in the sorted list,
                // the current start index is kept.
                for (int i = 0; i < sortedNoteList.Count; i++)
                {
                    NotebookListData target = sortedNoteList[i];
                    if (target.DDC_nlist_notebookId == SessionEntity.RestoreViewNotebookId)
                    {
                        recStartItemCount = i;
                        break;
                    }
                }
                // The found index is rounded down to the start of its page. Index 257 gives
                // Floor(257 / 100.0) × 100 = 200, so that note appears on the page covering 200 to
                // 299.
                if (recStartItemCount != -1)
                {
                    // 今の表示開始位置が見つかった場合

                    // 全ノート数を一画面の表示数で割る
                    _StartItemCount = ((Int32)Math.Floor(recStartItemCount / (double)PAGINATION_NUM)) * PAGINATION_NUM;
                    if (_StartItemCount < 0)
                    {
                        _StartItemCount = 0;
                    }
                }
            }

            // 表示する部分のリストをビューのリストに格納
            _ViewDataCount = sortedNoteList.Count;
            // A page holds 100 items unless fewer remain. With 250 notes and a start of 200, 250 <
            // 300, so viewCount is 250 − 200 = 50. With a start of 300, viewCount is −50, which
            // moves the start to the last page: 250 / 100 gives 2 full pages with a remainder of
            // 50, so the start becomes 200 and 50 items are shown. With no notes, both values
            // become 0.
            int viewCount = PAGINATION_NUM;
            if (_ViewDataCount < _StartItemCount + PAGINATION_NUM)
            {
                viewCount = _ViewDataCount - _StartItemCount;
                if (0 >= viewCount)
                {
                    if (_ViewDataCount == 0)
                    {
                        viewCount = 0;
                        _StartItemCount = 0;
                    }
                    else
                    {
                        int fullPageCount = _ViewDataCount / PAGINATION_NUM;
                        // With an exact multiple, the last full page is used. For 300 items, fullPageCount
                        // is 3, so the start becomes 200 and 100 items are shown.
                        if (_ViewDataCount % PAGINATION_NUM == 0)
                        {
                            _StartItemCount = (fullPageCount - 1) * PAGINATION_NUM;
                            viewCount = PAGINATION_NUM;
                        }
                        else
                        {
                            _StartItemCount = fullPageCount * PAGINATION_NUM;
                            viewCount = _ViewDataCount % PAGINATION_NUM;
                        }
                    }
                }
            }
            // After the clamp, start and count lie within the list, so GetRange stays in range; an
            // empty list gives GetRange(0, 0).
            sortedNoteList = sortedNoteList.GetRange(_StartItemCount, viewCount);

            ButtonListData btnList = new ButtonListData();

            // A previous-page entry leads the display list on every page except the first.
            if (_StartItemCount != 0)
            {
                // まえへ
                ButtonListData addData = new ButtonListData();
                addData.ButtonKind = btnList.GetListkindFromParent("PreviousPageButton");
                displayList.Add(addData);
            }

            // Each note gets the row and column spans of the list layout before it is added.
            // GetRange returns the same NotebookListData objects, so the spans are set on the
            // items held in _StoreData too.
            foreach (NotebookListData noteData in sortedNoteList)
            {
                noteData.RowSpan = LIST_ROW_SPAN;
                noteData.ColumnSpan = LIST_COLUMN_SPAN;
                displayList.Add(noteData);
            }
            // A next-page entry follows only when notes exist past this page. With 250 notes it is
            // added for a start of 100 (200 < 250) but not for a start of 200 (300 < 250 is
            // false).
            if (_StartItemCount + PAGINATION_NUM < _ViewDataCount)
            {
                // つぎへ
                ButtonListData addData = new ButtonListData();
                addData.ButtonKind = btnList.GetListkindFromParent("NextPageButton");
                displayList.Add(addData);
            }

            // The old panel leaves the stack before the new one is built at the stack's current
            // size. The new panel starts collapsed, and noteListPanel_InitializeCompleted adds it
            // to the stack and shows it. The subscriptions made here route paging clicks,
            // completion and double-click events back into this page.
            stackServicerResult.Children.Remove(noteListPanel);
            stackServicerResult.HorizontalAlignment = HorizontalAlignment.Stretch;
            noteListPanel = new NoteListPanel(DDCCode.ListDisplayMode.ThumbnailPhotobook, displayList, stackServicerResult.ActualHeight, stackServicerResult.ActualWidth);
            // 一覧初期化イベントハンドラを追加
            noteListPanel.InitializeCompleted += noteListPanel_InitializeCompleted;
            // 一覧の表示完了イベントハンドラを追加
            noteListPanel.DisplayCompleted += noteListPanel_DisplayCompleted;
            // 一覧ダブルクリックイベントハンドラを追加
            noteListPanel.DoubleClick += noteListPanel_DoubleClick;
            // 一覧のまえへページングイベントハンドラを追加
            noteListPanel.PreviousPageClick += noteListPanel_PreviousPageCommand;
            // 一覧のつぎへページングイベントハンドラを追加
            noteListPanel.NextPageClick += noteListPanel_NextPageCommand;
            noteListPanel.Visibility = Visibility.Collapsed;

            // バックグラウンドで時間のかかる処理を行う
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            // The panel is passed as the worker argument, so bw_DoWork initializes this instance
            // even if a later SortList replaces noteListPanel first.
            bw.RunWorkerAsync(noteListPanel);
        }
        /// <summary>
        /// 正常時用のメッセージを設定する
        /// </summary>
        private void SetNormalMessage()
        {
            // Picks one of three messages by comparing _StoreData.Count with the servicer's range.
            // With a range of 10 to 100, 50 notes give WDVI0021 and show the linkage button. 5
            // notes give WDVW5012 with the minimum, and 150 give WDVW0005 with the maximum; both
            // hide the button. Until DataInitialize reads the range, the defaults 0 and
            // Int32.MaxValue put any count in the first case.
            StringBuilder builder = new StringBuilder();
            if (_MinNotebookNum <= _StoreData.Count &&
                _MaxNotebookNum >= _StoreData.Count)
            {
                builder.AppendLine(ResourceManager.GetMessage("WDVI0021", new String[] { _StoreData.Count.ToString(), _ViewServicerName }));
                LinkageServiceButton.Visibility = Visibility.Visible;
            }
            else if (_MinNotebookNum > _StoreData.Count)
            {
                builder.AppendLine(ResourceManager.GetMessage("WDVW5012", new String[] { _ViewServicerName, _MinNotebookNum.ToString() }));
                LinkageServiceButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                builder.AppendLine(ResourceManager.GetMessage("WDVW0005", new String[] { _ViewServicerName, _MaxNotebookNum.ToString() }));
                LinkageServiceButton.Visibility = Visibility.Collapsed;
            }
            // When notes were excluded, a second line reports the total selected and the excluded
            // count, and the message row is set to 85 units high to fit it.
            if (_UnSupportNoteSelectCount > 0)
            {
                Int32 totalNoteSelectCount = _StoreData.Count + _UnSupportNoteSelectCount;
                builder.Append(ResourceManager.GetMessage("unSupportNoteCountLabel",
                    new String[] { totalNoteSelectCount.ToString(), _UnSupportNoteSelectCount.ToString() }));
                MessageArea.Height = new GridLength(85);
            }
            NotifyMessage.Text = builder.ToString();
        }
        /// <summary>
        /// サイズ変更時のイベントハンドラ
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">サイズ変更のイベント引数</param>
        private void SizeChanged_NoteListPanel(object sender, SizeChangedEventArgs e)
        {
            // The null check covers resizes that happen before the first SortList has created a
            // panel. Otherwise the panel is laid out again at the stack's new size.
            if (noteListPanel != null)
            {
                noteListPanel.Display(stackServicerResult.ActualHeight, stackServicerResult.ActualWidth);
            }
        }
        /// <summary>
        /// 説明ガイドが開いていなければ、開く
        /// </summary>
        private void OpenGuideDialog()
        {
            // 作成画面を開いていない場合のみ開く
            if (!SessionEntity.PBCreateMode)
            {
                // フォトブック作ろう！の画面が表示されているかを確認
                IntPtr handle = Utility.FindWindow(null, ResourceManager.GetMessage("Photobook_Title"));
                // FindWindow looks for a top-level window whose title is the Photobook_Title
                // message. A non-zero handle means that window is open, and it is brought forward
                // instead of showing the guide.
                if (handle.ToInt64() != 0)
                {
                    // 表示されていたらアクティブにする
                    if (Utility.IsIconic(handle))
                    {
                        // A minimized window is restored with SW_SHOWNOACTIVATE before it is
                        // brought forward.
                        Utility.ShowWindow(handle, SW_SHOWNOACTIVATE);
                    }
                    int targetID = 0;
                    // The input of the target window's thread is attached to that of the
                    // foreground window's thread, so that SetForegroundWindow and BringWindowToTop
                    // are allowed to change the foreground window.
                    int targetThreadId = Utility.GetWindowThreadProcessId(handle, out targetID);
                    int foregroundThreadId = Utility.GetWindowThreadProcessId(Utility.GetForegroundWindow(), out targetID);
                    Utility.SetForegroundWindow(handle);
                    Utility.AttachThreadInput(targetThreadId, foregroundThreadId, true);
                    try
                    {
                        Utility.BringWindowToTop(handle);
                    }
                    finally
                    {
                        // Detaching in the finally block leaves the two threads' input separate
                        // again even if BringWindowToTop throws.
                        Utility.AttachThreadInput(targetThreadId, foregroundThreadId, false);
                    }
                }
                else
                {
                    // 表示されていなかったらガイドを表示
                    UserSettingEntity mcbUser = UserSettingManager.GetCurrentUser();
                    // The guide opens when there is no current user or when the user's
                    // IsPhotobookGuide setting is false.
                    if (mcbUser == null || !mcbUser.IsPhotobookGuide)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // フォトブック作成ノート選択画面からの呼び出しはダイアログ抑止は考慮しない
                            MainWindow.ShowPhotobookGuideDialog();
                        })).Wait();
                    }
                }
            }
        }
        #endregion
        #region 編集
        /// <summary>
        /// フォトブック作成方法選択後のコールバック
        /// </summary>
        public void OnCreatePhotobookSelect(DDCCode.CreatePhotobookKindType selectKind)
        {
            // Called by CreatePhotobookNoteDialog with the user's choice. CreateLibrary navigates
            // to HomePage, and CreateLocal starts the file import, which clears _IsProcessing
            // itself. Any other kind only clears the guard that Click_AddPhotoButton set.
            switch (selectKind)
            {
                case DDCCode.CreatePhotobookKindType.CreateLibrary:
                    // フォトブック作成ノート選択
                    MainWindow.GetInstance().NavigatePage(typeof(HomePage), null);
                    return;
                case DDCCode.CreatePhotobookKindType.CreateLocal:
                    CreateFileSelectNote();
                    return;
            }
            _IsProcessing = false;
        }

        private void CreateFileSelectNote()
        {
            // Basic is the member class used when there is no current user or reading the settings
            // throws, since the empty catch swallows any failure. The class decides the file
            // filter, the supported types and the size limits below.
            DDCCode.CFJMemberClassType memberClass = DDCCode.CFJMemberClassType.Basic;
            // ユーザ設定サマリー情報のパース
            UserSettingEntity userSettingEntity = new UserSettingEntity();
            try
            {
                // ユーザ設定サマリー情報を取得する
                userSettingEntity = UserSettingManager.GetCurrentUser();
                if (userSettingEntity != null)
                {
                    memberClass = userSettingEntity.MemberClass;
                }
            }
            catch
            {
            }
            Microsoft.Win32.OpenFileDialog fileSelectionDialog = new Microsoft.Win32.OpenFileDialog();
            fileSelectionDialog.Multiselect = true;
            fileSelectionDialog.Filter = DDCCode.GetSupportFileFilter(memberClass);
            fileSelectionDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            bool? filePicResult = fileSelectionDialog.ShowDialog();
            // Closing the dialog without choosing files clears the guard set by
            // Click_AddPhotoButton and ends here.
            if (!filePicResult.Value)
            {
                _IsProcessing = false;
                return;
            }
            // 排他フラグをかける
            _IsProcessing = true;
            // isSorted tells the last continuation whether the list was rebuilt. If it was,
            // stopping the progress is left to the new panel's completion events.
            Boolean isSorted = false;

            StartProgress(ResourceManager.GetMessage("WDVI0036"));
            // ループで使用する変数宣言
            _SelectFilesInfo = new List<SelectFileDataList>();
            // These lists are captured by the task and by both continuations. Each stage starts
            // only after the previous one ends, so the stages take turns using them.
            List<String> createList = new List<String>();
            List<String> directoryList = new List<string>();
            List<String> unSupportFileList = new List<String>();
            List<String> unSupportSizeList = new List<String>();
            StringBuilder notifyInfoMsg = new StringBuilder();
            String errorMsg = null;
            List<String> appendIdList = new List<String>();
            int appendNoteCount = 0;

            Task.Factory.StartNew(() =>
            {
                // App.InitThread is called at the start of each background block before it uses
                // application services.
                App.InitThread();
                // The first pass sorts every chosen path. Folders go to directoryList, types the
                // member class cannot use go to unSupportFileList, unreadable, empty or oversized
                // files go to unSupportSizeList, and the rest go to createList.
                foreach (String fileName in fileSelectionDialog.FileNames)
                {
                    // 選択されたフォルダ情報はリストに格納
                    if (Directory.Exists(fileName))
                    {
                        directoryList.Add(fileName);
                        continue;
                    }
                    // ノート準備チェック
                    if (!DDCCode.IsSupportFile(memberClass, fileName))
                    {
                        unSupportFileList.Add(fileName);
                        continue;
                    }
                    // ファイルサイズチェック処理
                    StorageFile file = new StorageFile(fileName);

                    // ファイルサイズ取得
                    ulong length = 0;
                    // Any failure while opening the file leaves length at 0, so unreadable files
                    // are rejected together with empty ones.
                    try
                    {
                        using (IRandomAccessStream inputStream = file.OpenReadAsync())
                        {
                            length = inputStream.Size;
                        }
                    }
                    catch
                    {
                    }

                    if (length == 0)
                    {
                        // それ以外の読み込めないファイルは対象外
                        unSupportSizeList.Add(fileName);
                        continue;
                    }

                    // ファイルのMimeTypeを調べて、取り込み時の制限サイズより大きい場合は対象外
                    DDCCode.MimeType mimetype = DDCCode.FileName2MimeType(file.Name);
                    ulong maxFileSize = DDCCode.GetSupportFileSize(memberClass, mimetype);
                    // The limit depends on the member class and the MIME type. A file exactly at
                    // the limit passes, because only a larger length is rejected.
                    if (maxFileSize < length)
                    {
                        unSupportSizeList.Add(fileName);
                        continue;
                    }
                    createList.Add(fileName);
                }

                foreach (String createFile in createList)
                {
                    // The second pass checks existence again, so a file removed since the first
                    // pass is skipped.
                    if (File.Exists(createFile))
                    {
                        //  ファイルを取得する
                        StorageFile file = new StorageFile(createFile);
                        // ノート名はファイル名から取得する
                        String notebookName;
                        // Note names are cut to 255 characters: a file name of 300 characters
                        // without its extension keeps its first 255.
                        if (System.IO.Path.GetFileNameWithoutExtension(file.Name).Length > 255)
                        {
                            notebookName = System.IO.Path.GetFileNameWithoutExtension(file.Name).Substring(0, 255);
                        }
                        else
                        {
                            notebookName = System.IO.Path.GetFileNameWithoutExtension(file.Name);
                        }
                        NoteData createdNote = null;
                        try
                        {
                            // ノートを作る
                            createdNote = NotebookControl.CreateNewNotebookAsync(file, notebookName, DDCCode.NotebookKind.Unknown);
                            NotebookListData listData = null;
                            // GetUpdateNoteListData and ReleaseNotebookListUpdate bracket each
                            // change to the cached list entry, and the release is made only when
                            // the get succeeded. The thumbnail is generated inside that bracket.
                            if (LocalCacheManager.GetUpdateNoteListData(createdNote.DDC_note_notebookId, ref listData))
                            {
                                // サムネール画像を作成する
                                ImageControl.Resize(createdNote, listData);
                                LocalCacheManager.ReleaseNotebookListUpdate(createdNote.DDC_note_notebookId);
                            }
                        }
                        catch (OutOfMemoryException)
                        {
                            errorMsg = ResourceManager.GetMessage("WDVE0175");
                            break;
                        }
                        catch
                        {
                            // ノート作成に失敗したファイルは対象外と判断する
                        }
                        // createdNote stays null when creation threw anything other than
                        // OutOfMemoryException, so such a file is skipped without being counted.
                        if (null != createdNote)
                        {
                            // サーバ登録を開始する
                            NotebookListData reRegistListData = null;
                            if (LocalCacheManager.GetUpdateNoteListData(createdNote.DDC_note_notebookId, ref reRegistListData))
                            {
                                // The cached entry is marked WaitRegist, again between get and
                                // release, before the server registration starts.
                                reRegistListData.SetStatus(DDCCode.NotebookSyncStatus.WaitRegist);
                                LocalCacheManager.ReleaseNotebookListUpdate(createdNote.DDC_note_notebookId);
                            }
                            //追加
                            if (DDCCode.IsServicerSupportNote(_TargetServicer.ServicerId, reRegistListData.DDC_nlist_mimeType))
                            {
                                this._StoreData.Add(reRegistListData);
                                // セッションに追加
                                SessionEntity.AddSelectedNotebookListData(reRegistListData);
                            }
                            else
                            {
                                this._UnSupportNoteSelectCount++;
                            }
                            appendNoteCount++;
                            NotebookControl.CreateNotebookAsync(createdNote, true);
                            appendIdList.Add(createdNote.DDC_note_notebookId);
                            notifyInfoMsg.AppendLine(createFile);
                        }
                        if (errorMsg != null)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"),
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                            })).Wait();
                            _IsProcessing = false;
                            StopProgress();
                            return;
                        }
                    }
                }
            }).ContinueWith(tt =>
            {
                // The first continuation turns the rejected lists into warning text: a header with
                // the count, then one path per line, first for the type list and then for the size
                // list.
                StringBuilder notifyWarnMsg = new StringBuilder();
                StringBuilder notifyErrMsg = new StringBuilder();

                if (unSupportFileList.Count > 0)
                {
                    notifyWarnMsg.AppendLine(ResourceManager.GetMessage("WDVW0032", new String[] { unSupportFileList.Count.ToString() }));
                    foreach (String fileName in unSupportFileList)
                    {
                        notifyWarnMsg.AppendLine(fileName);
                    }
                }
                if (unSupportSizeList.Count > 0)
                {
                    notifyWarnMsg.AppendLine(ResourceManager.GetMessage("WDVW0033", new String[] { unSupportSizeList.Count.ToString() }));
                    foreach (String fileName in unSupportSizeList)
                    {
                        notifyWarnMsg.AppendLine(fileName);
                    }
                }
                App.InitThread();
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Int32 appendCnt = appendIdList.Count;
                    // When no note was created, the warnings are combined with WDVE0102 in a
                    // multi-line dialog. Otherwise one information box reports how many notes were
                    // created.
                    if (appendCnt == 0)
                    {
                            if (0 < notifyWarnMsg.Length)
                            {
                                notifyErrMsg.AppendLine(notifyWarnMsg.ToString());
                            }

                            notifyErrMsg.AppendLine(ResourceManager.GetMessage("WDVE0102"));
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MultiLineMessageDialog Dialog = new MultiLineMessageDialog(MainWindow.GetInstance(), ResourceManager.GetMessage("APP_NAME"), notifyErrMsg.ToString());
                            Dialog.ShowDialog();
                        })).Wait();
                    }
                    else
                    {
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI0020", new String[] { appendIdList.Count.ToString() }), ResourceManager.GetMessage("APP_NAME"),
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    // Chosen folders are not imported; their paths are listed in a separate
                    // WDVW5004 dialog.
                    if (directoryList.Count > 0)
                    {
                        StringBuilder tmpBuilder = new StringBuilder();
                        foreach (String directoryName in directoryList)
                        {
                            tmpBuilder.AppendLine(directoryName);
                        }
                        MultiLineMessageDialog Dialog = new MultiLineMessageDialog(MainWindow.GetInstance(), ResourceManager.GetMessage("APP_NAME"), ResourceManager.GetMessage("WDVW5004", new String[] { tmpBuilder.ToString() }));
                        Dialog.ShowDialog();
                    }
                    // ノート選択一覧データ再取得
                    StartProgress(ResourceManager.GetMessage("WDVI0009"));
                    // The list is rebuilt so the new notes appear, and isSorted records that the
                    // new panel will end the progress.
                    SortList();
                    isSorted = true;
                    // メッセージを元に戻す
                    this.SetNormalMessage();
                })).Wait();
            }
            ).ContinueWith(tt =>
            {
                App.InitThread();
                // The sync start is queued on the UI thread without Wait, so the guard below may
                // be cleared before it runs. ContinueWith without options runs whatever the
                // outcome of the earlier stages, so _IsProcessing is cleared even after an early
                // return or an exception.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // オンラインかつログイン済みの場合は保存同期を開始する
                    if (Utility.IsOnline() && (SessionEntity.AuthKey != null && 0 < SessionEntity.AuthKey.Length))
                    {
                        SynchronizationControl.StartSaveSyncAsync();
                    }
                }));
                _IsProcessing = false;
                if (!isSorted)
                {
                    // Progress is stopped here only when no rebuild took place.
                    StopProgress();
                }
            });
        }
        /// <summary>
        /// フォトブック作成ボタン押下イベントのコールバック
        /// フォトブック作成の方法選択ダイアログを表示する
        /// </summary>
        private void Click_AddPhotoButton(object sender, RoutedEventArgs e)
        {
            // フォトブック作成方法選択
            if (_IsProcessing)
            {
                return;
            }
            // The guard is set before the dialog opens. It is cleared by OnCreatePhotobookSelect
            // or by the file import that it starts.
            _IsProcessing = true;
            CreatePhotobookNoteDialog createNoteDialog = new CreatePhotobookNoteDialog(AddPhotoButton);
            createNoteDialog.OnPhotobookSelectFinish += OnCreatePhotobookSelect;
            // Show is non-modal, and the user's choice arrives later through
            // OnPhotobookSelectFinish.
            createNoteDialog.Show();
        }
        /// <summary>
        /// 選択解除ボタンのイベントハンドラ(アプリケーションバー)
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        public void Click_DeleteNoteAppBarButton(object sender, RoutedEventArgs e)
        {
            // Ignored while the button is hidden, which UpdateAppbarButton does whenever nothing
            // is selected.
            if (UnSelectNoteAppBarButton.Visibility != Visibility.Visible)
            {
                return;
            }

            if (_IsProcessing)
            {
                return;
            }

            // 選択済みのノートがない場合
            if (_SelectNoteList.Count == 0)
            {
                return;
            }
            _IsProcessing = true;
            SetFocusListGrid();
            // The confirmation defaults to No. Any answer other than Yes clears the guard and
            // leaves the selection unchanged.
            MessageBoxResult result = MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI0040", new String[] { _SelectNoteList.Count.ToString() }), ResourceManager.GetMessage("APP_NAME"),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (MessageBoxResult.Yes != result)
            {
                _IsProcessing = false;
                return;
            }
            // 処理を継続
            StartProgress(ResourceManager.GetMessage("WDVI0009"));
            // 入れ替え用のリスト
            List<NotebookListData> removeTarget = new List<NotebookListData>();
            // Each selected note leaves _StoreData and the session. The entries gathered in
            // removeTarget are then taken out of _SelectNoteList, because changing that list
            // inside its own foreach would throw. As the list holds no duplicates, it ends up
            // empty.
            foreach (NotebookListData noteData in _SelectNoteList)
            {
                // フォトブック作成ノート一覧から対象ノートを削除
                _StoreData.Remove(noteData);
                // セッションから削除
                SessionEntity.RemoveSelectedNotebookListData(noteData);
                removeTarget.Add(noteData);
            }
            // foreachの中で削除するとエラー発生のため、別リストにいれかえて削除
            foreach (NotebookListData removeData in removeTarget)
            {
                _SelectNoteList.Remove(removeData);
            }
            // After the rebuild, bw_DoWork refreshes the app bar once the new panel is
            // initialized, which hides the deselect button again.
            SortList();
            SetNormalMessage();

            _IsProcessing = false;
        }

        /// <summary>
        /// ソート条件選択ダイアログの結果に対する操作を行う
        /// </summary>
        /// <param name="selectCondition"></param>
        private void OnSelectSortCondFinish(SortConditionData selectCondition)
        {
            // Choosing the current sort does nothing. Any other choice is stored in the session,
            // relabels the button and returns to the first page before the rebuild.
            if( SessionEntity.SortingKey == selectCondition.SortKind )
            {
                // 同じ条件が選択された場合は何もしない
                return;
            }
            StartProgress(ResourceManager.GetMessage("WDVI0009"), false);
            SessionEntity.SortingKey = selectCondition.SortKind;
            SortAppBarButton.Content = selectCondition.DisplayPageLabel;
            _StartItemCount = 0;
            SortList();
        }
        /// <summary>
        /// ソートボタン
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Click_SortAppBarButton(object sender, RoutedEventArgs e)
        {
            // ソートにノートの種別を指定する必要があるため、ここでは、Unknownを指定する。
            SortDialog sortDialog = new SortDialog(SessionEntity.SortingKey, SortAppBarButton, DDCCode.NotebookKind.Unknown);
            // Show is non-modal, and OnSelectSortCondFinish handles the chosen condition.
            sortDialog.OnSelectSortCondFinish += OnSelectSortCondFinish;
            sortDialog.Show();
        }

        /// <summary>
        /// Clearing PBCreateMode lets the next entry run the startup save-data check and the guide
        /// again. The previous page receives the ids of the listed notes in _StoreData order, or
        /// null when the list is empty.
        /// </summary>
        public void Click_BackButton(object sender, RoutedEventArgs e)
        {
            // ブック作成画面を開いている状態から、他の画面に移動する場合があるため
            SessionEntity.PBCreateMode = false;
            // 前の画面に戻る際に、一覧に表示しているノートの識別キーを渡す
            List<Object> resumeValue = null;
            if (0 < _StoreData.Count)
            {
                resumeValue = new List<object>();
                foreach (NotebookListData data in _StoreData)
                {
                    resumeValue.Add(data.DDC_nlist_notebookId);
                }
            }
            MainWindow.GetInstance().NavigatePreviousPage(resumeValue);
        }
        #endregion

        #region フォトブック作り
        /// <summary>
        /// アプリケーションバー サービス連携ボタン押下時のコールバック
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void Click_LinkageServiceButton(object sender, RoutedEventArgs e)
        {
            // 処理中はリンク開始をしない
            if (_IsProcessing)
            {
                // Clicks during any guarded operation are ignored, not queued.
                return;
            }

            // 一覧に表示している中で同期が済んでいないものがあった場合
            IEnumerable<string> noteSync = _StoreData
                .Where(item =>
                 item.DDC_nlist_status != DDCCode.NotebookSyncStatus.Synchronized && 
                 item.DDC_nlist_status != DDCCode.NotebookSyncStatus.Unsynchronized && 
                 item.DDC_nlist_status != DDCCode.NotebookSyncStatus.WaitDownload)
                .Select(item => item.DDC_nlist_notebookId);

            // 処理中でなく同期が済んでいないものがあった場合
            if (noteSync.Count() > 0)
            {
                // Linking is refused while any listed note is outside Synchronized, Unsynchronized
                // and WaitDownload. The message shown depends on whether a synchronization is
                // running.
                if (SynchronizationControl.IsRuntime)
                {
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE5012"),
                        ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE5011"),
                        ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return;
            }
            // 排他する
            _IsProcessing = true;
            // The rest runs on a pool task because it may wait for the save-data confirmation and
            // for the servicer login.
            Task.Factory.StartNew(() =>
            {
                App.InitThread();
                //保存確認実行中か？
                Boolean isRuntimeConfirmSaveData = false;
                // The static flag is read under the lock. If a confirmation is in flight, the task
                // waits for it. If none is in flight and no result or error is stored, a new one
                // is requested and awaited. Otherwise the stored result is used as it is.
                lock (_IsRuntimeConfirmSaveDataLock)
                {
                    isRuntimeConfirmSaveData = PhotobookPage._IsRuntimeConfirmSaveData;
                }
                if (isRuntimeConfirmSaveData)
                {
                    // 保存確認(能動)実行中
                    // 保存確認(能動)完了を待ち合わせ
                    StartProgress(ResourceManager.GetMessage("WDVI0048"));
                    // WaitRequestSaveDataConfirm polls for up to 30 seconds. On timeout the error
                    // is shown, the message restored and the guard cleared.
                    Boolean resultWaitRequestSaveData = WaitRequestSaveDataConfirm();
                    if (!resultWaitRequestSaveData)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0201"),
                                ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            SetNormalMessage();
                            StopProgress();
                        })).Wait();
                        _IsProcessing = false;
                        return;
                    }
                }
                else if (SessionEntity.PBConfirmSaveDataErrMsg == null &&
                         SessionEntity.PBConfirmSaveData == null)
                {
                    // 保存確認(能動)実行中ではなく、確認結果が存在しない
                    // 保存確認(能動)
                    StartProgress(ResourceManager.GetMessage("WDVI0048"));
                    // A false return means the request was not sent; when offline,
                    // RequestConfirmSaveData has already shown its own error.
                    if (!RequestConfirmSaveData())
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            StopProgress();
                            SetNormalMessage();
                        })).Wait();
                        _IsProcessing = false;
                        return;
                    }

                    // 保存確認(能動)完了を待ち合わせ
                    Boolean resultWaitRequestSaveData = WaitRequestSaveDataConfirm();
                    if (!resultWaitRequestSaveData)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0201"),
                                ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            SetNormalMessage();
                            StopProgress();
                        })).Wait();
                        _IsProcessing = false;
                        return;
                    }
                }

                //結果判定
                if (SessionEntity.PBConfirmSaveDataErrMsg != null)
                {
                    // A stored error is shown once and then cleared, so the next click asks the
                    // server again.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), SessionEntity.PBConfirmSaveDataErrMsg,
                            ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        SetNormalMessage();
                        StopProgress();
                    })).Wait();
                    SessionEntity.PBConfirmSaveDataErrMsg = null;
                    _IsProcessing = false;
                    return;
                }

                bool isRestart = false;
                // When saved data exists, the user chooses. Yes starts a new book, No resumes the
                // saved one with isRestart true, and Cancel or closing the box (the default is
                // Cancel) ends the linkage.
                if (SessionEntity.PBConfirmSaveData != null &&
                 SessionEntity.PBConfirmSaveData.ExistSaveData)
                {
                    // 保存データが存在する場合

                    // 使用者に問い合わせ
                    MessageBoxResult confirmResult = MessageBoxResult.Cancel;
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        StopProgress();
                        SetNormalMessage();
                        confirmResult = MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI0049"),
                        ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                    })).Wait();
                    if (confirmResult != MessageBoxResult.Yes)
                    {
                        // 問い合わせ先の判定

                        // はい :新規フォトブック作成処理を行う
                        if (confirmResult == MessageBoxResult.No)
                        {
                            // いいえ :継続フォトブック作成処理を行う
                            isRestart = true;
                        }
                        else
                        {
                            // キャンセル: 連携を中止
                            _IsProcessing = false;
                            return;
                        }
                    }
                }

                // キャンセル以外は再生エンジン実行のための処理に進む
                LinkageServicerAsync(isRestart);
                // LinkageServicerAsync runs on this pool thread and reports its own errors.
                // Afterwards the guard is cleared and the progress and message are restored
                // whatever it did.
                _IsProcessing = false;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    StopProgress();
                    SetNormalMessage();
                })).Wait();
            });
        }
        /// <summary>
        /// 指定のサービスにログインを行い、連携用画面を表示するWebブラウザを起動する
        /// この関数呼び出し中はプログレスを開始するので、UIスレッド呼び出し厳禁。
        /// </summary>
        private void LinkageServicerAsync(bool isRestart)
        {
            //セッションIDチェック
            DDCCode.DataControlResultType checkResult = DDCCode.DataControlResultType.Normal;
            {
                // Same login check as in DataInitialize, with the same mapping from exceptions to
                // messages. On failure the error is shown, the progress stopped and _IsProcessing
                // cleared.
                String checkError = null;
                StartProgress(ResourceManager.GetMessage("WDVI0013"));
                try
                {
                    checkResult = CertificationControl.LoginCheckAsync();
                }
                catch (DDCServerException dse)
                {
                    checkError = ResourceManager.GetMessage("WDVE0127", new string[] { dse.ReturnMessage, dse.ErrorDetailCode });
                }
                catch (DDCControlException dce)
                {
                    checkError = ResourceManager.GetMessage("WDVE0146", new string[] { dce.Message });
                }
                catch (Exception checkException)
                {
                    checkError = ResourceManager.GetMessage("WDVE0126", new string[] { checkException.Message });
                }
                if (checkError != null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), checkError, ResourceManager.GetMessage("APP_NAME"),
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        StopProgress();
                        SetNormalMessage();
                    })).Wait();
                    _IsProcessing = false;
                    return;
                }
            }
            Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls.LoginControl.LoginResultType loginCheckResult;

            // Unlike DataInitialize, an AuthError stops here only when the login dialog returns
            // None; any other dialog result goes on. Offline and unlisted results show an error
            // and return.
            switch (checkResult)
            {
                case DDCCode.DataControlResultType.AuthError:
                    loginCheckResult = Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls.LoginControl.LoginResultType.None;
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        Pages.Dialogs.LoginDialog loginDialog = new Pages.Dialogs.LoginDialog(false);
                        loginDialog.ShowDialog();

                        // 認証エラー発生によるログインキャンセル
                        loginCheckResult = loginDialog.LoginResult;
                    })).Wait();
                    if (Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls.LoginControl.LoginResultType.None == loginCheckResult)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            StopProgress();
                            SetNormalMessage();
                        })).Wait();
                        return;
                    }
                    break;
                case DDCCode.DataControlResultType.Offline:
                    // オフラインによるログインキャンセル
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0129"),
                            ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        StopProgress();
                        SetNormalMessage();
                    })).Wait();
                    return;
                case DDCCode.DataControlResultType.Normal:
                    break;
                default:
                    // 想定外のエラー発生によるログインキャンセル
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0128"),
                            ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        StopProgress();
                        SetNormalMessage();
                    })).Wait();
                    return;
            }

            //ログインユーザ取得
            UserSettingEntity mcbUser = UserSettingManager.GetCurrentUser();
            //認証コードを取得
            StartProgress(ResourceManager.GetMessage("WDVI0013"));
            RestJsonResultEntity loginResult = null;
            String getTokenError = null;
            try
            {
                // The servicer login uses the session's login id and password together with
                // _AppKind. Its exceptions are mapped to messages the same way as for the login
                // check.
                loginResult = RestControle.DDC_REST_servicer_login(SessionEntity.LoginId, SessionEntity.Password, _AppKind);
            }
            catch (DDCServerException dce)
            {
                getTokenError = ResourceManager.GetMessage("WDVE0127", new String[] { dce.ReturnMessage, dce.ErrorDetailCode });
            }
            catch (DDCControlException e)
            {
                getTokenError = ResourceManager.GetMessage("WDVE0146", new string[] { e.Message });
            }
            catch (Exception e)
            {
                getTokenError = ResourceManager.GetMessage("WDVE0126", new string[] { e.Message });
            }
            if (getTokenError != null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MessageBox.Show(MainWindow.GetInstance(), getTokenError, ResourceManager.GetMessage("APP_NAME"),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    StopProgress();
                    SetNormalMessage();
                })).Wait();
                return;
            }
            // AuthError, NoneRegistServiceError and ParamError end with WDVE0128. Every other
            // result goes on to build the request.
            switch (loginResult.Result)
            {
                case RestControle.RestResultType.AuthError:
                case RestControle.RestResultType.NoneRegistServiceError:
                case RestControle.RestResultType.ParamError:
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0128"),
                            ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        StopProgress();
                        SetNormalMessage();
                    })).Wait();
                    break;
                default:
                    //認証サーバに渡す情報を取得
                    StartProgress(ResourceManager.GetMessage("WDVI0030"));
                    try
                    {
                        // The authkey from the login result is encrypted. The out value and the
                        // returned text are joined in that order and URL-escaped into the authKey
                        // field.
                        String authKey = JsonUtility.GetNamedString(loginResult.ProcResultData, "authkey");
                        // 送信するJSONのauthKeyを暗号化する
                        String authCodeDecoded = null;
                        String authCode = Encryption.EncryptionAesCbc(authKey, "YOUR_32_CHARACTER_AUTHCODE_KEY__", out authCodeDecoded);

                        // POSTメッセージ"マルチパートフォームデータ"を作成
                        // パート区切りコード = GUID(32字)

                        // パート区切りコードを生成
                        Guid guid = Guid.NewGuid();
                        // A new GUID without its hyphens gives a 32-character boundary that is
                        // unlikely to occur in any field value.
                        String partCode = guid.ToString().Replace("-", "");
                        // POSTメッセージ作成
                        StringBuilder sbPostMessage = new StringBuilder();
                        DDCCode.ServicerIdType servicerId = DDCCode.String2ServicerIdType(_TargetServicer.ServicerId);
                        // Only one servicer type has a case. For any other type the body stays
                        // empty, and the browser is still opened with the boundary header.
                        switch (servicerId)
                        {
                            case DDCCode.ServicerIdType.Digibook:
                                // digiBook連携 --------
                                // ディジブックサービス連携に渡すパラメータ
                                // authKey
                                sbPostMessage.AppendFormat("--{0}\r\n", partCode);
                                // Each field follows the multipart/form-data layout: a boundary
                                // line, a Content-Disposition header with the field name, a blank
                                // line, then the value and CRLF.
                                sbPostMessage.Append("Content-Disposition: form-data");
                                sbPostMessage.Append("; name=\"authKey\"");
                                sbPostMessage.Append("\r\n\r\n");
                                sbPostMessage.Append(Uri.EscapeDataString(authCodeDecoded + authCode));
                                sbPostMessage.Append("\r\n");

                                Int32 noteIndex = 0;
                                // A new book sends drawerId[n], binderId[n] and notebookId[n] for
                                // each non-null note, with n counting from 0, and the drawer and
                                // binder ids are the same for every note. For three notes n runs
                                // from 0 to 2 and notebookCount is 3; a restart sends no notes and
                                // a count of 0.
                                if (isRestart == false)
                                {
                                    foreach (NotebookListData noteData in _StoreData)
                                    {
                                        if (noteData != null)
                                        {
                                            // drawerId[n]
                                            sbPostMessage.AppendFormat("--{0}\r\n", partCode);
                                            sbPostMessage.AppendFormat("Content-Disposition: form-data");
                                            sbPostMessage.AppendFormat("; name=\"drawerId[{0}]\"", noteIndex);
                                            sbPostMessage.Append("\r\n\r\n");
                                            sbPostMessage.Append(LocalCacheManager.DrawerId);
                                            sbPostMessage.Append("\r\n");
                                            // binderId[n]
                                            sbPostMessage.AppendFormat("--{0}\r\n", partCode);
                                            sbPostMessage.AppendFormat("Content-Disposition: form-data");
                                            sbPostMessage.AppendFormat("; name=\"binderId[{0}]\"", noteIndex);
                                            sbPostMessage.Append("\r\n\r\n");
                                            sbPostMessage.Append(LocalCacheManager.BinderId);
                                            sbPostMessage.Append("\r\n");
                                            // notebookId[n]
                                            sbPostMessage.AppendFormat("--{0}\r\n", partCode);
                                            sbPostMessage.AppendFormat("Content-Disposition: form-data");
                                            sbPostMessage.AppendFormat("; name=\"notebookId[{0}]\"", noteIndex);
                                            sbPostMessage.Append("\r\n\r\n");
                                            sbPostMessage.Append(noteData.DDC_nlist_notebookId);
                                            sbPostMessage.Append("\r\n");
                                            noteIndex++;
                                        }
                                    }
                                }

                                // notebookCount
                                sbPostMessage.AppendFormat("--{0}\r\n", partCode);
                                sbPostMessage.Append("Content-Disposition: form-data");
                                sbPostMessage.Append("; name=\"notebookCount\"");
                                sbPostMessage.Append("\r\n\r\n");
                                sbPostMessage.Append(noteIndex);
                                sbPostMessage.Append("\r\n");
                                // restartFlag
                                String restartString = PhotobookConfirmSaveData.GetRestartFlagString(isRestart);
                                sbPostMessage.AppendFormat("--{0}\r\n", partCode);
                                sbPostMessage.Append("Content-Disposition: form-data");
                                sbPostMessage.Append("; name=\"restartFlag\"");
                                sbPostMessage.Append("\r\n\r\n");
                                sbPostMessage.Append(restartString);
                                sbPostMessage.Append("\r\n");

                                sbPostMessage.AppendFormat("--{0}--\r\n", partCode);
                                break;
                        }

                        StringBuilder sbPostHeader = new StringBuilder();
                        // The boundary named in this header must match the one used in the body so
                        // the receiver can split the fields.
                        sbPostHeader.AppendFormat("Content-Type: multipart/form-data; boundary={0}", partCode);

                        // ブラウザ起動
                        SHDocVw.InternetExplorer webBrowser = new SHDocVw.InternetExplorer();
                        // The browser window is made visible first. Navigate2 then sends the UTF-8
                        // body with the multipart header to the servicer's ServicerParam URL;
                        // passing post data makes the request a POST.
                        webBrowser.Visible = true;

                        SHDocVw.InternetExplorer viewer = webBrowser;
                        Object urlObj = _TargetServicer.ServicerParam;
                        Object flags = null; //Null
                        Object targetFrame = null;   //Null
                        Object postData = Encoding.UTF8.GetBytes(sbPostMessage.ToString());
                        Object headersObj = sbPostHeader.ToString();
                        viewer.Navigate2(ref urlObj, ref flags, ref targetFrame, ref postData, ref headersObj);

                        // 削除漏れ防止
                        SessionEntity.PBConfirmSaveData = null;
                        // The confirmation result is cleared after the launch, so a later linkage
                        // asks the server again.
                        SessionEntity.PBConfirmSaveDataErrMsg = null;
                    }
                    catch (Exception)
                    {
                        // 指定されたサービスが値不正などで起動できなかった場合は、エラーメッセージを表示
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(),
                            ResourceManager.GetMessage("WDVE0150", new String[] { _ViewServicerName }),
                            ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        })).Wait();
                    }
                    // Progress and message are restored after both a successful launch and the
                    // WDVE0150 failure.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        StopProgress();
                        SetNormalMessage();
                    })).Wait();
                    break;
            }
        }
        /// <summary>
        /// フォトブックの説明ページを外部プログラムで開く
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">メニュー押下時のイベント引数</param>
        private void Click_PhotobookDetail(object sender, RoutedEventArgs e)
        {
            // OpenExternalProgram opens the fixed page outside the application and returns false
            // on failure, in which case WDVE5008 is shown.
            Boolean isOpen = Utility.OpenExternalProgram("http://www.photobook.example/library/about/photobook.html");
            if (!isOpen)
            {
                //プログラムの起動に失敗した場合はエラーメッセージを表示
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE5008"),
                    ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
        #region 保存確認(能動)

        /// <summary>
        /// 保存確認(能動)要求処理
        /// </summary>
        /// <returns>リクエスト成否</returns>
        private Boolean RequestConfirmSaveData()
        {
            // If a confirmation is already running, no second request is made, and true is
            // returned so that the caller waits on the running one.
            lock (_IsRuntimeConfirmSaveDataLock)
            {
                // 保存確認チェック中の場合はコールを行わない
                if (_IsRuntimeConfirmSaveData)
                {
                    return true;
                }
            }
            // 前回の結果をクリア
            SessionEntity.PBConfirmSaveData = null;
            // Old results and the timeout mark are cleared before the request, so the callers see
            // only this request's outcome.
            SessionEntity.PBConfirmSaveDataErrMsg = null;
            _IsRuntimeConfirmSaveDataTimeout = false;

            // An offline request fails at once with WDVE0198 and leaves the running flag clear.
            if (!Utility.IsOnline())
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0198"),
                        ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                })).Wait();
                return false;
            }
            // 要求処理
            lock (_IsRuntimeConfirmSaveDataLock)
            {
                // The flag is set before the work is queued, so a caller that polls right after
                // this method returns sees the request as running.
                _IsRuntimeConfirmSaveData = true;
            }
            // The REST call runs on the application's thread pool, and the method returns true as
            // soon as the work is queued, not when it finishes.
            Pelvitia.MyCloudBoard.Device.Desktop.Control.ThreadPool.RunAsync((source) =>
            {
                App.InitThread();
                UserSettingEntity mcbUser = UserSettingManager.GetCurrentUser();
                RestJsonSimpleResultEntity restResult = null;
                try
                {
                    // Exceptions become PBConfirmSaveDataErrMsg: a control exception's text as it
                    // is, and anything else wrapped in WDVE0199.
                    restResult = RestControle.DDC_REST_confirmPBSaveData(mcbUser.UserId, _TargetServicer.ServicerParam);
                }
                catch (DDCControlException dce)
                {
                    SessionEntity.PBConfirmSaveDataErrMsg = dce.Message;
                }
                catch (Exception e)
                {
                    SessionEntity.PBConfirmSaveDataErrMsg = ResourceManager.GetMessage("WDVE0199", new String[] { e.Message });
                }

                if (SessionEntity.PBConfirmSaveDataErrMsg == null)
                {
                    // Status 200 with data yields PBConfirmSaveData. 200 without data gives
                    // WDVE0202, and 403 or any other status gives WDVE0200, each with the status
                    // code.
                    switch (restResult.HttpStatusCode)
                    {
                        case 200:
                            if (restResult.ResultData == null)
                            {
                                SessionEntity.PBConfirmSaveDataErrMsg = ResourceManager.GetMessage("WDVE0202", new String[] { restResult.HttpStatusCode.ToString() });
                                break;
                            }
                            SessionEntity.PBConfirmSaveData = PhotobookConfirmSaveData.ValueOf(restResult.ResultData);
                            break;
                        case 403:
                        default:
                            SessionEntity.PBConfirmSaveDataErrMsg = ResourceManager.GetMessage("WDVE0200", new String[] { restResult.HttpStatusCode.ToString() });
                            break;
                    }
                }

                lock (_IsRuntimeConfirmSaveDataLock)
                {
                    // Clearing the flag under the lock is what ends the polling in
                    // WaitRequestSaveDataConfirm.
                    _IsRuntimeConfirmSaveData = false;
                }
                // If the waiter has already given up, this late result is discarded so that a
                // later linkage does not act on it, and the timeout mark is reset.
                if (_IsRuntimeConfirmSaveDataTimeout)
                {
                    // 待ち合わせがタイムアウト済みのため、結果を破棄する
                    SessionEntity.PBConfirmSaveData = null;
                    SessionEntity.PBConfirmSaveDataErrMsg = null;
                    _IsRuntimeConfirmSaveDataTimeout = false;
                }
            }
            , WorkItemPriority.Normal);
            return true;
        }
        /// <summary>
        /// 保存確認(能動)待ち合わせ処理
        /// </summary>
        /// <returns>成否</returns>
        private Boolean WaitRequestSaveDataConfirm()
        {
            // Polls the running flag under the lock up to 300 times with 100 ms sleeps, about 30
            // seconds in all. On timeout the late-result mark is set and the running flag cleared,
            // so later callers do not wait on the stalled request.
            Boolean result = false;
            // 保存確認中ならウェイト
            for (Int32 retryCount = 0; retryCount < SAVEDATA_CONFIRM_WAIT_RETRY_MAX; retryCount++)
            {
                lock (_IsRuntimeConfirmSaveDataLock)
                {
                    if (!_IsRuntimeConfirmSaveData)
                    {
                        result = true;
                        break;
                    }
                }
                Thread.Sleep(SAVEDATA_CONFIRM_WAIT_RETRY_TIME);
            }
            if (!result)
            {
                _IsRuntimeConfirmSaveDataTimeout = true;
                lock (_IsRuntimeConfirmSaveDataLock)
                {
                    _IsRuntimeConfirmSaveData = false;
                }
            }
            return result;
        }
        /// <summary>
        /// 起動時の保存確認を実行し、保存データが存在する場合は連携処理を行う。
        /// </summary>
        /// <returns>連携処理を実行した場合はtrue、それ以外はfalse</returns>
        private Boolean CheckStartupSaveData()
        {
            // Skipped while PBCreateMode is set. DataInitialize sets that flag after calling this
            // method, and Click_BackButton clears it.
            if (SessionEntity.PBCreateMode)
            {
                // ブック作成画面からの起動では実施しない
                return false;
            }
            // お待ちください
            StartProgress(ResourceManager.GetMessage("WDVI0048"));
            // The request starts first so that it runs while the list loads.
            if (!RequestConfirmSaveData())
            {
                StopProgress();
                return false;
            }
            // 選択済みノートが存在する場合はそれをそのまま使う
            if (0 < _StoreData.Count)
            {
                // With notes already chosen, the method returns without waiting. The request keeps
                // running, and Click_LinkageServiceButton later waits for it or uses its stored
                // result.
                StartProgress(ResourceManager.GetMessage("WDVI0009"));
                return false;
            }
            // 保存確認(能動)完了を待ち合わせ
            Boolean resultWaitRequestSaveData = WaitRequestSaveDataConfirm();
            // Otherwise the method waits for the result. A timeout or a stored error is shown and
            // ends the check, and a stored error is cleared after it is displayed.
            if (!resultWaitRequestSaveData)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0201"),
                        ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                })).Wait();
                StopProgress();
                return false;
            }

            // 結果判定
            if (SessionEntity.PBConfirmSaveDataErrMsg != null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MessageBox.Show(MainWindow.GetInstance(), SessionEntity.PBConfirmSaveDataErrMsg,
                    ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                })).Wait();
                StopProgress();
                SessionEntity.PBConfirmSaveDataErrMsg = null;
                return false;
            }

            // With no saved data nothing more is needed, and the progress text switches to the
            // loading message for the list.
            if (!SessionEntity.PBConfirmSaveData.ExistSaveData)
            {
                // 使用者に問い合わせる必要のないケース
                StartProgress(ResourceManager.GetMessage("WDVI0009"));
                return false;
            }
            // 使用者に問い合わせる必要のあるケース(連携先選択を行わずに、再生エンジンを呼び出して問い合わせを行う必要がある)
            StopProgress();

            // When saved data exists, the user is told, and LinkageServicerAsync(true) resumes it
            // directly. Returning true keeps DataInitialize from opening the guide.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI5009"),
                ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Information);
            })).Wait();
            this.LinkageServicerAsync(true);
            return true;
        }
        #endregion

        /// <summary>
        /// 一覧の再作成時に選択ノートの選択状態を復元する
        /// </summary>
        private void SetSelectedNotebookIdList()
        {
            // The ids are copied first, then each is selected in the current panel. This runs
            // after every rebuild, so the selection survives paging and sorting.
            List<String> idList = _SelectNoteList.Select(item => item.DDC_nlist_notebookId).ToList();
            foreach (String notebookId in idList)
            {
                noteListPanel.SelectByNoteId(notebookId);
            }
        }
        private void UpdateAppbarButton()
        {
            // Dispatcher.Invoke runs synchronously, so this method can be called from worker
            // threads. With nothing selected, the deselect button and the splitter are hidden, and
            // the sort button shows only when notes are listed. With one or more selected, all
            // three are shown.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                switch (_SelectNoteList.Count)
                {
                    case 0:
                        UnSelectNoteAppBarButton.Visibility = Visibility.Collapsed;
                        if (0 < _StoreData.Count)
                        {
                            SortAppBarButtonGrid.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            SortAppBarButtonGrid.Visibility = Visibility.Collapsed;
                        }
                        AppBarRightSplitter.Visibility = Visibility.Collapsed;
                        break;
                    case 1:
                        UnSelectNoteAppBarButton.Visibility = Visibility.Visible;
                        SortAppBarButtonGrid.Visibility = Visibility.Visible;
                        AppBarRightSplitter.Visibility = Visibility.Visible;
                        break;
                    default:
                        UnSelectNoteAppBarButton.Visibility = Visibility.Visible;
                        SortAppBarButtonGrid.Visibility = Visibility.Visible;
                        AppBarRightSplitter.Visibility = Visibility.Visible;
                        break;
                }
            }));
        }
        public void AllSelect()
        {
            // Nothing happens when the panel lists no notes; otherwise all notes in the panel are
            // selected and the app bar is refreshed.
            if (noteListPanel.NoteList.Count == 0)
            {
                return;
            }
            noteListPanel.AllNoteSelect();
            UpdateAppbarButton();
        }
        public void AllReset()
        {
            // グリッドの選択を解除
            noteListPanel.AllNoteDeselect();

            // The panel selection is cleared first. Only when more than 100 notes are stored are
            // all stored notes also taken out of _SelectNoteList and the session: 150 notes enter
            // the loop, 100 do not.
            if (PAGINATION_NUM < _StoreData.Count)
            {
                foreach (NotebookListData data in _StoreData)
                {
                    // セッションから削除
                    _SelectNoteList.RemoveAll((NotebookListData target) =>
                    {
                        return data == target;
                    });
                    SessionEntity.RemoveSelectedNotebookListData(data);
                }
            }

            UpdateAppbarButton();
        }
        /// <summary>
        /// 一覧に対してフォーカス設定
        /// </summary>
        public void SetFocusListGrid()
        {
            // Focus moves to the panel's grid; Click_DeleteNoteAppBarButton does this before
            // showing its confirmation box.
            noteListPanel.ListGrid.Focus();
        }
        #endregion

    }
}
