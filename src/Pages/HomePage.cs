/*
 * Builds the home page's tag selector list from the local cache and handles the app bar commands
 * for notes: create, delete, copy, download, sync, search, the photobook page and the memo toggle.
 * The handlers read the current selection from SessionEntity.SelectedNotebookListData and share
 * the _IsProcessing flag. They report progress through the main window and problems through
 * message boxes. Delete, copy and download do their per-note work on a background task, then
 * continue on the UI synchronization context, where errors are reported, the view is rebuilt
 * through UpdateDataView and _IsProcessing is cleared. Delete and download may first check the
 * login with CertificationControl, which can lead to a LoginDialog or to offline handling.
 * InitTagInfo fills _BrowseTagList in a fixed order (the all-notes entry, then system tags, then
 * user tags) and picks _CurrentBrowseTag from the id saved in the session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Threading;

using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;
using DataControlResultType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.DataControlResultType;
using NotebookSyncStatus = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.NotebookSyncStatus;
using TagSyncStatus = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.TagSyncStatus;
using ServicerIdType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.ServicerIdType;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    // 起動画面
    public partial class HomePage : UserControl, IDisposable
    {

        #region UI初期化

        /// <summary>
        /// タググリッド初期化処理
        /// </summary>
        private void InitTagInfo()
        {
            // The list and the selection are both reset first, so a second call rebuilds them from
            // scratch instead of appending to the earlier entries.
            _BrowseTagList = new List<BrowseTagData>();
            _CurrentBrowseTag = null;

            // 稼働数単位で使う数
            int active = LocalCacheManager.GetNotebookList().GetInternalNotebookData().Values.Where(target =>
            {
                // Null entries in the cache's value collection are skipped, not counted.
                if (target == null)
                {
                    return false;
                }

                // Notes waiting for deletion or being deleted stay in the cache but are left out
                // of active, which becomes the all-notes count; three cached notes with one in
                // WaitDelete give active 2.
                switch (target.DDC_nlist_status)
                {
                    case NotebookSyncStatus.WaitDelete:
                    case NotebookSyncStatus.UnderDelete:
                        return false;
                    default:
                        return true;
                }
            }).Count();

            // 変える前のサイズ
            _TextDots = 0;

            // The all-notes label is measured with the same font size and style as the tag labels,
            // so _TextDots starts from its width before any tag is compared.
            Size size = MeasureString(ResourceManager.GetMessage("SpecialTagAll"), TAG_SELECT_FONT_SIZE, TAG_SELECT_FONT_STYLE);
            // Rounding up means the compared width is never smaller than the measured one.
            double new_siz = Math.Ceiling(size.Width);

            // _TextDots becomes the widest tag label in whole pixels, capped at 190. Labels 84.3
            // and 120.0 wide give 85 and then 120. A 212.7-wide label gives 190. The same rule
            // repeats for system and user tags below.
            if (_TextDots < new_siz)
            {
                // A label exactly at TAG_SELECT_MAX_WIDTH_TEXT is taken as measured; anything
                // wider is replaced by the cap, and _TextDots never decreases within one call.
                if (TAG_SELECT_MAX_WIDTH_TEXT >= new_siz)
                {
                    _TextDots = new_siz;
                }
                else
                {
                    _TextDots = TAG_SELECT_MAX_WIDTH_TEXT;
                }
            }

            #region SpecialTagを初期化
            // The all-notes entry uses the fixed id "-1", which is compared with the session's
            // saved id just below to restore this choice; it is neither a system tag nor editable.
            _AllBrowseTag = new BrowseTagData()
            {
                TagId = "-1",
                TagText = ResourceManager.GetMessage("SpecialTagAll"),
                NotebookNum = active,
                IsSystemTag = false,
                IsEditable = false
            };

            // Because the list was just reset, this entry always sits at index 0 of
            // _BrowseTagList.
            _BrowseTagList.Add(_AllBrowseTag);

            #endregion SpecialTagを初期化
            if (SessionEntity.HomePageBrowseTagId == "-1")
            {
                // This selection is only provisional: a later system or user tag match overwrites
                // _CurrentBrowseTag.
                _CurrentBrowseTag = _AllBrowseTag;
            }

            #region SystemTagを初期化
            //SystemTag
            foreach (var sysTagId in SessionEntity.GetSystemTagIdList())
            {
                // System tag ids come from the session and each is looked up in the local cache;
                // an id with no cached tag is skipped, so it neither adds a row nor affects
                // _TextDots.
                TagListData sysTag = LocalCacheManager.GetTagListData(sysTagId);
                if (sysTag != null)
                {
                    //タグリストを更新

                    size = MeasureString(sysTag.DDC_tlist_tagText, TAG_SELECT_FONT_SIZE, TAG_SELECT_FONT_STYLE);

                    new_siz = Math.Ceiling(size.Width);

                    if (_TextDots < new_siz)
                    {
                        if (TAG_SELECT_MAX_WIDTH_TEXT >= new_siz)
                        {
                            _TextDots = new_siz;
                        }
                        else
                        {
                            _TextDots = TAG_SELECT_MAX_WIDTH_TEXT;
                        }
                    }

                    // NotebookNum comes from the tag's own note list in the cache, not from the
                    // active count used for the all-notes entry.
                    BrowseTagData sysBrowseTag = new BrowseTagData()
                    {
                        TagId = sysTagId,
                        TagText = sysTag.DDC_tlist_tagText,
                        NotebookNum = sysTag.DDC_tlist_get_TagUseNoteDataList().Count,
                        IsSystemTag = true,
                        IsEditable = false
                    };

                    // System tags follow the all-notes entry in the order the session returns
                    // their ids.
                    _BrowseTagList.Add(sysBrowseTag);

                    // A system tag becomes current when its id is the session's saved id or
                    // appears in the tag's DDC_tlist_temporaryTagId collection; when several tags
                    // match, the last one wins.
                    if (SessionEntity.HomePageBrowseTagId == sysTagId || sysTag.DDC_tlist_temporaryTagId.Contains(sysTagId))
                    {
                        _CurrentBrowseTag = sysBrowseTag;
                    }
                }
            }
            #endregion SystemTagを初期化

            #region UserTagを初期化
            //UserTag
            foreach (var usrTag in LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => !item.DDC_tlist_IsSystemTag && item.DDC_tlist_status != TagSyncStatus.WaitDelete && item.DDC_tlist_status != TagSyncStatus.UnderDelete).OrderByDescending(item => item.DDC_tlist_isFavoriteTag).ThenBy(item => item.DDC_tlist_tagText).ToArray())
            {
                //タグリストを更新
                size = MeasureString(usrTag.DDC_tlist_tagText, TAG_SELECT_FONT_SIZE, TAG_SELECT_FONT_STYLE);
                // The same whole-pixel width rule applies to user tag labels, so the widest label
                // over all three groups decides _TextDots.
                new_siz = Math.Ceiling(size.Width);

                if (_TextDots < new_siz)
                {
                    if (TAG_SELECT_MAX_WIDTH_TEXT >= new_siz)
                    {
                        _TextDots = new_siz;
                    }
                    else
                    {
                        _TextDots = TAG_SELECT_MAX_WIDTH_TEXT;
                    }
                }

                // User tags reach this point only when they are not system tags and are not
                // waiting for or under deletion. They come favorites first, then by text, and the
                // ToArray snapshot fixes that order before the loop body runs.
                BrowseTagData browseTag = new BrowseTagData()
                {
                    TagId = usrTag.DDC_tlist_tagId,
                    TagText = usrTag.DDC_tlist_tagText,
                    NotebookNum = usrTag.DDC_tlist_get_TagUseNoteDataList().Count,
                    IsSystemTag = false,
                    IsEditable = true
                };

                // User tags therefore always come after every system tag in _BrowseTagList.
                _BrowseTagList.Add(browseTag);

                //セッションにインポートされているタグを検索、選択する
                if (SessionEntity.HomePageBrowseTagId == usrTag.DDC_tlist_tagId || usrTag.DDC_tlist_temporaryTagId.Contains(SessionEntity.HomePageBrowseTagId))
                {
                    // A user tag matches when its id equals the saved id or when its temporary-id
                    // collection contains the saved id, so a saved temporary id still selects the
                    // tag; the last match wins.
                    _CurrentBrowseTag = browseTag;
                }
            }
            #endregion UserTagを初期化

            // With no match anywhere, for example when the saved id belongs to a tag now waiting
            // for deletion, the selection falls back to the all-notes entry, so _CurrentBrowseTag
            // is never null on return.
            if (_CurrentBrowseTag == null)
            {
                _CurrentBrowseTag = _AllBrowseTag;
            }
        }

        #endregion UI初期化

        #region データ表示処理

        /// <summary>
        /// プログレス表示開始
        /// </summary>
        /// <param name="message"></param>
        private void StartProgress(string message, bool isHiddenAppbar = true)
        {
            // isHiddenAppbar defaults to true; delete and download pass false for their
            // login-check step.
            MainWindow.GetInstance().StartProgress(message, isHiddenAppbar);
        }

        private void StopProgress(bool isError = false)
        {
            // isError is passed through unchanged; every caller in this file uses the default.
            MainWindow.GetInstance().StopProgress(isError);
        }

        /// <summary>
        /// 新規ノート作成
        /// </summary>
        /// <param name="sender">呼出し元アイテム</param>
        /// <param name="args">ルートイベントトライアング</param>
        public void Click_CreateNoteAppBarButton(object sender, RoutedEventArgs args)
        {
            // A click that arrives while another command holds _IsProcessing is ignored.
            if (this._IsProcessing)
            {
                return;
            }

            try
            {
                // The flag is cleared in finally once Show returns, even if building or showing
                // the dialog throws; the chosen note type arrives later through
                // OnNoteTypeSelectFinish.
                this._IsProcessing = true;
                CreateNewNoteDialog dialog = new CreateNewNoteDialog(this.CreateNoteAppBarButton);
                dialog.OnNoteTypeSelectFinish += this.OnNoteTypeSelectFinish;
                dialog.Show();
            }
            finally
            {
                this._IsProcessing = false;
            }
        }

        /// <summary>
        /// 削除
        /// </summary>
        /// <param name="sender">呼出し元アイテム</param>
        /// <param name="args">ルートイベントトライアング</param>
        public void Click_DeleteNoteAppBarButton(object sender, RoutedEventArgs args)
        {   
            // The handler does nothing unless the delete button is visible.
            if (DeleteNoteAppBarButton.Visibility != Visibility.Visible)
            {
                return;
            }
            string errorMsg = null;

            this._IsProcessing = true;

            List<NotebookListData> selectListData = SessionEntity.SelectedNotebookListData;
            // With nothing selected the flag is released and no confirmation appears.
            if (selectListData.Count == 0)
            {
                this._IsProcessing = false;
                return;
            }

            // Focus goes back to the list grid before the modal confirmation is shown.
            SetFocusListGrid();

            // 4772:【Pocket】ノート削除確認メッセージの種類が適切でない
            MessageBoxResult result = System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI0006", selectListData.Count.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            // Only Yes continues; No is the default result passed to the box, and any other result
            // releases the flag and stops.
            if (MessageBoxResult.Yes != result)
            {
                this._IsProcessing = false;
                return;
            }

            //削除対象が全て仮IDの場合はオフラインで処理する
            bool isTemporaryCheck = true;

            // Offline deletion is chosen only when every selected id is temporary; the first id
            // that is not temporary ends the scan. An empty selection never gets here because of
            // the count check above.
            foreach (NotebookListData listData in selectListData)
            {
                if (!Numbering.IsTemporaryId(listData.DDC_nlist_notebookId))
                {
                    isTemporaryCheck = false;
                    this._IsProcessing = false;
                    break;
                }
            }

            bool isOfflineMode;

            if (isTemporaryCheck)
            {
                // When every selected id is temporary, the login check is skipped entirely.
                isOfflineMode = true;
            }
            else
            {
                //ログインチェック
                this.StartProgress(ResourceManager.GetMessage("WDVI0013"), false);

                // Normal is only a starting value; the switch below reads loginResult only when
                // LoginCheckAsync returned without throwing.
                DataControlResultType loginResult = DataControlResultType.Normal;

                errorMsg = null;
                try
                {
                    // Each exception type maps to its own message, and any of them ends the
                    // command after the progress display is stopped and the flag is released.
                    loginResult = CertificationControl.LoginCheckAsync();
                }
                catch (DDCServerException ex)
                {   //サーバー処理エラー
                    errorMsg = ResourceManager.GetMessage("WDVE0051", ex.ReturnMessage, ex.ErrorDetailCode);
                }
                catch (DDCControlException ex)
                {   //業務制御処理エラー
                    errorMsg = ResourceManager.GetMessage("WDVE0140", ex.Message);
                }
                catch (Exception ex)
                {   //予期しないエラー
                    errorMsg = ResourceManager.GetMessage("WDVE0050", ex.Message);
                }

                if (errorMsg != null)
                {
                    System.Windows.MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    this.StopProgress();
                    this._IsProcessing = false;
                    return;
                }

                // The login result decides the mode: Normal deletes online, Offline deletes
                // offline, AuthError depends on the stored auth key and the login dialog, and any
                // other value shows WDVE0052 and stops.
                switch (loginResult)
                {
                    case DataControlResultType.Normal: //ログインに成功した。
                        isOfflineMode = false;
                        break;

                    case DataControlResultType.AuthError:
                        // 認証エラー
                        if ((SessionEntity.AuthKey == null) || (SessionEntity.AuthKey.Length == 0))
                        {
                            // With a null or empty stored auth key no login dialog is shown and
                            // deletion goes ahead offline.
                            isOfflineMode = true;
                        }
                        else
                        {
                            LoginDialog loginDlg = new LoginDialog(false);
                            loginDlg.ShowDialog();
                            LoginControl.LoginResultType retLogin = loginDlg.LoginResult;
                            // Cancelling the login dialog (result None) falls back to offline
                            // deletion instead of aborting; any other result deletes online.
                            if (LoginControl.LoginResultType.None == retLogin)
                            {
                                isOfflineMode = true;
                            }
                            else
                            {
                                isOfflineMode = false;
                            }
                        }
                        break;

                    case DataControlResultType.Offline:
                        isOfflineMode = true;
                        break;

                    default:
                        System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0052"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        this.StopProgress();
                        this._IsProcessing = false;
                        return;
                }
            }

            // The deletion progress message is shown with isHiddenAppbar true, unlike the
            // login-check step above.
            this.StartProgress(ResourceManager.GetMessage("WDVI0025"), true);

            // Both counters are written only by the background loop and read only in the
            // continuation, which runs after the loop has finished.
            int syncNoteNum = 0;
            int deleteNum = 0;

            Task.Factory.StartNew(() =>
            {
                foreach (NotebookListData listData in selectListData)
                {
                    if (listData == null)
                    {
                        continue;
                    }

                    try
                    {
                        DataControlResultType result;
                        // The flag passed to DeleteNoteBookAsync is the single offline mode chosen
                        // above, the same for every note in the selection.
                        if (isOfflineMode)
                        {
                            result = NotebookControl.DeleteNoteBookAsync(listData.DDC_nlist_notebookId, true);
                        }
                        else
                        {
                            result = NotebookControl.DeleteNoteBookAsync(listData.DDC_nlist_notebookId, false);
                        }
                        // 同期中のノートは削除されずに残る
                        if (result == DataControlResultType.UpdateThreadConflict)
                        {
                            // A note held by a running sync counts as not deleted, and the loop
                            // moves on to the next note.
                            syncNoteNum++;
                            continue;
                        }
                        deleteNum++;
                    }
                    catch (DDCServerException)
                    {   //サーバー処理エラー
                        // A server error for one note is counted the same way and does not stop
                        // the loop.
                        syncNoteNum++;
                    }
                    catch (DDCMessageException ex)
                    {   // 業務制御処理メッセージ表示エラー
                        // A message, control or other exception ends the loop at that note: later
                        // notes are not attempted, and the continuation reports only the error,
                        // not the counters.
                        throw ex;
                    }
                    catch (DDCControlException ex)
                    {   //業務制御処理エラー
                        // The control error is rewrapped with message WDVE0141 and keeps its
                        // detail code.
                        throw new DDCControlException(ResourceManager.GetMessage("WDVE0141", ex.Message), ex.ErrorDetailCode);
                    }
                    catch (Exception ex)
                    {   //予期しないエラー
                        throw new Exception(ResourceManager.GetMessage("WDVE0054", ex.Message));
                    }
                }

            }).ContinueWith((previousTask) =>
            {
                // This continuation runs on the UI context captured by
                // FromCurrentSynchronizationContext at the ContinueWith call, so the message boxes
                // and view updates below run on that thread.
                this.StopProgress();

                // Only the first flattened exception is reported, and the method returns before
                // UpdateDataView, so the view is not rebuilt on this path.
                if (null != previousTask.Exception)
                {
                    foreach (Exception ex in previousTask.Exception.Flatten().InnerExceptions)
                    {
                        if (ex is DDCMessageException)
                        {
                            System.Windows.MessageBox.Show(MainWindow.GetInstance(), ex.Message, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            this._IsProcessing = false;
                            return;
                        }
                        else if (ex is DDCControlException)
                        {
                            // Control errors are shown inside WDVE0053, so a message already
                            // wrapped as WDVE0141 is nested a second time.
                            System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0053", ex.Message), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            this._IsProcessing = false;
                            return;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0054", ex.Message), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            this._IsProcessing = false;
                            return;
                        }
                    }
                }

                // syncNoteNum holds notes the server refused or the sync holds, and deleteNum holds
                // notes removed.
                // With five selected and two refused, WDVI0008 gets 2 and 3. With all five
                // refused, WDVE0032 gets 5.
                if (syncNoteNum > 0)
                {
                    if (deleteNum > 0)
                    {   //一部成功
                        System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI0008", syncNoteNum.ToString(), deleteNum.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {   //1つも成功しなかった
                        System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0032", syncNoteNum.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                // Every outcome without an exception reaches this rebuild, which also drops notes
                // that are gone or being deleted from the selection.
                this.UpdateDataView();

                this.SetFocusListGrid();

                // UpdateDataView has already cleared the flag before FinishSynchromized; it is
                // cleared here a second time, after focus has moved.
                this._IsProcessing = false;
            },
            TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// コピー
        /// </summary>
        /// <param name="sender">呼出し元アイテム</param>
        /// <param name="args">ルートイベントトライアング</param>
        private void Click_CopyNoteAppBarButton(object sender, RoutedEventArgs args)
        {
            string errorMsg = null;
            List<NotebookListData> selectNoteList = SessionEntity.SelectedNotebookListData;
            // An empty selection returns before the advantage button is disabled or a task is
            // started.
            if (selectNoteList.Count == 0)
            {
                this._IsProcessing = false;
                return;
            }

            this._IsProcessing = true;
            // AdvantageAppBarButton stays disabled for the whole copy and is re-enabled in the
            // continuation on both the error and the success path.
            AdvantageAppBarButton.IsEnabled = false;
            Task.Factory.StartNew(() =>
            {
                foreach (NotebookListData listData in selectNoteList)
                {
                    try
                    {
                        // Temporary-id notes are copied with true and the others with false; the
                        // mode is chosen per note, unlike delete, where one mode applies to every
                        // note.
                        if (Numbering.IsTemporaryId(listData.DDC_nlist_notebookId))
                        {
                            NotebookControl.CopyNoteBookAsync(listData, true);
                        }
                        else
                        {
                            NotebookControl.CopyNoteBookAsync(listData, false);
                        }
                    }
                    catch (DDCServerException ex)
                    {   //サーバー処理エラー
                        // Server errors are turned into control exceptions that carry WDVE0051 and
                        // the detail code, so the continuation shows them inside WDVE0010.
                        throw new DDCControlException(ResourceManager.GetMessage("WDVE0051", ex.ReturnMessage, ex.ErrorDetailCode), ex.ErrorDetailCode, false);
                    }
                    catch (DDCMessageException ex)
                    {   // 業務制御処理メッセージ表示エラー
                        throw ex;
                    }
                    catch (DDCControlException ex)
                    {   //業務制御処理エラー
                        throw ex;
                    }
                    catch (Exception ex)
                    {   //予期しないエラー
                        // Any failure stops the loop at that note, and nothing here undoes the
                        // copies already made for earlier notes.
                        throw new Exception(ResourceManager.GetMessage("WDVE0009", ex.Message));
                    }
                }
            }).ContinueWith((previousTask) =>
            {
                // Unlike delete, the report loop breaks instead of returning, so after the first
                // message the view is still rebuilt, the button re-enabled and the flag cleared.
                if (null != previousTask.Exception)
                {
                    foreach (Exception ex in previousTask.Exception.Flatten().InnerExceptions)
                    {
                        if (ex is DDCMessageException)
                        {
                            System.Windows.MessageBox.Show(MainWindow.GetInstance(), ex.Message, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            break;
                        }
                        else if (ex is DDCControlException)
                        {
                            System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0010", ex.Message), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            break;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0009", ex.Message), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                            break;
                        }
                    }
                }
                this.UpdateDataView();
                this.AdvantageAppBarButton.IsEnabled = true;
                this.SetFocusListGrid();
                this._IsProcessing = false;
            },
            TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// 表示データ更新
        /// </summary>
        private void UpdateDataView()
        {
            // 一覧から消えたノートは選択から外す
            foreach (NotebookListData listData in SessionEntity.SelectedNotebookListData.ToList())
            {
                // The loop walks a ToList snapshot, so removing entries from the session's
                // selection inside it does not disturb the enumeration.
                NotebookListData cacheData = LocalCacheManager.GetNoteListData(listData.DDC_nlist_notebookId);
                // A note counts as gone when the cache no longer has it or marks it as waiting for
                // or under deletion, the same statuses InitTagInfo leaves out of the all-notes
                // count.
                if (cacheData == null || cacheData.DDC_nlist_status == NotebookSyncStatus.WaitDelete || cacheData.DDC_nlist_status == NotebookSyncStatus.UnderDelete)
                {
                    SessionEntity.RemoveSelectedNotebookListData(listData);
                }
            }

            // 同期完了時と同じくキャッシュから一覧を作り直す
            this._IsProcessing = false;
            // Because the flag is cleared first, FinishSynchromized always runs with _IsProcessing
            // false; the delete and copy continuations clear it again afterwards.
            this.FinishSynchromized();
        }

        /// <summary>
        /// 同期ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void Click_SyncAppBarButton(object sender, RoutedEventArgs args)
        {
            // When the sync button is hidden nothing happens; this command neither checks nor sets
            // _IsProcessing and shows no progress.
            if (SyncAppBarButton.Visibility != Visibility.Visible)
            {
                return;
            }

            DataControlResultType result = DataControlResultType.Normal;

            string errorMsg = null;

            // 同期実施開始処理
            try
            {
                // Each failure becomes one of three messages and ends the command; the result is
                // examined only when StartManualSyncAsync returned normally.
                result = SynchronizationControl.StartManualSyncAsync();
            }
            catch (DDCServerException ex)
            {   //サーバー処理エラー
                errorMsg = ResourceManager.GetMessage("WDVE0064", ex.ReturnMessage, ex.ErrorDetailCode);
            }
            catch (DDCControlException ex)
            {   //業務制御処理エラー
                errorMsg = ResourceManager.GetMessage("WDVE0142", ex.Message);
            }
            catch (Exception ex)
            {   //予期しないエラー
                errorMsg = ResourceManager.GetMessage("WDVE0063", ex.Message);
            }

            if (errorMsg != null)
            {
                System.Windows.MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            switch (result)
            {
                case DataControlResultType.AuthError: // 認証エラー
                    // On an auth error the user is asked to log in again, and cancelling (None)
                    // ends the command without a message.
                    LoginDialog loginDlg = new LoginDialog(false);
                    loginDlg.ShowDialog();
                    LoginControl.LoginResultType retLogin = loginDlg.LoginResult;

                    // 5002:【H26_BT2】ログインキャンセル時に続けて同期処理がそのままキャンセルされていない
                    if (LoginControl.LoginResultType.None == retLogin)
                    {
                        return;
                    }

                    //再ログイン後再同期実施
                    try
                    {
                        // The retry swallows every exception and returns silently, as does any
                        // result other than Normal, so a second failure shows no message.
                        result = SynchronizationControl.StartManualSyncAsync();
                    }
                    catch
                    {
                        return;
                    }

                    if (result != DataControlResultType.Normal)
                    {
                        return;
                    }
                    break;

                case DataControlResultType.UnknownUserId: //ユーザ未登録
                    // An unknown user and an offline state each show their own error and end the
                    // command.
                    System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0066"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;

                case DataControlResultType.Offline:
                    System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0065"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;

                case DataControlResultType.Normal:
                    // Normal needs nothing more here, and any result not listed leaves the switch
                    // the same way, without a message.
                    break;

            }
        }

        /// <summary>
        /// 検索
        /// </summary>
        /// <param name="sender">呼出し元アイテム</param>
        /// <param name="args">ルートイベントトライアング</param>
        public void Click_SearchAppBarButton(object sender, RoutedEventArgs args)
        {
            // Opens SearchPage with this page's state, handing over RecoveryCache as the recovery
            // handler and null as the parameter list.
            MainWindow.GetInstance().NavigatePage(typeof(SearchPage), null, this.GetPageState(), false, new MainWindow.RecoveryPageEventHandler(this.RecoveryCache));
        }

        /// <summary>
        /// ダウンロード
        /// </summary>
        /// <param name="sender">呼出し元アイテム</param>
        /// <param name="args">ルートイベントトライアング</param>
        private void Click_DownloadAppBarButton(object sender, RoutedEventArgs args)
        {
            string errorMsg = null;

            List<NotebookListData> selectDataList = SessionEntity.SelectedNotebookListData;

            // When nothing is selected the method returns before any progress is shown.
            if (selectDataList.Count == 0)
            {
                this._IsProcessing = false;
                return;
            }

            this.StartProgress(ResourceManager.GetMessage("WDVI0028"), false);

            //未ダウンロード添付ファイルが存在するか
            //Trueの場合→ログインチェック
            bool isAttShare = false;
            // The login check runs when at least one non-null selected note has
            // DDC_nlist_isNeedAttDownload false; null entries are ignored.
            foreach (NotebookListData selectData in selectDataList)
            {
                if (selectData != null && !selectData.DDC_nlist_isNeedAttDownload)
                {
                    isAttShare = true;
                    break;
                }
            }

            DataControlResultType loginResult = DataControlResultType.Normal;
            if (isAttShare)
            {
                // WDVI0013 is shown while the check runs, and StopProgress is called right after
                // it, before the result or any error is handled.
                this.StartProgress(ResourceManager.GetMessage("WDVI0013"), false);

                errorMsg = null;
                try
                {
                    loginResult = CertificationControl.LoginCheckAsync();
                }
                catch (DDCServerException ex)
                {   //サーバー処理エラー
                    errorMsg = ResourceManager.GetMessage("WDVE0091", ex.ReturnMessage, ex.ErrorDetailCode);
                }
                catch (DDCControlException ex)
                {   //業務制御処理エラー
                    errorMsg = ResourceManager.GetMessage("WDVE0144", ex.Message);
                }
                catch (Exception ex)
                {   //予期しないエラー
                    errorMsg = ResourceManager.GetMessage("WDVE0090", ex.Message);
                }

                this.StopProgress();

                if (errorMsg != null)
                {
                    System.Windows.MessageBox.Show(MainWindow.GetInstance(), errorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    this._IsProcessing = false;
                    return;
                }

                // Normal and a completed re-login continue; a cancelled re-login, Offline and any
                // other result end the command, the last two with an error message.
                switch (loginResult)
                {
                    case DataControlResultType.Normal: //ログインに成功した。
                        break;

                    case DataControlResultType.AuthError: // 認証エラー
                        LoginDialog loginDlg = new LoginDialog(false);
                        loginDlg.ShowDialog();
                        LoginControl.LoginResultType retLogin = loginDlg.LoginResult;
                        if (retLogin == LoginControl.LoginResultType.None)
                        {
                            this._IsProcessing = false;
                            return;
                        }
                        break;

                    case DataControlResultType.Offline: //オフライン時にログインチェックを実施
                        System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0093"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        this._IsProcessing = false;
                        return;

                    default:
                        System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0092"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        this._IsProcessing = false;
                        return;
                }
            }

            //ダウンロード フォルダ選択
            UserSettingEntity userEntity = UserSettingManager.GetCurrentUser();

            // Without a current user the command ends silently.
            if (userEntity == null)
            {
                this._IsProcessing = false;
                this.StopProgress();
                return;
            }

            StorageFolder cacheFolder = null;

            try
            {
                // A failure to get the user's cache folder is swallowed and handled like a missing
                // folder, which ends the command silently.
                cacheFolder = CacheDirectoryAccesor.GetUserCacheDirAsync(userEntity.UserId, false);
            }
            catch
            {
            }

            if (cacheFolder == null)
            {
                this._IsProcessing = false;
                this.StopProgress();
                return;
            }

            // The folder saved in the session is offered first, and the user's Pictures folder is
            // the fallback when none is stored.
            string path = SessionEntity.FolderPath;

            if (path == null)
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }

            System.Windows.Forms.FolderBrowserDialog folderSel = new System.Windows.Forms.FolderBrowserDialog();
            folderSel.Description = ResourceManager.GetMessage("LABEL_SELECT_FOLDER");
            folderSel.RootFolder = Environment.SpecialFolder.Desktop; //デスクトップルート
            folderSel.SelectedPath = path;//マイピクチャーにデフォルトフォルダ
            folderSel.ShowNewFolderButton = true;

            StorageFolder outFolder = null;

            // A folder is used only when the dialog returns OK, and cancelling ends the command
            // with no message. A path from which no StorageFolder can be built shows WDVE0138.
            if (folderSel.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

                try
                {
                    outFolder = new StorageFolder(folderSel.SelectedPath);
                }
                catch
                {
                }

                if (outFolder == null)
                {
                    System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0138"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    this._IsProcessing = false;
                    this.StopProgress();
                    return;
                }
            }
            else
            {
                this._IsProcessing = false;
                this.StopProgress();
                return;
            }

            // The same WDVE0138 message is shown when the chosen folder fails the write-access
            // check.
            if (!Utility.CheckWriteAccessAsync(outFolder))
            {
                System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0138"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                this._IsProcessing = false;
                this.StopProgress();
                return;
            }

            //ダウンロード フォルダパス保存
            if (outFolder.Name != null)
            {
                // Name is stored when it is non-null, otherwise Path; when both are null the
                // session keeps its previous value.
                SessionEntity.FolderPath = outFolder.Name;
            }
            else if (outFolder.Path != null)
            {
                SessionEntity.FolderPath = outFolder.Path;
            }

            // The progress dialog starts at 0 of maxCount; with three selected notes WDVI0014
            // receives "3" and "0".
            int maxCount = selectDataList.Count;
            int current = 0;
            bool isDownloaded = false;
            ProgressDialog progress = new ProgressDialog(0, maxCount, ResourceManager.GetMessage("WDVI0014", maxCount.ToString(), current.ToString()));
            // The dialog is shown through the dispatcher and closed by EndAllDownload in the
            // continuation, which runs on the UI context.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // BeginInvoke queues ShowDialog instead of calling it here, so this handler goes
                // on to start the download task and does not block on the modal dialog.
                progress.ShowDialog();
            }));

            // isDownloaded is set by DoAllDongwload on the background thread and read only in the
            // continuation, after the task has finished.
            Task.Factory.StartNew(() =>
            {
                //1件毎にファイルダウンロード処理
                isDownloaded = this.DoAllDongwload(selectDataList, cacheFolder, outFolder, progress);

            }).ContinueWith((previousTask) =>
            {
                // StopProgress runs first on both paths; on the error path the progress dialog is
                // closed here and EndAllDownload is not called.
                this.StopProgress();

                if (previousTask.Exception != null)
                {
                    // Only the first flattened exception is shown before returning.
                    progress.Close();
                    foreach (var e in previousTask.Exception.Flatten().InnerExceptions)
                    {
                        System.Windows.MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0089", e.Message), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        this._IsProcessing = false;
                        return;
                    }
                }

                // 進捗ダイアログを閉じて結果を表示
                this.EndAllDownload(progress, isDownloaded);

                this._IsProcessing = false;
            },
            TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// スクラブブック作成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Click_ServicerAppBarButton(object sender, RoutedEventArgs args)
        {
            // Nothing happens when the servicer cache is missing or another command holds
            // _IsProcessing.
            if (LocalCacheManager.ServicerListCache == null)
            {
                return;
            }

            if (this._IsProcessing)
            {
                return;
            }

            ServicerListData itemData = null;

            // The first supported servicer whose id converts to Digibook is chosen; other
            // supported ids are skipped, and with none found the command does nothing.
            foreach (ServicerListData servicerListData in LocalCacheManager.ServicerListCache.Servicers)
            {
                if (DDCCode.IsSupportServicer(servicerListData.ServicerId))
                {
                    ServicerIdType servicerId = DDCCode.String2ServicerIdType(servicerListData.ServicerId);

                    if (ServicerIdType.Digibook == servicerId)
                    {
                        itemData = servicerListData;
                        break;
                    }
                }
            }

            if (itemData == null)
            {
                return;
            }

            List<object> parameters = new List<object>();
            // Its servicer id is the only navigation parameter for PhotobookPage, passed with this
            // page's state and RecoveryCache.
            parameters.Add(itemData.ServicerId);
            MainWindow.GetInstance().NavigatePage(typeof(PhotobookPage), parameters, this.GetPageState(), false, new MainWindow.RecoveryPageEventHandler(this.RecoveryCache));
        }

        /// <summary>
        /// メモ表示切替処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Click_CommentOnAppBarButton(object sender, RoutedEventArgs args)
        {
            //ビューがリスト形式の時は機能不要
            if (!SessionEntity.IsHomePageViewMemoSummary) return;

            //子アイテム確認
            if (this.noteListPanel == null) return;

            // Past the guard the flag is true, so this toggle always sets it to false; when the
            // flag is already false the handler returns at the first check.
            SessionEntity.IsHomePageViewMemoSummary = !SessionEntity.IsHomePageViewMemoSummary;

            //再描画
            this.noteListPanel.ControlComment();

            // The app bar buttons are refreshed after the panel redraw, and focus then moves to
            // the comment-off button.
            this.UpdateAppbarButton();

            //フォーカス移動
            CommentOffAppBarButton.Focus();
        }

        #endregion データ表示処理
    }
}
