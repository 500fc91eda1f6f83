/*
 * Recomputes the home page's toolbar, mode buttons, selection counter and empty-list overlay from
 * the current display mode, the selection and session flags, and handles what follows a tag rename
 * or delete. UpdateAppbarButton counts the selection through queued dispatcher operations and then
 * sets every toolbar element in one more queued operation. A final queued operation calls
 * UpdateNewNoteGridVisibility, which reads the create button's visibility that the earlier
 * operation set. OnTagNameChangeFinish applies a tag delete or rename, then either opens the tag
 * selection dialog or clears the processing flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using System.Windows.Threading;


namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// WPF汎用Class。
    /// </summary>
    public partial class HomePage : UserControl, IDisposable
    {

        #region function


        #region ノートPCツールバー操作

        /// <summary>
        /// ノートPCツールバー更新処理。
        /// </summary>
        private void UpdateAppbarButton()
        {
            // Returns without touching anything unless HomePage is the page MainWindow reports as
            // current, so toolbar state is only rebuilt for the visible page.
            if (typeof(HomePage) != Pages.MainWindow.GetInstance().GetCurrentPageType())
            {
                return;
            }
            //選択沼数
            int selectCount = 0;
            // When the list panel is null, selectCount stays 0 and the toolbar is built as if
            // nothing were selected.
            if (noteListPanel != null)
            {
                // Any display mode other than these six throws, but only when the panel exists.
                // The later mode switch also has no default, so a seventh mode would leave those
                // buttons unchanged.
                switch (SessionEntity.HomePageDisplayMode)
                {
                    case ListDisplayMode.Thumbnail:
                    case ListDisplayMode.ThumbnailGroup:
                    case ListDisplayMode.List:
                    case ListDisplayMode.Summarize2Thumbnail:
                    case ListDisplayMode.Summarize2List:
                        // Each read is queued at Render priority and then waited on, so
                        // selectCount holds the panel's current count before the toolbar is built
                        // from it.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                        {
                            selectCount = noteListPanel.GetSelectedNotebookListData().Count();
                        })).Wait();
                        break;
                    case ListDisplayMode.Summarize:
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                        {
                            // In the tag summary mode the selection is counted in tags rather than
                            // notebooks, so the same count drives the same buttons in every mode.
                            selectCount = noteListPanel.GetSelectedTagIdList().Count();
                        })).Wait();
                        break;
                    default:
                        throw new Exception("bad display mode.");
                }
            }
            // This session count feeds only the counter label and the bottom grid. The toolbar
            // buttons use selectCount from the panel instead, and the two can differ.
            int selectNoteCount = SessionEntity.GetSelectedNotebookListNum;
            //ノートPCのツールバーをUI更新。
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render
                , new Action(() =>
                {
                    //PBCreateMode時は専用メニュー表示
                    if (SessionEntity.PBCreateMode)
                    {
                        // In PBCreateMode the selection-based menu is skipped. Only AllSelect is
                        // always shown, and AllReset is added once at least one item is selected.
                        // For example, selectCount 3 shows both, and 0 shows only AllSelect.
                        this.DeleteNoteAppBarButton.Visibility = Visibility.Collapsed;
                        this.SyncAppBarButton.Visibility = Visibility.Collapsed;
                        this.SyncProgressGrid.Visibility = Visibility.Collapsed;
                        this.SearchAppBarButton.Visibility = Visibility.Collapsed;
                        this.CommentOnAppBarButton.Visibility = Visibility.Collapsed;
                        this.CommentOffAppBarButton.Visibility = Visibility.Collapsed;
                        this.ServicerAppBarButton.Visibility = Visibility.Collapsed;
                        this.AdvantageAppBarButton.Visibility = Visibility.Collapsed;
                        this.AllSelectAppBarButton.Visibility = Visibility.Visible;
                        this.AllResetAppBarButton.Visibility = selectCount == 0 ? Visibility.Collapsed : Visibility.Visible;
                        this.CreateNoteAppBarButton.Visibility = Visibility.Collapsed;
                        this.FavoriteAppBarButton.Visibility = Visibility.Collapsed;
                        this.TagEditAppBarButton.Visibility = Visibility.Collapsed;

                    }
                    else
                    {
                        // Zero gives the no-selection menu. Any positive count falls to the
                        // default branch, which gives the selection menu.
                        switch (selectCount)
                        {
                            case 0:
                                //未選択時メニュー
                                this.DeleteNoteAppBarButton.Visibility = Visibility.Collapsed;
                                this.SyncAppBarButton.Visibility = Visibility.Visible;

                                // The sync indicator is switched by
                                // SynchronizationControl.IsRuntime each time this menu is built.
                                // SyncProgressGrid is not set directly in this branch, unlike the
                                // other two.
                                if (SynchronizationControl.IsRuntime)
                                {
                                    StartSynchoronized();
                                }
                                else
                                {
                                    StopSynchronized();
                                }

                                this.SearchAppBarButton.Visibility = Visibility.Visible;

                                // The comment on/off pair appears only in the thumbnail-style
                                // modes, with exactly one of the two visible depending on
                                // IsHomePageViewMemoSummary. In every other mode both are hidden.
                                switch (SessionEntity.HomePageDisplayMode)
                                {
                                    case ListDisplayMode.Thumbnail:
                                    case ListDisplayMode.ThumbnailGroup:
                                    case ListDisplayMode.Summarize2Thumbnail:
                                        if (SessionEntity.IsHomePageViewMemoSummary)
                                        {
                                            this.CommentOnAppBarButton.Visibility = Visibility.Visible;
                                            this.CommentOffAppBarButton.Visibility = Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            this.CommentOnAppBarButton.Visibility = Visibility.Collapsed;
                                            this.CommentOffAppBarButton.Visibility = Visibility.Visible;
                                        }
                                        break;
                                    default:
                                        this.CommentOnAppBarButton.Visibility = Visibility.Collapsed;
                                        this.CommentOffAppBarButton.Visibility = Visibility.Collapsed;
                                        break;
                                }

                                // The servicer command follows _IsViewServicerCommand the same way
                                // with or without a selection. In PBCreateMode it is always
                                // hidden.
                                if (_IsViewServicerCommand)
                                {
                                    this.ServicerAppBarButton.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    this.ServicerAppBarButton.Visibility = Visibility.Collapsed;
                                }
                                this.AdvantageAppBarButton.Visibility = Visibility.Collapsed;
                                this.AllSelectAppBarButton.Visibility = Visibility.Visible;
                                this.AllResetAppBarButton.Visibility = Visibility.Collapsed;
                                this.CreateNoteAppBarButton.Visibility = Visibility.Visible;
                                this.FavoriteAppBarButton.Visibility = Visibility.Collapsed;
                                this.TagEditAppBarButton.Visibility = Visibility.Collapsed;
                                break;
                            default:
                                {
                                    //ノート選択時メニュー
                                    switch (SessionEntity.HomePageDisplayMode)
                                    {
                                        // With tags selected in the summary view, delete,
                                        // favorite, advantage and tag edit are hidden. In every
                                        // other mode, a selection shows all four.
                                        case ListDisplayMode.Summarize:
                                            //展開中タグ概要画面での削除は個々のメモ削除のみ
                                            this.DeleteNoteAppBarButton.Visibility = Visibility.Collapsed;
                                            this.FavoriteAppBarButton.Visibility = Visibility.Collapsed;
                                            this.AdvantageAppBarButton.Visibility = Visibility.Collapsed;
                                            this.TagEditAppBarButton.Visibility = Visibility.Collapsed;
                                            break;
                                        default:
                                            //展開中タグ概要画面以外は常時削除ボタン演使用可
                                            this.DeleteNoteAppBarButton.Visibility = Visibility.Visible;
                                            this.FavoriteAppBarButton.Visibility = Visibility.Visible;
                                            this.AdvantageAppBarButton.Visibility = Visibility.Visible;
                                            this.TagEditAppBarButton.Visibility = Visibility.Visible;
                                            break;
                                    }
                                    
                                    this.SyncAppBarButton.Visibility = Visibility.Collapsed;
                                    this.SyncProgressGrid.Visibility = Visibility.Collapsed;
                                    this.SearchAppBarButton.Visibility = Visibility.Collapsed;
                                    this.CommentOnAppBarButton.Visibility = Visibility.Collapsed;
                                    this.CommentOffAppBarButton.Visibility = Visibility.Collapsed;
                                    if (_IsViewServicerCommand)
                                    {
                                        this.ServicerAppBarButton.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        this.ServicerAppBarButton.Visibility = Visibility.Collapsed;
                                    }
                                    this.AllSelectAppBarButton.Visibility = Visibility.Visible;
                                    this.AllResetAppBarButton.Visibility = Visibility.Visible;
                                    this.CreateNoteAppBarButton.Visibility = Visibility.Collapsed;
                                }
                                break;
                        }
                    }
                    //モード表示
                    switch (SessionEntity.HomePageDisplayMode)
                    {
                        case ListDisplayMode.List:
                            this.GroupViewInProgressLabel.Visibility = Visibility.Collapsed;
                            this.BackAppBarButton.Visibility = Visibility.Collapsed;
                            this.GroupViewCurrentTagTextLabel.Visibility = Visibility.Collapsed;
                            this.ListViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.ThumbnailViewAppBarButton.Visibility = Visibility.Visible;
                            this.GroupViewAppBarButton.Visibility = Visibility.Visible;
                            this.NormalViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.SortAppBarButtonGrid.Visibility = Visibility.Visible;
                            // The tag selection button lives on MainWindow, so it is hidden or
                            // shown from here too. It is visible only in the List and Thumbnail
                            // modes.
                            MainWindow.GetInstance().SelectTagCustomButton.Visibility = Visibility.Visible;
                            break;
                        case ListDisplayMode.Thumbnail:
                        case ListDisplayMode.ThumbnailGroup:
                            this.GroupViewInProgressLabel.Visibility = Visibility.Collapsed;
                            this.BackAppBarButton.Visibility = Visibility.Collapsed;
                            this.GroupViewCurrentTagTextLabel.Visibility = Visibility.Collapsed;
                            this.ListViewAppBarButton.Visibility = Visibility.Visible;
                            this.ThumbnailViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.GroupViewAppBarButton.Visibility = Visibility.Visible;
                            this.NormalViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.SortAppBarButtonGrid.Visibility = Visibility.Visible;
                            MainWindow.GetInstance().SelectTagCustomButton.Visibility = Visibility.Visible;
                            break;
                        case ListDisplayMode.Summarize:
                            this.GroupViewInProgressLabel.Visibility = Visibility.Visible;
                            this.BackAppBarButton.Visibility = Visibility.Collapsed;
                            this.GroupViewCurrentTagTextLabel.Visibility = Visibility.Collapsed;
                            this.SearchAppBarButton.Visibility = Visibility.Collapsed;
                            this.ListViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.ThumbnailViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.GroupViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.NormalViewAppBarButton.Visibility = Visibility.Visible;
                            this.SortAppBarButtonGrid.Visibility = Visibility.Collapsed;
                            MainWindow.GetInstance().SelectTagCustomButton.Visibility = Visibility.Collapsed;
                            break;
                        // Both Summarize2 modes show Back and the current-tag label. They differ
                        // only in which of the list and thumbnail switch buttons is offered.
                        case ListDisplayMode.Summarize2List:
                            this.GroupViewInProgressLabel.Visibility = Visibility.Collapsed;
                            this.BackAppBarButton.Visibility = Visibility.Visible;
                            this.GroupViewCurrentTagTextLabel.Visibility = Visibility.Visible;
                            this.SearchAppBarButton.Visibility = Visibility.Collapsed;
                            this.ListViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.ThumbnailViewAppBarButton.Visibility = Visibility.Visible;
                            this.GroupViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.NormalViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.SortAppBarButtonGrid.Visibility = Visibility.Collapsed;
                            MainWindow.GetInstance().SelectTagCustomButton.Visibility = Visibility.Collapsed;
                            break;
                        case ListDisplayMode.Summarize2Thumbnail:
                            this.GroupViewInProgressLabel.Visibility = Visibility.Collapsed;
                            this.BackAppBarButton.Visibility = Visibility.Visible;
                            this.GroupViewCurrentTagTextLabel.Visibility = Visibility.Visible;
                            this.SearchAppBarButton.Visibility = Visibility.Collapsed;
                            this.ListViewAppBarButton.Visibility = Visibility.Visible;
                            this.ThumbnailViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.GroupViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.NormalViewAppBarButton.Visibility = Visibility.Collapsed;
                            this.SortAppBarButtonGrid.Visibility = Visibility.Collapsed;
                            MainWindow.GetInstance().SelectTagCustomButton.Visibility = Visibility.Collapsed;
                            break;
                    }
                    // The tag label's text and tooltip are refreshed only while it is visible and
                    // a browse tag is set. Otherwise it keeps its previous text.
                    if (GroupViewCurrentTagTextLabel.Visibility == Visibility.Visible)
                    {
                        if (_CurrentBrowseTag != null)
                        {
                            GroupViewCurrentTagTextLabel.Text = _CurrentBrowseTag.TagText;
                            GroupViewCurrentTagTextLabel.ToolTip = new ToolTip() { Content = _CurrentBrowseTag.TagText };
                        }
                    }
                    // The count text is written even when it is zero. The label and its caption
                    // are then collapsed, so "0" is never shown.
                    this.SelectNoteCount.Content = selectNoteCount.ToString();
                    if (selectNoteCount == 0)
                    {
                        this.SelectNoteCount.Visibility = Visibility.Collapsed;
                        this.SelectNoteCountLabel.Visibility = Visibility.Collapsed;

                    }
                    else
                    {
                        this.SelectNoteCount.Visibility = Visibility.Visible;
                        this.SelectNoteCountLabel.Visibility = Visibility.Visible;
                    }

                    // The bottom grid is visible in PBCreateMode regardless of the count, and
                    // otherwise only when selectNoteCount is above zero. FinishPBButton appears
                    // only in PBCreateMode.
                    if (SessionEntity.PBCreateMode)
                    {
                        FinishPBButton.Visibility = Visibility.Visible;
                        BottomInfoGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        FinishPBButton.Visibility = Visibility.Collapsed;
                        if (selectNoteCount == 0)
                            BottomInfoGrid.Visibility = Visibility.Collapsed;
                        else
                            BottomInfoGrid.Visibility = Visibility.Visible;
                    }
                })).Wait();
            //新規メモアイコン表示制御
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render
                , new Action(() =>
                {
                    // This runs as a separate queued operation after the toolbar operation has
                    // finished. By then CreateNoteAppBarButton already has the visibility that
                    // UpdateNewNoteGridVisibility depends on.
                    UpdateNewNoteGridVisibility();
                })).Wait();
        }

        /// <summary>
        /// 新規ノートオーバーレイ Gridの VisibilityをConditions by.にて設定する。
        /// </summary>
        private void UpdateNewNoteGridVisibility()
        {
            // The cache counts as having data once any notebook has a status other than WaitDelete
            // or UnderDelete. An empty id list, or one where every notebook is being deleted,
            // leaves has_data false.
            bool has_data = false;
            foreach (var NotebookId in LocalCacheManager.GetNotebookIdList())
            {
                var note = LocalCacheManager.GetNoteListData(NotebookId);
                if (note.DDC_nlist_status != NotebookSyncStatus.WaitDelete && note.DDC_nlist_status != NotebookSyncStatus.UnderDelete)
                {
                    has_data = true;
                    break;
                }
            }


            if (has_data)
            {
                NewNoteGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // With no data and the create button hidden, the method returns and leaves the
                // overlay's visibility as it was, rather than collapsing it.
                if (CreateNoteAppBarButton.Visibility != Visibility.Visible)
                {
                    return;
                }

                // posStart is the screen origin in this page's coordinates, and the button then
                // maps that point back to the screen. With no scaling or transforms, a page at
                // screen x 100 and a button at screen x 300 give posStart.X = -100 and posPoint.X
                // = 200, the button's left offset inside the page.
                Point posStart = this.PointFromScreen(new Point(0, 0));
                Point posPoint = CreateNoteAppBarButton.PointToScreen(posStart);  // ディスプレイ上の座標を取得

                Double createNoteAppBarButtonLeft = posPoint.X;
                // A negative offset is clamped to 0, so the overlay's left margin is never
                // negative.
                if (0 > createNoteAppBarButtonLeft)
                {
                    createNoteAppBarButtonLeft = 0;
                }

                // Only the left margin is set, which lines the overlay up horizontally with the
                // create button.
                this.NewNoteGrid.Margin = new Thickness(createNoteAppBarButtonLeft, 00, 00, 00);

                NewNoteGrid.Visibility = System.Windows.Visibility.Visible;

            }
        }
        #endregion

        ///// <summary>
        ///// 一覧テーブルでのフォーカス設定
        ///// </summary>
        public void SetFocusListGrid()
        {
            // Moves keyboard focus to the note list's grid. noteListPanel is used without a null
            // check here.
            noteListPanel.ListGrid.Focus();
        }

        #region タグバー

        /// <summary>
        /// タグ名変更後処理。
        /// </summary>
        /// <param name="beforeTagData">変更前のタグデータ。</param>
        /// <param name="newName">変更後のタグ名。</param>
        /// <param name="isShowTagBrowse">タグブラウズ表示フラグ。</param>
        /// <param name="isRequestDelete">削除要求フラグ。</param>
        public void OnTagNameChangeFinish(BrowseTagData beforeTagData, string newName, bool isRequestDelete, bool isShowTagBrowse)
        {
            // For a tag that is not editable, both the delete and the rename requests are ignored,
            // but the dialog or flag handling below still runs.
            if (beforeTagData.IsEditable)
            {
                // A delete request takes precedence over a rename. A null newName with no delete
                // request changes nothing.
                if (isRequestDelete)
                {   //削除要求。
                    DeleteTagAsync(beforeTagData);
                }
                else if (newName != null)
                {   //タグ名称変更時。
                    RenameTagAsync(beforeTagData, newName);
                }
            }

            //タグを選択する「管理タグ」を表示。
            if (isShowTagBrowse)
            {
                // The dialog is anchored to MainWindow's tag selection button and gets the current
                // browse tag list, the current tag and a width of _TextDots plus
                // TAG_SELECT_MAX_WIDTH_PARTS.
                var sd = new TagSelectDialog(Pages.MainWindow.GetInstance().SelectTagCustomButton, _BrowseTagList, _CurrentBrowseTag, _TextDots + TAG_SELECT_MAX_WIDTH_PARTS);
                // The completion handler is subscribed before Show, so a selection is always
                // routed to OnTagSelectFinish.
                sd.OnTagSelectFinish += OnTagSelectFinish;
                sd.Show();
            }
            else
            {
                // _IsProcessing is cleared only when no dialog is opened. When the dialog is
                // shown, this method leaves the flag as it is.
                _IsProcessing = false;
            }
        }
        #endregion

        #endregion
    }
}
