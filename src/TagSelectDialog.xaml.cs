/*
 * Shows a drop-down style tag list under a button and reports the choice back through
 * OnTagSelectFinish. The constructor reorders the caller's list so the favorite tag follows the
 * system tags, sizes the window to at most eleven rows and preselects the current tag. Enter, a
 * mouse-up on the list or the edit icon set _IsCommit and hide the window, and Escape hides it
 * without committing. The event is raised only from the Closing handler, and only when _IsCommit
 * is set, so a choice is reported when the window actually closes, not when it is hidden.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using System.Windows.Controls;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop
{
    /// <summary>
    /// タグ選択ダイアログ
    /// </summary>
    public partial class TagSelectDialog : Window
    {
        #region フィールド
        /// <summary>
        /// Receives the chosen tag, or null if none was recorded, and true when the edit icon was
        /// used rather than a plain selection.
        /// </summary>
        public delegate void OnTagSelectFinishDelegate(BrowseTagData selectTag, bool isEditRequest);
        public event OnTagSelectFinishDelegate OnTagSelectFinish;
        // 表示項目の最大グループ文字列数
        private const double CHAR_WIDTH = 13.0;

        // 文字列選択ダイアログ文字列表示最大数
        private const int MAX_CHAR_COUNT = 15;
        // 数字 横幅 最大
        private const double MAX_NUM_LABEL = 45.0;
        // タグ選択ダイアログの最大横幅
        public static double MaxViewWidth = 135.0;
        // タグの表示用の横幅
        public static double MaxTagTextWidth = 0.0;
        // タグMAX幅
        public static double MaxNumLabelWidth = 45.0;
        public static double MaxTagTextNumWidth = 45.0;

        // 横幅差分（数値+タスクメニュー+縦スクロール）
        private const double DIFF_WIDTH = 90.0;
        // コンテンツの高さのサイズ
        private const double TAG_HEIGHT = 30.0;
        // タグリストの上下そろえのためのオフセット
        private const double TAG_HEIGHT_OFFSET = 4.0;
        // タグリストの縦に何行表示するか項目数
        private const int MAX_TAG_LINE = 11;

        // 最後のダイアログがクローズされたかどうか
        private bool _IsClose = false;
        // 呼び出し元から渡されるリスト
        private List<BrowseTagData> _StoreData = new List<BrowseTagData>();
        // ブラウズタグデータ
        private BrowseTagData _BrowseItem = null;
        /// <summary>
        /// タグ編集依頼
        /// </summary>
        private bool _IsEditRequest = false;
        /// <summary>
        /// 閉じるの時にコールバックで操作されるかどうか
        /// </summary>
        private bool _IsCommit = false;
        /// <summary>
        /// 開いた時に選択されていたブラウズタグデータ
        /// </summary>
        private BrowseTagData _PreviousBrowseItem;

        #endregion    // フィールド

        #region メソッド
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="tagList"></param>
        /// <param name="currentTag"></param>
        /// <param name="textDots"></param>
        public TagSelectDialog(Button sender, List<BrowseTagData> tagList, BrowseTagData currentTag, double textDots)
        {
            this.InitializeComponent();

            // The reference is kept, not a copy, so the favorite reordering below also changes the
            // caller's list.
            _StoreData = tagList;
            _PreviousBrowseItem = currentTag;

            // MyWindow のプロパティーを設定する
            this.ShowInTaskbar = false;                // タスクバーに表示しない
            this.Owner = MainWindow.GetInstance();     // オーナウインドウを設定する

            // MyWindow のイベントを設定する
            this.KeyDown += new KeyEventHandler(this.KeyDown_MyWindow);
            // Closing_MyWindow is the only place the result is reported, so this subscription is
            // needed for OnTagSelectFinish to fire at all.
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Closing_MyWindow);
            this.MouseUp += new MouseButtonEventHandler(MouseUp_TagList);

            // Converts the button's top-left corner to screen coordinates so the list opens
            // directly below the button that opened it.
            Point point = sender.PointToScreen(new Point(0, 0));
            WindowStartupLocation = WindowStartupLocation.Manual;
            this.Left = point.X;
            this.Top = point.Y + sender.ActualHeight; // ボタンの下に出す

            string favoriteTagText = DDCCode.GetFavoriteTagText();
            BrowseTagData favoriteBrowseData = _StoreData.Find(delegate (BrowseTagData item)
            {
                return item.TagText == favoriteTagText;
            });

            if (favoriteBrowseData != null)
            {
                _StoreData.Remove(favoriteBrowseData);
                // Moves the favorite tag to just after the last system tag. For [S1, S2, T1, F,
                // T2] with system tags S1 and S2, F is removed, the last system index is 1, and F
                // is inserted at 2, giving [S1, S2, F, T1, T2]. With no system tags, FindLastIndex
                // returns -1 and the favorite goes to index 0.
                int index = _StoreData.FindLastIndex(delegate (BrowseTagData item)
                {
                    return item.IsSystemTag;
                });
                _StoreData.Insert(index + 1, favoriteBrowseData);

            }
            // Dots is static, so this width applies to every BrowseTagData, not just this list.
            BrowseTagData.Dots = textDots;
            this.Width = textDots;
            /*
             * ダイアログの高さを設定する。（TAGの数 * TAG高さ + TAG高さオフセット
             * パーフェクトの計算しない。
             */
            int displayHeightCount = _StoreData.Count;
            int displayVerticalTagCount = _StoreData.Count;
            if (MAX_TAG_LINE < displayHeightCount)
            {
                displayHeightCount = MAX_TAG_LINE;
            }
            // With 5 tags the height is 30 * 5 + 4 = 154; with 20 tags the row count is capped at
            // 11, giving 334, and the rest of the list scrolls.
            this.Height = TAG_HEIGHT * displayHeightCount + TAG_HEIGHT_OFFSET;

            // The flag is cleared again in Closing_MyWindow, so the selected mark lasts only while
            // the dialog is open.
            currentTag.IsSelected = true;

            // ダイアログに一覧表示用のリスト部分のリソースを設定する
            ((CollectionViewSource)Resources["TagSelectListSource"]).Source = _StoreData;

            int selectedIndex = 0;
            // Finds the first item marked IsSelected, normally the current tag just marked above,
            // so the list opens with it selected.
            for (; selectedIndex < displayVerticalTagCount; ++selectedIndex)
            {
                if (_StoreData[selectedIndex].IsSelected)
                {
                    break;
                }
            }

            this.TagList.Focus();
            this.TagList.SelectedIndex = selectedIndex;

            this.TagList.Loaded += new RoutedEventHandler(Loaded_TagListView);
        }

        private void Loaded_TagListView(object sender, RoutedEventArgs e)
        {
            if (this.TagList.SelectedIndex >= 0)
            {
                // The container may not have been generated yet, so null is checked; focusing the
                // container makes the selection visible.
                ListBoxItem nextItem = TagList.ItemContainerGenerator.ContainerFromItem(TagList.SelectedItem) as ListBoxItem;
                if (nextItem != null)
                {
                    nextItem.Focus();   // 選択を表示するためにフォーカスをセットする
                }
            }
            // Unsubscribing with a new delegate works because delegates compare equal by target
            // and method, so this handler runs only for the first Loaded.
            this.TagList.Loaded -= new RoutedEventHandler(Loaded_TagListView);
        }

        /// <summary>
        /// 非アクティブになったときの処理（ユーザがほかのウインドウを操作したときの処理）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Deactivated_MyWindow(object sender, EventArgs e)
        {
            // 閉じているときは、何もしない
            if (_IsClose)
            {
                return;
            }

            // 直前にアクティブにしていた操作ウインドウをアクティブにする。
            this.Owner.Activate();

            this.Close();
        }

        private void MouseUp_TagList(object sender, MouseEventArgs e)
        {
            // Nothing is committed unless a row is selected; _BrowseItem is expected to have been
            // set already by ListBox_SelectionChanged.
            if (this.TagList.SelectedIndex < 0)
            {
                return;
            }
            _IsCommit = true;
            Hide();
        }

        /// <summary>
        /// キー操作イベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyDown_MyWindow(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:    // エスケープキー:ダイアログを非表示にする
                    Hide();
                    break;

                case Key.Enter:
                    if (this.TagList.SelectedIndex < 0)
                    {
                        break;
                    }
                    // The index is read straight from _StoreData, the list given to the view's
                    // source, and the edit flag is cleared so the caller treats this as a plain
                    // selection.
                    _BrowseItem = _StoreData[this.TagList.SelectedIndex];
                    _IsEditRequest = false;
                    _IsCommit = true;
                    Hide();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// ダイアログが閉じられた時に非アクティブから実行される
        /// Window_Closingの１つ前に実行される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Closing_MyWindow(object sender, System.EventArgs e)
        {
            // フラグを立てる
            this._IsClose = true;
            // Clears the mark set in the constructor, then notifies the caller only if one of the
            // commit paths set _IsCommit, so Escape or a deactivation without a choice reports
            // nothing.
            if(_PreviousBrowseItem != null)
            {
                _PreviousBrowseItem.IsSelected = false;
            }
            //閉じられる時に通知する
            if(this.OnTagSelectFinish != null && _IsCommit)
                this.OnTagSelectFinish(_BrowseItem, _IsEditRequest);
        }

        /// <summary>
        /// 編集ボタンを押した
        /// 押された行のデータを保持
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_TagEditIcon(object sender, RoutedEventArgs e)
        {
            // The sender is the icon inside a row, so the row's tag is found by walking up the
            // visual tree rather than from the list's selection.
            BrowseTagData selectTagData = GetSelectTagData(sender);
            if (selectTagData == null)
            {
                return;
            }
            _BrowseItem = selectTagData;
            _IsEditRequest = true;
            _IsCommit = true;
            Hide();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BrowseTagData selectTagData = GetSelectTagData(sender);
            if (selectTagData == null)
            {
                return;
            }
            _BrowseItem = selectTagData;
        }

        /// <summary>
        /// 行の選択されているタグデータを取得する
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        private BrowseTagData GetSelectTagData(object sender)
        {
            
            // A ListView sender comes from the selection change and uses its selected items; any
            // other element is treated as part of a row template.
            ListView listView = sender as ListView;
            if (listView == null)
            {
                UIElement element = sender as UIElement;
                if (element == null)
                {
                    return null;
                }

                string selectTagText = null;
                // Climbs one Grid at a time from the last grid found, skipping grids whose Tag is
                // null or not a string, until a string Tag is found; reaching the top without one
                // returns null.
                while (selectTagText == null)
                {
                    Grid grid = Utility.FindSimpleVisualParent<Grid>(element);
                    if (grid == null)
                    {
                        return null;
                    }
                    element = grid;
                    if (grid.Tag != null)
                    {
                        selectTagText = grid.Tag as string;
                    }
                }

                // Matches by TagText, so if two items share a text, the first one in _StoreData is
                // returned.
                BrowseTagData editItem = _StoreData.Find(delegate (BrowseTagData item)
                {
                    return item.TagText == selectTagText;
                });
                return editItem;
            }
            System.Collections.IList itemList = listView.SelectedItems;
            if (itemList == null || itemList.Count == 0)
            {
                return null;
            }
            // Only the first selected item is used, even if several are selected.
            BrowseTagData selectTag = (BrowseTagData)itemList[0];
            return selectTag;
        }
        #endregion    // メソッド
    }
}
