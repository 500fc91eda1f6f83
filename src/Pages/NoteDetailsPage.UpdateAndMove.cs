/*
 * Saves the note being edited, moves the page to another notebook and handles the back button.
 * UpdateNotebookAsync sends _noteData through NotebookControl, retries once after dropping tags
 * the server no longer knows, and on success reloads _noteData, _notebookId, the first page, its
 * attachment and the writing page from the returned data. It shows every dialog and the title
 * update through the Dispatcher and blocks until each finishes. MoveNotebookAsync and GoBack start
 * a spinner, do the data work in a background task, then run the UI steps in a continuation
 * marshalled back to the Dispatcher. The _isBackSyncSave flag set after a normal save is read
 * later by GoBackRemainderProcess to decide whether to start a sync send.
 */
#region --- using句 ---
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Component;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
#endregion

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// BLRD002108:ノート詳細画面
    /// </summary>
    public partial class NoteDetailsPage : UserControl, IDisposable
    {
#region ---メソッド---

        /// <summary>
        /// ノートブックを更新します。
        /// </summary>
        private bool UpdateNotebookAsync( bool isOfflineMode )
        {
            // 生成時を保持
            string initNotebookId = this._noteData.DDC_note_notebookId;
            // エラーメッセージ
            string messageContents = null;
            // 変更中ノートデータの状態
            bool forceDispNote = false;
            // ノートブックリスト
            NotebookListData notebookListData = LocalCacheManager.GetNoteListData( this._noteData.DDC_note_notebookId );
            // Only DDCServerException and DDCControlException are caught below and turned into an
            // error dialog; any other exception leaves this method without clearing _IsProcessing.
            try
            {
                NotebookResultEntity nrEntity = null;
                if ( !this._IsSelectAttachment )
                {
                    // The plain overload is used for a normal save; the other branch also passes
                    // the notebook kind taken from the cached list entry for the note's starting
                    // notebook id.
                    nrEntity = NotebookControl.UpdateNoteBookAsync( this._noteData, true );
                }
                else
                {
                    // 添付ファイル選択ダイアログ右クリックメニューから遷移してきた場合
                    nrEntity = NotebookControl.UpdateNoteBookAsync( this._noteData, true, notebookListData.DDC_nlist_notebookKind );
                    // The flag is cleared right after use, so it affects only one save.
                    this._IsSelectAttachment = false;
                }

                // 選択されいているタグでリ競合した場合
                if ( DataControlResultType.NoneUseTag == nrEntity.Result )
                {
                    // タグリスト除去
                    bool forceGetTagList = false;
                    try
                    {
                        // A nonzero return or an exception from the tag list refresh means the
                        // cached tags can't be compared, so no tag is removed and the failure
                        // message is shown below.
                        if ( ListControl.GetTagListAsync() != 0 )
                        {
                            forceGetTagList = true;
                        }
                    }
                    catch
                    {
                        forceGetTagList = true;
                    }

                    bool useDataCorrectionErr = false;
                    if ( !forceGetTagList )
                    {
                        // Removes each tag that already has a permanent id but is no longer in the
                        // refreshed tag cache; tags with a temporary id are kept.
                        foreach ( string tagId in this._noteData.DDC_note_noteTags )
                        {
                            if ( !Numbering.IsTemporaryId( tagId ) && !LocalCacheManager.ContainsTagListData( tagId ) )
                            {
                                this._noteData.DDC_note_remove_tagid( tagId );
                                useDataCorrectionErr = true;
                            }
                        }
                    }

                    // タグデータを取得して、展開に失敗するか、取得できない場合は新規保存する場合でタグを全て解除
                    if ( useDataCorrectionErr )
                    {
                        // The save is retried only if at least one tag was removed; any result
                        // other than Normal, or an exception, counts as failure.
                        try
                        {
                            if ( !this._IsSelectAttachment )
                            {
                                nrEntity = NotebookControl.UpdateNoteBookAsync( this._noteData, true );
                            }
                            else
                            {
                                // 添付ファイル選択ダイアログ右クリックメニューから遷移してきた場合
                                nrEntity = NotebookControl.UpdateNoteBookAsync( this._noteData, true, notebookListData.DDC_nlist_notebookKind );
                                this._IsSelectAttachment = false;
                            }

                            switch ( nrEntity.Result )
                            {
                                case DataControlResultType.Normal:
                                    break;
                                default:
                                    forceGetTagList = true;
                                    break;
                            }
                        }
                        catch
                        {
                            forceGetTagList = true;
                        }
                    }

                    // タグリスト除去失敗実施した場合は、解除できなかったことを通知
                    if ( forceGetTagList )
                    {
                        // Setting the message here keeps the generic result handling below from
                        // overwriting it. If the tag list refreshed but no tag was removed, no
                        // message is set, so the NoneUseTag result falls through to the default
                        // branch below and shows WDVE0049.
                        messageContents = ResourceManager.GetMessage( "WDVE0170" );
                        forceDispNote = true;
                    }
                }

                // NotebookConflict is not an error here; it is turned into a warning below and the
                // saved data is still applied.
                if ( DataControlResultType.Normal != nrEntity.Result && DataControlResultType.NotebookConflict != nrEntity.Result && messageContents == null )
                {
                    forceDispNote = true;
                    switch ( nrEntity.Result )
                    {
                        case DataControlResultType.AuthError:
                            messageContents = ResourceManager.GetMessage( "WDVE0068" );
                            break;
                        case DataControlResultType.CreateNumLimitError:
                            // The number 20000 is formatted into the message as its argument.
                            messageContents = ResourceManager.GetMessage( "WDVE0183", 20000.ToString() );
                            break;
                        case DataControlResultType.StorageAmountUsedError:
                            messageContents = ResourceManager.GetMessage( "WDVE0070" );
                            break;
                        case DataControlResultType.UpdateThreadConflict:
                            messageContents = ResourceManager.GetMessage( "WDVE0071" );
                            break;
                        default:
                            messageContents = ResourceManager.GetMessage( "WDVE0049" );
                            break;
                    }
                }

                // This block runs only for Normal or NotebookConflict, since every other result
                // has already set a message above.
                if ( messageContents == null )
                {
                    if ( DataControlResultType.NotebookConflict == nrEntity.Result )
                    {
                        // A conflict leaves forceDispNote false, so the warning is shown with the
                        // exclamation icon and the method still returns true.
                        messageContents = ResourceManager.GetMessage( "WDVW0006" );
                    }

                    // ノートブックアドレスリストアイテムにノートブックIDを通知
                    this._savedNotebook = true;

                    // 新規作成時はノートブックIDを含めたデータに更新
                    this._noteData = nrEntity.resultNoteData;
                    // The id comes from the returned note data because a newly created notebook
                    // had a temporary id before the save.
                    this._notebookId = this._noteData.DDC_note_notebookId;
                    SessionEntity.RestoreViewNotebookId = this._notebookId;
                    // Replaces the temporary id in _NotebookIdList at the same index, so the list
                    // order stays the same and now holds the real id.
                    if ( Numbering.IsTemporaryId( initNotebookId ) )
                    {
                        int index = this._NotebookIdList.IndexOf( initNotebookId );
                        this._NotebookIdList.RemoveAt( index );
                        this._NotebookIdList.Insert( index, this._notebookId );
                    }

                    NotebookListData savedNotebookListData = LocalCacheManager.GetNoteListData( this._notebookId );
                    // The list entry for the saved id is marked as being edited; if it isn't in
                    // the cache, an error dialog is shown and the method returns false.
                    if ( savedNotebookListData != null )
                    {
                        savedNotebookListData.DDC_nlist_isEditing = true;
                    }
                    else
                    {
                        // The dialog is shown on the Dispatcher and Wait blocks until it closes,
                        // so the cleanup and return run after the user confirms.
                        this.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( () =>
                        {
                            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(
                                MainWindow.GetInstance(),
                                ResourceManager.GetMessage( "WDVE0020" ),
                                ResourceManager.GetMessage( "APP_NAME" ),
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand );
                        } ) ).Wait();
                        Utility.Collect_FullGC();
                        this._IsProcessing = false;
                        return false;
                    }

                    // ノートブック追加で作成したノートブックIDで表示
                    List<string> list = this._noteData.DDC_note_get_all_pageNo();
                    // A saved note with no pages can't be shown, so it ends with the same error
                    // dialog.
                    if ( list.Count == 0 )
                    {
                        this.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( () =>
                        {
                            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(
                                MainWindow.GetInstance(),
                                ResourceManager.GetMessage( "WDVE0020" ),
                                ResourceManager.GetMessage( "APP_NAME" ),
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand );
                        } ) ).Wait();
                        Utility.Collect_FullGC();
                        this._IsProcessing = false;
                        return false;
                    }

                    // The first page number from the list decides which page is displayed after
                    // the save.
                    this._notePageData = this._noteData.DDC_note_get_page( list[0] );
                    if ( this._notePageData == null )
                    {
                        this.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( () =>
                        {
                            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(
                                MainWindow.GetInstance(),
                                ResourceManager.GetMessage( "WDVE0020" ),
                                ResourceManager.GetMessage( "APP_NAME" ),
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand );
                        } ) ).Wait();
                        Utility.Collect_FullGC();
                        this._IsProcessing = false;
                        return false;
                    }

                    // Only the first attachment of the page is looked at; both branches inside the
                    // loop break.
                    if ( this._notePageData.DDC_page_get_all_attachs().Count == 0 )
                    {
                        this._attachStorageFile = null;
                    }
                    else
                    {
                        foreach ( AttachmentPropertyData attachmentProperty in this._notePageData.DDC_page_get_all_attachs() )
                        {
                            StorageFolder noteDirectory = this.GetNoteDir( this._notebookId );
                            if ( noteDirectory != null )
                            {
                                // If the note directory can't be resolved, no attachment file is
                                // kept.
                                this._attachStorageFile = CacheDirectoryAccesor.GetAttachmentFileAsync( noteDirectory, attachmentProperty, false );
                                break;
                            }
                            else
                            {
                                this._attachStorageFile = null;
                                break;
                            }
                        }
                    }

                    // _initAttachFilePath feeds IsCreateNewNotebook, which tests it against
                    // string.Empty.
                    if ( this._attachStorageFile != null )
                    {
                        this._initAttachFilePath = this._attachStorageFile.Path;
                    }
                    else
                    {
                        this._initAttachFilePath = string.Empty;
                    }

                    // The writing page is reloaded so the editor matches the saved note and page.
                    this._writingPage = LocalCacheManager.LoadWritingPageAsync( this._noteData, this._notePageData );

                    // ページ名
                    this.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( () =>
                    {
                        // _savedNotebook is already true here, so the title shown no longer uses
                        // the new-notebook label.
                        this.SetPageTitleText();
                    } ) ).Wait();
                }

                // Only a plain Normal result (not a conflict) marks the note for a sync send on
                // back navigation and notifies the list built for the starting notebook id.
                if ( DataControlResultType.Normal == nrEntity.Result )
                {
                    _isBackSyncSave = true;
                    notebookListData.NotifyViewDataChange();
                }
            }
            catch ( DDCServerException ex )
            {
                // The server's return message and error detail code are formatted into the shown
                // message.
                messageContents = ResourceManager.GetMessage( "WDVE0067", ex.ReturnMessage, ex.ErrorDetailCode );
                forceDispNote = true;
            }
            catch ( DDCControlException )
            {
                messageContents = ResourceManager.GetMessage( "WDVE0068" );
                forceDispNote = true;
            }

            // Errors use the hand icon and return false, so the caller knows the save did not take
            // effect.
            if ( messageContents != null )
            {
                if ( forceDispNote )
                {
                    this.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( () =>
                    {
                        System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(
                            MainWindow.GetInstance(),
                            messageContents,
                            ResourceManager.GetMessage( "APP_NAME" ),
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand );
                    } ) ).Wait();
                    Utility.Collect_FullGC();
                    this._IsProcessing = false;
                    return false;
                }
            }

            // A message without forceDispNote is the conflict warning; the save was applied, so
            // the method returns true.
            if ( messageContents != null && !forceDispNote )
            {
                this.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( () =>
                {
                    System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(
                        MainWindow.GetInstance(),
                        messageContents,
                        ResourceManager.GetMessage( "APP_NAME" ),
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation );
                } ) ).Wait();
                Utility.Collect_FullGC();
                this._IsProcessing = false;
                return true;
            }

            // The success path does the same cleanup as the early returns: a full collection, then
            // clearing _IsProcessing.
            Utility.Collect_FullGC();
            this._IsProcessing = false;
            return true;
        }

        /// <summary>
        /// ノートディレクトリを取得します。（外部ファイル取込時のキャッシュディレクトリから取込むため）
        /// </summary>
        /// <param name="notebookId">ノートID</param>
        /// <returns>ノートディレクトリ</returns>
        private StorageFolder GetNoteDir( string notebookId )
        {
            // Each missing piece (drawer id, current user, user id, drawers directory) returns
            // null; callers then treat the attachment as absent.
            string drawersId = LocalCacheManager.DrawerId;
            if ( drawersId == null || drawersId.Length == 0 )
            {
                return null;
            }

            UserSettingEntity userSetting = UserSettingManager.GetCurrentUser();
            if ( userSetting == null )
            {
                return null;
            }

            string userId = userSetting.UserId;
            if ( userId == null || userId.Length == 0 )
            {
                return null;
            }

            StorageFolder drawersDir = CacheDirectoryAccesor.GetDrawersDirAsync( userId, drawersId );
            if ( drawersDir == null )
            {
                return null;
            }

            // The note directory is looked up under the user's drawers directory, named by the
            // notebook id.
            return CacheDirectoryAccesor.GetNoteDirAsync( drawersDir, notebookId, false );
        }

        /// <summary>
        /// ページのタイトル部を設定する
        /// </summary>
        private void SetPageTitleText()
        {
            // ページのタイトル部を設定
            // 編集時
            if ( this.procClass == ProcClass.Update )
            {
                // In update mode the title is the EditModeLabel text followed directly by the
                // title, with no separator; otherwise the bare title is shown.
                StringBuilder TitleText = new StringBuilder();
                TitleText.AppendFormat( "{0}{1}", ResourceManager.GetMessage( "EditModeLabel" ), this.GetTitleTextEx() );
                this.PageTitle.Text = TitleText.ToString();
            }
            else
            {
                this.PageTitle.Text = this.GetTitleTextEx();
            }
        }

        /// <summary>
        /// Windowタイトルを返却する
        /// </summary>
        /// <returns>Windowタイトル</returns>
        private string GetTitleTextEx()
        {
            string TitleText = string.Empty;
            // A non-empty user title wins; otherwise the new-notebook label is used, or the
            // literal "No Title" for an existing notebook.
            if ( 0 < this.GetTitleText().Length )
            {
                TitleText = this.GetTitleText();
            }
            else
            {
                if ( this.IsCreateNewNotebook( this._notebookId ) )
                {
                    TitleText = ResourceManager.GetMessage( "MainPageNewTitle" );
                }
                else
                {
                    TitleText = "No Title";
                }
            }

            return TitleText;
        }

        /// <summary>
        /// ノートブック新規作成ものの初期表示状態か
        /// </summary>
        /// <param name="notebookId">ノートブックID</param>
        /// <returns>このフォームでノートブックを作成したものは、false</returns>
        private bool IsCreateNewNotebook( string notebookId )
        {
            // Editノートを新規保存した
            if ( this._savedNotebook )
            {
                // Once this page has saved the notebook, it is never treated as a new one again.
                return false;
            }

            // 仮IDで、生成時のページ名・本文・添付ファイルがすべて空の場合は新規ノートブック
            if ( Numbering.IsTemporaryId( notebookId ) &&
                string.Empty == this._initWritingPageTitle &&
                string.Empty == this._initWritingPageBody &&
                string.Empty == this._initAttachFilePath )
            {
                // All three initial values must be exactly string.Empty; a null value does not
                // match, so the method returns false.
                return true;
            }

            return false;
        }

        /// <summary>
        /// ノートブックを移動する
        /// </summary>
        /// <param name="destNotebookId">移動先</param>
        private void MoveNotebookAsync( string destNotebookId )
        {
            // If saving the current note fails, nothing is moved and no state is reset.
            if ( !this.SaveNotebook( true, true, true ) )
            {
                return;
            }

            StorageFile prevAttachStorageFile = null;
            // The temporary attachment is remembered before _attachStorageFile is replaced, so it
            // can be deleted once the destination notebook is displayed.
            if ( this._attachFileInResizeTempDir )
            {
                prevAttachStorageFile = this._attachStorageFile;
            }

            // Listの編集中フラグ解除
            NotebookListData currNotebookListData = LocalCacheManager.GetNoteListData( this._notebookId );
            if ( currNotebookListData != null )
            {
                // The source notebook's list entry stops being marked as edited before the page
                // leaves it.
                currNotebookListData.DDC_nlist_isEditing = false;
            }

            // The notebook being left is remembered before _notebookId changes to the destination.
            this._BeforeViewNotebookId = this._notebookId;
            SessionEntity.RestoreViewNotebookId = destNotebookId;

            // 縮尺を等倍に戻す
            if ( this.ImageScaleSlider.Value != 1d )
            {
                // The slider holds an index into SPAN_ZOOM_FACTOR, not a scale, so the index of
                // the 1f entry is used; if no entry is 1f, the slider is left unchanged.
                int targetIndex = Array.IndexOf( this.SPAN_ZOOM_FACTOR, 1f );
                if ( -1 != targetIndex )
                {
                    // 縮尺
                    this.ImageScaleSlider.Value = targetIndex;
                }
            }

            // Per-note state is reset so tag changes, rotation, attachment selection and the saved
            // flag don't carry over to the destination notebook.
            this._updateTagInfo = false;

            this._IsSelectAttachment = false;
            this._imageAngle = 0;
            this._savedNotebook = false;

            // 移動先のノートブックID
            this._notebookId = destNotebookId;
            SessionEntity.RestoreViewNotebookId = this._notebookId;

            // スピナー表示
            this.StartProgress( ResourceManager.GetMessage( "WDVI0024" ), true );

            InternalResultCode result = InternalResultCode.Normal;
            // GetNoteData runs off the UI thread. On failure it cancels the edit on the Dispatcher
            // and stops the spinner; the continuation still runs but returns at once because
            // result is not Normal.
            Task.Factory.StartNew( () =>
            {
                App.InitThread();
                // The result variable is shared by both closures; the continuation reads it after
                // this task has finished.
                result = this.GetNoteData( this._notebookId, 0 );
                if ( result != InternalResultCode.Normal )
                {
                    this._IsProcessing = false;
                    this.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( () =>
                    {
                        this.Click_EditCancelButton( this, null );
                    } ) ).Wait();
                    Utility.Collect_FullGC();
                    this.StopProgress( false );
                }
            } )
            .ContinueWith( ( tt ) =>
            {
                App.InitThread();

                // スピナー境界
                this.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( () =>
                {
                    if ( result != InternalResultCode.Normal )
                    {
                        return;
                    }

                    // Only an Error result aborts, and it uses the same cancel-and-stop steps as a
                    // load failure.
                    result = this.DisplayNotebook( this._notebookId );
                    if ( result == InternalResultCode.Error )
                    {
                        this._IsProcessing = false;
                        this.Click_EditCancelButton( this, null );
                        Utility.Collect_FullGC();
                        this.StopProgress( false );
                        return;
                    }

                    this.UpdateReadDate();
                    this.InformationAreaSetting();

                    // The old temporary attachment is deleted only after the new notebook is
                    // shown; exceptions from the delete are ignored.
                    if ( this._attachFileInResizeTempDir )
                    {
                        if ( prevAttachStorageFile != null )
                        {
                            try
                            {
                                prevAttachStorageFile.DeleteAsync();
                            }
                            catch
                            {
                            }
                        }

                        this._attachFileInResizeTempDir = false;
                    }

                    Utility.Collect_FullGC();
                    this.StopProgress( false );
                    // After the spinner stops, the layout ratio and the move-notebook button are
                    // refreshed for the new notebook.
                    this.UpdateLeftAndRightRatio();
                    this.DisplayMoveNotebookButton();
                } ) ).Wait();
            } );
        }

        /// <summary>
        /// 最終閲覧日時を更新（メモリのみ）
        /// </summary>
        private void UpdateReadDate()
        {
            // With no notebook id there is no list entry to stamp.
            if ( this._notebookId == null )
            {
                return;
            }

            // The current local time is written in year/month/day and 24-hour hour:minute:second
            // form.
            string readDate = DateTime.Now.ToString( "yyyy/MM/dd HH:mm:ss" );
            NotebookListData notebookListData = LocalCacheManager.GetNoteListData( this._notebookId );
            if ( notebookListData != null )
            {
                notebookListData.DDC_nlist_readDate = readDate;

                // キャッシュ更新
                try
                {
                    // The notebook list cache is saved after the change; a failure here is
                    // ignored, and the new read date stays in memory.
                    LocalCacheManager.SaveNotebookListAsync();
                }
                catch
                {
                    // 記録失敗しても無視
                }
            }
        }

        /// <summary>
        /// 左下のuiを非表示にする
        /// </summary>
        /// <param name="argOnOff"></param>
        private void BusyMode( bool argOnOff )
        {
            // True hides the creation date, left view, splitter and detail text and false shows
            // them again; Hidden keeps their layout space, unlike Collapsed.
            if ( argOnOff )
            {
                this.CreateDate.Visibility = Visibility.Hidden;
                this.LeftView.Visibility = Visibility.Hidden;
                this.Splitter.Visibility = Visibility.Hidden;
                this.gridDetailText.Visibility = Visibility.Hidden;
                this.Splitter.Visibility = Visibility.Hidden;
            }
            else
            {
                this.CreateDate.Visibility = Visibility.Visible;
                this.LeftView.Visibility = Visibility.Visible;
                this.Splitter.Visibility = Visibility.Visible;
                this.Splitter.Visibility = Visibility.Visible;
                this.gridDetailText.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region ---コントロールイベント---

        /// <summary>
        /// 戻るボタンを処理します。
        /// </summary>
        public void GoBack( object sender, RoutedEventArgs e )
        {
            // 処理中にボタンを押させない
            this._IsProcessing = true;

            // The spinner has no message. GoBackAsync runs in a background task, and the
            // continuation runs the UI part on the Dispatcher only when the result is Normal.
            this.StartProgress( "", true );
            InternalResultCode result = InternalResultCode.Normal;
            Task.Factory.StartNew( () =>
            {
                App.InitThread();
                result = this.GoBackAsync( sender, e );
            } )
            .ContinueWith( ( tt ) =>
            {
                App.InitThread();

                // スピナー境界
                this.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( () =>
                {
                    if ( result == InternalResultCode.Normal )
                    {
                        this.GoBackRemainderProcess( sender, e );
                    }

                    // _IsProcessing is cleared and the spinner stopped whatever the result, so the
                    // page accepts input again.
                    this._IsProcessing = false;
                    this.StopProgress( false );
                } ) ).Wait();
            } );
        }

        /// <summary>
        /// GoBack後のUI領域の処理
        /// </summary>
        private void GoBackRemainderProcess( object sender, RoutedEventArgs e )
        {
            // 作業ディレクトリ上の添付ファイルが残っている場合は削除する
            if ( this._attachFileInResizeTempDir )
            {
                // The temporary attachment in the resize work directory is deleted before leaving;
                // delete errors are ignored and the flag is cleared either way.
                if ( this._attachStorageFile != null )
                {
                    try
                    {
                        this._attachStorageFile.DeleteAsync();
                    }
                    catch
                    {
                    }
                }

                this._attachFileInResizeTempDir = false;
            }

            // Leaving the page ends the editing mark on the current notebook's list entry.
            NotebookListData currNotebookListData = LocalCacheManager.GetNoteListData( this._notebookId );
            if ( currNotebookListData != null )
            {
                currNotebookListData.DDC_nlist_isEditing = false;
            }

            // 保存済みで、処理方式が更新以外の場合は自動同期送信を行う
            if ( _isBackSyncSave && this.procClass != ProcClass.Update )
            {
                // 自動同期送信
                if ( Utility.IsOnline() &&
                    SessionEntity.AuthKey != null &&
                    SessionEntity.AuthKey.Length > 0 )
                {
                    // The sync send starts only when online and an auth key is present.
                    SynchronizationControl.StartSaveSyncAsync();
                }

                // The flag is cleared and the change is recorded in the session even when the sync
                // send did not start.
                _isBackSyncSave = false;
                SessionEntity.IsChangeNoteData = true;
            }

            // The page navigates back first, then clears the body text, title, rotation and
            // attachment kept for this note.
            MainWindow.GetInstance().NavigatePreviousPage( null );

            // 保存した情報はクリアしておく
            this.SetBodyText( string.Empty );
            this.SetTitleText( string.Empty );
            this._imageAngle = 0;
            this._attachStorageFile = null;
        }
#endregion
    }
}
