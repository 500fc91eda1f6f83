/*
 * Builds the confirmation dialog shown before registering selected files. It lists cached tags as
 * check entries whose state is checked, unchecked or indeterminate, and it lets the user add new
 * tags and choose whether to use folder tags and how many layers deep. The constructor counts
 * files and photos and splits cached tags into checked, indeterminate and unchecked groups. It
 * fills _ViewListData in that order and records every system-tag entry in _SystemTagList. Loaded
 * and the add-tag handler both display a copy of _ViewListData minus those system entries, so
 * system tags keep their state but are neither shown nor toggled. OK copies the full list, the
 * checkbox and the layer count into the public properties and hides the window, while Cancel and
 * Escape only hide it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Pelvitia.MyCloudBoard.Device.Desktop.Pages;
using Pelvitia.MyCloudBoard.Device.Desktop.Component;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;


namespace Pelvitia.MyCloudBoard.Device.Desktop
{
    /// <summary>
    /// ダイアログのビュークラスです。
    /// </summary>
    public partial class RegistConfirmDialog : Window
    {
        /// <summary>
        /// 画面の初期の高さ
        /// </summary>
        const double MENU_HEIGHT = 537;
        /// <summary>
        /// 一行の高さ
        /// </summary>
        const double LIST_HEIGHT = 30;
        /// <summary>
        /// 最大行数
        /// </summary>
        const double LIST_MAXLINE = 7;
        /// <summary>
        /// フォルダタグ設定部の高さ
        /// </summary>
        const double HEIGHT_FOLDER_TAG = 81;
        /// <summary>
        /// フォルダタグ設定メッセージ部の高さ
        /// </summary>
        const double HEIGHT_MESSAGE = 18;

        #region メンバ変数

        /// <summary>
        /// 編集後のリストです。
        /// </summary>
        private List<TagEditDataSource> _AfterEditList;

        /// <summary>
        /// フォルダタグを使用するか
        /// </summary>
        private bool _IsUseFoderTag;

        /// <summary>
        /// 表示用のタグリスト
        /// </summary>
        private ObservableCollection<TagEditDataSource> _ViewListData;

        /// <summary>
        /// 表示から除外するシステムタグのリスト
        /// </summary>
        private List<TagEditDataSource> _SystemTagList;

        /// <summary>
        /// 追加処理中か
        /// </summary>
        private bool _IsProcessing;

        /// <summary>
        /// 編集後のリストです。
        /// </summary>
        public List<TagEditDataSource> AfterEditList
        {
            get
            {
                return _AfterEditList;
            }
        }

        /// <summary>
        /// フォルダタグを使用するかのプロパティ
        /// </summary>
        public bool IsUseFolderTag
        {
            get
            {
                return _IsUseFoderTag;
            }
        }

        /// <summary>
        /// フォルダータグ階層数
        /// </summary>
        private Int32 _FolderTagLayers = 3;
        /// <summary>
        /// フォルダタグ階層数
        /// </summary>
        public Int32 FolderTagLayers
        {
            get
            {
                return _FolderTagLayers;
            }
        }

        #endregion
        //-------------------------------------------------
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="selectFolderPath">フォルダパス</param>
        /// <param name="selectFileList">ファイルリスト</param>
        /// <param name="useTagId">利用するタグID</param>
        public RegistConfirmDialog(
            string selectFolderPath,
            List<SelectFileDataList> selectFileList,
            string useTagId
        )
        {
            InitializeComponent();
            
            Title = ResourceManager.GetMessage("LABEL_REGIST_FOLDER");
            this.SetResourceReference(IconProperty, "Icon_App");
            ShowInTaskbar = false;
            Owner = MainWindow.GetInstance();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            KeyDown += new KeyEventHandler(KeyDown_MyWindow);

            {
                this.CreateTagText.WatermarkText = ResourceManager.GetMessage("WATERMARK_ADD_TAG");
                this.CreateTagText.InitializeArea();

                CreateTagText.MaxLength = 255;

                IsUseFolderTagCheckBox.IsChecked = true;

                //フォルダタグ設定用の階層選択肢を追加
                for (int i = 1; i <= 3; i++)
                {
                    // Adds three entries for layers 1, 2 and 3, so combo index n maps to n + 1
                    // layers in Click_OKButton.
                    FolderTagLayersComboBox.Items.Add(ResourceManager.GetMessage("TagFolderLayer", i.ToString()));
                }

                // Preselects the third entry, so the default result is 3 layers.
                FolderTagLayersComboBox.SelectedIndex = 2;

                AddTagButton.Content = ResourceManager.GetMessage("AppendButton_Content");
                OKButton.Content = ResourceManager.GetMessage("OKButton_Content");
                CancelButton.Content = ResourceManager.GetMessage("CancelButton_Content");
                IsUseFolderTagCheckBox.Content = ResourceManager.GetMessage("IsUseFolderTagCheckBox_Content");
            }
            _ViewListData = new ObservableCollection<TagEditDataSource>();

            // Tags waiting for or undergoing deletion are left out. ToList gives a fresh local
            // list, so the Remove calls below never touch the cache itself.
            List<TagListData> cache = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => 
            item.DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete && item.DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete).ToList();
            List<TagListData> tagList = new List<TagListData>();
            List<TagListData> disactiveTagList = new List<TagListData>();

            // Refers to the same list as cache. Tags removed from it below are moved to the
            // checked or indeterminate group, and whatever remains becomes the unchecked group.
            List<TagListData> afterTagList = cache;

            int fileCount = 0;
            int photoFileCount = 0;
            int nonPhotoFileCount = 0; 
            
            // 選択ファイルの件数と写真の件数を数える
            foreach (SelectFileDataList fileData in selectFileList)
            {
                fileCount += fileData.GetFileCount();
                // Photos are counted per kind entry. For example, 5 files with 2 photo kinds give
                // photoFileCount 2 and nonPhotoFileCount 3.
                photoFileCount += fileData.GetAllKind().Count(kind => kind == DDCCode.NotebookKind.Photo);
            }

            nonPhotoFileCount = fileCount - photoFileCount;

            List<TagListData> SystemTagDataList = cache.Where(item => item.DDC_tlist_IsSystemTag).ToList();
            foreach (TagListData tag in SystemTagDataList)
            {
                // 他利用者タグは表示しないので削除
                if (tag.DDC_tlist_tagText == DDCCode.SystemTagList[2]) continue;
                // 無写真タグは表示しないので削除
                if (tag.DDC_tlist_tagText == DDCCode.SystemTagList[1]) continue;

                // For SystemTagList[0]: with no photos the tag stays unchecked in afterTagList.
                // With a mix, such as 2 photos among 5 files, it becomes indeterminate, and with
                // all photos it becomes checked.
                if (tag.DDC_tlist_tagText == DDCCode.SystemTagList[0])
                {
                    // 選択ファイルの内に写真がない場合は使用しない
                    if (photoFileCount == 0) continue;

                    // 選択ファイルが全て写真でない場合は非アクティブ
                    if (fileCount != photoFileCount)
                    {
                        afterTagList.Remove(tag);
                        disactiveTagList.Add(tag);
                    }
                    else
                    {
                        afterTagList.Remove(tag);
                        tagList.Add(tag);
                    }
                }

                // Mirror of the index-0 rule using the non-photo count. With 3 non-photos among 5
                // files the tag is indeterminate, and with 5 of 5 it is checked.
                if (tag.DDC_tlist_tagText == DDCCode.SystemTagList[3])
                {
                    // 選択ファイルの内に写真以外がない場合は使用しない
                    if (nonPhotoFileCount == 0) continue;

                    // 選択ファイルが全て写真以外でない場合は非アクティブ
                    if (fileCount != nonPhotoFileCount)
                    {
                        afterTagList.Remove(tag);
                        disactiveTagList.Add(tag);
                    }
                    else
                    {
                        afterTagList.Remove(tag);
                        tagList.Add(tag);
                    }
                }
            }

            //ViewListDataを作成する時に編集中の名称(一時保存リスト)の最下部に追加するので
            //使用タグはここでviewModelのリストから選択したものを探して、viewModelリストからremove＆最初に追加にする
            List<TagListData> findUseTagList = afterTagList.Where(item => item.DDC_tlist_tagId == useTagId).ToList();
            // Only the first match is moved into the checked group. If useTagId matches nothing,
            // for instance because it was already regrouped above, nothing happens.
            if (0 < findUseTagList.Count)
            {
                tagList.Add(findUseTagList[0]);
                afterTagList.Remove(findUseTagList[0]);
            }


            _SystemTagList = new List<TagEditDataSource>();


            // 使用タグを先頭に追加
            foreach (TagListData data in tagList.OrderByDescending(tag => tag.DDC_tlist_IsSystemTag).ThenByDescending(tag => tag.DDC_tlist_isFavoriteTag).ThenBy(tag => tag.DDC_tlist_tagText))
            {
                TagEditDataSource viewData = AddViewDataByList(data, true);

                // システムタグを保持(除外リストを作成しているので)
                if (data.DDC_tlist_IsSystemTag)
                {
                    _SystemTagList.Add(viewData);
                }
            }

            foreach (TagListData data in disactiveTagList.OrderByDescending(tag => tag.DDC_tlist_IsSystemTag).ThenByDescending(tag => tag.DDC_tlist_isFavoriteTag).ThenBy(tag => tag.DDC_tlist_tagText))
            {
                // A null IsUsed makes the entry indeterminate; these are tags that fit only part
                // of the selected files.
                TagEditDataSource viewData = AddViewDataByList(data, null);

                // システムタグを保持(除外リストを作成しているので)
                if (data.DDC_tlist_IsSystemTag)
                {
                    _SystemTagList.Add(viewData);
                }
            }

            foreach (TagListData data in afterTagList.OrderByDescending(tag => tag.DDC_tlist_IsSystemTag).ThenByDescending(tag => tag.DDC_tlist_isFavoriteTag).ThenBy(tag => tag.DDC_tlist_tagText))
            {
                TagEditDataSource viewData = AddViewDataByList(data, false);

                // システムタグを保持(除外リストを作成しているので)
                if (data.DDC_tlist_IsSystemTag)
                {
                    _SystemTagList.Add(viewData);
                }
            }

            // Evaluates to 0 while LIST_MAXLINE is 7, so height stays at MENU_HEIGHT (537).
            double surplus = (7 - LIST_MAXLINE);

            double height = MENU_HEIGHT - surplus * LIST_HEIGHT;

            // ダイアログの確認メッセージを設定
            HeaderMessage1.Text = ResourceManager.GetMessage("RegistConfirmHeader1", fileCount.ToString());
            HeaderMessage2.Text = ResourceManager.GetMessage("RegistConfirmHeader3", fileCount.ToString());
            // Without a folder path the folder-tag controls are collapsed and the checkbox is
            // forced off, so OK reports IsUseFolderTag false. The window shrinks to 537 - 81 - 18
            // = 438.
            if (selectFolderPath == null)
            {
                HeaderMessage3.Visibility = Visibility.Collapsed;
                this.Height = height - HEIGHT_FOLDER_TAG - HEIGHT_MESSAGE;
                IsUseFolderTagCheckBox.IsChecked = false;
                FolderTagEditSpace.Height = new GridLength(0);
                FolderTagEditMargin.Height = new GridLength(0);
                IsUseFolderTagCheckBox.Visibility = Visibility.Collapsed;
                FolderTagLayersComboBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                HeaderMessage3.Visibility = Visibility.Visible;         
                HeaderMessage3.Text = ResourceManager.GetMessage("RegistConfirmHeader2", selectFolderPath);
                this.Height = height;
            }
        }

        /// <summary>
        /// Appends a new unsaved entry for a cached tag to _ViewListData and returns it, so the
        /// constructor can also record it in _SystemTagList.
        /// </summary>
        private TagEditDataSource AddViewDataByList(TagListData data, bool? isChecked)
        {
            TagEditDataSource viewData = new TagEditDataSource
            {
                TagId = data.DDC_tlist_tagId,
                TagName = data.DDC_tlist_tagText,
                IsNotSystemTag = !data.DDC_tlist_IsSystemTag,
                IsUsed = isChecked,
                IsNew = false
            };

            _ViewListData.Add(viewData);

            return viewData;
        }

        #endregion

        // --------------------------------------------
        #region ウィンドウのイベントハンドラ

        /// <summary>
        /// ウィンドウが開かれた際に呼び出されます。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Loaded_MyWindow(object sender, RoutedEventArgs e)
        {
            // システムタグは表示しない
            ObservableCollection<TagEditDataSource> tagList = new ObservableCollection<TagEditDataSource>(_ViewListData);
            // Removes by entry from a copy, so _ViewListData itself keeps the system tags and
            // still passes them on to AfterEditList.
            foreach (TagEditDataSource data in _SystemTagList)
            {
                tagList.Remove(data);
            }

            TagSelectList.ItemsSource = tagList;

            // フォーカスをタグ名入力欄に
            CreateTagText.Focus();
        }

        private void Closed_MyWindow(object sender, EventArgs e)
        {
            // Reactivates the main window that was set as Owner in the constructor, so focus
            // returns to it once this dialog closes.
            Owner.Activate();
        }


        /// <summary>
        /// リストにデータを追加します。
        /// </summary>
        /// <param name="data"></param>
        private void AddViewData(TagListData data, bool? isChecked)
        {
            TagEditDataSource viewData = new TagEditDataSource
            {
                TagId = data.DDC_tlist_tagId,
                TagName = data.DDC_tlist_tagText,
                IsNotSystemTag = !data.DDC_tlist_IsSystemTag,
                IsUsed = isChecked,
                IsNew = false
            };

            _ViewListData.Add(viewData);
        }


        /// <summary>
        /// ウインドウで何かキーが押されると反応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyDown_MyWindow(object sender, KeyEventArgs e)
        {
            // ESCキーで閉じる
            if (Key.Escape == e.Key)
            {
                // Hides rather than closes, so the instance and its properties survive.
                // AfterEditList keeps whatever value it had before.
                Hide();
            }
        }

        /// <summary>
        /// リスト内でキーが押されると反応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyDown_TagSelectList(object sender, KeyEventArgs e)
        {
            // スペースキー以外では処理を抜けます。
            if (Key.Space != e.Key) return;

            TagEditDataSource source = TagSelectList.SelectedItem as TagEditDataSource;
            if (source == null) return;

            // システムタグ（ME、資料、未分類、お気に入りなど）
            if (!source.IsNotSystemTag) return;

            // 使用
            if (source.IsUsed == null || !(bool)source.IsUsed)
            {
                source.IsUsed = true;
            }
            // 未使用
            else
            {
                source.IsUsed = false;
            }
        }

        /// <summary>
        /// リスト内にフォーカスが当たると反応。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GotFocus_TagSelectList(object sender, RoutedEventArgs e)
        {
            // リスト内で一つも選択されていなければ
            if (-1 == TagSelectList.SelectedIndex)
            {
                // 先頭の要素を選択状態にする
                TagSelectList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// チェックボックスが押されると反応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_TagCheckBox(object sender, RoutedEventArgs e)
        {
            // Each row checkbox carries its TagId in Tag, which is matched against _ViewListData
            // to find the row's entry.
            System.Windows.Controls.CheckBox senderImpl = sender as System.Windows.Controls.CheckBox;
            if (senderImpl == null) return;

            // クリックされたタグのIDと、ViewModelにあるリストのTagIdが同じデータを探す
            IEnumerable<TagEditDataSource> sourceList = _ViewListData.Where(item => senderImpl.Tag.ToString() == item.TagId);

            // 見つからなければ処理を抜ける
            if (sourceList.Count() == 0) return;

            // 見つかったデータを取得
            TagEditDataSource source = sourceList.ToArray()[0];

            // 対象行にフォーカスを当てて選択状態にする
            UIElement listViewItem = (UIElement)TagSelectList.ItemContainerGenerator.ContainerFromItem(source);
            // Focuses and selects the clicked row so the list selection and the Space key handler
            // act on the same entry.
            listViewItem.Focus();
            TagSelectList.SelectedItem = source;

            // 中間状態になったら未使用にし、それ以外なら使用にする
            if (senderImpl.IsChecked == null)
            {
                senderImpl.IsChecked = false;
            }
            else
            {
                senderImpl.IsChecked = true;
            }
        }

        /// <summary>
        /// フォルダタグ作成チェックボックスがチェックされた際に呼ばれます。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Checked_IsUseFolderTagCheckBox(object sender, RoutedEventArgs e)
        {
            // Enables the layer selector only while folder tags are turned on.
            if (IsUseFolderTagCheckBox.IsChecked.Value)
            {
                FolderTagLayersComboBox.IsEnabled = true;
            }
            else
            {
                FolderTagLayersComboBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// ボタンが押されると反応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_OKButton(object sender, RoutedEventArgs e)
        {
            // Copies every entry, including the hidden system tags and any tags added here with
            // IsNew true, each carrying its current IsUsed value.
            _AfterEditList = _ViewListData.ToList();
            // フォルダタグチェック状態取得
            _IsUseFoderTag = IsUseFolderTagCheckBox.IsChecked.Value;

            // Converts the zero-based combo index to a layer count, giving 1 to 3.
            _FolderTagLayers = FolderTagLayersComboBox.SelectedIndex + 1;
            Hide();
        }

        /// <summary>
        /// ボタンが押されると反応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_CancelButton(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// AddButton を押すと反応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_AddTagButton(object sender, RoutedEventArgs e)
        {
            // 多重クリック抑止
            if (_IsProcessing) return;
            // Cleared in finally, so every early return below still re-enables the handler.
            _IsProcessing = true;

            try
            {
                // エラーメッセージを未入力状態に
                ErrorMessage.Text = string.Empty;

                // テキスト欄にあるプレーンテキストを取得
                string tagText = CreateTagText.Text;

                // テキストを右からトリムし、それがnull、あるいはからであれば、メッセージを出して処理を抜ける
                tagText = tagText.TrimEnd(new char[] { ' ', '\t' });
                // IsNoneInput is checked as well, so input the text control reports as empty is
                // rejected even when its text is non-empty.
                if (tagText == null || tagText.Length == 0 || CreateTagText.IsNoneInput)
                {
                    ErrorMessage.Text = ResourceManager.GetMessage("WDVE0001");
                    return;
                }

                // 新規タグ管理情報取得
                string tempTagId = Numbering.GetTemporaryTagID();

                // エラー時は新規タグ管理情報にnullが入っている
                if (tempTagId == null || 1000 <= _ViewListData.Count + 1)
                {
                    ErrorMessage.Text = ResourceManager.GetMessage("WDVE0124", 1000.ToString());
                    return;
                }

                // タグ名に禁止文字を含む場合はエラー
                if (DDCCode.CheckIllegalChar(tagText) == false)
                {
                    ErrorMessage.Text = ResourceManager.GetMessage("WDVW0008", DDCCode.GetIllegarCharStr());
                    return;
                }

                // 入力したものと同じ名前が、既存に存在すれば
                IEnumerable<string> sourceListText = _ViewListData.Where(item => item.TagName == tagText).Select(item => item.TagName);
                if (0 < sourceListText.Count())
                {
                    ErrorMessage.Text = ResourceManager.GetMessage("WDVW0010");
                    return;
                }
                
                //ListView内に表示用のTAGを作成
                TagEditDataSource dataSource = new TagEditDataSource
                {
                    TagId = tempTagId,
                    TagName = tagText,
                    IsUsed = true,
                    IsNotSystemTag = true,
                    IsNew = true,
                };

                //追加したタグを一時保存リストに追加
                _ViewListData.Add(dataSource);

                // システムタグは表示しない
                ObservableCollection<TagEditDataSource> tagList = new ObservableCollection<TagEditDataSource>(_ViewListData);
                foreach (TagEditDataSource data in _SystemTagList)
                {
                    tagList.Remove(data);
                }

                TagSelectList.ItemsSource = tagList;
                // Scrolls to the newly added tag, which sits at the end of the list.
                TagSelectList.ScrollIntoView(dataSource);
            }
            finally
            {
                _IsProcessing = false;
            }
        }

        #endregion
    }
}
