/*
 * Handles three user actions on the note details page: finishing a tag edit, dropping a file onto
 * the page, and the delete command. OnTagEditFinish creates any new tags, first checking the login
 * when online, then applies the used and unused selections to _noteData, recomputes the favorite
 * state and refreshes the tag display through the dispatcher. Drop_UserControl checks one dropped
 * file against the member class and size limits, may swap it for a resized copy, shows it as the
 * attachment and fills the title and create date. Click_DeleteCommand asks for confirmation,
 * checks the login to choose offline or online mode, and then runs DeleteNotebookAsync on a
 * background task. The _IsProcessing field blocks re-entry: the drop and delete handlers test it
 * first and reset it on their early exits, while OnTagEditFinish clears it only in its finally
 * block.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Pelvitia.MyCloudBoard.Device.Desktop.Component;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;
using MainPageModeType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.MainPageModeType;
using DataControlResultType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.DataControlResultType;
using CFJMemberClassType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.CFJMemberClassType;
using MimeType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.MimeType;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// Interaction logic for NoteDetailsPage.xaml
    /// </summary>
    public partial class NoteDetailsPage : UserControl, IDisposable
    {
        /// <summary>
        /// ノートの編集を終了する
        /// </summary>
        /// <param name="afterEditList"></param>
        private void OnTagEditFinish(List<TagEditDataSource> afterEditList)
        {
            // Local flag that records whether this call started the progress indicator, so the
            // finally block stops it only in that case; it is separate from the _showProgress
            // field.
            bool showProgress = false;

            try
            {
                Utility.Collect_FullGC();


                // A null list returns before any tag or note change, but the finally block still
                // clears _IsProcessing.
                if (afterEditList == null)
                {
                    return;
                }
                _showProgress = true;
                _showAttach = true;

                // These LINQ queries are deferred and are evaluated again at each Count() or
                // foreach. They share the same item objects, so a TagId that the creation loop
                // writes to a new item is the id the add and remove loops see later.
                IEnumerable<TagEditDataSource> addTagListData = afterEditList.Where(item => item.IsNew);
                IEnumerable<TagEditDataSource> useTagListData = afterEditList.Where(item => item.IsUsed == true);
                IEnumerable<TagEditDataSource> unUseTagListData = afterEditList.Where(item => item.IsUsed == false);

                bool call_LoginCheakAPI;
                bool forceCreateTag;
                // Example: offline, or no auth key, means no login check and forceCreateTag true.
                // Online with a key and two new tags means a login check with forceCreateTag
                // false. Online with no new tags means neither, because nothing will be created.
                if (Utility.IsOnline() == false || SessionEntity.AuthKey == null || SessionEntity.AuthKey.Length == 0)
                {
                    call_LoginCheakAPI = false;
                    forceCreateTag = true;
                }
                else if (0 < addTagListData.Count())
                {
                    call_LoginCheakAPI = true;
                    forceCreateTag = false;
                }
                else
                {
                    call_LoginCheakAPI = false;
                    forceCreateTag = false;

                }
                if (call_LoginCheakAPI)
                {
                    StartProgress(ResourceManager.GetMessage("WDVI0013"), true);
                    showProgress = true;


                    DataControlResultType resultCode = DataControlResultType.Normal;
                    string errMessage = null;
                    try
                    {
                        // The result is assigned directly as a DataControlResultType. Each
                        // exception type maps to its own message that carries the exception
                        // details.
                        resultCode = CertificationControl.LoginCheckAsync();
                    }
                    catch (DDCServerException ex)
                    {
                        errMessage = ResourceManager.GetMessage("WDVE0114", ex.ReturnMessage, ex.ErrorDetailCode);
                    }
                    catch (DDCControlException ex)
                    {
                        errMessage = ResourceManager.GetMessage("WDVE0139", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        errMessage = ResourceManager.GetMessage("WDVE0113", ex.Message);
                    }
                    // Normal keeps normal tag creation. AuthError and Offline switch to forced
                    // creation. Any other code becomes an error, and the return below leaves the
                    // note's tags unchanged.
                    if (errMessage == null)
                    {
                        switch (resultCode)
                        {
                            case DataControlResultType.Normal:
                                forceCreateTag = false;
                                break;
                            case DataControlResultType.AuthError:
                            case DataControlResultType.Offline:
                                forceCreateTag = true;
                                break;
                            default:
                                errMessage = ResourceManager.GetMessage("WDVE0115");
                                break;
                        }

                    }
                    if (errMessage != null)
                    {
                        MessageBox.Show(MainWindow.GetInstance(), errMessage, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                // Progress starts here with a different message only when the login check has not
                // already started it.
                if (0 < addTagListData.Count())
                {
                    if (!showProgress)
                    {
                        StartProgress(ResourceManager.GetMessage("WDVI0027"), true);
                        showProgress = true;

                    }

                    // ToArray takes a snapshot of the deferred query before the loop changes TagId
                    // on its items.
                    foreach (TagEditDataSource appendTagData in addTagListData.ToArray())
                    {
                        // Declared once per new tag and built only in the AlreadyRegistered
                        // branch, where it matches cached tags by text.
                        Func<TagListData, bool> checkTags = null;
                        {
                            // A null result shows the same message and argument as
                            // CreateNumLimitError and stops the whole edit.
                            TagListData TagData = TagControl.CreateNewTagAsync(appendTagData.TagName, null);
                            if (TagData == null)
                            {
                                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0124", 1000.ToString()), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return;
                            }
                            // The TagId is set before the server call, so it is already filled in
                            // when an AlreadyRegistered case continues without replacing it.
                            appendTagData.TagId = TagData.DDC_tlist_tagId;
                            DataControlResultType resultCode = DataControlResultType.Normal;
                            string errMessage = null;
                            try
                            {
                                resultCode = TagControl.CreateTagAsync(TagData, forceCreateTag);
                            }
                            catch (DDCServerException ex)
                            {
                                errMessage = ResourceManager.GetMessage("WDVE0135", ex.ReturnMessage, ex.ErrorDetailCode);
                            }
                            catch (DDCControlException ex)
                            {
                                errMessage = ResourceManager.GetMessage("WDVE0147", ex.Message);
                            }
                            catch (Exception ex)
                            {
                                errMessage = ResourceManager.GetMessage("WDVE0134", ex.Message);
                            }
                            if (errMessage == null)
                            {
                                switch (resultCode)
                                {
                                    case DataControlResultType.Normal:
                                        appendTagData.TagId = TagData.DDC_tlist_tagId;
                                        break;
                                    case DataControlResultType.AuthError:
                                        errMessage = ResourceManager.GetMessage("WDVE0027");
                                        break;
                                    // Inside the switch, continue moves on to the next new tag. An
                                    // unused duplicate is skipped. A used duplicate takes the id
                                    // of the first cached tag with the same text, or keeps the new
                                    // id when the cache has no match.
                                    case DataControlResultType.AlreadyRegistered:
                                        if (appendTagData.IsUsed == false)
                                        {
                                            continue;
                                        }
                                        IEnumerable<TagListData> tagsCache = LocalCacheManager.GetTagList().GetInternalTagData().Values;
                                        if (checkTags == null) checkTags = item => item.DDC_tlist_tagText == appendTagData.TagName;
                                        var checkTag = tagsCache.Where(checkTags).Select(item => item.DDC_tlist_tagId);
                                        if (checkTag.Count() == 0)
                                        {
                                            continue;
                                        }
                                        // 同じタグが存在している場合使用中のタグとして処理するのでタグは作成しない
                                        appendTagData.TagId = checkTag.ToList()[0];
                                        break;
                                    case DataControlResultType.CreateNumLimitError:
                                        errMessage = ResourceManager.GetMessage("WDVE0124", 1000.ToString());
                                        break;
                                    case DataControlResultType.NoneTagCache:
                                    case DataControlResultType.NoneUseTag:
                                    default:
                                        errMessage = ResourceManager.GetMessage("WDVE0022");
                                        break;
                                }

                            }
                            // Any error stops the method at once. Tags created earlier in this
                            // loop stay created, and no tag changes are applied to the note.
                            if (errMessage != null)
                            {
                                MessageBox.Show(MainWindow.GetInstance(), errMessage, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }

                        }
                    }
                }


                // The tag ids are captured before the edits and compared with SequenceEqual
                // afterwards, so a change in order as well as in content sets _updateTagInfo.
                List<string> beforeTags = _noteData.DDC_note_noteTags;
                // Each used tag id is added unless the note already has it, so it is not added
                // twice.
                foreach (TagEditDataSource add in useTagListData)
                {
                    if (!_noteData.DDC_note_exist_tagId(add.TagId))
                    {
                        _noteData.DDC_note_add_tagid(add.TagId);
                    }
                }
                // Each unused tag id is removed only if the note currently has it.
                foreach (TagEditDataSource and in unUseTagListData)
                {
                    if (_noteData.DDC_note_exist_tagId(and.TagId))
                    {
                        _noteData.DDC_note_remove_tagid(and.TagId);

                    }
                }
                List<string> afterTags = _noteData.DDC_note_noteTags;
                if (!beforeTags.SequenceEqual(afterTags))
                {
                    _updateTagInfo = true;
                }

                // The favorite tag id is the id of the first cached tag whose text equals the
                // favorite tag text. If no cached tag matches, InternalTagId keeps its initial
                // value.
                String InternalTagId = "";
                string favoriteTagText = DDCCode.GetFavoriteTagText();
                var tagData = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => item.DDC_tlist_tagText == favoriteTagText);
                if (tagData.Count() > 0)
                {
                    InternalTagId = tagData.ElementAt(0).DDC_tlist_tagId;
                }

                // The note counts as a favorite when its tag list, after the edit, contains that
                // favorite tag id.
                if (afterTags.Contains(InternalTagId))
                {
                    _isFavorite = true;
                }
                else
                {
                    _isFavorite = false;
                }
                // The two app bar buttons are toggled so that only one is visible. Wait blocks
                // until the dispatcher runs the action, so this update finishes before the next
                // one is queued.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (_isFavorite)
                    {
                        FavoriteAppBarButton.Visibility = System.Windows.Visibility.Collapsed;
                        FavoriteOnAppBarButton.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        FavoriteAppBarButton.Visibility = System.Windows.Visibility.Visible;
                        FavoriteOnAppBarButton.Visibility = System.Windows.Visibility.Collapsed;
                    }
                })).Wait();

                // The tag display refresh is also waited on, so it is done before the finally
                // block clears _IsProcessing.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    updateTagDisplay();
                })).Wait();
            }
            finally
            {
                // Runs on every exit, including the early returns on errors.
                _IsProcessing = false;
                if (showProgress)
                {
                    StopProgress(false);
                }
            }

        }

        private void DragOver_UserControl(
            object sender,
            DragEventArgs e)
        {
            // The drag is marked handled only when the data carries a file drop list.
            e.Handled = (e.Data.GetData(DataFormats.FileDrop) != null);
        }

        private void Drop_UserControl(
            object sender,
            DragEventArgs e)
        {
            // Set first, so the drop counts as handled even when it is ignored or rejected below.
            e.Handled = true;

            // Drops are ignored in view mode and while another operation holds _IsProcessing.
            if (MainPageModeType.ViewMode == _Mode)
            {
                return;
            }

            if (_IsProcessing)
            {
                return;
            }

            string[] fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (fileNames == null)
            {
                return;
            }
            // Exactly one path is accepted. Dropping two files shows WDVW5001 and changes nothing.
            if (fileNames.Length != 1)
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW5001"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            string filePath = fileNames[0];
            // From here on, every early return resets _IsProcessing before it leaves.
            _IsProcessing = true;

            // ユーザーのサービスレベル
            CFJMemberClassType memType = CFJMemberClassType.Basic;
            // The member class stays Basic when the lookup returns null or throws. The exception
            // is swallowed, and the Basic limits then apply to the support and size checks.
            try
            {
                UserSettingEntity userEntity = UserSettingManager.GetCurrentUser();
                if (userEntity != null)
                {
                    memType = userEntity.MemberClass;
                }
            }
            catch
            {
            }

            // A dropped folder is rejected before the file-type check.
            if (Directory.Exists(filePath))
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW5005"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                _IsProcessing = false;
                return;
            }

            // IsSupportFile decides from the member class and the path whether this kind of file
            // may be attached.
            if (DDCCode.IsSupportFile(memType, filePath) == false)
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE5001"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                _IsProcessing = false;
                return;
            }

            StorageFile file = new StorageFile(filePath);

            // The size is read by opening a read stream. Any failure to open or read it shows
            // WDVE0180 and aborts the drop.
            ulong fileSize = 0;
            try
            {
                using (IRandomAccessStream stream = file.OpenReadAsync())
                {
                    fileSize = stream.Size;
                }
            }
            catch
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0180"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                _IsProcessing = false;
                return;
            }

            // The size limit depends on both the member class and the MIME type derived from the
            // file name.
            MimeType type = DDCCode.FileName2MimeType(file.Name);
            ulong maxFileSize = DDCCode.GetSupportFileSize(memType, type);

            // Empty files and files over the limit show the same warning. Example: with a limit of
            // 10 MB, a 12 MB file is rejected, and a 0-byte file is rejected whatever the limit.
            if ((0 == fileSize) || (maxFileSize < fileSize))
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW5006"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                _IsProcessing = false;
                return;
            }

            // Remembers whether the current attachment is a resized temp copy. The flag is
            // restored if displaying fails and is used to decide whether the old copy is deleted.
            bool beforeResize = _attachFileInResizeTempDir;
            StorageFile resizedFile; 
            try
            {
                NotebookListData notebookData = LocalCacheManager.GetNoteListData(_notebookId);
                // When Resize returns null, the original file is used and the temp-dir flag is
                // cleared. Otherwise the resized copy becomes the attachment.
                resizedFile = ImageControl.Resize(file, notebookData);
                if (null == resizedFile)
                {
                    resizedFile = file;
                    _attachFileInResizeTempDir = false;
                }
                else
                {
                    _attachFileInResizeTempDir = true;
                }
            }
            catch (System.OutOfMemoryException )
            {
                // Out-of-memory aborts the drop with a message and a full collection. Any other
                // resize failure falls back to the original file.
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE5006"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Utility.Collect_FullGC();
                _IsProcessing = false;
                return;
            }
            catch
            {
                resizedFile = file;
                _attachFileInResizeTempDir = false;
            }
            

            // If the file cannot be displayed, the temp-dir flag is put back and the existing
            // attachment state is left untouched.
            bool ret = DisplayAttachmentFile(resizedFile);
            if (ret == false)
            {
                _attachFileInResizeTempDir = beforeResize;
                _IsProcessing = false;
                return;
            }
            Splitter.SetLeftPageRatio(SessionEntity.DisplayRatio, false);

            // 既存に画像があったらファイルを削除する
            if ((beforeResize) && (null != _attachStorageFile) && (_attachStorageFile.Path != resizedFile.Path))
            {
                // The previous attachment is deleted only when it was a resized temp copy whose
                // path differs from the new file. Errors during deletion are ignored.
                try
                {
                    _attachStorageFile.DeleteAsync();
                }
                catch { }
            }
            // The new file becomes the attachment, and both the current and the initial rotation
            // reset to 0.
            _updateAttachFile = true;
            _attachStorageFile = resizedFile;
            _imageAngle = 0;
            _initImageAngle = 0;
            // 画像を選択したらスライダーの位置を戻す。
            if (ImageScaleSlider.Value != 1.0) 
            {                  
                // The slider value is an index into SPAN_ZOOM_FACTOR. It is set to the index of
                // INITIAL_ZOOM_FACTOR and left unchanged if that factor is not in the table.
                int index = System.Array.IndexOf<float>(SPAN_ZOOM_FACTOR, INITIAL_ZOOM_FACTOR);
                if (index != -1)
                {
                    ImageScaleSlider.Value = index;
                }
            }

            // If reading the attachment info fails, the left view is hidden, a message is shown,
            // memory is collected, and the edit is cancelled by calling Click_EditCancelButton
            // directly with null args.
            try
            {
                // ノート情報を取る
                DisplayAttachmentInfo(_attachStorageFile);
            }
            catch (Exception)
            {
                LeftView.Visibility = Visibility.Collapsed;
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0048"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                _IsProcessing = false;
                Utility.Collect_FullGC();
                Click_EditCancelButton(this, null);
                return;
            }
            _IsSelectAttachment = true;
            // The title is filled only when empty. It uses the original file name, not the resized
            // one, cut to 255 characters, so a 300-character name keeps its first 255.
            if (GetTitleText().Length == 0)
            {   // タイトル未入力の場合はファイル名を入れる
                string titleText;
                if (255 < file.Name.Length)
                {
                    titleText = file.Name.Substring(0, 255);
                }
                else
                {
                    titleText = file.Name;
                }
                SetTitleText(titleText);
            }
            // 作成日に添付ファイルの情報取得日を入れる
            UpdateCreateDateText();
            // Reached only when the whole drop succeeds.
            _IsProcessing = false;
        }

        private void Click_DeleteCommand(
            object sender,
            RoutedEventArgs args)
        {
            bool isOfflineMode;
            string errMessage = null;
            // A second click while an operation runs is ignored.
            if (_IsProcessing)
            {
                return;
            }
            _IsProcessing = true;

            // The default button is No, and any answer other than Yes clears the flag and stops.
            MessageBoxResult buttonResult = MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVI0016"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (MessageBoxResult.Yes != buttonResult)
            {
                _IsProcessing = false;
                return;
            }
            _showProgress = true;
            _showAttach = true;
            StartProgress(ResourceManager.GetMessage("WDVI0013"), false);
            DataControlResultType resultCode = DataControlResultType.Normal;
            errMessage = null;
            try
            {
                // The login check runs before deletion, so its result can choose between offline
                // and online deletion.
                resultCode = CertificationControl.LoginCheckAsync();
            }
            catch (DDCServerException ex)
            {
                errMessage = ResourceManager.GetMessage("WDVE0051", ex.ReturnMessage, ex.ErrorDetailCode);
            }
            catch (DDCControlException ex)
            {
                errMessage = ResourceManager.GetMessage("WDVE0140", ex.Message);
            }
            catch (Exception ex)
            {
                errMessage = ResourceManager.GetMessage("WDVE0050", ex.Message);
            }
            // Progress stops before any error box or login dialog appears.
            StopProgress(false);
            if (errMessage != null)
            {
                MessageBox.Show(MainWindow.GetInstance(), errMessage, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                _IsProcessing = false;
                return;
            }

            // Normal means online. Offline means offline. AuthError with no stored key means
            // offline. AuthError with a key shows the login dialog, where a None result means
            // offline and anything else means online. Any other code aborts with WDVE0052.
            switch (resultCode)
            {
                case DataControlResultType.Normal:
                    isOfflineMode = false;
                    break;
                case DataControlResultType.AuthError:
                    if (SessionEntity.AuthKey == null || SessionEntity.AuthKey.Length == 0)
                    {
                        isOfflineMode = true;
                    }
                    else
                    {
                        LoginDialog dialog = new LoginDialog(false);
                        dialog.ShowDialog();
                        LoginControl.LoginResultType loginResult = dialog.LoginResult;
                        if (loginResult == LoginControl.LoginResultType.None)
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
                    MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0052"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    _IsProcessing = false;
                    return;
            }

            // The deletion runs on a background task. App.InitThread is called first on that
            // thread, and the delete gets the chosen offline flag and two true arguments.
            Task.Factory.StartNew(() =>
            {
                App.InitThread();
                this.DeleteNotebookAsync(isOfflineMode, true , true);
            });
        }
    }
}
