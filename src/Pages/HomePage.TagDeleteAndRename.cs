using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages;
using DataControlResultType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.DataControlResultType;
using NotebookSyncStatus = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.NotebookSyncStatus;
using TagSyncStatus = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.TagSyncStatus;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// ホームページクラス
    /// </summary>
    public partial class HomePage : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>
        /// タグ削除処理（非同期処理）
        /// </summary>
        /// <param name="beforeTagData">削除タグ情報</param>
        private void DeleteTagAsync(BrowseTagData beforeTagData)
        {
            bool isReSortAndDisplay = false;
            try
            {
                Action errorCallback = null;
                MessageBoxResult dialogResult =
                    MessageBox.Show(MainWindow.GetInstance(),
                        ResourceManager.GetMessage("WDVI0034"),
                        ResourceManager.GetMessage("APP_NAME"),
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No);
                // The dialog defaults to No, so closing it any way other than choosing Yes cancels
                // the delete.
                if (MessageBoxResult.Yes != dialogResult)
                {
                    // 処理中状態をfalseに戻して処理を終了
                    _IsProcessing = false;
                    return;
                }

                // ハイブリッド処理の準備などを行う
                StartProgress(ResourceManager.GetMessage("WDVI0032"), true);

                // 削除するタグIDを検索
                var targetTagId = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == beforeTagData.TagText).Select(item => item.DDC_tlist_tagId);
                // The tag is looked up by its text, not by its id. When no tag matches, the
                // finally block stops the progress and clears _IsProcessing.
                if (targetTagId.Count() == 0)
                {
                    return;
                }
                // When several tags share the same text, only the first one in dictionary order is
                // deleted.
                var tagId = targetTagId.ToArray()[0];

                // ファボタグ文字列を取得
                var favoriteTagText = DDCCode.GetFavoriteTagText();

                // 削除対象のタグがお気に入りタグか
                var isFavoriteTag = beforeTagData.TagText == favoriteTagText;

                // 削除対象のタグIDをもつノートブックリストを取得
                var noteIds = LocalCacheManager.GetTagListData(tagId);
                // Sync is suspended only when at least one note uses the tag; a tag with no notes
                // goes straight to the tag list update.
                if (noteIds != null && 0 < noteIds.DDC_tlist_get_TagUseNoteDataList().Count)
                {
                    // 同期停止
                    SynchronizationControl.SuspendAllSyncAndWait(false);

                    // ノートブックリスト更新 + ノートブック更新
                    var saveFlag = false;
                    foreach (var data in noteIds.DDC_tlist_get_TagUseNoteDataList())
                    {
                        var noteId = data.NotebookId;
                        NotebookListData noteList = null;
                        // Notes whose list entry cannot be taken for update are skipped. A true
                        // result is always paired with ReleaseNotebookListUpdate in the finally
                        // below.
                        if (LocalCacheManager.GetUpdateNoteListData(noteId, ref noteList))
                        {
                            try
                            {
                                // ノートブック更新
                                NoteData note = null;
                                try
                                {
                                    note = LocalCacheManager.LoadNotebookDataAsync(noteId);
                                    // Load and save failures are swallowed, so the favorite flag
                                    // and the list save below still happen for that note.
                                    if(note != null)
                                    {
                                        // 対象タグを削除
                                        note.DDC_note_remove_tagid(tagId);

                                        // 登録・削除待ちでなければ更新待ちにする
                                        switch(noteList.DDC_nlist_status)
                                        {
                                            // Notes waiting for or undergoing registration or
                                            // deletion keep their status, so a pending register or
                                            // delete is not turned into an update.
                                            case NotebookSyncStatus.WaitRegist:
                                            case NotebookSyncStatus.UnderRegist:
                                            case NotebookSyncStatus.WaitDelete:
                                            case NotebookSyncStatus.UnderDelete:
                                                break;

                                            default:
                                                noteList.SetStatus(NotebookSyncStatus.WaitUpdate);
                                                break;
                                        }

                                        LocalCacheManager.SaveNotebookDataAsync(note);
                                    }
                                }
                                catch
                                {
                                }

                                // お気に入りを削除している場合はノートリストのお気に入りを未使用状態に
                                if( isFavoriteTag == true )
                                {
                                    noteList.DDC_nlist_isFavorite = false;
                                }

                                // ノートリスト更新
                                if( note != null )
                                {
                                    var isUseTag = false;
                                    // The remaining tags are scanned after the deleted tag was
                                    // removed from the note. Tags missing from the cache, tags
                                    // being deleted, system tags and the favorite tag do not count
                                    // as in use.
                                    foreach (var tagid in note.DDC_note_noteTags)
                                    {
                                        // 対象のタグ名を取得
                                        var tag = LocalCacheManager.GetTagListData(tagid);
                                        if (tag != null)
                                        {
                                            // 削除待ち・削除中のタグは対象外
                                            switch (tag.DDC_tlist_status)
                                            {
                                                case TagSyncStatus.WaitDelete:
                                                case TagSyncStatus.UnderDelete:
                                                    // This continue belongs to the foreach, so the next
                                                    // tag is examined.
                                                    continue;
                                            }

                                            // システムタグまたはお気に入りタグなら対象外
                                            if( tag.DDC_tlist_IsSystemTag == true )
                                            {
                                                continue;
                                            }
                                            if (tag.DDC_tlist_tagText == favoriteTagText)
                                            {
                                                continue;
                                            }

                                            // システムタグとお気に入り以外のタグがあったら使用中
                                            isUseTag = true;
                                            break;
                                        }
                                    }
                                    if (noteList.DDC_nlist_isUseTag != isUseTag)
                                    {
                                        noteList.DDC_nlist_isUseTag = isUseTag;
                                    }
                                }

                                // This is set even when the note failed to load, because the list
                                // entry may still have had its favorite flag changed.
                                saveFlag = true;
                            }
                            finally
                            {
                                LocalCacheManager.ReleaseNotebookListUpdate(noteId);
                            }
                        }
                    }

                    if (saveFlag)
                    {
                        // The notebook list is saved once, after all affected notes have been
                        // processed.
                        LocalCacheManager.SaveNotebookListAsync();
                    }

                    // 同期再開
                    SynchronizationControl.ResumeSync();
                }

                // タグリスト更新
                var ret = DataControlResultType.Normal;
                string errorMsg = null;
                try
                {
                    // The tag itself is deleted only after the notes that used it have been
                    // updated.
                    ret = TagControl.DeleteTagAsync(tagId, true);
                }
                catch (DDCControlException e)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0156", e.Message);
                }
                catch (Exception e)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0151", e.Message);
                }
                // An exception message takes priority; result codes are mapped only when no
                // exception occurred.
                if (errorMsg == null)
                {
                    switch (ret)
                    {
                        case DataControlResultType.Normal:
                            // 正常終了
                            break;

                        case DataControlResultType.NoneTagCache:
                        case DataControlResultType.UnknownUserId:
                            errorMsg = ResourceManager.GetMessage("WDVE0155");
                            break;

                        // SystemTagCanNotDeleted and any unlisted result share the same generic
                        // message.
                        case DataControlResultType.SystemTagCanNotDeleted:
                        default:
                            errorMsg = ResourceManager.GetMessage("WDVE0153");
                            break;
                    }
                }
                if (errorMsg != null)
                {
                    // Wait blocks this worker until the dialog is dismissed. The tag then stays in
                    // _BrowseTagList, and the finally block stops the progress.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, errorCallback = new Action(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(),
                                errorMsg,
                                ResourceManager.GetMessage("APP_NAME"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                    })).Wait();
                    return;
                }

                // 現在表示中のタグの削除だった場合は「すべて」タグを表示
                if ((object)_CurrentBrowseTag == (object)beforeTagData)
                {
                    // The progress is restarted with a new message because the whole note list is
                    // about to be rebuilt.
                    StartProgress(ResourceManager.GetMessage("WDVI0009"), true);

                    // ストアデータを再作成
                    _StoreData = new List<NotebookListData>();
                    // The all-tags selection is recorded as "-1", and the same value is written to
                    // the user settings below.
                    SessionEntity.HomePageBrowseTagId = "-1";
                    // isReSortAndDisplay becomes true only when at least one note is kept. With no
                    // notes, no re-sort runs and the finally block ends the progress.
                    foreach (var noteId in LocalCacheManager.GetNotebookIdList())
                    {
                        // ノートブックリストを1件取得
                        var listData = LocalCacheManager.GetNoteListData(noteId);
                        if(listData.DDC_nlist_status == NotebookSyncStatus.WaitDelete
                        || listData.DDC_nlist_status == NotebookSyncStatus.UnderDelete)
                        {
                            // 削除対象外
                            continue;
                        }
                        // リストに追加
                        _StoreData.Add(listData);

                        // 並び替えが走る
                        isReSortAndDisplay = true;
                    }

                    // _CurrentBrowseTag must point to the all-tags entry before InitTagInfo runs
                    // and before the button is updated from it.
                    _CurrentBrowseTag = _AllBrowseTag;
                    InitTagInfo();

                    // メインウィンドウにタグ選択「すべて」状態を通知
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, errorCallback = new Action(() =>
                    {
                        MainWindow.GetInstance().SelectTagCustomButton.Content = _CurrentBrowseTag.TagText;
                        MainWindow.GetInstance().SelectTagCustomButton.Tag = _CurrentBrowseTag.NumLabel;
                        MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new ToolTip { Content = _CurrentBrowseTag.TagText };
                    })).Wait();

                    // ユーザー設定ファイルに保存
                    try
                    {
                        // ユーザー情報の保存
                        var userEntity = UserSettingManager.GetCurrentUser();
                        // A failure to save the user settings is ignored and does not undo the
                        // delete.
                        if (userEntity != null)
                        {
                            userEntity.HomePageBrowseTagId = SessionEntity.HomePageBrowseTagId;
                            UserSettingManager.SaveAsync(userEntity);
                        }
                    }
                    catch { }
                }

                // リストから削除
                _BrowseTagList.Remove(beforeTagData);

                // 並び替えと再描画
                if (isReSortAndDisplay)
                {
                    // The finally block stops the progress only when SortList returns false; when
                    // it returns true, the progress is left running.
                    isReSortAndDisplay = SortList(false);
                }

                // 同期
                if (Utility.IsOnline() && SessionEntity.AuthKey != null && 0 < SessionEntity.AuthKey.Length)
                {
                    // 随時保存同期
                    SynchronizationControl.StartSaveSyncAsync();
                }
            }
            finally
            {
                // Without an online connection and a non-empty auth key, the deletion stays local
                // until a later sync.
                if (isReSortAndDisplay == false)
                {
					// ブラウズノートがゼロ件からの表示切り替えなどで SortListが再描画しないなら、ここで終了させる
                    StopProgress(false);
                }
                _IsProcessing = false;
            }
        }

        /// <summary>
        /// タグ名更新処理（非同期処理）
        /// </summary>
        /// <param name="beforeTagData">更新対象タグ情報</param>
        /// <param name="newName">変更後のタグ名</param>
        private void RenameTagAsync(BrowseTagData beforeTagData, string newName)
        {
            // 変更後のタグ名のチェック
            if( newName == null || newName.Length == 0 )
            {
                // This return happens before the try, so neither _IsProcessing nor the progress is
                // touched on this path.
                return;
            }

            try
            {
                Action errorCallback = null;

                // ハイブリッド処理の準備などを行う
                StartProgress(ResourceManager.GetMessage("WDVI0033"), true);

                // 更新するタグIDを検索
                var targetTagId = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == beforeTagData.TagText).Select(item => item.DDC_tlist_tagId);
                // The tag is found by its old text, and only the first match is renamed.
                if (targetTagId.Count() == 0)
                {
                    return;
                }
                var trueTagId = targetTagId.ToArray()[0];

                // タグリスト更新
                var ret = DataControlResultType.Normal;
                string errorMsg = null;
                try
                {
                    // The rename is applied before the favorite flags are changed. When it fails,
                    // no notebook flag is changed.
                    ret = TagControl.UpdateTagAsync(trueTagId, newName, true);
                }
                catch (DDCControlException e)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0162", e.Message);
                }
                catch (Exception e)
                {
                    errorMsg = ResourceManager.GetMessage("WDVE0157", e.Message);
                }
                if( errorMsg == null )
                {
                    switch (ret)
                    {
                        case DataControlResultType.Normal:
                            // 正常終了
                            break;

                        case DataControlResultType.NoneTagCache:
                        case DataControlResultType.UnknownUserId:
                            errorMsg = ResourceManager.GetMessage("WDVE0161");
                            break;

                        // A name that clashes with another tag gets its own message.
                        case DataControlResultType.TagConflict:
                            errorMsg = ResourceManager.GetMessage("WDVE0172");
                            break;

                        // Update conflicts and already-registered results share a warning message
                        // rather than an error.
                        case DataControlResultType.UpdateThreadConflict:
                        case DataControlResultType.AlreadyRegistered:
                            errorMsg = ResourceManager.GetMessage("WDVW0015");
                            break;

                        case DataControlResultType.NotebookConflict:
                        case DataControlResultType.SystemTagCanNotDeleted:
                        default:
                            errorMsg = ResourceManager.GetMessage("WDVE0162");
                            break;
                    }
                }
                if (errorMsg != null)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, errorCallback = new Action(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(),
                                errorMsg,
                                ResourceManager.GetMessage("APP_NAME"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                    })).Wait();
                    _IsProcessing = false;
                    StopProgress(false);
                    return;
                }

                // ファボタグ文字列を取得
                var favoriteTagText = DDCCode.GetFavoriteTagText();

                // 名前変更対象のタグ名か新しいタグ名がファボのタグ名か
                var isAnyFavoriteTags = beforeTagData.TagText == favoriteTagText || newName == favoriteTagText;
                // Favorite flags change only when the favorite tag is renamed away or another tag
                // is renamed to the favorite name. Sync is suspended only in those cases.
                if (isAnyFavoriteTags)
                {
                    // 同期停止
                    SynchronizationControl.SuspendAllSyncAndWait(false);

                    // 新しいタグ名が特殊タグ「ファボ」ならノートブックリストの
                    // お気に入りフラグを「true」に、それ以外なら「false」にする
                    var tagListData = LocalCacheManager.GetTagListData(trueTagId);
                    if (tagListData != null)
                    {
                        var saveFlag = false;
                        foreach( var noteTag in tagListData.DDC_tlist_get_TagUseNoteDataList() )
                        {
                            NotebookListData listData = null;
                            if( LocalCacheManager.GetUpdateNoteListData( noteTag.NotebookId, ref listData ) )
                            {
                                try
                                {
                                    // ノートブック更新
                                    listData.DDC_nlist_isFavorite = (newName == favoriteTagText);
                                    saveFlag = true;
                                }
                                finally
                                {
                                    LocalCacheManager.ReleaseNotebookListUpdate(noteTag.NotebookId);
                                }
                            }
                        }
                        if (saveFlag)
                        {
                            try
                            {
                                // A failure to save the list is ignored, and the rename itself is
                                // not rolled back.
                                LocalCacheManager.SaveNotebookListAsync();
                            }
                            catch { }
                        }

                    }

                    // 同期再開
                    SynchronizationControl.ResumeSync();
                }

                // タグ情報の名称だけ差し替え
                InitTagInfo();

                // タグ画面の表示対応
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, errorCallback = new Action(() =>
                {
                    // InitTagInfo has just refreshed the tag names, so the button shows the
                    // current tag under its new text.
                    MainWindow.GetInstance().SelectTagCustomButton.Content = _CurrentBrowseTag.TagText;
                    MainWindow.GetInstance().SelectTagCustomButton.Tag = _CurrentBrowseTag.NumLabel;
                    MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new ToolTip { Content = _CurrentBrowseTag.TagText };
                })).Wait();

                // 同期
                if (Utility.IsOnline() && SessionEntity.AuthKey != null && 0 < SessionEntity.AuthKey.Length)
                {
                    // 随時保存同期
                    SynchronizationControl.StartSaveSyncAsync();
                }
                StopProgress(false);
            }
            finally
            {
                StopProgress(false);
                _IsProcessing = false;
            }
        }

        /// <summary>
        /// Measures the text as one left-to-right line in the current culture; the brush does not
        /// affect the size.
        /// </summary>
        private Size MeasureString(string text, double fontSize, string typeFace)
        {
            var ft = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface(typeFace),
                fontSize, Brushes.White);
            return new Size(ft.Width, ft.Height);
        }

        /// <summary>
        /// 一定時間待機後にアドバンテージボタンを有効化
        /// </summary>
        /// <param name="task">先行タスク</param>
        private void EnableAdvantageAppBarButtonLater(Task task)
        {
            // The first task only waits, and the continuation then enables the button on the UI
            // thread.
            Task.Factory.StartNew(new Action(() =>
            {
                App.InitThread();
                // The button stays disabled for about one second after this call.
                Thread.Sleep(1000);
            })).ContinueWith(new Action<Task>(t =>
            {
                // ContinueWith is given no options, so the button is enabled even if the waiting
                // task faults.
                App.InitThread();
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    AdvantageAppBarButton.IsEnabled = true;
                })).Wait();
            }));
        }
    }
}
