using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Control = System.Windows.Controls.Control;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Threading;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    // [ノート詳細画面]
    public partial class NoteDetailsPage : UserControl, IDisposable
    {

        // 添付ファイル編集選択完了処理
        private void OnAttachmentEditSelectFinish(DDCCode.AttachmentEditKindType result)
        {
            // Maps the edit choice onto the same handlers the buttons use, passing null sender and
            // args; neither handler reads them. Any other enum value does nothing.
            switch (result)
            {
                // ファイル変更を指示された
                case DDCCode.AttachmentEditKindType.SelectFile:
                    // The handler's own guards still apply, so in view mode or while
                    // `_IsProcessing` is set this call returns without opening the dialog.
                    Click_SelectAttachmentData(null, null);
                    break;

                // ファイルを削除する
                case DDCCode.AttachmentEditKindType.DeleteFile:
                    Click_DeleteAttachmentCommand(null, null);
                    break;
            }
        }

        //  Favoriteアプリケーションバーボタンクリックイベント
        private void Click_FavoriteAppBarButton(object sender, RoutedEventArgs args)
        {
            // 回転中は何もしない
            if (_IsProcessing)
            {
                // The flag is set below on the UI thread before the task starts, so a second click
                // that arrives before the task runs is already refused here.
                return;
            }

            // Set here and again inside the first UI step; it is cleared only on the
            // creation-failure path or after the tag update finishes.
            _IsProcessing = true;
            // Everything below runs on a pool thread. Each `BeginInvoke(...).Wait()` waits for its
            // UI action to finish, so the start indicator, animation, icon swap, tag change and
            // display refresh happen strictly in that order.
            Task.Factory.StartNew(() =>
            {

                // タスクのスレッド初期化
                App.InitThread();

                // 回転開始
                Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        // Shows the main window's favorite indicator; `StopFavoriteVisible`
                        // further down hides it again once the tag has been changed.
                        MainWindow.GetInstance().StartFavoriteVisible();
                        _IsProcessing = true;

                    })).Wait();

                //「お気に入り」タグのタグテキストを取得
                String favoriteTagText = DDCCode.GetFavoriteTagText();

                //ローカルキャッシュから「お気に入り」タグを取得
                var list = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == favoriteTagText);

                // Ends up as either a newly created tag or the first cached tag whose text equals
                // the favorite tag text; its `DDC_tlist_tagId` is what gets added to or removed
                // from the note.
                TagListData favoriteTagData;

                // `Count()` runs the `Where` filter over the cached tags, and `ToArray()` in the
                // else branch runs it again to pick the first match.
                if (list.Count() == 0)
                {
                    //「お気に入り」タグが1つも存在しない場合

                    // タグの新規作成
                    favoriteTagData = TagControl.CreateNewTagAsync(favoriteTagText, null);
                    // A null result aborts the toggle: the error is shown and the flag is cleared.
                    // `_isFavorite`, the buttons and the note's tags stay as they were.
                    if (favoriteTagData == null)
                    {
                        // 「お気に入り」タグの新規作成要求に失敗した場合（最大タグ数に達している場合や同タグ名のタグが削除されていない場合などが考えられる）
                        //- エラーメッセージを表示
                        Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                            {
                                // The message text is looked up with 1000 passed as its format
                                // argument.
                                MessageBox.Show(
                                    MainWindow.GetInstance(),
                                    ResourceManager.GetMessage("WDVE0184", 1000.ToString()),
                                    ResourceManager.GetMessage("APP_NAME"),
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                            })).Wait();

                        //回転終了
                        _IsProcessing = false;
                        // Returning here skips the animation and the tag change entirely.
                        StopProgress(false);
                        return;
                    }

                    //お気に入りフラグ：true
                    favoriteTagData.DDC_tlist_isFavoriteTag = true;

                    //ローカルキャッシュタグリクエスト状態：登録待ち
                    favoriteTagData.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;

                }
                else
                {
                    //「お気に入り」タグが1つでも存在する場合

                    //存在するタグの1つ目を対象とする
                    favoriteTagData = list.ToArray()[0];
                }

                // アニメーションはUIスレッド上で実施する
                Dispatcher.BeginInvoke(
                 System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                 {
                     //お気に入り状態ならアニメーションを戻し、そうでなければアニメーションをスタートさせる
                     if (_isFavorite)
                     {
                         // `_isFavorite` still holds the state before this click. A note that is
                         // currently favorite gets the animation reset; one that is not gets it
                         // started.
                         AnimationHelper.ResetFavoriteAnimation(
                             MainWindow.GetInstance().FavoriteGrid);
                     }
                     else
                     {
                         AnimationHelper.SetFavoriteAnimation(
                             MainWindow.GetInstance().FavoriteGrid);
                     }

                 })).Wait();

                //アニメーションの終了待ち
                while (AnimationHelper.IsRuntime)
                {
                    // Polls every 100 ms on the background thread until `AnimationHelper` reports
                    // the animation finished. The UI thread stays free to run the animation
                    // meanwhile.
                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                }

                // From here `_isFavorite` is the new state, and both the icon swap and the tag
                // change follow it. For example, false becomes true: the plain button collapses,
                // the "on" button shows, and the tag id is added to the note.
                _isFavorite = !_isFavorite;

                //アニメーションが完了したら表示アイコンの切り替え処理
                Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    if (_isFavorite)
                    {
                        // Exactly one of the two favorite buttons is visible at any time, chosen
                        // by `_isFavorite`.
                        FavoriteAppBarButton.Visibility = Visibility.Collapsed;
                        FavoriteOnAppBarButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        FavoriteAppBarButton.Visibility = Visibility.Visible;
                        FavoriteOnAppBarButton.Visibility = Visibility.Collapsed;
                    }

                })).Wait();


                // The tag id is added to or removed from `_noteData` on the background thread,
                // after the icons already show the new state.
                if (_isFavorite)
                {
                    // 「お気に入り」タグをノートに付与する
                    _noteData.DDC_note_add_tagid(favoriteTagData.DDC_tlist_tagId);
                }
                else
                {
                    //「お気に入り」タグをノートから削除する
                    _noteData.DDC_note_remove_tagid(favoriteTagData.DDC_tlist_tagId);
                }


                // 回転終了
                Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        // Clearing `_IsProcessing` inside the UI step means a new click can only
                        // be accepted after the indicator has been hidden.
                        MainWindow.GetInstance().StopFavoriteVisible();
                        _IsProcessing = false;

                    })).Wait();

                // タグ表示更新
                Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        // Redraws the note's tag display so it reflects the tag just added or
                        // removed.
                        updateTagDisplay();
                    })).Wait();


            });


        }


        //「<」ボタンクリック（前のノートに戻る）
        public void Click_PreviousPageCommand(object sender, RoutedEventArgs args)
        {
            // 前のノートリンクが隠蔽されていれば無効な動作とする
            if (Visibility.Collapsed == PreviousPageAppBarButton.Visibility)
            {
                // A collapsed previous button means there is no earlier notebook to go to, so
                // keyboard or command invocations are ignored too.
                return;
            }

            // 回転中は何もしない
            if (_IsProcessing)
            {
                return;
            }

            // The `for (;;)` loop runs once; every path ends in `break`, so it works as a block
            // that can be left early.
            _IsProcessing = true;
            for (; ; )
            {
                int currentId = 0;
                string currentNotebookId = null;
                // Walks `_NotebookIdList`, remembering the id seen just before the current one.
                // For the list A, B, C with current C, the loop stops at C with
                // `currentNotebookId` = B and `currentId` = 2.
                foreach (string notebookId in _NotebookIdList)
                {
                    if (notebookId == _notebookId)
                    {
                        break;
                    }
                    currentNotebookId = notebookId;
                    currentId++;
                }
                // Zero means the current notebook is first in the list, or the list is empty, so
                // there is nothing to move back to. If `_notebookId` is not in the list, the loop
                // runs out with `currentNotebookId` holding the last entry.
                if (currentId == 0)
                {
                    break;
                }
                // `_IsProcessing` is cleared as soon as `MoveNotebookAsync` returns.
                MoveNotebookAsync(currentNotebookId);
                break;
            }
            _IsProcessing = false;
        }

        //「>」ボタンクリック（次のノートに進む）
        public void Click_NextPageCommand(object sender, RoutedEventArgs args)
        {
            // 次のノートリンクが隠蔽されていれば無効な動作とする
            if (Visibility.Collapsed == NextPageAppBarButton.Visibility)
            {
                // A collapsed next button means there is no later notebook, so the action is
                // ignored.
                return;
            }

            // 回転中は何もしない
            if (_IsProcessing)
            {
                return;
            }

            // Like the previous-button handler, `_IsProcessing` is held only for the duration of
            // the search and the `MoveNotebookAsync` call.
            _IsProcessing = true;
            for (; ; )
            {
                int currentId = 0;
                string nextNotebookId = null;
                // Finds the current notebook's index and takes the entry after it. For A, B, C
                // with current B, `currentId` = 1 and `nextNotebookId` = C. With current C,
                // `currentId` = 2 meets Count − 1 and no id is taken.
                foreach (string notebookId in _NotebookIdList)
                {
                    if (notebookId == _notebookId)
                    {
                        if (currentId >= _NotebookIdList.Count - 1)
                        {
                            break;
                        }
                        nextNotebookId = _NotebookIdList[currentId + 1];
                        break;
                    }
                    currentId++;
                }
                // Repeats the bounds test outside the `foreach`, because the inner `break` only
                // leaves the `foreach`. If `_notebookId` is missing, `currentId` reaches Count,
                // which also stops the move.
                if (currentId >= _NotebookIdList.Count - 1)
                {
                    break;
                }
                MoveNotebookAsync(nextNotebookId);
                break;
            }
            _IsProcessing = false;
        }


        // 添付ファイル画像ボタンクリックイベント
        public void Click_SelectAttachmentData(object sender, RoutedEventArgs args)
        {
            // 添付ファイル領域の表示が抑制されていれば無効な動作とする
            if (DDCCode.MainPageModeType.ViewMode == _Mode)
            {
                // In view mode the attachment cannot be changed, so the dialog is never opened.
                return;
            }

            // 回転中は何もしない
            if (_IsProcessing)
            {
                return;
            }
            // Every early return below clears this flag again and calls `Utility.Collect_FullGC`
            // before leaving.
            _IsProcessing = true;

            // メンバー区分判定処理

            string folderPath;
            StorageFile attachStorageFile = null;

            // メンバー区分情報を取得
            DDCCode.CFJMemberClassType memberClass = DDCCode.CFJMemberClassType.Basic;
            // The member class defaults to Basic when no user is set or the lookup throws. It
            // selects the dialog filter, the supported-type check and the maximum file size below.
            try
            {
                UserSettingEntity user = UserSettingManager.GetCurrentUser();
                if (user != null)
                {
                    memberClass = user.MemberClass;
                }
            }
            catch { }

            // 保存先を取得
            {
                // `SessionEntity.FolderPath` carries the last used folder between selections;
                // before the first successful pick it is null and the Pictures folder is used.
                folderPath = SessionEntity.FolderPath;
                if (folderPath == null)
                {
                    // 保存先がなければデフォルト値を設定する
                    folderPath = Environment.GetFolderPath(
                            Environment.SpecialFolder.MyPictures);
                }
            }

            // ファイルダイヤログを起動
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = DDCCode.GetSupportFileFilter(memberClass);
                dialog.InitialDirectory = folderPath;

                // `ShowDialog` returns a nullable bool; a cancelled dialog yields false and leaves
                // `attachStorageFile` null, which the next check turns into a quiet return.
                if ((bool)dialog.ShowDialog())
                {
                    attachStorageFile = new StorageFile(dialog.FileName);
                }
                dialog = null;
            }

            // ファイル選択されていなければ抜ける
            if (attachStorageFile == null)
            {
                Utility.Collect_FullGC();
                _IsProcessing = false;
                return;
            }

            // サポート対象ファイルの形式チェック
            if (!DDCCode.IsSupportFile(memberClass, attachStorageFile.Name))
            {
                //サポート対象外の形式が選択された場合はエラーメッセージを、そうでない場合はそのファイルを使用する。
                MessageBox.Show(
                    MainWindow.GetInstance(),
                    ResourceManager.GetMessage("WDVE5001"),
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Utility.Collect_FullGC();
                _IsProcessing = false;
                return;
            }

            // ファイルサイズを確認
            UInt64 fileSize = 0;
            // The size is taken from an opened read stream. Any exception while opening or reading
            // it is reported with a message and ends the selection.
            try
            {
                using (IRandomAccessStream stream = attachStorageFile.OpenReadAsync())
                {
                    fileSize = stream.Size;
                }

            }
            catch
            {
                MessageBox.Show(
                    MainWindow.GetInstance(),
                    ResourceManager.GetMessage("WDVE0180"),
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                Utility.Collect_FullGC();
                _IsProcessing = false;
                return;
            }

            // 次回ファイル選択時用の保存先を保持
            {
                // The folder is remembered as soon as the file could be opened, before the size
                // limit check. A file rejected as too large still sets the next dialog's start
                // folder.
                string path = Path.GetDirectoryName(attachStorageFile.Path);
                if (path != null)
                {
                    SessionEntity.FolderPath = path;
                }
            }

            // アップロード可能ファイルサイズであるか
            DDCCode.MimeType mimeType = DDCCode.FileName2MimeType(attachStorageFile.Name);
            // The limit depends on both member class and the MIME type derived from the name. A
            // file of exactly the limit passes, one byte more is rejected, and an empty file is
            // always rejected.
            UInt64 maxFileSize = DDCCode.GetSupportFileSize(memberClass, mimeType);
            if (fileSize == 0 || maxFileSize < fileSize)
            {
                MessageBox.Show(
                    MainWindow.GetInstance(),
                    ResourceManager.GetMessage("WDVW5006"),
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Utility.Collect_FullGC();
                _IsProcessing = false;
                return;
            }

            //前回写真ファイルをリサイズしていた際の処理
            bool orgAttachFileInResizeTempDir = _attachFileInResizeTempDir;
            StorageFile resizedStorageFile;
            try
            {

                // リサイズ情報を取得
                NotebookListData notebookListData = LocalCacheManager.GetNoteListData(_notebookId);
                // A non-null result is a new file in the resize work folder that this page now
                // owns. Null means no resize was done and the user's original file is used
                // directly.
                resizedStorageFile = ImageControl.Resize(attachStorageFile, notebookListData);
                if (resizedStorageFile == null)
                {
                    resizedStorageFile = attachStorageFile;
                    _attachFileInResizeTempDir = false;
                }
                else
                {
                    _attachFileInResizeTempDir = true;
                }

            }
            catch (OutOfMemoryException) //画像が大きすぎてメモリ不足
            {
                MessageBox.Show(
                               MainWindow.GetInstance(),
                               ResourceManager.GetMessage("WDVE5006"),
                               ResourceManager.GetMessage("APP_NAME"),
                               MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Utility.Collect_FullGC();
                _IsProcessing = false;
                return;
            }
            catch
            {
                //画像形式が認識されなかった場合はリサイズを行わないようにする。この場合、サポート形式のファイルが選択された際は動作する。
                resizedStorageFile = attachStorageFile;
                _attachFileInResizeTempDir = false;
            }

            //写真ファイルを画面に表示する
            bool ret = DisplayAttachmentFile(resizedStorageFile);
            if (ret == false)
            {
                //写真ファイルの表示に失敗した場合、一つ前の設定に戻す。
                _attachFileInResizeTempDir = orgAttachFileInResizeTempDir;

                Utility.Collect_FullGC();
                _IsProcessing = false;
                return;
            }

            //ここまで来たら写真ファイルの表示に成功したので、前回写真ファイルを削除する。
            if (orgAttachFileInResizeTempDir && (_attachStorageFile != null) && (_attachStorageFile.Path != resizedStorageFile.Path))
            {
                try
                {
                    //前回写真ファイルが存在したら削除する
                    _attachStorageFile.DeleteAsync();
                }
                catch
                {
                    //このタイミングでは前回写真ファイル削除の処理失敗はあきらめます
                }
            }


            // `_updateAttachFile` marks the attachment as changed. The new file's rotation starts
            // from 0, and the image angle is reset accordingly.
            _updateAttachFile = true;
            _attachStorageFile = resizedStorageFile;
            _imageAngle = 0;

            // 添付変更をしたのでノートに合わせた画像の初期回転状態を戻す
            _initImageAngle = 0;

            // 添付変更をしたのでノートに合わせた表示倍率を初期値にする
            if (ImageScaleSlider.Value != 1.0)
            {
                // The slider value is an index into SPAN_ZOOM_FACTOR, not a factor. If INITIAL_ZOOM_FACTOR is not
                // in the array, the slider is left as it is.
                int index = Array.IndexOf(SPAN_ZOOM_FACTOR, INITIAL_ZOOM_FACTOR);
                if (index != -1)
                {
                    ImageScaleSlider.Value = index;
                }
            }


            // 添付画像の詳細情報を取得表示
            try
            {
                // If the file's details cannot be shown, editing is abandoned: auto-save stops,
                // the left view is hidden, a message appears, and `Click_EditCancelButton`
                // navigates back, removing the note from the cache when it is new.
                DisplayAttachmentInfo(_attachStorageFile);
            }
            catch (Exception)
            {

                StopAutoSave();
                LeftView.Visibility = Visibility.Collapsed;

                MessageBox.Show(
                            MainWindow.GetInstance(),
                            ResourceManager.GetMessage("WDVE0048"),
                            ResourceManager.GetMessage("APP_NAME"),
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);

                Utility.Collect_FullGC();

                _IsProcessing = false;
                Click_EditCancelButton(this, null);
                return;
            }

            // ファイルを選択したので、削除などと同じフラグを立てる。
            _IsSelectAttachment = true;

            // タイトルもなかったらとファイル名を使用
            {
                // An empty title is filled from the name of the file the user picked, not the
                // resized copy, cut to its first 255 characters. A 300-character name keeps
                // characters 0 to 254.
                string title;
                if (GetTitleText().Length == 0)
                {
                    if (255 < attachStorageFile.Name.Length)
                    {
                        // 末尾を切って設定
                        title = attachStorageFile.Name.Substring(0, 255);
                    }
                    else
                    {
                        title = attachStorageFile.Name;
                    }
                    SetTitleText(title);
                }
            }

            // 編集中は実施日時は現在日時で上書きする
            UpdateCreateDateText();

            // Reached only after a fully successful selection; the flag is cleared after
            // collection as on every other exit.
            Utility.Collect_FullGC();

            _IsProcessing = false;
        }

        // 添付画像の削除ボタンクリックイベント
        public void Click_DeleteAttachmentCommand(object sender, RoutedEventArgs args)
        {
            // 回転中は何もしない
            if (_IsProcessing)
            {
                return;
            }

            // Guards the confirmation dialog and the file deletion against a second click.
            _IsProcessing = true;

            {
                // No is the default button, and any answer other than Yes (No or closing the box)
                // leaves the attachment in place.
                MessageBoxResult result = MessageBox.Show(
                    MainWindow.GetInstance(),
                    ResourceManager.GetMessage("WDVI0041"),
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (result != MessageBoxResult.Yes)
                {
                    Utility.Collect_FullGC();
                    _IsProcessing = false;
                    return;
                }
            }
            //リサイズファイルの場合は削除処理を加える
            if (_attachFileInResizeTempDir == true)
            {
                if (_attachStorageFile != null)
                {
                    try
                    {//リサイズ済み写真ファイルが存在している場合は削除する
                        _attachStorageFile.DeleteAsync();
                    }
                    catch
                    { //このタイミングでは削除処理失敗はあきらめます
                    }
                }
                _attachFileInResizeTempDir = false;
            }

            // Marks the attachment as changed and drops the reference, so a later save sees the
            // note without an attachment.
            _updateAttachFile = true;
            _attachStorageFile = null;

            // ファイルのパスをMIMEタイプ等の情報のクリアする
            NotebookListData notebookListData = LocalCacheManager.GetNoteListData(_notebookId);
            notebookListData.DDC_nlist_mimeType = DDCCode.MimeType.Unknown;
            notebookListData.DDC_nlist_shoteDate = "";

            // 削除したので編集画面に戻す
            bool ret = DisplayAttachmentFile(_attachStorageFile);
            if (ret == true)
            {
                RotateAttachmentButton.Visibility = Visibility.Collapsed;
                ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                SeeUriButton.Visibility = Visibility.Collapsed;
                EditPanel.Visibility = Visibility.Collapsed;
                ImageScallPanel.Visibility = Visibility.Collapsed;
                // 添付画像領域
                DisplayEditPanel();

                _IsSelectAttachment = true;
            }

            // These run whatever `DisplayAttachmentFile` returned, so the page always ends up
            // offering the select-attachment button.
            LeftScrollViewer.Visibility = Visibility.Collapsed;
            UnsupportedIconGrid.Visibility = Visibility.Collapsed;
            SelectAttachmentData.Visibility = Visibility.Visible;
            EditAttachmentButton.Visibility = Visibility.Collapsed;

            // 編集中は実施日時は現在日時で上書きする
            UpdateCreateDateText();

            Utility.Collect_FullGC();

            _IsProcessing = false;
        }


        // 添付画像の回転ボタンクリックイベント
        public void Click_ImageRotateCommand(object sender, RoutedEventArgs args)
        {
            // 回転中は何もしない
            if (_IsProcessing)
            {
                return;
            }

            // Guards the copy and rotation against re-entry; every exit path below clears the flag
            // again.
            _IsProcessing = true;

            // Rotation rewrites the file on disk, so a file the user picked is first copied into
            // the resize work folder and the copy is rotated instead. A file that is already a
            // temp copy is rotated in place.
            if (!_attachFileInResizeTempDir)
            {
                // フォルダ取得できなければ処理できない
                StorageFolder destFolder = null;
                try
                {
                    // Any exception while getting the work folder is treated like a null result:
                    // rotation is skipped and the flag cleared.
                    destFolder = CacheDirectoryAccesor.GetResizeWorkDirAsync();
                }
                catch
                {
                }
                if (destFolder == null)
                {
                    Utility.Collect_FullGC();
                    _IsProcessing = false;
                    return;

                }

                //回転の編集を加えるファイルをリサイズ一時フォルダへコピーする。
                //回転点保存はファイルを加工してMCダウロード、添付変更を選択した際に行われるので、ここの動作が必要。
                StorageFile fileCopyToResizeTempDir = null;
                try
                {
                    // `ReplaceExisting` overwrites a same-named file left in the work folder.
                    // `_attachStorageFile` is switched to the copy only if the copy succeeded.
                    fileCopyToResizeTempDir = _attachStorageFile.CopyAsync(destFolder, _attachStorageFile.Name,
                        NameCollisionOption.ReplaceExisting);
                    _attachStorageFile = fileCopyToResizeTempDir;
                }
                catch
                {
                    Utility.Collect_FullGC();
                    _IsProcessing = false;
                    return;
                }

                // From now on the attachment is a temp copy, so replacing, deleting or discarding
                // it will delete it from disk.
                _attachFileInResizeTempDir = true;
            }

            // The angle only advances when the rotation succeeded, cycling 0, 90, 180, 270 and
            // back. For example, 270 plus 90 gives 360, which is stored as 0.
            if (RotationImage())
            {
                _imageAngle += 90;
                if (_imageAngle == 360)
                {
                    _imageAngle = 0;
                }
            }

            // ファイルのパスから画像の回転
            DisplayAttachmentFile(_attachStorageFile);

            // The attachment is redrawn from its path even when rotation failed.
            Utility.Collect_FullGC();

            _IsProcessing = false;
        }

        //画像スライダーの倍率合わせボタンクリック
        public void Click_ImageScallFitCommand(object sender, RoutedEventArgs args)
        {
            // The slider holds an index, so "fit" looks up the position of factor 1.0; if 1.0 is
            // not in the array, the slider is left as it is.
            int index = Array.IndexOf(SPAN_ZOOM_FACTOR, 1.0F);
            if (index != -1)
            {
                ImageScaleSlider.Value = index;
            }
        }
        //画像スライダーの倍率下げるボタンクリック
        public void Click_ImageScallDownCommand(object sender, RoutedEventArgs args)
        {
            // Converts the slider index to its factor, finds that factor's first index, and steps
            // one index down unless the factor is already the smallest. With factors 0.5, 1 and 2
            // and the slider at 1, the factor is 1 and the slider moves to 0; at 0 nothing
            // happens.
            float value = SPAN_ZOOM_FACTOR[(int)ImageScaleSlider.Value];
            int index = Array.IndexOf(SPAN_ZOOM_FACTOR, value);
            if (index == -1)
            {
                return;
            }
            int positionIndex = index - 1;
            if ((value > SPAN_ZOOM_FACTOR[0]) &&
                (positionIndex >= 0 && positionIndex <= SPAN_ZOOM_FACTOR.Length))
            {
                ImageScaleSlider.Value = positionIndex;
            }
        }
        //画像スライダーの倍率上げるボタンクリック
        public void Click_ImageScallUpCommand(object sender, RoutedEventArgs args)
        {
            // Mirror of the zoom-down handler: steps one index up unless the current factor is
            // already the last entry. With factors 0.5, 1 and 2 and the slider at 1, the slider
            // moves to 2; at 2 it stays.
            float value = SPAN_ZOOM_FACTOR[(int)ImageScaleSlider.Value];
            int index = Array.IndexOf(SPAN_ZOOM_FACTOR, value);
            if (index == -1)
            {
                return;
            }
            int positionIndex = index + 1;
            if ((value < SPAN_ZOOM_FACTOR[SPAN_ZOOM_FACTOR.Length - 1]) &&
                (positionIndex >= 0 && positionIndex <= SPAN_ZOOM_FACTOR.Length))
            {
                ImageScaleSlider.Value = positionIndex;
            }
        }

        //URI閲覧ボタンクリック
        private void Click_SeeUriButton(object sender, RoutedEventArgs e)
        {
            // Opens the note page's `UrlInfo` with the external program; a false result is
            // reported with an error message.
            bool ret = Utility.OpenExternalProgram(_writingPage.UrlInfo);
            if (!ret)
            {
                MessageBox.Show(
                           MainWindow.GetInstance(),
                           ResourceManager.GetMessage("WDVE5008"),
                           ResourceManager.GetMessage("APP_NAME"),
                           MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //画面の添付ファイルのアイコンクリック
        private void Click_LeftImageIcon(object sender, RoutedEventArgs e)
        {
            // Opens the current attachment's file path with the external program. This reads
            // `_attachStorageFile.Path`, so the icon is only usable while an attachment is set.
            bool ret = Utility.OpenExternalProgram(_attachStorageFile.Path);
            if (!ret)
            {
                MessageBox.Show(
                           MainWindow.GetInstance(),
                           ResourceManager.GetMessage("WDVE5007"),
                           ResourceManager.GetMessage("APP_NAME"),
                           MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }


        // Finishアプリケーションバーボタンクリックイベント
        private void Click_EditFinishButton(object sender, RoutedEventArgs e)
        {
            // タイトルに禁則文字が含まれていたら終了ボタン押下できないようにする。
            {
                // The illegal-character check runs only when the title differs from the title the
                // page started with; an unchanged title is accepted as is. On failure, focus goes
                // to the title editor of the first `DetailEdit` child of `gridDetailText`.
                string titleText = GetTitleText();
                if (_initWritingPageTitle != titleText)
                {
                    if (!DDCCode.CheckIllegalChar(titleText))
                    {
                        MessageBox.Show(
                            MainWindow.GetInstance(),
                            ResourceManager.GetMessage("WDVW0007", DDCCode.GetIllegarCharStr()),
                            ResourceManager.GetMessage("APP_NAME"),
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        DetailEdit detailEdit = (DetailEdit)gridDetailText.Children[0];
                        detailEdit.TitleEditor.Focus();
                        return;
                    }
                }
            }

            //保存方法が選択したらノートの変更点判定の時点で本文または添付ファイルに
            //変更がありという判定の場合は問題ない

            //保存方法が選択したらノートの変更点判定の時点で本文および添付ファイルに
            //変更がないという判定の場合は新規作成の時のみ
            if (this.GetBodyText(false) == String.Empty && this._attachStorageFile == null)
            {
                //添付ファイルおよび本文が空でかつ、タイトルが空
                if (this.GetTitleText() == string.Empty)
                {
                    // Nothing to save at all: the user stays in the editor.
                    MessageBox.Show(
                         MainWindow.GetInstance(),
                         ResourceManager.GetMessage("WDVI0046"),
                         ResourceManager.GetMessage("APP_NAME"),
                         MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                else
                {
                    //添付ファイル及び本文が空でかつ、タイトルに文字列は入っている場合
                    MessageBoxResult result = MessageBox.Show(
                        MainWindow.GetInstance(),
                        ResourceManager.GetMessage("WDVI0029"),
                        ResourceManager.GetMessage("APP_NAME"),
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.No);
                    // Yes falls through to the normal save below. No discards the note and leaves
                    // the page. Cancel returns and keeps editing.
                    if (result != MessageBoxResult.Yes)
                    {
                        if (result == MessageBoxResult.No)
                        {
                            if (IsCreateNewNotebook(_notebookId))
                            {
                                // Only a newly created note is deleted from the cache; an existing
                                // note is left as last saved.
                                DeleteNotebookAsync(true, false, false);
                            }

                            //リサイズファイルの場合は削除処理を加える
                            if (_attachFileInResizeTempDir == true)
                            {
                                if (_attachStorageFile != null)
                                {
                                    try
                                    {//リサイズ済み写真ファイルが存在している場合は削除する
                                        _attachStorageFile.DeleteAsync();
                                    }
                                    catch
                                    { //このタイミングでは削除処理失敗はあきらめます
                                    }
                                }
                                _attachFileInResizeTempDir = false;
                            }
                            // The editing mark on the cached note entry is cleared for both new
                            // and existing notes before navigating back.
                            NotebookListData notebookListData = LocalCacheManager.GetNoteListData(_notebookId);
                            if (notebookListData != null)
                            {
                                notebookListData.DDC_nlist_isEditing = false;
                            }

                            // 前のページに戻る
                            MainWindow.GetInstance().NavigatePreviousPage();
                            return;
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            // 最初画面に戻る
                            return;
                        }
                    }
                }
            }

            // プログレスバースタート
            EditFinishButton.IsEnabled = false;
            // The finish button stays disabled for the whole save; on failure it is re-enabled one
            // second after the progress bar closes, and on success the page is left.
            StartProgress(ResourceManager.GetMessage("WDVI0023"), true);

            // Written by the save task and read by its continuation, which only starts after the
            // save task has completed.
            bool saveResult = false;

            // 保存処理を行う
            Task.Factory.StartNew(() =>
            {
                // APIアクセスはここでスレッド切り替えを行う
                App.InitThread();

                //前のノートページへ戻る指定されれば変更点判定した結果がbool　 True　の保存モード
                saveResult = SaveNotebook(false, true, false);

            }).ContinueWith(tt =>
            {
                // The continuation runs on a pool thread too, so it prepares the thread and goes
                // through the Dispatcher for every UI change.
                App.InitThread();

                // プログレスバー非表示
                if (saveResult)
                {
                    // On success the progress bar is closed and `GoBackRemainderProcess` runs with
                    // the original click's sender and args.
                    Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                        {
                            StopProgress();
                            _IsProcessing = false;
                            this.GoBackRemainderProcess(sender, e);
                        })).Wait();

                }
                else
                {
                    //処理に失敗した場合
                    Task.Factory.StartNew(() =>
                    {
                        App.InitThread();
                        Thread.Sleep(1000);
                    }).ContinueWith((t) =>
                    {
                        App.InitThread();
                        //1秒待ってから終了ボタンを再度使用できるようにする
                        Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                            {
                                EditFinishButton.IsEnabled = true;
                            })).Wait();
                    });

                    // Runs without waiting for that one-second task, so the progress bar closes
                    // right away while the button is still disabled.
                    Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                            {
                                StopProgress();
                                _IsProcessing = false;
                            })).Wait();
                }

            });
        }




        // Cancelアプリケーションバーボタンクリックイベント
        private void Click_EditCancelButton(object sender, RoutedEventArgs e)
        {
            // 新規作成の場合はキャッシュに通ってしまっているのでキャッシュから削除
            if (IsCreateNewNotebook(_notebookId))
            {
                // A new note was already written into the local cache when editing began, so
                // cancelling removes it again; an existing note is not touched.
                DeleteNotebookAsync(true, false, false);
            }

            // Cleared before going back.
            SessionEntity.RestoreViewNotebookId = null;

            // 一つ前のページに戻る
            GoBack(sender, e);
        }
        //写真エリアと付箋エリアのサイズ変更
        private void SizeChanged_PictureAndMemo(object sender, SizeChangedEventArgs e)
        {
            // ページの中央へ配置する
            SetLeftImageSize(_attachStorageFile, true);

        }


        //写真エリアと本文エリアが入っているグリッド
        private void GotFocus_LeftScrollViewer(object sender, RoutedEventArgs e)
        {
            // A black border marks keyboard focus on the scroll viewer; losing focus removes it by
            // setting the brush to null.
            LeftScrollViewer.BorderBrush = new SolidColorBrush(Colors.Black);
        }
        private void LostFocus_LeftScrollViewer(object sender, RoutedEventArgs e)
        {
            // Null removes the border drawn on focus.
            LeftScrollViewer.BorderBrush = null;
        }


        //写真エリアのサイズ変更
        private void SizeChanged_LeftView(object sender, SizeChangedEventArgs e)
        {
            //ノートの写真ファイルの表示
            SetLeftImageSize(_attachStorageFile, false);
        }

        // 写真エリアにマウスが入ったら写真編集操作領域を表示する
        public void MouseEnter_LeftView(object sender, MouseEventArgs e)
        {
            // 写真ファイルがなければ何もしない
            if (null == _attachStorageFile)
            {
                // Without an attachment there is nothing to edit, so the panel never appears.
                return;
            }
            // An inactive window never shows the panel; `Activated_Window` re-runs this check when
            // the window comes back.
            if (MainWindow.GetInstance().IsActive == false)
            {
                return;
            }

            // 画像・アイコンともに表示サイズがなければ何もしない
            if (LeftImage.ActualHeight <= 0 || LeftImage.ActualWidth <= 0)
            {
                // Returns only when both the image and the icon have no size, so an attachment
                // shown only as an icon still gets the panel.
                if ((LeftImageIcon.ActualHeight <= 0 || LeftImageIcon.ActualWidth <= 0))
                {
                    return;
                }
            }
            //sliderPanelが表示状態の場合、何もしないで終了
            if (scaleSliderPanel.DisplayStatus == true)
            {
                return;
            }
            // ボタン押下時に反応しないよう設定
            if ((sender is Button) && ((Button)sender).IsPressed)
            {
                // A pressed button as sender is skipped so the panel does not pop up in the middle
                // of a click.
                return;
            }

            // マウスが触れたら表示するように
            scaleSliderPanel.DisplayStatus = true;
            // Positions the panel after making it visible.
            SetPositionSliderPanel();

        }

        public void MouseLeave_LeftView(object sender, MouseEventArgs e)
        {
            // 写真編集操作領域上にマウスがあるのであれば非表示しない
            if ((scaleSliderPanel.IsMouseEnter() == false) && (scaleSliderPanel.DisplayStatus == true))
            {
                scaleSliderPanel.DisplayStatus = false;
            }
        }
        private void Activated_Window(object sender, EventArgs e)
        {
            // Re-applies the hover logic with null arguments. Null is not a `Button`, so the
            // pressed-button test in `MouseEnter_LeftView` is skipped.
            if (LeftView.IsMouseOver == true)
            {
                MouseEnter_LeftView(null, null);
            }
            else
            {
                MouseLeave_LeftView(null, null);
            }
        }
        private void Deactivated_Window(object sender, EventArgs e)
        {
            // Hiding on deactivation matches the `IsActive` check in `MouseEnter_LeftView`, so the
            // panel never stays up over an inactive window.
            if (scaleSliderPanel.DisplayStatus == true)
            {
                scaleSliderPanel.DisplayStatus = false;
            }
        }
        private void KeyDown_LeftView(object sender, KeyEventArgs e)
        {
            // Space or Return toggles the panel for keyboard users, and showing it moves focus to
            // its first control. Arrow keys are not handled on this path.
            if ((Key.Space == e.Key) || (Key.Return == e.Key) || (Key.Return == e.Key))
            {
                //画像リンクのアイコンにフォーカスを当てているのであれば、
                //写真編集操作領域にフォーカスを当てないようにする
                if (LeftImageIcon.IsFocused == true)
                {
                    return;
                }
                // The toggle is skipped while the image-link icon has focus, so those keys stay
                // with the icon.
                scaleSliderPanel.DisplayStatus = !scaleSliderPanel.DisplayStatus;
                if (scaleSliderPanel.DisplayStatus == true)
                {
                    SetPositionSliderPanel();
                    scaleSliderPanel.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.First));
                }
                return;
            }

            //スクロール領域が非表示の場合は矢印キーを無効にする
            if (Visibility.Collapsed == LeftScrollViewer.Visibility)
            {
                // With the scroll viewer collapsed, the four arrow keys are marked handled, so
                // they do nothing further in this view.
                if ((Key.Left == e.Key) ||
                    (Key.Up == e.Key) ||
                    (Key.Right == e.Key) ||
                    (Key.Down == e.Key))
                {
                    e.Handled = true;
                }
            }
        }
        // 写真編集操作領域フォーカスイベント
        private void IsKeyboardFocusWithinChanged_scaleSliderPanel(object sender, DependencyPropertyChangedEventArgs e)
        {
            //写真編集操作領域にフォーカスが当たった場合何もしない
            if ((bool)e.NewValue == true)
            {
                // Gaining keyboard focus inside the panel changes nothing.
                return;
            }
            //フォーカスが外れた際、写真エリア上にマウスがなければ写真編集操作領域を消す
            if (LeftView.IsMouseOver == false)
            {
                // When focus leaves the panel, it is hidden only if the mouse is not over the
                // photo area; otherwise hovering keeps it up.
                scaleSliderPanel.DisplayStatus = false;
            }
        }
    }
}
