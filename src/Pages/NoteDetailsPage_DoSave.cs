/*
 * Saves the note open in edit mode. SaveNotebook asks the UI thread whether anything changed and
 * can ask the user to confirm. It then compares each editable part with the snapshot taken when
 * editing began: favorite flag, body text, title, attachment path and rotation, and pending tag
 * changes. Each changed part is written to the local cache, the list entry is refreshed, and
 * UpdateNotebookAsync runs if anything needs uploading. Every UI read and message box goes through
 * Dispatcher.BeginInvoke(...).Wait(), so SaveNotebook can run on a worker thread, as
 * SaveNotebookFromShortcut does. ChangeAttachFile replaces the page's first attachment while
 * holding the note's list-entry lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    ///--------------------------------------------
    /// <summary>
    /// detailPageコントローラー部品
    /// [Save処理]
    /// 作成日：2011/11/11
    /// </summary>
    public partial class NoteDetailsPage
    {
        /// <summary>
        /// 現在表示しているノートブックをサーバーに保存して「詳細」モードにする
        /// </summary>
        /// <param name="showConfirm">保存の確認メッセージ表示要否</param>
        /// <param name="showProgress">プログレスバー表示要否(作成時はfalseにする)</param>
        /// <param name="showAttach">添付ファイル表示要否(作成時はfalseにする)</param>
        public bool SaveNotebook(bool showConfirm, bool showProgress, bool showAttach)
        {
            // Set to true whenever a step below writes something, and at the end it decides
            // whether UpdateNotebookAsync and the list-view refresh run at all.
            bool ret = false;
            {
                ///-------------
                //編集モードの保存処理
                ///-------------
                //保存するか？/破棄するか？がキャンセルだったら終了
                CheckModifiedNotebookResultCode modified = CheckModifiedNotebookResultCode.None;
                // The Wait blocks until the delegate has run on the dispatcher, so modified holds
                // the real result before the switch reads it.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    modified = CheckModifiedNotebook();
                })).Wait();
                // There are three outcomes. None means nothing to save and returns true. Save may
                // prompt Yes/No/Cancel. Any other code may prompt the discard question, unless
                // procClass is Nothing.
                switch (modified)
                {
                    case CheckModifiedNotebookResultCode.None:
                        _IsProcessing = false;
                        return true;
                    case CheckModifiedNotebookResultCode.Save:
                        if (showConfirm)
                        {
                            // 保存しますか？
                            MessageBoxResult result = MessageBoxResult.Yes;
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                // Cancel is the default button, and closing the dialog also gives
                                // Cancel. Only Yes lets the save continue.
                                result = MessageBox.Show(MainWindow.GetInstance(), Control.Common.ResourceManager.GetMessage("WDVI0005"), Control.Common.ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                            })).Wait();
                            // No returns true with nothing written, so the caller proceeds as if
                            // the save had finished. Cancel returns false so the caller stays on
                            // the page.
                            if (result == MessageBoxResult.No)
                            {
                                _IsProcessing = false;
                                return true;
                            }
                            if (result == MessageBoxResult.Cancel)
                            {
                                _IsProcessing = false;
                                return false;
                            }
                        }
                        break;
                    default:           
                        if (showConfirm)
                        {
                            // With procClass Nothing the method returns true without asking, so no
                            // discard prompt appears.
                            switch (procClass)
                            {
                                case ProcClass.Nothing:
                                    _IsProcessing = false;
                                    return true;
                                default:
                                    // 破棄しますか
                                    MessageBoxResult result = MessageBoxResult.Yes;
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        result = MessageBox.Show(MainWindow.GetInstance(), Control.Common.ResourceManager.GetMessage("WDVI0022"), Control.Common.ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);

                                    })).Wait();
                                    if (result == MessageBoxResult.No)
                                    {
                                        _IsProcessing = false;
                                        return true;
                                    }
                                    if (result == MessageBoxResult.Cancel)
                                    {
                                        _IsProcessing = false;
                                        return false;
                                    }
                                    break;
                            }
                        }
                        // Forces the final upload step to run, even if none of the comparisons
                        // below finds a difference.
                        ret = true;
                        break;
                }

                // Kept in fields because the rest of the save reads them from other members rather
                // than from parameters.
                _showProgress = showProgress;
                _showAttach = showAttach;

                // The progress display starts here after the prompts, so a cancelled confirmation
                // never shows it.
                StartProgress(Control.Common.ResourceManager.GetMessage("WDVI0023"), true);

                // Stays null unless one of the two catch blocks sets it; a non-null value makes
                // the method show the error and return false after the try.
                string messageContents = null;

                string favoriteTagText = Control.Common.DDCCode.GetFavoriteTagText();
                // Only DDCServerException and DDCControlException are caught. Any other exception
                // leaves the method with _IsProcessing still set.
                try
                {
                    // お気に入りの状態が変わった場合
                    if (_initIsFavorite != _isFavorite)
                    {
                        // 対象タグのタグIDを探す
                        var tagList = Control.Cache.LocalCacheManager.GetTagList().GetInternalTagData().Values
                            .Where(item => item.DDC_tlist_tagText == favoriteTagText);
                        // The favorite tag is found by its text. If none exists it is created and
                        // marked WaitRegist so it will be synced later. If several match, the
                        // first one is used.
                        Control.Data.TagListData favoriteTag = null;
                        if (tagList.Count() == 0)
                        {
                            //DDC_TAG_FAVORITEが見つからない->存在しないので新たに登録
                            favoriteTag = Control.TagControl.CreateNewTagAsync(favoriteTagText, null);
                            // A null result stops the save before _noteData is touched, after
                            // showing an error.
                            if (favoriteTag == null)
                            {
                                // ローカルDBに登録できないのは、ローカルが壊れてる以外有り得ないので、「失敗」にしとく
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    MessageBox.Show(MainWindow.GetInstance(), Control.Common.ResourceManager.GetMessage("WDVE0184"), Control.Common.ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                                })).Wait();
                                _IsProcessing = false;
                                return false;
                            }
                            // The new tag is flagged as the favorite tag so the tag-count query
                            // further down excludes it.
                            favoriteTag.DDC_tlist_isFavoriteTag = true;
                            favoriteTag.DDC_tlist_status = Control.Common.DDCCode.TagSyncStatus.WaitRegist;
                        }
                        else
                        {
                            // 上記以外はとりあえずこっち
                            favoriteTag = tagList.ToArray()[0];
                            favoriteTag.DDC_tlist_isFavoriteTag = true;
                        }
                        // そのタグを_noteData内に登録(or除外)
                        if (_isFavorite)
                        {
                            // The favorite tag is added to or removed from the note depending on
                            // the new state. The note is then saved, and _initIsFavorite is
                            // updated so the next save does not repeat this step.
                            _noteData.DDC_note_add_tagid(favoriteTag.DDC_tlist_tagId);
                        }
                        else
                        {
                            _noteData.DDC_note_remove_tagid(favoriteTag.DDC_tlist_tagId);

                        }
                        Control.Cache.LocalCacheManager.SaveNotebookDataAsync(_noteData);

                        _initIsFavorite = _isFavorite;
                        ret = true;
                    }

                    #region ページ本文更新処理
                    // The body is compared as text against _initWritingPageBody; only a difference
                    // triggers a write of the writing page.
                    string textInfo   = "";
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        textInfo = GetBodyText(true);
                    })).Wait();

                    if (_initWritingPageBody != textInfo)
                    {
                        // Marks the page file as changed and stores the new text in _writingPage
                        // before it is saved, then moves the snapshot forward.
                        _notePageData.DDC_page_isWritingPageFileChange = true;
                        _writingPage.TextInfo = textInfo;
                        Control.Cache.LocalCacheManager.SaveWritingPageAsync(_noteData
                            , _notePageData, _writingPage);
                        _initWritingPageBody = textInfo;
                        ret = true;
                    }
                    #endregion

                    #region ノートブックタイトル更新処理
                    // textInfo is reused here for the title; the body value is no longer needed.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        textInfo = GetTitleText();
                    })).Wait();

                    if (_initWritingPageTitle != textInfo)
                    {
                        _noteData.DDC_note_notebookTitle = textInfo;
                        Control.Cache.LocalCacheManager.SaveNotebookDataAsync(_noteData);
                        _initWritingPageTitle = textInfo;
                        // SaveNotebookDataAsync just saved _noteData with its tag state, so
                        // clearing _updateTagInfo stops the tag section from saving it a second
                        // time.
                        _updateTagInfo = false;
                        ret = true;
                    }
                    #endregion

                    #region 添付ファイル更新処理
                    // A missing attachment is represented by an empty string, so that removing one
                    // still differs from the snapshot. For example, a snapshot of "a.jpg" compared
                    // with "" calls ChangeAttachFile(null, ...), which deletes the existing file.
                    string currentFilePath;

                    if (_attachStorageFile == null)
                    {
                        currentFilePath = string.Empty;
                    }
                    else
                    {
                        currentFilePath = _attachStorageFile.Path;
                    }

                    // A rotation change alone is enough to re-register the attachment, even when
                    // the path is unchanged.
                    if (_initAttachFilePath != currentFilePath
                        || _initImageAngle != _imageAngle)
                    {
                        // 添付ファイル 登録/破棄
                        bool changeAttach = ChangeAttachFile(_attachStorageFile, _noteData);
                        // On failure the method returns before the list refresh and upload. The
                        // snapshots are not moved, so the attachment change is still seen as
                        // pending on the next save.
                        if (changeAttach == false)
                        {
                            // 失敗時、本文が先に登録しないように、エラー出して処理終了
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                MessageBox.Show(MainWindow.GetInstance(), Control.Common.ResourceManager.GetMessage("WDVE0049"), Control.Common.ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            })).Wait();
                            _IsProcessing = false;
                            return false;
                        }

                        _updateAttachFile = false;

                        // The path is read after ChangeAttachFile because that call replaces
                        // _attachStorageFile with the copy in the note folder.
                        if (_attachStorageFile != null)
                        {
                            _initAttachFilePath = _attachStorageFile.Path;
                        }
                        else
                        {
                            _initAttachFilePath = string.Empty;
                        }

                        _initImageAngle = _imageAngle;

                        ret = true;

                    }
                    #endregion

                    #region タグ情報更新処理
                    if (_updateTagInfo)
                    {
                        Control.Cache.LocalCacheManager.SaveNotebookDataAsync(_noteData);
                        _updateTagInfo = false;
                        ret = true;
                    }
                    #endregion

                    // リスト情報更新処理
                    var tagDataCollection = Control.Cache.LocalCacheManager.GetTagList().GetInternalTagData().Values
                        .Where(item => !item.DDC_tlist_IsSystemTag
                                && !item.DDC_tlist_isFavoriteTag
                                && item.DDC_tlist_status != Control.Common.DDCCode.TagSyncStatus.WaitDelete
                                && item.DDC_tlist_status != Control.Common.DDCCode.TagSyncStatus.UnderDelete
                                && _noteData.DDC_note_exist_tagId(item.DDC_tlist_tagId))
                        .Select(item => item.DDC_tlist_tagId);
                    // The tag query is lazy and is only evaluated by Count() below. It keeps just
                    // this note's own tags that are not system or favorite tags and are not
                    // waiting for or undergoing deletion.
                    Control.Data.NotebookListData noteList = null;
                    Control.Data.AttachmentPropertyData attachProperty = null;

                    // 一覧表示の情報を更新
                    if (Control.Cache.LocalCacheManager.GetUpdateNoteListData(_notebookId, ref noteList))
                    {
                        // GetUpdateNoteListData returns true with the list entry locked, and
                        // ReleaseNotebookListUpdate must follow. The first attachment, if any, is
                        // kept for the list-view update after the upload.
                        if (0 < _notePageData.DDC_page_attachmentCount)
                        {
                            attachProperty = _notePageData.DDC_page_get_all_attachs().ToList()[0];
                        }
                        
                        noteList.DDC_nlist_isFavorite = _isFavorite;
                        // isUseTag is true when at least one qualifying tag remains, e.g. one user
                        // tag gives a count of 1, so true.
                        noteList.DDC_nlist_isUseTag = !(0 == tagDataCollection.Count());

                        // データ出した後はLockかけたままなので、UnLock
                        Control.Cache.LocalCacheManager.ReleaseNotebookListUpdate(_notebookId);
                    }

                    // 一度でも、サーバに登録する必要がある場合のみ
                    if (ret)
                    {
                        // After the upload the entry is locked again and refreshed with the
                        // current note, page and attachment. If the lock cannot be taken, the
                        // refresh is skipped.
                        UpdateNotebookAsync(false);
                        if (Control.Cache.LocalCacheManager.GetUpdateNoteListData(_notebookId, ref noteList))
                        {
                            Control.ListControl.UpdateNotebookListViewInfoAsync(noteList, _noteData, _writingPage, attachProperty);
                            Control.Cache.LocalCacheManager.ReleaseNotebookListUpdate(_notebookId);
                        }
                    }
                }
                catch (Control.Common.DDCServerException ex)
                {
                    // Server errors are reported with the server's message and detail code
                    // inserted into message WDVE0067; control errors use their own message.
                    messageContents = Control.Common.ResourceManager.GetMessage("WDVE0067", new string[] { ex.ReturnMessage, ex.ErrorDetailCode });
                }
                catch (Control.Common.DDCControlException ex)
                {
                    messageContents = ex.Message;
                }

                // The error is shown on the UI thread and the method returns false, so the caller
                // treats the save as failed.
                if (messageContents != null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), messageContents, Control.Common.ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    })).Wait();
                    _IsProcessing = false;
                    return false;
                }

                _IsProcessing = false;
            }
            
            // Reached after a completed save, or when the prompts let the save go ahead.
            return true;
        }

        /// <summary>
        /// 現在表示しているノートブックをサーバーに保存する
        /// </summary>
        public void SaveNotebookFromShortcut()
        {
            // 閲覧モードなら何もしないで抜ける
            if (Control.Common.DDCCode.MainPageModeType.ViewMode == Mode)
            {
                // In view mode there is nothing to save, so the shortcut does nothing.
                return;
            }

            // タイトルが正しくない文字なら、エラーにして抜ける
            string titleStr = GetTitleText();
            // The title is checked only if it changed. The warning shown implies a false result
            // from CheckIllegalChar means forbidden characters; focus then moves to the title
            // editor and nothing is saved.
            if (_initWritingPageTitle != titleStr && !Control.Common.DDCCode.CheckIllegalChar(titleStr))
            {
                // 正しくない文字列が含まれています。
                MessageBox.Show(MainWindow.GetInstance(), Control.Common.ResourceManager.GetMessage("WDVW0007", new string[] { Control.Common.DDCCode.GetIllegarCharStr() }), Control.Common.ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
                ((DetailEdit)gridDetailText.Children[0]).TitleEditor.Focus();
                return;
            }

            // Disabled so the save cannot start twice; the continuation turns it back on one
            // second after the save ends.
            EditFinishButton.IsEnabled = false;

            // Progress starts here on the UI thread before the worker task begins, and the
            // continuation stops it.
            this.StartProgress(Control.Common.ResourceManager.GetMessage("WDVI0023"), true);

            // App.InitThread is called first in each task body before any other work on that
            // thread.
            Task.Factory.StartNew(() =>
                {
                    App.InitThread();

                    // Runs without confirmation or attachment display but with progress. Its
                    // return value is ignored, since the continuation below runs the same way for
                    // success, failure or an exception.
                    SaveNotebook(false, true, false);

                }).ContinueWith((tt) =>
                {
                    // A plain ContinueWith runs however the save task ended, so the button and
                    // progress are always reset.
                    App.InitThread();
                    //1秒待ってから保存ボタンを有効に戻す
                    Task.Factory.StartNew(() =>
                    {
                        App.InitThread();
                        // The one-second wait runs on its own task, so progress can stop straight
                        // away while the button stays disabled a little longer.
                        Thread.Sleep(1000);

                    }).ContinueWith((t) =>
                    {
                        App.InitThread();
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        EditFinishButton.IsEnabled = true;
                    })).Wait();
                    });
                    // UIスレッドでプログレス停止
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // _IsProcessing is cleared again here, because an exception in
                        // SaveNotebook could skip its own reset.
                        StopProgress(false);
                        _IsProcessing = false;

                    })).Wait();
                });


        }

        /// <summary>
        /// 添付ファイル情報の変更
        /// </summary>
        /// <param name="newFile">新しい添付ファイル</param>
        /// <param name="_notedata">ノートデータ</param>
        /// <returns>正常完了時はtrueを返す。</returns>
        private bool ChangeAttachFile(Control.StorageFile newFile, Control.Data.NoteData _notedata)
        {
            // Filled by GetUpdateNoteListData together with the lock, and updated with the
            // attachment's MIME type and photo date.
            Control.Data.NotebookListData noteList = null;

            try
            {
                // Without the note's folder no copy can be made, so the method fails before taking
                // the list lock.
                Control.StorageFolder folder = GetNoteDir(_notebookId);

                if (folder == null)
                {
                    // 失敗
                    return false;
                }
                //ここから処理
                //最初のファイルを処理として登録   
                Control.Data.AttachmentPropertyData inFile = null;
                // Only the first attachment of the page is handled; it is the one replaced or
                // deleted.
                if (0 < _notePageData.DDC_page_attachmentCount)
                {
                    inFile = _notePageData.DDC_page_get_all_attachs().ToList()[0];
                }

                #region　一覧情報の更新
                string oldName = null;

                // If the list entry cannot be locked, the attachment is left untouched and the
                // call reports failure, so the change stays pending.
                if (!Control.Cache.LocalCacheManager.GetUpdateNoteListData(_notebookId, ref noteList))
                {
                    // 成功しない時は、処理終了
                    return false;
                }

                // The finally block releases the list lock on every path inside, including the
                // early return when the copy fails.
                try
                {
                    // 既存の添付ファイルがある場合は削除
                    if (inFile != null)
                    {
                        // The old file name is passed to CreateNewAttachmentAsync only when
                        // _IsSelectAttachment is false; otherwise null is passed.
                        if (_IsSelectAttachment == false)
                        {
                            oldName = inFile.DDC_attach_fileName;
                        }

                        // The existing attachment is deleted and the list's MIME type and date are
                        // cleared first. Passing newFile as null therefore leaves Unknown and an
                        // empty date.
                        Control.NotebookControl.DeleteAttachmentAsync(_notedata);
                        noteList.DDC_nlist_mimeType = Control.Common.DDCCode.MimeType.Unknown;
                        noteList.DDC_nlist_shoteDate = "";
                    }
                    // 登録がある場合のみ
                    if (newFile != null)
                    {
                        // コピー。コピー損失したらエラー
                        inFile = Control.NotebookControl.CreateNewAttachmentAsync(newFile, folder, oldName);
                        // A null result means the copy into the note folder failed, so the call
                        // reports failure.
                        if (inFile == null)
                        {
                            return false;
                        }
                        _notePageData.DDC_page_add_attach(inFile);
                        // _attachStorageFile now points at the cached copy, so the caller's path
                        // snapshot records that copy and not the source file.
                        _attachStorageFile = Control.Cache.CacheDirectoryAccesor.GetAttachmentFileAsync(folder, inFile, false);
                        inFile.DDC_attach_isAttachFileChange = true;

                        // 添付ファイルがリサイズの一時フォルダにあるときはファイル削除
                        if (_attachFileInResizeTempDir == true)
                        {
                            // A source file in the resize temp folder is removed once it has been
                            // copied. Any error from the delete is ignored so the save is not
                            // affected.
                            if (newFile != null)
                            {
                                try
                                {
                                    newFile.DeleteAsync();
                                }
                                catch { }

                            }
                            _attachFileInResizeTempDir = false;
                        }

                        //一覧情報のMIMETYPEを設定する
                        noteList.DDC_nlist_mimeType = Control.Common.DDCCode.FileName2MimeType(inFile.DDC_attach_fileName);
                        noteList.DDC_nlist_shoteDate = inFile.DDC_attach_exifPhotoDate;
                    }
                }
                finally
                {
                    Control.Cache.LocalCacheManager.ReleaseNotebookListUpdate(_notebookId);
                }
                #endregion
            }
            catch (Control.Common.DDCControlException)
            {
                // Only DDCControlException is turned into false; any other exception reaches
                // SaveNotebook.
                return false;
            }
            // 成功
            return true;
        }
    }
}
