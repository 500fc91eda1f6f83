/*
 * Handles the toolbar and menu commands of the note details page: showing properties, downloading,
 * copying, editing tags, re-opening the page for editing and opening the advantage and attachment
 * menus. Handlers share the page flag _IsProcessing, and most of them return at once while it is
 * set. Long work runs on Task.Factory worker threads that call App.InitThread first. UI work is
 * marshalled back through Dispatcher.BeginInvoke(...).Wait(), so each worker blocks until its UI
 * step has finished. The advantage menu hands its choice to OnAdvantageSelectFinish, which calls
 * the download or copy handler directly with null sender and arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media;
using System.Threading.Tasks;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;
using System.Text;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    public partial class NoteDetailsPage : UserControl, IDisposable
    {
        /// <summary>プロパティボタン押下時処理</summary>
        /// <param name="sender">送信元</param>
        /// <param name="args">イベントデータ</param>
        private void Click_PropertyCommand(object sender, RoutedEventArgs args)
        {
            // Another command is running, so this click is ignored rather than queued.
            if (_IsProcessing)
            {
                return;
            }

            // Dates and size come from the cached notebook list entry; without one there is
            // nothing to show, so no dialog appears.
            NotebookListData notebookListData = LocalCacheManager.GetNoteListData(_notebookId);

            if (notebookListData == null)
            {
                return;
            }

            // The MIME type stays Unknown unless an attachment file with a non-empty name exists,
            // which also makes isImageShow false below.
            DDCCode.MimeType mimeType = DDCCode.MimeType.Unknown;
            if (_attachStorageFile != null && _attachStorageFile.Name.Length > 0)
            {
                mimeType = DDCCode.FileName2MimeType(_attachStorageFile.Name);
            }

            // A shot-date line is shown only for a Photo notebook whose attachment is JPEG; a PNG
            // in a Photo notebook, or a JPEG in any other kind, gets no shot-date line.
            bool isExif = true;
            switch (notebookListData.DDC_nlist_notebookKind) // 便覧後写真の場合
            {
                case DDCCode.NotebookKind.Photo:
                    switch (mimeType) // JPEGのみ
                    {
                        case DDCCode.MimeType.JPEG:
                            break;
                        default:
                            isExif = false;
                            break;
                    }
                    break;
                default: // 便覧前写真等の場合
                    isExif = false;
                    break;
            }

            // The pixel-size line is shown only for the five raster formats listed; any other
            // type, including Unknown, skips it.
            bool isImageShow = true;
            switch (mimeType) // 画像ファイルの場合
            {
                case DDCCode.MimeType.JPEG:
                case DDCCode.MimeType.PNG:
                case DDCCode.MimeType.BMP:
                case DDCCode.MimeType.GIF:
                case DDCCode.MimeType.TIFF:
                    break;
                default:
                    isImageShow = false;
                    break;
            }

            StringBuilder message = new StringBuilder();
            if (isExif)
            {
                message.Append(ResourceManager.GetMessage("NBPropertyViewPageShotDate_Text"));
                message.Append('\t');
                // Exifデータ検索
                AttachmentPropertyData attachInfo = GetAttachmentPropertyData();
                // When no attachment property data is found, the shot-date line keeps its label
                // and tab but has an empty value.
                if (attachInfo != null)
                {
                    // Dates are cut to their first DATETIMESEC_LENGTH characters; a shorter string
                    // is treated as unreadable and replaced by the UNKNOWN_DATE text.
                    if (DATETIMESEC_LENGTH <= attachInfo.DDC_attach_exifPhotoDate.Length)
                    {
                        message.Append(attachInfo.DDC_attach_exifPhotoDate.Substring(0, DATETIMESEC_LENGTH));
                    }
                    else
                    {
                        message.Append(ResourceManager.GetMessage("UNKNOWN_DATE"));
                    }
                }
                message.AppendLine();
            }

            // Creation and update dates follow the same rule as the shot date: cut to the fixed
            // length when long enough, otherwise the UNKNOWN_DATE text.
            message.Append(ResourceManager.GetMessage("NBPropertyViewPageCreateDate_Text"));
            message.Append('\t');
            if (DATETIMESEC_LENGTH <= notebookListData.DDC_nlist_createDate.Length)
            {
                message.Append(notebookListData.DDC_nlist_createDate.Substring(0, DATETIMESEC_LENGTH));
            }
            else
            {
                message.Append(ResourceManager.GetMessage("UNKNOWN_DATE"));
            }
            message.AppendLine();
            message.Append(ResourceManager.GetMessage("NBPropertyViewPageUpdateDate_Text"));
            message.Append('\t');
            if (DATETIMESEC_LENGTH <= notebookListData.DDC_nlist_updateDate.Length)
            {
                message.Append(notebookListData.DDC_nlist_updateDate.Substring(0, DATETIMESEC_LENGTH));
            }
            else
            {
                message.Append(ResourceManager.GetMessage("UNKNOWN_DATE"));
            }
            message.AppendLine();
            message.Append(ResourceManager.GetMessage("NBPropertyViewPageSizeLabel_Text"));
            message.Append('\t');
            // The raw byte count is turned into display text by the shared utility.
            message.Append(Common.Utility.ConvertFileSizeToDisplayText(notebookListData.DDC_nlist_attachFileSize));
            message.AppendLine();
            if (isImageShow)
            {
                message.Append(ResourceManager.GetMessage("NBPropertyViewPagePixelsLabel_Text"));
                message.Append('\t');
                // The image is loaded from disk only to read its size and is disposed at once; a
                // 1920 by 1080 image prints as "1920x1080".
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(_attachStorageFile.Path))
                {
                    message.Append(image.Width + "x" + image.Height);
                }
                message.AppendLine();
            }
            message.Append(ResourceManager.GetMessage("NBPropertyViewPageFormatLabel_Text"));
            message.Append('\t');
            // The format defaults to the UNKNOWN_PROPERTY text and is replaced only when the file
            // has a non-empty type.
            string strFormat = ResourceManager.GetMessage("UNKNOWN_PROPERTY");
            if (_attachStorageFile != null && _attachStorageFile.FileType.Length > 0)
            {
                // A leading dot is dropped before upper-casing, so ".jpg" shows as "JPG" and "png"
                // shows as "PNG".
                if (_attachStorageFile.FileType[0] == '.')
                {
                    strFormat = _attachStorageFile.FileType.Substring(1).ToUpper();
                }
                else
                {
                    strFormat = _attachStorageFile.FileType.ToUpper();
                }
            }
            message.Append(strFormat);
            message.AppendLine();

            // Every line is label, tab, value, so the message box lines up the values in one
            // column.
            MessageBox.Show(MainWindow.GetInstance(), message.ToString(), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>ダウンロードボタン押下時処理</summary>
        /// <param name="sender">送信元</param>
        /// <param name="args">イベントデータ</param>
        private void Click_DownloadCommand(object sender, RoutedEventArgs args)
        {
            if (_IsProcessing)
            {
                return;
            }
            // The flag is set before any dialog, so every early return below must clear it again.
            _IsProcessing = true;

            // ダウンロードするデータが無い場合は何もしない
            if (_attachStorageFile == null || _attachStorageFile.Path.Length == 0)
            {
                // 添付画像が無く、かつ、テキストが空の場合は何もしない。
                // ( 書込み画面で本文を編集していない可能性が有り得るため、このケースは通常発生しない)
                if (GetBodyText(false).Length == 0)
                {
                    // With no attachment and an empty body there is nothing to save. With no
                    // attachment but some body text, the flow goes on and writes only the text
                    // file.
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW0022"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    _IsProcessing = false;
                    return;
                }
            }

            // 直近選択後、直近フォルダまで移動して表示
            string folderPath = SessionEntity.FolderPath;
            // The last folder chosen in this session is offered first; the user's Pictures folder
            // is used when none has been saved yet.
            if (folderPath == null)
            {
                folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            }

            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = ResourceManager.GetMessage("LABEL_SELECT_FOLDER");
            dialog.RootFolder = System.Environment.SpecialFolder.Desktop;
            dialog.SelectedPath = folderPath;
            dialog.ShowNewFolderButton = true;

            StorageFolder outFolder = null;
            System.Windows.Forms.DialogResult res = dialog.ShowDialog();
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // A StorageFolder that cannot be built from the chosen path leaves outFolder
                    // null, which is reported as the same write error as a missing write
                    // permission.
                    outFolder = new StorageFolder(dialog.SelectedPath);
                }
                catch (Exception)
                {
                }
                if (outFolder == null)
                {
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0138"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);

                    _IsProcessing = false;
                    StopProgress();
                    return;
                }
            }
            else
            {
                // Cancelling the folder dialog ends the command silently and releases the flag.
                _IsProcessing = false;
                StopProgress();
                return;
            }

            // 書込みフォルダに書込権があるか
            if (!Utility.CheckWriteAccessAsync(outFolder))
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0138"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);

                _IsProcessing = false;
                StopProgress();
                return;
            }
            // The folder value is remembered for the next download: Name when it is set, otherwise
            // Path.
            if (outFolder.Name != null)
            {
                SessionEntity.FolderPath = outFolder.Name;
            }
            else if (outFolder.Path != null)
            {
                SessionEntity.FolderPath = outFolder.Path;
            }
            // The progress display stays up until the continuation below stops it after both files
            // are written.
            StartProgress("", true);  // 開始表示開始
            // The attachment copy runs on a worker thread. The body text is then read and written
            // on the dispatcher, and the worker waits for that step, so the continuation sees both
            // writes finished.
            Task.Factory.StartNew(() =>
            {
                App.InitThread();
                if (_attachStorageFile != null && _attachStorageFile.Path.Length > 0)
                {
                    string imgFileName = _attachStorageFile.Name;
                    // The "att_" prefix is removed from the saved name, so "att_photo.jpg" is
                    // saved as "photo.jpg".
                    if (imgFileName.StartsWith("att_")) // アトである場合
                    {
                        imgFileName = imgFileName.Substring("att_".Length);
                    }

                    // チョップファイル名取得
                    string outName = Utility.ChopFilenameAsync(outFolder, imgFileName);
                    // ファイルコピーを行う
                    try
                    {
                        // A failed copy is swallowed, so the later text write and the completion
                        // message still go ahead.
                        _attachStorageFile.CopyAsync(outFolder, outName, NameCollisionOption.GenerateUniqueName);
                    }
                    catch (Exception)
                    {
                    }
                }
                string writingPageText = "";
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // The body text is read with the same GetBodyText(false) call used for the
                    // empty check above; an empty body produces no text file.
                    writingPageText = GetBodyText(false);
                    if (0 < writingPageText.Length)
                    {
                        try
                        {
                            // The text file is named after the page title with ".txt", chopped for
                            // the folder, and created with a unique name if that name is taken.
                            string outTitleName = string.Format("{0}.txt", GetTitleTextEx());
                            outTitleName = Utility.ChopFilenameAsync(outFolder, outTitleName);
                            StorageFile outFile = outFolder.CreateFileAsync(outTitleName, CreationCollisionOption.GenerateUniqueName);
                            using (FileStream stream = new FileStream(outFile.Path, FileMode.OpenOrCreate))
                            {
                                // Lone LF line breaks become CRLF before the text is encoded as
                                // UTF-8 without a byte order mark, so "a\nb" is written as
                                // "a\r\nb".
                                byte[] buff = Encoding.UTF8.GetBytes(writingPageText.Replace("\n", "\r\n"));
                                stream.Write(buff, 0, buff.Length);
                                stream.Flush();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                })).Wait();
            }).ContinueWith((tt) =>
            {
                // The continuation runs whether the worker finished normally or not; it stops
                // progress, shows the completion message and only then frees the page for new
                // commands.
                App.InitThread();
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    StopProgress();  // 開始表示終了
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI0018"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Information);

                    _IsProcessing = false;
                })).Wait();
            });
        }

        /// <summary>複製ボタン押下時処理</summary>
        /// <param name="sender">送信元</param>
        /// <param name="args">イベントデータ</param>
        private void Click_CopyCommand(object sender, RoutedEventArgs args)
        {
            // Unlike the other handlers, this one does not test _IsProcessing first; it sets it at
            // once.
            _IsProcessing = true;
            string errorMsg = null;
            try
            {
                // The login check decides whether the copy is done online or offline.
                StartProgress(ResourceManager.GetMessage("WDVI0013"));  // ログイン確認中

                // ログイン確認
                DDCCode.DataControlResultType loginCheckResult = DDCCode.DataControlResultType.Normal;
                errorMsg = null;
                try
                {
                    // Each failure type maps to its own message: server errors carry the return
                    // message and detail code, control errors and any other exception carry the
                    // exception message.
                    loginCheckResult = CertificationControl.LoginCheckAsync();
                }
                catch (DDCServerException exception)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0056", exception.ReturnMessage, exception.ErrorDetailCode);
                }
                catch (DDCControlException exception)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0141", exception.Message);
                }
                catch (Exception exception)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0055", exception.Message);
                }
                // The progress display is stopped before any error dialog, so the message box is
                // not hidden behind it.
                StopProgress();  // 開始表示終了
                if (errorMsg != null)
                {
                    MessageBox.Show(MainWindow.GetInstance(),errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    _IsProcessing = false;
                    return;
                }

                bool isOfflineMode;
                switch (loginCheckResult)
                {
                    case DDCCode.DataControlResultType.Normal:      // 通常
                        isOfflineMode = false;
                        break;
                    // An authentication error with no stored auth key falls back to offline
                    // without asking. Otherwise the user gets a login dialog, and leaving it with
                    // no login result also means offline.
                    case DDCCode.DataControlResultType.AuthError:   // 認証情報エラー
                        if (SessionEntity.AuthKey == null || SessionEntity.AuthKey.Length == 0)
                        {
                            isOfflineMode = true;
                        }
                        else
                        {
                            // ログインダイアログ表示（戻るボタンを使用不可に設定）
                            LoginDialog _dialog = new LoginDialog(false);
                            _dialog.ShowDialog();
                            if (_dialog.LoginResult == LoginControl.LoginResultType.None)
                            {
                                isOfflineMode = true;
                            }
                            else
                            {
                                isOfflineMode = false;
                            }
                        }
                        break;
                    case DDCCode.DataControlResultType.Offline:     // オフライン
                        isOfflineMode = true;
                        break;
                    // Any other login result ends the command with a generic error.
                    default:                                        // 上記以外
                        MessageBox.Show(MainWindow.GetInstance(),ResourceManager.GetMessage("WDVE0057"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        _IsProcessing = false;
                        return;
                }

                string srcNotebookId = _notebookId;

                StartProgress(ResourceManager.GetMessage("WDVI0026"),true);  // 複写中
                // ノートブック情報を取得
                NotebookListData srcData = LocalCacheManager.GetNoteListData(srcNotebookId);
                if (srcData == null)
                {
                    StopProgress();
                    MessageBox.Show(MainWindow.GetInstance(),ResourceManager.GetMessage("WDVE0062"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    _IsProcessing = false;
                    return;
                }

                NotebookResultEntity result = null;
                errorMsg = null;
                // The copy runs on a worker thread. Both result and errorMsg are captured
                // variables written here and read by the continuation.
                Task.Factory.StartNew(() =>
                {
                    App.InitThread();
                    try
                    {
                        result = NotebookControl.CopyNoteBookAsync(srcData, isOfflineMode);
                    }
                    catch (DDCServerException exception)
                    {
                        errorMsg = ResourceManager.GetMessage("WDVE0056", exception.ReturnMessage, exception.ErrorDetailCode);
                    }
                    catch (DDCControlException exception)
                    {
                        errorMsg = ResourceManager.GetMessage("WDVE0141", exception.Message);
                    }
                    catch (Exception exception)
                    {
                        errorMsg = ResourceManager.GetMessage("WDVE0055", exception.Message);
                    }
                    // On an exception the message is shown on the UI thread and the worker waits
                    // for the box to close; result stays null, so the continuation does nothing
                    // more.
                    if (errorMsg != null)
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            MessageBox.Show(MainWindow.GetInstance(),errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            _IsProcessing = false;
                        })).Wait();
                        StopProgress();
                    }
                }).ContinueWith((tt) =>
                {
                    // 処理後
                    App.InitThread();
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // errorMsg is reset because it may still hold a message from the worker's
                        // catch blocks.
                        errorMsg = null;
                        if (result == null)
                        {
                            return;
                        }
                        switch (result.Result)
                        {
                            case DDCCode.DataControlResultType.AuthError:             // 認証情報エラー
                                errorMsg = ResourceManager.GetMessage("WDVE0058");
                                break;
                            // The quota error uses one message when no note data came back and
                            // another when some note data did come back.
                            case DDCCode.DataControlResultType.CreateNumLimitError:   // 作成数上限エラー
                                if (result.resultNoteData == null)
                                {
                                    errorMsg = ResourceManager.GetMessage("WDVE0060");
                                }
                                else
                                {
                                    errorMsg = ResourceManager.GetMessage("WDVE0182"); ;
                                }
                                break;
                            case DDCCode.DataControlResultType.StorageAmountUsedError:// 保存容量上限エラー
                                errorMsg = ResourceManager.GetMessage("WDVE0061");
                                break;
                            case DDCCode.DataControlResultType.NoneNotebookCache:     // ノートブックのキャッシュなし
                                errorMsg = ResourceManager.GetMessage("WDVE0059");
                                break;
                            case DDCCode.DataControlResultType.NoneTagCache:          // 利用タグのキャッシュなし
                                errorMsg = ResourceManager.GetMessage("WDVE0059");
                                break;
                            case DDCCode.DataControlResultType.UpdateThreadConflict:  // 更新スレッド競合
                                errorMsg = ResourceManager.GetMessage("WDVW0002");
                                break;
                            case DDCCode.DataControlResultType.UnknownUserId:         // 不正ユーザーID
                                errorMsg = ResourceManager.GetMessage("WDVE0059");
                                break;
                            case DDCCode.DataControlResultType.NoneAttachmentFile:    // 添付ファイルなし
                            case DDCCode.DataControlResultType.NoneWritingFile:       // 書込ファイルなし
                                errorMsg = ResourceManager.GetMessage("WDVE0130"); ;
                                break;
                            case DDCCode.DataControlResultType.NowEdit:               // 他の端末にて編集中
                                errorMsg = ResourceManager.GetMessage("WDVE0131"); ;
                                break;
                            // A missing target is reported here directly, and progress is stopped
                            // and the flag cleared before returning, skipping the common handling
                            // below.
                            case DDCCode.DataControlResultType.NoneTarget:            // 対象データなし
                                MessageBox.Show(MainWindow.GetInstance(),ResourceManager.GetMessage("WDVE0132"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                                _IsProcessing = false;
                                StopProgress();
                                return;
                            case DDCCode.DataControlResultType.Offline:               // オフライン
                                errorMsg = ResourceManager.GetMessage("WDVE0133");
                                break;
                            case DDCCode.DataControlResultType.Normal:                // 正常
                                break;
                            default:                                                  // 上記以外エラー
                                errorMsg = ResourceManager.GetMessage("WDVE0057");
                                break;
                        }

                        if (errorMsg != null)
                        {
                            MessageBox.Show(MainWindow.GetInstance(),errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        // The save sync is started only after a normal result in online mode; an
                        // offline copy or any error result does not start it.
                        if (!isOfflineMode)
                        {
                            if (result.Result == DDCCode.DataControlResultType.Normal)
                            {
                                SynchronizationControl.StartSaveSyncAsync();
                            }
                        }
                    })).Wait();
                });
            }
            finally
            {
                // The finally block runs on every exit, including the early returns, and also
                // right after the copy task is scheduled. After a one-second wait on a worker
                // thread it stops progress, clears _IsProcessing on the UI thread and sets
                // _isBackSyncSave.
                Task.Factory.StartNew(() =>
                {
                    App.InitThread();
                    System.Threading.Thread.Sleep(1000);
                }).ContinueWith((t) =>
                {
                    App.InitThread();
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        StopProgress();  // 開始表示終了
                        _IsProcessing = false;
                    })).Wait();
                    _isBackSyncSave = true;
                });
            }
        }

        /// <summary>タグ変更ボタン押下時処理</summary>
        /// <param name="sender">送信元</param>
        /// <param name="args">イベントデータ</param>
        private void Click_TagEditCommand(object sender, RoutedEventArgs args)
        {
            if (_IsProcessing)
            {
                return;
            }

            // The tag dialog is modal and edits the page's current note data.
            TagEditDialog dialog = new TagEditDialog(_noteData);
            dialog.ShowDialog();
            // The dialog's list data is passed on however the dialog was closed; OnTagEditFinish
            // receives whatever ViewListData holds.
            OnTagEditFinish(dialog.ViewListData);
        }




        /// <summary>編集ボタン押下時処理</summary>
        /// <param name="sender">送信元</param>
        /// <param name="args">イベントデータ</param>
        private void Click_EditAppBarButton(object sender, RoutedEventArgs args)
        {
            // Normal is the starting value; the worker overwrites it with GoBackAsync's result
            // before the continuation reads it.
            NoteDetailsPage.InternalResultCode result = InternalResultCode.Normal;
            Task.Factory.StartNew(() =>
            {
                App.InitThread();
                // Leaving the page runs first on a worker thread; the page is reopened only when
                // that returns Normal.
                result = GoBackAsync(sender, args);  // 戻る
            }).ContinueWith((tt) =>
            {
                App.InitThread();
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (result == InternalResultCode.Normal)
                    {
                        // The navigation payload is positional: an Update instruction, the
                        // notebook ID, a null slot, the notebook ID list, and the modification
                        // entity.
                        List<Object> dispatchData = new List<Object>();
                        dispatchData.Add(ProcClass.Update); // 更新指示
                        dispatchData.Add(_notebookId); // NotebookID
                        dispatchData.Add(null);
                        dispatchData.Add(_NotebookIdList);

                        ModifyDataEntity modifyData = new ModifyDataEntity();

                        // お気に入り変更時
                        if (_initIsFavorite != _isFavorite)
                        {
                            modifyData.isEditFavorite = true;
                            modifyData.isFavorite = _isFavorite;
                        }
                        else
                        {
                            modifyData.isEditFavorite = false;
                            modifyData.isFavorite = _isFavorite;
                        }
                        dispatchData.Add(modifyData);

                        Dictionary<string, object> param = new Dictionary<string, object>();
                        // ノートブックID
                        param.Add(NAVIGATE_KEY_NOTEBOOK_ID, _notebookId);

                        // The same page type is opened again with the notebook ID also passed
                        // under NAVIGATE_KEY_NOTEBOOK_ID.
                        MainWindow.GetInstance().NavigatePage(typeof(NoteDetailsPage), dispatchData, param, true);
                    }
                })).Wait();
            });
        }

        /// <summary>
        /// Opens the advantage menu next to its app bar button; the choice comes back through
        /// OnAdvantageSelectFinish.
        /// </summary>
        private void Click_AdvantageAppBarButton(object sender, RoutedEventArgs e)
        {
            if (_IsProcessing)
            {
                return;
            }
            try
            {
                // Show does not wait for the menu to close, so the flag is held only while the
                // menu is being created and shown.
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
        /// Download and Copy run the same handlers as their own buttons, with null sender and args;
        /// any other choice is ignored.
        /// </summary>
        private void OnAdvantageSelectFinish(DDCCode.AdvantageKindType result)
        {
            switch (result)
            {
                case DDCCode.AdvantageKindType.Download:           //ダウンロード
                    Click_DownloadCommand(null, null);
                    break;
                case DDCCode.AdvantageKindType.Copy:           //複製
                    Click_CopyCommand(null, null);
                    break;
            }
        }

        /// <summary>
        /// Opens the attachment edit menu next to its button; the result goes to
        /// OnAttachmentEditSelectFinish.
        /// </summary>
        private void Click_EditAttachmentButton(object sender, RoutedEventArgs e)
        {
            if (_IsProcessing)
            {
                return;
            }
            try
            {
                // As with the advantage menu, the flag is cleared as soon as the non-modal menu
                // has been shown.
                _IsProcessing = true;
                AttachmentEditDialog dialog = new AttachmentEditDialog(EditAttachmentButton);
                dialog.OnAttachmentEditSelectFinish += new AttachmentEditDialog.OnAttachmentEditSelectFinishDelegate(OnAttachmentEditSelectFinish);
                dialog.Show();
            }
            finally
            {
                _IsProcessing = false;
            }
        }
    }
}
