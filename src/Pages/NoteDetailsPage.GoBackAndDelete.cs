/*
 * Handles leaving the note details page and a few attachment helpers. GoBackAsync checks the
 * edited title first. For a newly created notebook it then chooses between saving and deleting it
 * through DeleteNotebookAsync; for an existing notebook it decides whether its changes need
 * saving. Every UI read and dialog goes through gridDetailText's Dispatcher.Invoke, so these
 * methods can run from any thread. Most early exits clear the shared _IsProcessing flag, and
 * DeleteNotebookAsync and Tick_AutoSave clear it in their UI-thread cleanup. RotationImage rotates
 * the attached image, AdjustAngle normalises an angle, and Tick_AutoSave saves on a background
 * task and then stops the progress display.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;
using System.IO;
using DataControlResultType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.DataControlResultType;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// NoteDetailPage.xaml の相互作用ロジック
    /// </summary>
    public partial class NoteDetailsPage : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>   
        /// 戻るボタン押下時の処理
        /// </summary>   
        /// <param name="sender"></param>   
        /// <param name="e"></param>
        private InternalResultCode GoBackAsync(System.Object sender, RoutedEventArgs e)
        {
            // titleText starts empty and is filled inside Dispatcher.Invoke, which runs the lambda
            // synchronously on the grid's dispatcher thread, so the value is ready by the
            // comparison below.
            string titleText = "";
            gridDetailText.Dispatcher.Invoke(
                new Action(() =>
                {
                    titleText = GetTitleText();
                })
                );
            // The illegal-character check runs only when the title differs from
            // _initWritingPageTitle, so an unchanged title is never rejected here even if it would
            // fail the check.
            if (_initWritingPageTitle != titleText)
            {
                if (!DDCCode.CheckIllegalChar(titleText))
                {
                    gridDetailText.Dispatcher.Invoke(new Action(() =>
                    {
                        // Shows the warning with the list of illegal characters, then focuses the
                        // title editor of the DetailEdit that is the grid's first child so the
                        // user can correct it; returning Error keeps the page open.
                        System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW0007",DDCCode.GetIllegarCharStr()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
                        ((DetailEdit)gridDetailText.Children[0]).TitleEditor.Focus();
                    }
                        ));
                    _IsProcessing = false;
                    return InternalResultCode.Error;
                }
            }

            // A newly created notebook decides between saving and deleting it; an existing one
            // decides whether its modifications need saving.
            if (IsCreateNewNotebook(_notebookId) == true)
            {
                Boolean isDeleteNote = false;
                // messageContent selects the prompt. It stays WDVI0005 by default. It becomes
                // empty when title, body and attachment are all empty. It becomes WDVI0029 when a
                // title exists but body and attachment are empty.
                String messageContent = ResourceManager.GetMessage("WDVI0005");
                if (string.Empty == titleText)
                {
                    gridDetailText.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            // GetBodyText is read on the dispatcher thread, like the title; a null
                            // _attachStorageFile counts as no attachment.
                            if (string.Empty == GetBodyText(false) && _attachStorageFile == null)
                            {
                                messageContent = string.Empty;
                            }
                        })
                     );
                }
                else
                {
                    gridDetailText.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            if (string.Empty == GetBodyText(false) && _attachStorageFile == null)
                            {
                                messageContent = ResourceManager.GetMessage("WDVI0029");
                            }
                        })
                     );
                }

                // An empty message means there is nothing worth keeping, so no prompt is shown and
                // the else branch marks the new notebook for deletion.
                if (string.Empty != messageContent)
                {
                    // result starts as Cancel, and Cancel is also the dialog's default button, so
                    // a dismissed dialog keeps the user on the page.
                    MessageBoxResult result = MessageBoxResult.Cancel;
                    gridDetailText.Dispatcher.Invoke(new Action(() =>
                    {
                        result = System.Windows.MessageBox.Show(MainWindow.GetInstance(),
                            messageContent,
                            ResourceManager.GetMessage("APP_NAME"),
                            MessageBoxButton.YesNoCancel,
                            MessageBoxImage.Question,
                            MessageBoxResult.Cancel);
                    }));
                    // Cancel returns without changes, Yes continues to the login check and save,
                    // and No falls to the delete branch.
                    if (result == MessageBoxResult.Cancel)
                    {
                        _IsProcessing = false;
                        return InternalResultCode.Cancel;
                    }
                    else if (result == MessageBoxResult.Yes)
                    {
                        // These two flags are set before each StartProgress call in the save and
                        // delete paths of this file.
                        _showProgress = true;
                        _showAttach = true;
                        StartProgress(ResourceManager.GetMessage("WDVI0013"), false);

                        DataControlResultType ret = DataControlResultType.Normal;

                        string errorMsg = null;
                        try
                        {
                            // The login check's result drives the switch below; any exception
                            // becomes an error message instead. Server exceptions include the
                            // server's return message and detail code, while all others use the
                            // generic WDVE0068.
                            ret = Pelvitia.MyCloudBoard.Device.Desktop.Control.CertificationControl.LoginCheckAsync();
                        }
                        catch (DDCServerException ex)
                        {
                            errorMsg = ResourceManager.GetMessage("WDVE0067",
                                ex.ReturnMessage, ex.ErrorDetailCode);
                        }
                        catch (DDCControlException)
                        {
                            errorMsg = ResourceManager.GetMessage("WDVE0068");
                        }
                        catch (Exception)
                        {
                            errorMsg = ResourceManager.GetMessage("WDVE0068");
                        }
                        // On a login-check error the page stays open with Error, and the new
                        // notebook is neither saved nor deleted.
                        if (errorMsg != null)
                        {
                            gridDetailText.Dispatcher.Invoke(new Action(() =>
                            {
                                System.Windows.MessageBox.Show(MainWindow.GetInstance(),
                                   errorMsg,
                                   ResourceManager.GetMessage("APP_NAME"),
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Error);
                            }));
                            _IsProcessing = false;
                            return InternalResultCode.Error;
                        }
                        // AuthError with no stored AuthKey is treated like Normal and saves
                        // directly. Otherwise a login dialog opens, and any result other than None
                        // continues to the save. The default case placed before Normal is legal
                        // C#, and goto case jumps to its label wherever it appears.
                        switch (ret)
                        {
                            case DataControlResultType.AuthError:
                                if (SessionEntity.AuthKey == null || SessionEntity.AuthKey.Length == 0)
                                {
                                    goto case DataControlResultType.Normal;
                                }

                                LoginControl.LoginResultType loginResult = LoginControl.LoginResultType.None;
                                gridDetailText.Dispatcher.Invoke(new Action(() =>
                                {
                                    var wnd = new Dialogs.LoginDialog(false);
                                    wnd.ShowDialog();
                                    loginResult = wnd.LoginResult;
                                }
                                    ));
                                if (loginResult != LoginControl.LoginResultType.None)
                                {
                                    goto case DataControlResultType.Normal;
                                }
                                // Closing the login dialog with no result returns Normal without
                                // saving or deleting the new notebook.
                                _IsProcessing = false;
                                return InternalResultCode.Normal;
                            default:
                                gridDetailText.Dispatcher.Invoke(new Action(() =>
                                {
                                    System.Windows.MessageBox.Show(MainWindow.GetInstance(),
                                       ResourceManager.GetMessage("WDVE0049"),
                                       ResourceManager.GetMessage("APP_NAME"),
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Error);
                                }));
                                _IsProcessing = false;
                                return InternalResultCode.Error;
                            case DataControlResultType.Normal:
                            case DataControlResultType.Offline:
                                // After this save isDeleteNote is still false, so control reaches
                                // the end of the method and returns Normal.
                                SaveNotebook(false, true, false);
                                break;
                        }
                    }
                    else
                    {
                        // Answering No discards the new notebook.
                        isDeleteNote = true;
                    }
                }
                else
                {
                    isDeleteNote = true;
                }

                if (isDeleteNote == true)
                {
                    // The first argument selects offline mode, so no save sync is started; the
                    // second prevents navigating back, and the third leaves the progress text
                    // empty.
                    DeleteNotebookAsync(true, false, false);
                }
            }
            else
            {
                // CheckModifiedNotebook runs on the dispatcher thread; None means nothing changed,
                // so no saving is considered.
                CheckModifiedNotebookResultCode checkResult = CheckModifiedNotebookResultCode.None;
                gridDetailText.Dispatcher.Invoke(new Action(() =>
                {
                    checkResult = CheckModifiedNotebook();
                })
                    );
                if (checkResult != CheckModifiedNotebookResultCode.None)
                {
                    Boolean doSave = true;

                    // Save asks WDVI0005, where No skips the save and Yes keeps doSave true. Any
                    // other non-None code takes the update branch below.
                    if (CheckModifiedNotebookResultCode.Save == checkResult)
                    {
                        MessageBoxResult result = MessageBoxResult.Cancel;
                        gridDetailText.Dispatcher.Invoke(new Action(() =>
                        {
                            result = System.Windows.MessageBox.Show(MainWindow.GetInstance(),
                                 ResourceManager.GetMessage("WDVI0005"),
                                ResourceManager.GetMessage("APP_NAME"),
                                MessageBoxButton.YesNoCancel,
                                MessageBoxImage.Question,
                                MessageBoxResult.Cancel);
                        }));
                        if (result == MessageBoxResult.Cancel)
                        {
                            _IsProcessing = false;
                            return InternalResultCode.Cancel;
                        }
                        else if (result == MessageBoxResult.No)
                        {
                            doSave = false;
                        }
                    }
                    else //update
                    {
                        // In the update branch a Receive notebook is never saved. Otherwise a
                        // login check runs: errors and any result other than Normal silently skip
                        // the save, and Normal asks WDVI0022 before saving.
                        if (procClass == ProcClass.Receive) //更新がある共有ノートブックなら
                        {
                            doSave = false; // 保存しない
                        }
                        else
                        {
                            _showProgress = true;
                            _showAttach = true;
                            StartProgress(ResourceManager.GetMessage("WDVI0013"), false);

                            DataControlResultType ret = DataControlResultType.Normal;

                            string errorMsg = null;
                            try
                            {
                                ret = Pelvitia.MyCloudBoard.Device.Desktop.Control.CertificationControl.LoginCheckAsync();
                            }
                            catch (DDCServerException ex)
                            {
                                errorMsg = ResourceManager.GetMessage("WDVE0067",
                                    ex.ReturnMessage, ex.ErrorDetailCode);
                            }
                            catch (DDCControlException)
                            {
                                errorMsg = ResourceManager.GetMessage("WDVE0068");
                            }
                            catch (Exception)
                            {
                                errorMsg = ResourceManager.GetMessage("WDVE0068");
                            }
                            if (errorMsg != null)
                            {
                                doSave = false;
                            }
                            else if (ret == DataControlResultType.Normal)
                            {
                                MessageBoxResult result = MessageBoxResult.Cancel;
                                gridDetailText.Dispatcher.Invoke(new Action(() =>
                                {
                                    result = System.Windows.MessageBox.Show(MainWindow.GetInstance(),
                                        ResourceManager.GetMessage("WDVI0022"),
                                        ResourceManager.GetMessage("APP_NAME"),
                                        MessageBoxButton.YesNoCancel,
                                        MessageBoxImage.Question,
                                        MessageBoxResult.Cancel);
                                }));
                                if (result == MessageBoxResult.Cancel)
                                {
                                    _IsProcessing = false;
                                    return InternalResultCode.Cancel;
                                }
                                else if (result == MessageBoxResult.No)
                                {
                                    doSave = false;
                                }
                            }
                            else
                            {
                                doSave = false;
                            }
                        }
                    }
                    // Saving repeats the login check, even when the update branch has already done
                    // one, and reports errors to the user as in the new-notebook path.
                    if (doSave == true)
                    {
                        _showProgress = true;
                        _showAttach = true;
                        StartProgress(ResourceManager.GetMessage("WDVI0013"), false);

                        DataControlResultType ret = DataControlResultType.Normal;

                        string errorMsg = null;
                        try
                        {
                            ret = Pelvitia.MyCloudBoard.Device.Desktop.Control.CertificationControl.LoginCheckAsync();
                        }
                        catch (DDCServerException ex)
                        {
                            errorMsg = ResourceManager.GetMessage("WDVE0067",
                                ex.ReturnMessage, ex.ErrorDetailCode);
                        }
                        catch (DDCControlException)
                        {
                            errorMsg = ResourceManager.GetMessage("WDVE0068");
                        }
                        catch (Exception)
                        {
                            errorMsg = ResourceManager.GetMessage("WDVE0068");
                        }
                        if (errorMsg != null)
                        {
                            gridDetailText.Dispatcher.Invoke(new Action(() =>
                            {
                                System.Windows.MessageBox.Show(MainWindow.GetInstance(),
                                   errorMsg,
                                   ResourceManager.GetMessage("APP_NAME"),
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Error);
                            }));
                            _IsProcessing = false;
                            return InternalResultCode.Error;
                        }
                        switch (ret)
                        {
                            case DataControlResultType.AuthError:
                                // Same AuthError handling as the new-notebook path: with no
                                // AuthKey, or after a successful login dialog, control jumps to
                                // the save case.
                                if (SessionEntity.AuthKey == null || SessionEntity.AuthKey.Length == 0)
                                {
                                    goto case DataControlResultType.Normal;
                                }

                                LoginControl.LoginResultType result = LoginControl.LoginResultType.None;
                                gridDetailText.Dispatcher.Invoke(new Action(() =>
                                {
                                    var wnd = new Dialogs.LoginDialog(false);
                                    wnd.ShowDialog();
                                    result = wnd.LoginResult;
                                }
                                    ));
                                if (result != LoginControl.LoginResultType.None)
                                {
                                    goto case DataControlResultType.Normal;
                                }
                                _IsProcessing = false;
                                return InternalResultCode.Normal;
                            default:
                                gridDetailText.Dispatcher.Invoke(new Action(() =>
                                {
                                    System.Windows.MessageBox.Show(MainWindow.GetInstance(),
                                       ResourceManager.GetMessage("WDVE0049"),
                                       ResourceManager.GetMessage("APP_NAME"),
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Error);
                                }));
                                _IsProcessing = false;
                                return InternalResultCode.Error;
                            case DataControlResultType.Normal:
                            case DataControlResultType.Offline:
                                // After a successful save this returns at once, so the
                                // RestoreViewNotebookId assignment below is skipped on this path.
                                SaveNotebook(false, true, true);
                                _savedNotebook = false;
                                return InternalResultCode.Normal;
                        }
                    }

                    // Reached only when saving was skipped. Both branches together copy
                    // _BeforeViewNotebookId into RestoreViewNotebookId, null included.
                    if (_BeforeViewNotebookId == null)
                    {
                        SessionEntity.RestoreViewNotebookId = null;
                    }
                    else
                    {
                        SessionEntity.RestoreViewNotebookId = _BeforeViewNotebookId;
                    }
                }
                else if (_BeforeViewNotebookId == null)
                {
                    SessionEntity.RestoreViewNotebookId = null;
                }
            }
            // Every path that reaches this point resets _savedNotebook and reports Normal.
            _savedNotebook = false;
            return InternalResultCode.Normal;
        }

        /// <summary>
        /// ノートブック削除
        /// </summary>
        /// <param name="isOfflineMode">インターネット接続を行わない場合は true</param>   
        private void DeleteNotebookAsync(Boolean isOfflineMode, Boolean isGoback, Boolean isProgressMessage = true)
        {
            // errorMsg stays null on success; any non-null value is shown afterwards on the UI
            // thread.
            String errorMsg = null;
            String progressMsg;
            // With isProgressMessage false the progress display shows empty text, as it does when
            // called from GoBackAsync.
            if (isProgressMessage)
            {
                progressMsg = ResourceManager.GetMessage("WDVI0025");
            }
            else
            {
                progressMsg = string.Empty;
            }

            _showProgress = true;
            _showAttach = true;
            StartProgress(progressMsg, true);

            try
            {
                // NoneTemporaryIdNote counts as success together with Normal, so no error is shown
                // for it. Each other result code maps to its own message, and unlisted codes fall
                // back to WDVE0052.
                DataControlResultType ret = NotebookControl.DeleteNoteBookAsync(_notebookId, true);
                switch (ret)
                {
                    case DataControlResultType.AuthError:
                        errorMsg = ResourceManager.GetMessage("WDVE0053");
                        break;
                    case DataControlResultType.UpdateThreadConflict:
                        errorMsg = ResourceManager.GetMessage("WDVE0097");

                        break;
                    case DataControlResultType.UnknownUserId:
                    case DataControlResultType.NoneNotebookCache:
                        errorMsg = ResourceManager.GetMessage("WDVE0054");
                        break;
                    case DataControlResultType.Normal:
                    case DataControlResultType.NoneTemporaryIdNote:
                        break;
                    default:
                        errorMsg = ResourceManager.GetMessage("WDVE0052");
                        break;
                }
            }
            catch (DDCServerException serverex)
            {
                // Server failures include the server's return message and detail code; control and
                // other exceptions include the exception's own message.
                errorMsg = ResourceManager.GetMessage("WDVE0051",
                    serverex.ReturnMessage, serverex.ErrorDetailCode);
            }
            catch (DDCControlException cex)
            {
                errorMsg = ResourceManager.GetMessage("WDVE0140", cex.Message);
            }
            catch (Exception ex)
            {
                errorMsg = ResourceManager.GetMessage("WDVE0050", ex.Message);
            }

            // The cleanup below runs whether or not the delete succeeded, and it runs
            // synchronously on the grid's dispatcher thread.
            this.gridDetailText.Dispatcher.Invoke(
                new Action(() =>
                {

                    if (errorMsg != null)
                    {
                        System.Windows.MessageBox.Show(MainWindow.GetInstance(),
                           errorMsg,
                           ResourceManager.GetMessage("APP_NAME"),
                           MessageBoxButton.OK,
                           MessageBoxImage.Error);
                    }
                    // The attachment file is deleted only when it lives in the resize temp
                    // directory. Failures are ignored so the rest of the cleanup still runs, and
                    // the flag is reset either way.
                    if (_attachFileInResizeTempDir == true)
                    {
                        if (_attachStorageFile != null)
                        {
                            try
                            {
                                _attachStorageFile.DeleteAsync();
                            }
                            catch (Exception)
                            {
                                //ignore error
                            }
                        }
                        _attachFileInResizeTempDir = false;
                    }

                    // The id is captured here so the removal from _NotebookIdList below uses this
                    // value.
                    String noteBookId = _notebookId;

                    // The restore id is cleared on every call, so the deleted notebook is not
                    // restored later.
                    SessionEntity.RestoreViewNotebookId = null;

                    if (isGoback)
                    {
                        // When going back, the cached list entry is marked as no longer being
                        // edited, if one exists in the local cache.
                        NotebookListData itemData = LocalCacheManager.GetNoteListData(_notebookId);
                        if (itemData != null)
                        {
                            itemData.DDC_nlist_isEditing = false;
                        }
                        // A save sync starts only outside offline mode; GoBackAsync always passes
                        // offline mode, so its deletes never start one.
                        if (isOfflineMode == false)
                        {
                            Control.SynchronizationControl.StartSaveSyncAsync();
                        }

                        MainWindow.GetInstance().NavigatePreviousPage(null);
                    }

                    // The id is removed and the progress display stopped even when isGoback is
                    // false, which ends the processing state begun by the caller.
                    _NotebookIdList.Remove(noteBookId);
                    StopProgress(false);
                    _IsProcessing = false;
                }
            ));
        }

        /// <summary>
        /// 画像を回転させます。
        /// </summary>
        /// <returns>処理結果 true:成功 false：失敗</returns>
        public Boolean RotationImage()
        {
            // With no attachment, false is returned without any message.
            if (null == _attachStorageFile)
            {
                return false;
            }

            Boolean result = false;
            try
            {
                // Each call rotates the attached file by the Rotate90 step and returns whatever
                // ImageControl.Rotate reports.
                result = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ImageControl.Rotate(_attachStorageFile,
                    Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ImageControl.RotateAngle.Rotate90);
            }
            catch (System.IO.FileFormatException)
            {
                // FileFormatException gets the dedicated WDVE5010 message. Any other exception
                // shows its own message text, and in both cases result stays false.
                MessageBox.Show(MainWindow.GetInstance(),
                    ResourceManager.GetMessage("WDVE5010"),
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(MainWindow.GetInstance(),
                    ex.Message,
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            return result;
        }



        /// <summary>
        /// 指定した角度を 0 以上 360 未満の範囲に補正します。
        /// </summary>
        /// <param name="angle">角度</param>
        /// <returns>調整後の角度</returns>
        private double AdjustAngle(double angle)
        {
            // 角度を 0 以上の値に変換する
            if (0 > angle)
            {
                // 360 is added only once, so the result lands in 0 to under 360 only for inputs
                // from -360 up to under 360. For example, -90 becomes 270, and -360 becomes 0.
                angle += 360;
            }

            // 角度を 360 未満に変換する
            if (360 == angle)
            {
                // Only an exact 360 is wrapped to 0, for example 360 becomes 0; values above 360
                // are returned unchanged.
                angle = 0;
            }

            return angle;
        }
        
        private void Tick_AutoSave(System.Object sender, System.Object e)
        {
            // The auto-save message is shown on the calling thread before the background work
            // starts; the object-typed parameters fit a timer tick handler.
            StartProgress(ResourceManager.GetMessage("WDVI0023") , true);

            // The save runs on a thread-pool task after App.InitThread prepares that thread. The
            // task is not awaited, so this handler returns at once.
            Task authTask = Task.Factory.StartNew(() =>
           {
               App.InitThread();
               SaveNotebook(false,false,false);
           }
            ).ContinueWith((tt) =>
               {
                   App.InitThread();
                   gridDetailText.Dispatcher.Invoke(
                   new Action(() =>
                   {
                       StopProgress(false);
                       _IsProcessing = false;
                   })
                   );
               });
                   
        }
    }
}
