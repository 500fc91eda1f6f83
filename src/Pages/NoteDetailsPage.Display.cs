/*
 * Builds the note details page's display from the local cache. It chooses which attachment
 * controls are visible for the notebook kind and page mode, and makes sure the cache is
 * initialised. It loads a notebook's first page with its title, date, tags, body text and first
 * attachment, then lays out the split between the text and attachment panes. DisplayNotebook fills
 * _attachStorageFile and the _init* fields (favorite, attachment path, image angle, title, body),
 * which record the values as loaded next to the current ones. InformationAreaSetting and
 * UpdateLeftAndRightRatio read _attachStorageFile, so they depend on a notebook having been
 * displayed. DataInitialize and DisplayNotebook set _IsProcessing to false on every return path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.IO;
using System.Globalization;
using Pelvitia.MyCloudBoard.Device.Desktop.Component;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// NoteDetailsPage.xaml の相互作用ロジック
    /// </summary>
    public partial class NoteDetailsPage : UserControl, IDisposable
    {
        /// <summary>
        /// アイコンの設定
        /// </summary>
        private void InformationAreaSetting()
        {
            // Re-reads the list entry for _notebookId from the cache on each call, so the kind
            // flags tested below reflect the cache at that moment rather than an earlier copy.
            this.CurrentNotebookListData = LocalCacheManager.GetNoteListData(this._notebookId);
            // Visibility is chosen first by page mode and then by notebook kind, tested in the
            // order memo, photo, file, webclip, so the first true flag wins. In View and Update
            // mode no branch matches a notebook with none of these flags, and the controls keep
            // their earlier visibility. A mode outside the three cases changes nothing either.
            switch (this.procClass)
            {
                case ProcClass.View:
                    // A viewed memo collapses all seven attachment controls. This is the only
                    // branch in the method that clears the SelectAttachmentData label.
                    if (CurrentNotebookListData.DDC_nlist_isMemo)
                    {
                        RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                        DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                        SeeUriButton.Visibility = Visibility.Collapsed;
                        EditPanel.Visibility = Visibility.Collapsed;
                        ImageScallPanel.Visibility = Visibility.Collapsed;
                        SelectAttachmentData.Content = "";
                        EditAttachmentButton.Visibility = Visibility.Collapsed;
                    }
                    else if (CurrentNotebookListData.DDC_nlist_isPhoto)
                    {
                        RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                        DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                        SeeUriButton.Visibility = Visibility.Collapsed;
                        EditPanel.Visibility = Visibility.Collapsed;
                        ImageScallPanel.Visibility = Visibility.Visible;
                        EditAttachmentButton.Visibility = Visibility.Collapsed;
                    }
                    else if (CurrentNotebookListData.DDC_nlist_isFile)
                    {
                        SeeUriButton.Visibility = Visibility.Visible;
                        RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                        DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                        SeeUriButton.Visibility = Visibility.Collapsed;
                        EditPanel.Visibility = Visibility.Collapsed;
                        ImageScallPanel.Visibility = Visibility.Collapsed;
                        EditAttachmentButton.Visibility = Visibility.Collapsed;
                    }
                    else if (CurrentNotebookListData.DDC_nlist_isWebclip)
                    {
                        // A viewed webclip is the one case that shows both the URI button and the
                        // scale panel.
                        RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                        DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                        SeeUriButton.Visibility = Visibility.Visible;
                        EditPanel.Visibility = Visibility.Collapsed;
                        ImageScallPanel.Visibility = Visibility.Visible;
                        EditAttachmentButton.Visibility = Visibility.Collapsed;
                    }
                    break;
                // In create mode every branch, including the final fallback, leaves all seven
                // attachment controls collapsed, so nothing about the attachment can be changed
                // before the note exists.
                case ProcClass.Create:
                    if (CurrentNotebookListData.DDC_nlist_isMemo)
                    {
                        RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                        DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                        SeeUriButton.Visibility = Visibility.Collapsed;
                        EditPanel.Visibility = Visibility.Collapsed;
                        ImageScallPanel.Visibility = Visibility.Collapsed;
                        EditAttachmentButton.Visibility = Visibility.Collapsed;
                    }
                    else if (CurrentNotebookListData.DDC_nlist_isPhoto)
                    {
                        if (ImageControl.IsEditSupportFile(this._attachStorageFile))
                        {
                            RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        }
                        ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                        DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                        SeeUriButton.Visibility = Visibility.Collapsed;
                        EditPanel.Visibility = Visibility.Collapsed;
                        ImageScallPanel.Visibility = Visibility.Collapsed;
                        EditAttachmentButton.Visibility = Visibility.Collapsed;
                    }
                    else if (CurrentNotebookListData.DDC_nlist_isFile)
                    {
                        RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                        DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                        SeeUriButton.Visibility = Visibility.Collapsed;
                        EditPanel.Visibility = Visibility.Collapsed;
                        ImageScallPanel.Visibility = Visibility.Collapsed;
                        EditAttachmentButton.Visibility = Visibility.Collapsed;
                    }
                    else if (CurrentNotebookListData.DDC_nlist_isWebclip)
                    {
                        if (ImageControl.IsEditSupportFile(this._attachStorageFile))
                        {
                            RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        }
                        ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                        DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                        SeeUriButton.Visibility = Visibility.Collapsed;
                        EditPanel.Visibility = Visibility.Collapsed;
                        ImageScallPanel.Visibility = Visibility.Collapsed;
                        EditAttachmentButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                            RotateAttachmentButton.Visibility = Visibility.Collapsed;
                            ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                            DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                            SeeUriButton.Visibility = Visibility.Collapsed;
                            EditPanel.Visibility = Visibility.Collapsed;
                            ImageScallPanel.Visibility = Visibility.Collapsed;
                            EditAttachmentButton.Visibility = Visibility.Collapsed;
                    }
                    break;
                // In update mode only photo and file notebooks get EditAttachmentButton. Memo and
                // webclip notebooks keep every attachment control collapsed.
                case ProcClass.Update:
                    if (CurrentNotebookListData.DDC_nlist_isMemo)
                    {
                        RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                        DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                        SeeUriButton.Visibility = Visibility.Collapsed;
                        EditPanel.Visibility = Visibility.Collapsed;
                        ImageScallPanel.Visibility = Visibility.Collapsed;
                        EditAttachmentButton.Visibility = Visibility.Collapsed;
                    }
                    else if (CurrentNotebookListData.DDC_nlist_isPhoto)
                    {
                        if (ImageControl.IsEditSupportFile(this._attachStorageFile))
                        {
                            RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        }
                        ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                        DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                        SeeUriButton.Visibility = Visibility.Collapsed;
                        EditPanel.Visibility = Visibility.Collapsed;
                        ImageScallPanel.Visibility = Visibility.Collapsed;
                        EditAttachmentButton.Visibility = Visibility.Visible;
                    }
                    else if (CurrentNotebookListData.DDC_nlist_isFile)
                    {
                        RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                        DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                        SeeUriButton.Visibility = Visibility.Collapsed;
                        EditPanel.Visibility = Visibility.Collapsed;
                        ImageScallPanel.Visibility = Visibility.Collapsed;
                        EditAttachmentButton.Visibility = Visibility.Visible;
                    }
                    else if (CurrentNotebookListData.DDC_nlist_isWebclip)
                    {
                        if (ImageControl.IsEditSupportFile(this._attachStorageFile))
                        {
                            RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            RotateAttachmentButton.Visibility = Visibility.Collapsed;
                        }
                        ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
                        DeleteAttachmentButton.Visibility = Visibility.Collapsed;
                        SeeUriButton.Visibility = Visibility.Collapsed;
                        EditPanel.Visibility = Visibility.Collapsed;
                        ImageScallPanel.Visibility = Visibility.Collapsed;
                        EditAttachmentButton.Visibility = Visibility.Collapsed;
                    }
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// 初期処理
        /// </summary>
        private void DataInitialize()
        {
            // Marks the page busy for the whole initialisation. Both the error return and the
            // normal end clear the flag again.
            this._IsProcessing = true;

            // キャッシュが初期化されていない場合は初期化
            string message = null;
            // Cache initialisation is only attempted while the session says the cache has not been
            // set up yet. Otherwise the method goes straight to StopProgress(false).
            if (SessionEntity.IsInitCache == false)
            {
                // The progress indicator is raised before the cache call, and both exits below
                // take it down again with different arguments.
                StartProgress(ResourceManager.GetMessage("WDVI0007"), true);
                try
                {
                    // Any exception from this call becomes a user message. A DDCServerException
                    // contributes its ErrorDetailCode, and any other exception contributes its
                    // Message text.
                    LocalCacheManager.InitCacheAsync();
                }
                catch (DDCServerException e)
                {
                    message = ResourceManager.GetMessage("WDVE0108", e.ErrorDetailCode);
                }
                catch (Exception e)
                {
                    message = ResourceManager.GetMessage("WDVE0107", e.Message);
                }
                // エラーメッセージがあれば、ダイアログ表示して終了。
                if (message != null)
                {
                    // On failure the error dialog is shown over the main window, and the method
                    // returns early without reaching the normal StopProgress(false) call.
                    MessageBox.Show(MainWindow.GetInstance(), message, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    StopProgress(true);
                    this._IsProcessing = false;
                    return;
                }
            }
            StopProgress(false);

            this._IsProcessing = false;
        }

        /// <summary>ノートブックの表示
        /// <param name="notebookId">ノートブックID</param>
        /// </summary>
        private InternalResultCode DisplayNotebook(string notebookId)
        {
            // Both flags are set before the progress indicator starts for loading the notebook.
            this._showProgress = true;
            this._showAttach = true;
            StartProgress(ResourceManager.GetMessage("WDVI0024"), true);

            // The cached list entry is marked as being edited as soon as it is found. This happens
            // before any of the page checks below, so it stays set even if a later step returns
            // Error.
            NotebookListData notebookListData = LocalCacheManager.GetNoteListData(notebookId);
            if (notebookListData != null)
            {
                notebookListData.DDC_nlist_isEditing = true; // DDC_nlist_isEditingを編集中にする
            }
            else
            {
                // A notebook id with no cache entry shows a warning and returns Error before any
                // field of the page is touched.
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0020"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
                this._IsProcessing = false;
                return InternalResultCode.Error;
            }

            // if Note is new create, auto append new note tag.
            if (this.procClass == ProcClass.Create && this._AppendNewNoteTagText != null)
            {
                // On creation with a tag text to append, candidate tags must match the text
                // exactly, must not be system tags, and must not be waiting for or under deletion.
                // Only the first match is used, even if several tags share the same text.
                var targetTag = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item =>
                {
                    return item.DDC_tlist_tagText == this._AppendNewNoteTagText
                        && !item.DDC_tlist_IsSystemTag && item.DDC_tlist_status != TagSyncStatus.WaitDelete
                        && item.DDC_tlist_status != TagSyncStatus.UnderDelete;

                }).ToList();
                // if singe tgs exist in list, append note data.
                if (0 < targetTag.Count)
                {
                    var tag = targetTag[0];
                    this._noteData.DDC_note_add_tagid(tag.DDC_tlist_tagId);
                    // Adding a favorite tag marks the list entry as favorite. This runs before
                    // _initIsFavorite is read below, so an auto-appended favorite tag makes the
                    // note start out as favorite. _updateTagInfo records that the note's tags were
                    // changed here.
                    if (tag.DDC_tlist_isFavoriteTag)
                    {
                        // append favarite data.
                        notebookListData.DDC_nlist_isFavorite = true;
                    }
                    else
                    {
                        // append non-favarite except data.
                        notebookListData.DDC_nlist_isUseTag = true;
                    }
                    this._updateTagInfo = true;
                }
            }

            // お気に入りフラグ
            this._initIsFavorite = notebookListData.DDC_nlist_isFavorite;
            // A pending modification overrides the cached favorite state only when its
            // isEditFavorite flag is set. For example, if the cache says false but _ModifyData has
            // isEditFavorite true and isFavorite true, _isFavorite becomes true while
            // _initIsFavorite stays false.
            if (this._ModifyData != null && this._ModifyData.isEditFavorite)
            {
                this._isFavorite = this._ModifyData.isFavorite;
            }
            else
            {
                this._isFavorite = this._initIsFavorite;
            }
            // Exactly one of the two favorite buttons is visible, matching the effective state
            // worked out above.
            if (this._isFavorite)
            {
                FavoriteAppBarButton.Visibility = Visibility.Collapsed;
                FavoriteOnAppBarButton.Visibility = Visibility.Visible;
            }
            else
            {
                FavoriteAppBarButton.Visibility = Visibility.Visible;
                FavoriteOnAppBarButton.Visibility = Visibility.Collapsed;
            }

            // ページが登録されているかチェック
            List<string> pageNos = this._noteData.DDC_note_get_all_pageNo();
            // A note without any page is treated as unreadable and returns Error with the same
            // message as a missing notebook.
            if (pageNos.Count == 0)
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0020"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                this._IsProcessing = false;
                return InternalResultCode.Error;
            }

            // 指定ページのデータ取得
            this._notePageData = this._noteData.DDC_note_get_page(pageNos[0]);
            // Only the page at the first position of the page number list is displayed. A null
            // page is rejected like a missing one.
            if (this._notePageData == null)
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0020"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                this._IsProcessing = false;
                return InternalResultCode.Error;
            }

            // 添付ファイルストレージファイルを生成
            if (this._notePageData.DDC_page_get_all_attachs().Count == 0)
            {
                // 添付がない
                this._attachStorageFile = null;
                // With no attachments both the file and the update flag are cleared, and the
                // attachment path recorded below becomes an empty string.
                this._updateAttachFile = false;
            }
            else
            {
                // The loop body runs once at most because of the break: only the first attachment
                // is resolved. If the note directory for the notebook cannot be found, the page is
                // shown as having no attachment.
                foreach (AttachmentPropertyData attachmentProperty in this._notePageData.DDC_page_get_all_attachs())
                {
                    // 最初の一つで良い
                    StorageFolder noteDir = GetNoteDir(notebookId);
                    if (noteDir != null)
                    {
                        this._attachStorageFile = CacheDirectoryAccesor.GetAttachmentFileAsync(noteDir, attachmentProperty, false);
                    }
                    else
                    {
                        this._attachStorageFile = null;
                    }
                    this._updateAttachFile = false;
                    break;
                }
            }

            // Records the attachment path as loaded. An empty string stands for "no attachment",
            // so the value is never null.
            this._initAttachFilePath = (this._attachStorageFile == null ? "" : this._attachStorageFile.Path);

            // 添付回転角初期化
            this._imageAngle = 0;
            // Both the current and the initial rotation angle start at 0 for every newly displayed
            // notebook.
            this._initImageAngle = 0;

            switch (procClass)
            {
                case ProcClass.Create:
                case ProcClass.Update:
                    // Edit modes assume the first child of gridDetailText is a DetailEdit. Any
                    // other child makes this cast throw.
                    TextBoxImpl textTitle = ((DetailEdit)gridDetailText.Children[0]).TitleEditor;
                    TextBoxImpl textBody = ((DetailEdit)gridDetailText.Children[0]).BodyEditor;
                    // Memo mode gets a fixed English title watermark and a resource-based body
                    // watermark. All other modes clear both watermarks.
                    if (this._Mode == MainPageModeType.Memo)
                    {
                        textTitle.WatermarkText = "No Title";
                        textBody.WatermarkText = ResourceManager.GetMessage("WARTERMARK_MEMO");
                    }
                    else
                    {
                        textTitle.WatermarkText = string.Empty;
                        textBody.WatermarkText = string.Empty;
                    }
                    break;

                default:
                    break;
            }

            // ノートのタイトルをセット
            SetTitleText(this._noteData.DDC_note_notebookTitle);
            // The title as loaded is kept as the initial value next to what SetTitleText displays.
            this._initWritingPageTitle = this._noteData.DDC_note_notebookTitle;

            // 作成日をセット
            if (notebookListData.DDC_nlist_shoteDate.Length >= DATETIME_LENGTH)
            {
                // The shot date is preferred over the creation date. Each is used only if it is at
                // least DATETIME_LENGTH characters long, and then it is cut to exactly that
                // length. If neither qualifies, the label shows the unknown-date text under the
                // created-date caption.
                this.CreateDate.Text = ResourceManager.GetMessage("MainPageShotDateLabel_Text", notebookListData.DDC_nlist_shoteDate.Substring(0, DATETIME_LENGTH));
            }
            else if (notebookListData.DDC_nlist_createDate.Length >= DATETIME_LENGTH)
            {
                this.CreateDate.Text = ResourceManager.GetMessage("MainPageCreatedDateLabel_Text", notebookListData.DDC_nlist_createDate.Substring(0, DATETIME_LENGTH));
            }
            else
            {
                this.CreateDate.Text = ResourceManager.GetMessage("MainPageCreatedDateLabel_Text", ResourceManager.GetMessage("UNKNOWN_DATE"));
            }

            // タグのリストを表示する。
            this.updateTagDisplay();

            // 整形されたテキストを表示
            this._writingPage = LocalCacheManager.LoadWritingPageAsync(this._noteData, this._notePageData);
            // The body shown comes from the writing page loaded from the cache, and the same text
            // is stored as the initial body.
            this.SetBodyText(this._writingPage.TextInfo);
            this._initWritingPageBody = this._writingPage.TextInfo;

            // ページタイトルをセット
            this.SetPageTitleText();

            // 画像の拡大縮小を初期化
            if (this.ImageScaleSlider.Value != 1.0)
            {
                // The slider holds an index into SPAN_ZOOM_FACTOR, not a zoom factor. When it is
                // not at 1.0 it is moved to the index of INITIAL_ZOOM_FACTOR in that table. If the
                // factor is not in the table, the slider is left where it is.
                int i = System.Array.IndexOf(SPAN_ZOOM_FACTOR, INITIAL_ZOOM_FACTOR);
                if (i != -1)
                {
                    this.ImageScaleSlider.Value = (double)i;
                }
            }

            // 添付ファイルを表示する
            if (!this.DisplayAttachmentFile(this._attachStorageFile))
            {
                // If the attachment cannot be displayed, the progress indicator is stopped and the
                // page reports Error.
                StopProgress(false);
                this._IsProcessing = false;
                return InternalResultCode.Error;
            }

            try
            {
                // DisplayAttachmentInfo receives null unless _updateAttachFile was set to true
                // after it was cleared above.
                if (!this._updateAttachFile)
                {
                    DisplayAttachmentInfo(null);
                }
                else
                {
                    DisplayAttachmentInfo(this._attachStorageFile);
                }

            }
            catch (Exception)
            {
                // Any failure while showing the attachment information shows an error dialog,
                // forces a full garbage collection through Utility.Collect_FullGC, and returns
                // Error.
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0048"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                Utility.Collect_FullGC();
                this._IsProcessing = false;
                return InternalResultCode.Error;
            }

            this._IsProcessing = false;

            return InternalResultCode.Normal;
        }

        /// <summary>
        /// 左右比率を更新する。
        /// </summary>
        private void UpdateLeftAndRightRatio()
        {
            // The layout change is queued on the UI dispatcher at Render priority, and Wait blocks
            // the caller until the queued delegate has run.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (System.Action)(() =>
            {
                switch (this.procClass)
                {
                    case ProcClass.Create:
                    case ProcClass.Update:
                        // Create and Update always show the splitter at the session's saved ratio,
                        // whatever the attachment or body contains.
                        this.Splitter.SetLeftPageRatio(SessionEntity.DisplayRatio, false);
                        this.Splitter.Visibility = Visibility.Visible;
                        this.SplitterBar.Visibility = Visibility.Visible;
                        break;
                    case ProcClass.View:
                        // In view mode the layout follows the content. Without an attachment the
                        // left ratio is 0, with an attachment but an empty body it is 1, and in
                        // both cases the splitter is hidden. Otherwise the saved ratio is used and
                        // the splitter is shown. Other modes leave the splitter unchanged.
                        if (this._attachStorageFile == null)
                        {
                            this.Splitter.SetLeftPageRatio(0, false);
                            this.Splitter.Visibility = Visibility.Collapsed;
                            this.SplitterBar.Visibility = Visibility.Collapsed;
                        }
                        else if (this._attachStorageFile != null && this.GetBodyText(true).Length == 0)
                        {
                            this.Splitter.SetLeftPageRatio(1, false);
                            this.Splitter.Visibility = Visibility.Collapsed;
                            this.SplitterBar.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this.Splitter.SetLeftPageRatio(SessionEntity.DisplayRatio, false);
                            this.Splitter.Visibility = Visibility.Visible;
                            this.SplitterBar.Visibility = Visibility.Visible;
                        }
                        break;
                }
            }
            )).Wait();
        }

        /// <summary>タグの表示を更新する。
        /// </summary>
        private void updateTagDisplay()
        {
            // The list is pre-sized to the number of tag ids on the note. Ids without a cache
            // entry, and tags waiting for or under deletion, are skipped, so the list can end up
            // shorter.
            List<TagListData> noteTags = new List<TagListData>(this._noteData.DDC_note_noteTags.Count);
            foreach (string tagId in this._noteData.DDC_note_noteTags)
            {
                TagListData tagData = LocalCacheManager.GetTagListData(tagId);
                if (tagData != null
                    && tagData.DDC_tlist_status != TagSyncStatus.WaitDelete
                    && tagData.DDC_tlist_status != TagSyncStatus.UnderDelete)
                {
                    noteTags.Add(tagData);
                }
            }

            // 表示時のタグの順序をソートする
            var tagSorted = noteTags
                .OrderByDescending(tag => tag.DDC_tlist_IsSystemTag)
                .ThenByDescending(tag => tag.DDC_tlist_isFavoriteTag)
                .ThenBy(tag => tag.DDC_tlist_tagText)
                .ToList();

            // タグ情報をテキストとして連結する
            bool hasManualTag = false;
            // After sorting with system tags first, then favorite tags, then by tag text, the
            // names are joined with an ideographic comma. For example, system tag A, favorite tag
            // B and user tags D and C produce "A、B、C、D".
            StringBuilder tagText = new StringBuilder();
            foreach (TagListData tag in tagSorted)
            {
                // ユーザ登録タグがあるか否か
                if (tag.DDC_tlist_IsSystemTag == false && tag.DDC_tlist_isFavoriteTag == false)
                {
                    hasManualTag = true;
                }
                if (0 < tagText.Length)
                {
                    tagText.Append('、');
                }
                tagText.Append(tag.DDC_tlist_tagText);
            }
            // The tag label is only rewritten when at least one tag remains. With no tags,
            // RegisterdTag keeps whatever text it had before.
            if (0 < tagText.Length)
            {
                this.RegisterdTag.Text = string.Format(ResourceManager.GetMessage("MainPageTagLabel_Text"), tagText.ToString());
            }
            // The "on" variant of the tag edit button signals that the note carries at least one
            // manual tag. Only one of the two buttons is visible at a time.
            if (hasManualTag)
            {
                this.TagEditButton.Visibility = Visibility.Collapsed;
                this.TagEditOnButton.Visibility = Visibility.Visible;
            }
            else
            {
                this.TagEditButton.Visibility = Visibility.Visible;
                this.TagEditOnButton.Visibility = Visibility.Collapsed;
            }
        }
    }
}
