/*
 * Runs the home page's delete, copy and download actions for selected notebook list entries. Each
 * action does its server or cache work on a thread-pool task and sends every list, dialog and
 * tag-counter update back to the UI thread with Dispatcher.BeginInvoke(...).Wait(). Delete and
 * copy walk the selection in order, stop at the first error message and keep _StoreData and the
 * session's selected list in step. They then re-sort the list, adjust the notebook counts on
 * _AllBrowseTag and _CurrentBrowseTag, refresh the tag button and start a save sync when not
 * offline. Download exports the chosen notebooks in the order set by the sort combo boxes while a
 * modal progress dialog is shown, and every action ends by clearing _IsProcessing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using System.Windows.Threading;
using System.Linq;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.SortType;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;



namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// HomePage.xaml の相互作用ロジック
    /// </summary>
    public partial class HomePage : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>
        /// ホームページデリート処理後、更新処理
        /// </summary>
        /// <param name="selectListData">選択データ</param>
        void DeleteNoteApplicationAsync(List<NotebookListData> selectListData)
        {
            // Worked out on the calling thread before the task starts. It is true when the session
            // is offline, when it is online but WebSocketState is false, or when both
            // ControlDefinition.AuthOfflineMode and the session's AuthOfflineModeSetting are
            // Disabled. It is only read at the very end, to skip starting the save sync.
            bool isOfflineMode = (SessionEntity.StateCode == StateCode.OfflineMode ||
            ((SessionEntity.StateCode == StateCode.OnlineMode && SessionEntity.WebSocketState == false) ||
            (ControlDefinition.AuthOfflineMode == AuthOfflineMode.Disabled && SessionEntity.AuthOfflineModeSetting == AuthOfflineMode.Disabled)));
            // These three locals are captured by both lambdas. The background task writes them and
            // the continuation reads them, and this is ordered because ContinueWith only runs once
            // the first task has finished.
            string errorMsg = null;
            int syncNoteNum = 0;
            int deleteNum = 0;

            // The continuation below has no TaskContinuationOptions, so it runs whether the delete
            // loop completed or threw, and it is where _IsProcessing gets cleared.
            System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // Every task body and continuation in this file calls App.InitThread() before
                // doing anything else.
                App.InitThread();

                errorMsg = null;
                // Collects the entries taken out of _StoreData so they can also be taken out of
                // the session's selection after the loop, rather than while iterating.
                List<NotebookListData> deleteDataList = new List<NotebookListData>();
                foreach (NotebookListData selectData in selectListData)
                {
                    // Per-entry state. If the call throws, retResult stays Normal, but errorMsg is
                    // then set, so the result switch is skipped; deleteFlg decides whether the
                    // entry leaves the list.
                    DataControlResultType retResult = DataControlResultType.Normal;
                    bool deleteFlg = false;

                    try
                    {
                        // A synchronous call whose DataControlResultType drives the switch below.
                        // The handlers differ: DDCServerException and DDCControlException still
                        // mark the entry as deleted, so it leaves the list along with the error.
                        // Any other exception only records the error and keeps the entry.
                        retResult = NotebookControl.DeleteNoteBookAsync(selectData.DDC_nlist_notebookId, true);
                    }
                    catch (DDCServerException ex)
                    {
                        //エラーニング情報の取得に成功した時は続行してエラーを表示
                        errorMsg = ResourceManager.GetMessage("WDVE0051", ex.ReturnMessage, ex.ErrorDetailCode);
                        deleteFlg = true;
                    }
                    catch (DDCControlException ex)
                    {
                        //エラーニング情報の取得に失敗時は終了
                        errorMsg = ResourceManager.GetMessage("WDVE0140", ex.Message);
                        deleteFlg = true;
                    }
                    catch (Exception ex)
                    {
                        //エラーログ情報の取得に失敗時
                        errorMsg = ResourceManager.GetMessage("WDVE0050", ex.Message);
                    }

                    // Entered only when no exception was caught. errorMsg cannot carry over from
                    // an earlier entry, because the loop breaks as soon as it is set.
                    if (errorMsg == null)
                    {
                        // Normal and NoneTemporaryIdNote count as deleted, and AuthError deletes
                        // and also reports. NoneNotebookCache and UnknownUserId report without
                        // removing, and UpdateThreadConflict keeps the entry and only counts it
                        // for the later warning. Anything else reports WDVE0052.
                        switch (retResult)
                        {
                            case DataControlResultType.Normal:
                                //正常
                                deleteFlg = true;
                                break;
                            case DataControlResultType.NoneTemporaryIdNote:
                                //正常（ノート削除成功かつ一時ID付きノートに変更したノート） ※登録キャンセル
                                deleteFlg = true;
                                break;
                            case DataControlResultType.AuthError:
                                //認証エラー(認証エラー) ※登録キャンセル
                                errorMsg = ResourceManager.GetMessage("WDVE0053");
                                deleteFlg = true;
                                break;
                            case DataControlResultType.NoneNotebookCache:
                                //通知エラー(更新前のノートを削除要求)
                                errorMsg = ResourceManager.GetMessage("WDVE0054");
                                break;
                            // No message is set here, so the loop goes on with the next entry and
                            // this one stays in _StoreData.
                            case DataControlResultType.UpdateThreadConflict:
                                //スキップ(Stateを記録)※同期対象
                                syncNoteNum++;
                                break;
                            case DataControlResultType.UnknownUserId:
                                //通知エラー(セクション情報、ユーザー情報以外の情報が更新されていない、認証キー情報を更新されていない)
                                errorMsg = ResourceManager.GetMessage("WDVE0054");
                                break;
                            default:
                                //変更エラー(その他)
                                errorMsg = ResourceManager.GetMessage("WDVE0052");
                                break;
                        }
                    }
                    // Example: three entries returning Normal, UpdateThreadConflict and
                    // NoneNotebookCache give deleteNum 1, syncNoteNum 1 and errorMsg WDVE0054.
                    // Only the first entry is removed, and afterwards the error dialog is shown,
                    // not the conflict warning.
                    if (deleteFlg)
                    {
                        deleteDataList.Add(selectData);
                        // Removed on the pool thread, before the continuation re-sorts the list on
                        // the UI thread.
                        _StoreData.Remove(selectData);
                        deleteNum++;
                    }
                    // Stops at the first error, so entries after it are neither attempted nor
                    // removed.
                    if (errorMsg != null)
                    {
                        break;
                    }
                }
                // Runs after the loop, including after an early break, so the selection only loses
                // entries that were taken out of _StoreData.
                foreach (NotebookListData deleteData in deleteDataList)
                {
                    SessionEntity.RemoveSelectedNotebookListData(deleteData);
                }
            }).ContinueWith(tt =>
            {
                App.InitThread();

                // Started before the list is re-sorted; whether it is stopped in this method
                // depends on the SortList result checked in the finally block.
                StartProgress(ResourceManager.GetMessage("WDVI0009"), true);
                bool isSorted = false;
                try
                {
                    // BeginInvoke followed by Wait blocks this pool thread until the UI thread has
                    // run the action. That way isSorted is set before the finally block reads it,
                    // and the counters change on the UI thread.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                        // With nothing deleted, the list, counters and tag button are left
                        // untouched and isSorted stays false.
                        if (0 < deleteNum)
                        {
                            isSorted = SortList(false);
                            // Counters drop by the number removed, and the current tag is skipped
                            // when its TagId is "-1". Example: 2 deleted with _AllBrowseTag at 10
                            // and a current tag at 4 gives 8 and 2.
                            _AllBrowseTag.NotebookNum -= deleteNum;
                            if ("-1" != _CurrentBrowseTag.TagId)
                            {
                                _CurrentBrowseTag.NotebookNum -= deleteNum;
                            }
                            // The tag button reads TagText and NumLabel from _CurrentBrowseTag
                            // only after the counts were lowered.
                            MainWindow.GetInstance().SelectTagCustomButton.Content = _CurrentBrowseTag.TagText;
                            MainWindow.GetInstance().SelectTagCustomButton.Tag = _CurrentBrowseTag.NumLabel;
                            MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new System.Windows.Controls.ToolTip { Content = _CurrentBrowseTag.TagText } ;
                        }
                    })).Wait();

                    // Only one dialog is shown, and an error takes precedence over the conflict
                    // warning.
                    if (errorMsg == null)
                    {
                        if (0 < syncNoteNum)
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                // WDVW0001 receives syncNoteNum as text, for example "2" when two
                                // entries hit UpdateThreadConflict.
                                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW0001", syncNoteNum.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            })).Wait();
                        }
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        })).Wait();
                    }
                }
                finally
                {
                    // Runs even if a dispatcher call throws. Progress is stopped here only when
                    // SortList did not return true; when it did, this method leaves the progress
                    // indicator as it is.
                    _IsProcessing = false;
                    if (!isSorted)
                    {
                        StopProgress(false);
                    }
                }

                // Skipped when the mode worked out at the start was offline. Otherwise a save sync
                // starts after the UI update, whether or not an error was reported.
                if (!isOfflineMode)
                {
                    //削除同期開始
                    SynchronizationControl.StartSaveSyncAsync();
                }
            });
        }

        /// <summary>
        /// ホームページコピー処理後、更新処理
        /// </summary>
        /// <param name="selectNoteList">選択データ</param>
        void CopyNoteApplicationAsync(List<NotebookListData> selectNoteList)
        {
            // Shared between the task body and the dispatcher actions that show it. It is reset
            // before the login check and again before the copy loop.
            string errorMsg = null;

            System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                App.InitThread();

                // This first progress step covers the login check; a second StartProgress replaces
                // it once the mode is known.
                StartProgress(ResourceManager.GetMessage("WDVI0013"), false);
                DataControlResultType resultType = DataControlResultType.Normal;
                errorMsg = null;
                try
                {
                    // The login check decides whether copies are made online or offline. An
                    // exception here shows its message, stops the progress and ends the operation
                    // without copying anything.
                    resultType = CertificationControl.LoginCheckAsync();
                }
                catch(DDCServerException ex)
                {
                    //状態の確認に成功した時は続行してエラーを表示
                    errorMsg = ResourceManager.GetMessage("WDVE0056", ex.ReturnMessage, ex.ErrorDetailCode);
                }
                catch (DDCControlException ex)
                {
                    //状態の確認に失敗時は終了
                    errorMsg = ResourceManager.GetMessage("WDVE0141", ex.Message);
                }
                catch (Exception ex)
                {
                    //エラーログ情報の取得に失敗時
                    errorMsg = ResourceManager.GetMessage("WDVE0055", ex.Message);
                }
                if (errorMsg != null)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    })).Wait();
                    StopProgress(false);
                    _IsProcessing = false;
                    return;
                }
                // Normal and a successful re-login keep online mode. An AuthError with no session
                // AuthKey, a login that returns None, or an Offline result switch to offline
                // copying. Any other result shows WDVE0057 and ends.
                bool offlineModeFlg = false;
                switch (resultType)
                {
                    case DataControlResultType.Normal:
                        ////ログチェックに成功した時は以降続行
                        offlineModeFlg = false;
                        break;
                    case DataControlResultType.AuthError:
                        ////ログチェックに失敗した時は、ログイン失敗なのにセッションの認証キーがあるとき再度ログイン
                        if (SessionEntity.AuthKey == null || SessionEntity.AuthKey.Length == 0)
                        {
                            ////セッションの認証キーがないとき、ログアウト
                            offlineModeFlg = true;
                        }
                        else
                        {
                            ////セッションの認証キーがあるとき、再度ログイン
                            LoginControl.LoginResultType loginResult = LoginControl.LoginResultType.None;
                            // The login dialog is created and shown modally on the UI thread while
                            // this pool thread waits, so loginResult is set before the switch
                            // below reads it.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                LoginDialog loginDialog = new LoginDialog(false);
                                loginDialog.ShowDialog();
                                loginResult = loginDialog.LoginResult;
                            })).Wait();
                            switch (loginResult)
                            {
                                case LoginControl.LoginResultType.None:
                                    ////ログアウト
                                    offlineModeFlg = true;
                                    break;
                                default:
                                    ////オンラインモード
                                    offlineModeFlg = false;
                                    break;
                            }
                        }
                        break;
                    case DataControlResultType.Offline:
                        ////通信エラー発生時はオフラインモード
                        offlineModeFlg = true;
                        break;
                    default:
                        ////その他はエラーメッセージ
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0057"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        })).Wait();
                        StopProgress(false);
                        _IsProcessing = false;
                        return;
                }

                // The second progress step covers the copy loop. copyNum counts the entries that
                // came back with copied note data.
                StartProgress(ResourceManager.GetMessage("WDVI0026"), true);
                int copyNum = 0;
                errorMsg = null;
                bool isSorted = false;
                foreach (NotebookListData selectNoteData in selectNoteList)
                {
                    // A null entry ends the whole operation at once. It is removed from _StoreData
                    // and the selection, the list is re-sorted and WDVE0062 is shown, and progress
                    // is stopped only if SortList did not return true. This return skips the
                    // counter update and sync further down.
                    if (selectNoteData == null)
                    {
                        _StoreData.Remove(selectNoteData);
                        SessionEntity.RemoveSelectedNotebookListData(selectNoteData);
                        StartProgress(ResourceManager.GetMessage("WDVI0009"), true);
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            isSorted = SortList(false);
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0062"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            _IsProcessing = false;
                        })).Wait();

                        if (!isSorted)
                        {
                            StopProgress(false);
                        }
                        return;
                    }

                    NotebookResultEntity retResult = null;
                    errorMsg = null;
                    try
                    {
                        // Called with the mode chosen above. Any exception shows its message,
                        // clears _IsProcessing on the UI thread, stops the progress and returns,
                        // so later entries are not copied.
                        retResult = NotebookControl.CopyNoteBookAsync(selectNoteData, offlineModeFlg);
                    }
                    catch (DDCServerException ex)
                    {
                        //エラーニング情報の取得に成功した時は続行してエラーを表示
                        errorMsg = ResourceManager.GetMessage("WDVE0056", ex.ReturnMessage, ex.ErrorDetailCode);
                    }
                    catch (DDCControlException ex)
                    {
                        //エラーニング情報の取得に失敗時は終了
                        errorMsg = ResourceManager.GetMessage("WDVE0141", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        //エラーログ情報の取得に失敗時
                        errorMsg = ResourceManager.GetMessage("WDVE0055", ex.Message);
                    }
                    if (errorMsg != null)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            _IsProcessing = false;
                        })).Wait();
                        StopProgress(false);
                        return;
                    }

                    errorMsg = null;
                    // Most cases only set a message and end the loop through the break below.
                    // NoneTarget is handled in place and returns, and Normal leaves errorMsg null
                    // so the loop continues. Several different results share WDVE0059 and
                    // WDVE0057.
                    switch (retResult.Result)
                    {
                        case DataControlResultType.AuthError:
                            //認証エラー(認証エラー)
                            errorMsg = ResourceManager.GetMessage("WDVE0058");
                            break;
                        case DataControlResultType.CreateNumLimitError:

                            // The message depends on whether resultNoteData came back: null gives
                            // WDVE0060 and non-null gives WDVE0182. Either way the loop breaks
                            // before that note data is added to _StoreData.
                            if (retResult.resultNoteData == null)
                            {
                                //通知エラー(保持できるノート数オーバー)
                                errorMsg = ResourceManager.GetMessage("WDVE0060");
                            }
                            else
                            {
                                //コピー時は表示しないはずだが、もしも続行の場合は処理続行
                                ////通知エラー(保持できるノート数オーバー) ※登録キャンセル
                                errorMsg = ResourceManager.GetMessage("WDVE0182");
                            }
                            break;
                        case DataControlResultType.StorageAmountUsedError:
                            //通知エラー（ストレージ利用可能容量をオーバーしたエラー）
                            errorMsg = ResourceManager.GetMessage("WDVE0061");
                            break;
                        case DataControlResultType.NoneNotebookCache:
                            //通知エラー(更新前のノートに登録要求)
                            errorMsg = ResourceManager.GetMessage("WDVE0059");
                            break;
                        case DataControlResultType.NoneTagCache:
                            //通知エラー(使用タグがオーバー)
                            errorMsg = ResourceManager.GetMessage("WDVE0059");
                            break;
                        // Unlike in the delete path, a conflict here is reported with WDVW0002 and
                        // stops the loop.
                        case DataControlResultType.UpdateThreadConflict:
                            //スキップ　コンフリクト
                            errorMsg = ResourceManager.GetMessage("WDVW0002");
                            break;
                        case DataControlResultType.UnknownUserId:
                            //通知エラー(セクション情報、ユーザー情報ノート以外の情報が更新されている、ユーザー、セクション以外の認証認可情報が更新している)
                            errorMsg = ResourceManager.GetMessage("WDVE0059");
                            break;
                        case DataControlResultType.NoneAttachmentFile:
                        case DataControlResultType.NoneWritingFile:
                            //通知エラー(ファイルなし)
                            errorMsg = ResourceManager.GetMessage("WDVE0130");
                            break;
                        case DataControlResultType.NowEdit:
                            //通知エラー(編集中)
                            errorMsg = ResourceManager.GetMessage("WDVE0131");
                            break;
                        case DataControlResultType.NoneTarget:
                            //リロード
                            StartProgress(ResourceManager.GetMessage("WDVI0009"), true);
                            _StoreData.Remove(selectNoteData);
                            SessionEntity.RemoveSelectedNotebookListData(selectNoteData);
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                isSorted = SortList(false);
                            })).Wait();

                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0132"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            })).Wait();
                            _IsProcessing = false;

                            if (!isSorted)
                            {
                                StopProgress(false);
                            }
                            return;
                        case DataControlResultType.Offline:
                            errorMsg = ResourceManager.GetMessage("WDVE0133");
                            break;
                        case DataControlResultType.Normal:
                            break;
                        case DataControlResultType.NoneDrawerCache:
                        case DataControlResultType.NoneBinderCache:
                        case DataControlResultType.NoneNoteDataCache:
                        case DataControlResultType.NoneUseTag:
                        case DataControlResultType.NoneRegistServiceError:
                        case DataControlResultType.AnotherUserLoginError:
                        case DataControlResultType.SearchResultNumLimitError:
                        case DataControlResultType.OfflineAndUnknownUserId:
                        case DataControlResultType.NonePrerequisite:
                        case DataControlResultType.SystemError:
                        case DataControlResultType.SystemTagCanNotDeleted:
                        default:
                            //変更エラー(その他)
                            errorMsg = ResourceManager.GetMessage("WDVE0057");
                            break;
                    }
                    // Any message ends the loop; the message is shown only after the counters for
                    // the successful copies have been updated.
                    if (errorMsg != null)
                    {
                        break;
                    }
                    if (retResult.resultNoteData != null)
                    {
                        // The copy's list entry is read back from the local cache by its notebook
                        // id. copyNum still goes up when the cache has no entry, so the counters
                        // can include copies that were not added to _StoreData.
                        NotebookListData data = LocalCacheManager.GetNoteListData(retResult.resultNoteData.DDC_note_notebookId);
                        if (data != null)
                        {
                            _StoreData.Add(data);
                        }
                        copyNum++;
                    }
                }
                // Example: three entries where the first two return Normal with note data and the
                // third returns StorageAmountUsedError give copyNum 2. The counts go up by 2, a
                // sync starts when online, and then WDVE0061 is shown.
                if (0 < copyNum)
                {
                    StartProgress(ResourceManager.GetMessage("WDVI0009"), true);
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        isSorted = SortList(false);
                    })).Wait();
                    _AllBrowseTag.NotebookNum += copyNum;
                    // Unlike the delete path, the current-tag check reads
                    // SessionEntity.HomePageBrowseTagId rather than _CurrentBrowseTag.TagId.
                    if ("-1" != SessionEntity.HomePageBrowseTagId)
                    {
                        _CurrentBrowseTag.NotebookNum += copyNum;
                    }
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MainWindow.GetInstance().SelectTagCustomButton.Content = _CurrentBrowseTag.TagText;
                        MainWindow.GetInstance().SelectTagCustomButton.Tag = _CurrentBrowseTag.NumLabel;
                        MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new System.Windows.Controls.ToolTip { Content = _CurrentBrowseTag.TagText };

                    })).Wait();

                    // offlineModeFlg comes from the login check, not from the session state that
                    // the delete path uses.
                    if (!offlineModeFlg)
                    {
                    //コピー後にコピー同期開始
                    SynchronizationControl.StartSaveSyncAsync();
                    }
                }

                if (errorMsg != null)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    })).Wait();
                }
                // isSorted is only set when something was copied, so with copyNum 0 the progress
                // is stopped here.
                if (!isSorted)
                {
                    StopProgress(false);
                }
                _IsProcessing = false;
            });
        }

        /// <summary>
        /// ノートダイレクト操作用
        /// </summary>
        /// <param name="downloadPath">ダウンロード先（ディレクトリ名）</param>
        /// <param name="selectDataList">コピーデータ</param>
        /// <param name="downloadFileToOpenFlag">ファイルダウンロード時にファイルを開くかどうか</param>
        public void DownLoadNotebookListDataApplicationAsync(List<NotebookListData> selectDataList, string downloadPath, string downloadFileToOpenFlag = "0")
        {
            // A null or empty selection does nothing, not even a folder prompt.
            if (selectDataList == null || selectDataList.Count == 0)
            {
                return;
            }

            //ディレクトリ選択
            StorageFolder cacheFolder = NotebookControl.GetFolderSelectAsync();
            // A null folder means the selection was cancelled; the method returns before any
            // progress is started.
            if (cacheFolder == null)
            {
                ////ディレクトリ選択をキャンセル
                return;
            }

            //ダウンロード時のユーザー管理配下対応
            StorageFolder outFolder = NotebookControl.GetFullPathFolderLocalAsync(downloadPath, cacheFolder);

            // The sort key and direction are read here, before the task starts, because WPF
            // controls may only be accessed from their own thread. They pick which sorted list
            // sets the export order.
            OrderByKeyType orderByKeyType = ((SortDefinition)(SortKeyComboBox.Items.GetItemAt(SortKeyComboBox.SelectedIndex))).SortType;
            bool orderByType = ((SortDefinition)(SortOrderComboBox.Items.GetItemAt(SortOrderComboBox.SelectedIndex))).OrderByType;
            List<string> selectNotebookIdList = new List<string>();
            // Duplicate notebook ids in the selection are collapsed, so each notebook is exported
            // at most once.
            foreach (NotebookListData selectData in selectDataList)
            {
                if (selectNotebookIdList.Contains(selectData.DDC_nlist_notebookId))
                {
                    continue;
                }
                selectNotebookIdList.Add(selectData.DDC_nlist_notebookId);
            }

            // The export order comes from the list iterated in the task, not from this sort; this
            // list only serves as the set of ids still waiting to be exported.
            selectNotebookIdList.Sort();

            int maxCount = 0;
            int current = 0;
            int writeSeq = 0;
            StartProgress(ResourceManager.GetMessage("WDVI0004"), true);
            // Any failed export clears this flag, and it decides between the success and warning
            // messages at the end.
            bool isDownloaded = true;
            // Created here and shown modally at the end of the method; the continuation closes it
            // and reads IsCancel.
            ProgressDialog progress = new ProgressDialog();

            System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                App.InitThread();

                // Title and Created rebuild the matching session list from all of _StoreData and
                // sort it with G() when orderByType is true, or L() otherwise. Other keys export
                // in the order of selectDataList. Ids whose entries are not in _StoreData are
                // never reached in the sorted branches and do not change isDownloaded.
                switch (orderByKeyType)
                {
                    case OrderByKeyType.Title:
                        if (orderByType)
                        {
                            SessionEntity.FormalSelectedNotebookListDataTitleList.Clear();
                            SessionEntity.FormalSelectedNotebookListDataTitleList.AddRange(_StoreData);
                            SessionEntity.FormalSelectedNotebookListDataTitleList.Sort(NotebookListDataTitleComparer.G());
                            maxCount = selectNotebookIdList.Count;
                            // Each matching id is exported once and removed from the pending list,
                            // and the loop stops as soon as that list is empty. Example: a
                            // selection [A, B, A] gives pending ids [A, B]; with a sorted list [B,
                            // C, A], B is exported, C is skipped, then A, and the loop ends.
                            foreach (NotebookListData tmp in SessionEntity.FormalSelectedNotebookListDataTitleList)
                            {
                                if (selectNotebookIdList.Contains(tmp.DDC_nlist_notebookId))
                                {
                                    current++;
                                    // A false return only marks the run as partly failed; the loop
                                    // carries on with the next notebook.
                                    bool ret = FileExportWork(outFolder, tmp.DDC_nlist_notebookId, downloadFileToOpenFlag);
                                    if (ret)
                                    {
                                        writeSeq++;
                                    }
                                    else
                                    {
                                        isDownloaded = false;
                                    }
                                    selectNotebookIdList.Remove(tmp.DDC_nlist_notebookId);
                                    if (selectNotebookIdList.Count == 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Same loop as the ascending title branch, over the list sorted with
                            // L().
                            SessionEntity.RevercedSelectedNotebookListDataTitleList.Clear();
                            SessionEntity.RevercedSelectedNotebookListDataTitleList.AddRange(_StoreData);
                            SessionEntity.RevercedSelectedNotebookListDataTitleList.Sort(NotebookListDataTitleComparer.L());
                            maxCount = selectNotebookIdList.Count;
                            foreach (NotebookListData tmp in SessionEntity.RevercedSelectedNotebookListDataTitleList)
                            {
                                if (selectNotebookIdList.Contains(tmp.DDC_nlist_notebookId))
                                {
                                    current++;
                                    bool ret = FileExportWork(outFolder, tmp.DDC_nlist_notebookId, downloadFileToOpenFlag);
                                    if (ret)
                                    {
                                        writeSeq++;
                                    }
                                    else
                                    {
                                        isDownloaded = false;
                                    }
                                    selectNotebookIdList.Remove(tmp.DDC_nlist_notebookId);
                                    if (selectNotebookIdList.Count == 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    case OrderByKeyType.Created:
                        if (orderByType)
                        {
                            // Same loop as the title branches, with the list ordered by the
                            // created-at comparer's G().
                            SessionEntity.FormalSelectedNotebookListDataCreatedAtList.Clear();
                            SessionEntity.FormalSelectedNotebookListDataCreatedAtList.AddRange(_StoreData);
                            SessionEntity.FormalSelectedNotebookListDataCreatedAtList.Sort(NotebookListDataCreatedAtComparer.G());
                            maxCount = selectNotebookIdList.Count;
                            foreach (NotebookListData tmp in SessionEntity.FormalSelectedNotebookListDataCreatedAtList)
                            {
                                if (selectNotebookIdList.Contains(tmp.DDC_nlist_notebookId))
                                {
                                    current++;
                                    bool ret = FileExportWork(outFolder, tmp.DDC_nlist_notebookId, downloadFileToOpenFlag);
                                    if (ret)
                                    {
                                        writeSeq++;
                                    }
                                    else
                                    {
                                        isDownloaded = false;
                                    }
                                    selectNotebookIdList.Remove(tmp.DDC_nlist_notebookId);
                                    if (selectNotebookIdList.Count == 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Same loop again, over the list ordered by the created-at comparer's
                            // L().
                            SessionEntity.RevercedSelectedNotebookListDataCreatedAtList.Clear();
                            SessionEntity.RevercedSelectedNotebookListDataCreatedAtList.AddRange(_StoreData);
                            SessionEntity.RevercedSelectedNotebookListDataCreatedAtList.Sort(NotebookListDataCreatedAtComparer.L());
                            maxCount = selectNotebookIdList.Count;
                            foreach (NotebookListData tmp in SessionEntity.RevercedSelectedNotebookListDataCreatedAtList)
                            {
                                if (selectNotebookIdList.Contains(tmp.DDC_nlist_notebookId))
                                {
                                    current++;
                                    bool ret = FileExportWork(outFolder, tmp.DDC_nlist_notebookId, downloadFileToOpenFlag);
                                    if (ret)
                                    {
                                        writeSeq++;
                                    }
                                    else
                                    {
                                        isDownloaded = false;
                                    }
                                    selectNotebookIdList.Remove(tmp.DDC_nlist_notebookId);
                                    if (selectNotebookIdList.Count == 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        // Walks the selection in the order given; the pending-id check skips
                        // repeated entries.
                        foreach (NotebookListData tmp in selectDataList)
                        {
                            if (selectNotebookIdList.Contains(tmp.DDC_nlist_notebookId))
                            {
                                current++;
                                bool ret = FileExportWork(outFolder, tmp.DDC_nlist_notebookId, downloadFileToOpenFlag);
                                if (ret)
                                {
                                    writeSeq++;
                                }
                                else
                                {
                                    isDownloaded = false;
                                }
                                selectNotebookIdList.Remove(tmp.DDC_nlist_notebookId);
                                if (selectNotebookIdList.Count == 0)
                                {
                                    break;
                                }
                            }
                        }
                        break;
                }
            }).ContinueWith(tt =>
            {
                App.InitThread();

                // Runs after the export task whatever its outcome. The UI thread pauses 300 ms
                // before closing the progress dialog, then shows one message: cancelled
                // (WDVI5005), no failed export (WDVI0018) or a partial failure (WDVW0022). The
                // export loops do not read IsCancel; it only picks the message here.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(300));
                    progress.Close();
                    if (progress.IsCancel)
                    {
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI5005"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    if (isDownloaded)
                    {
                        MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI0018"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW0022"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
                })).Wait();

                try
                {
                    // The notebook list save is attempted after the dialog has been dismissed, and
                    // any exception from it is ignored, so it cannot change the message already
                    // shown.
                    LocalCacheManager.SaveNotebookListAsync();
                }
                catch
                {
                }
                // After stopping the progress, the pool thread waits one more second before
                // clearing _IsProcessing.
                StopProgress(false);
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
                _IsProcessing = false;
            });

            // Queued rather than awaited, so the method returns to its caller while the modal
            // dialog runs its own message loop on the UI thread. The Close queued by the
            // continuation ends it.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                progress.ShowDialog();
            }));
        }
    }
}
