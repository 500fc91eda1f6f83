/*
 * Runs a tag editing dialog for either one note or a set of notebooks. Construct reads the cached
 * tag list, sorts each tag into fully used, partly used or unused groups, and fills _ViewListData
 * with one tri-state entry per tag. Loaded_MyWindow and Click_AddTagButton each show a copy of
 * that collection with the system tags removed, while the full collection, system tags included,
 * stays the data the caller gets back. Space presses, checkbox clicks and the add button change
 * the shared entries in place. OK sets _IsCommit before hiding, so a caller reading ViewListData
 * after the dialog is hidden gets null unless OK was pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using DDCCode = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using System.Collections.ObjectModel;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;

namespace Pelvitia.MyCloudBoard.Device.Desktop
{
    /// <summary>
    /// TagEditDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class TagEditDialog
    {
        #region 定数

        /// <summary>
        /// ウインドウ高さの基準値
        /// </summary>
        private const double MENU_HEIGHT = 409;

        /// <summary>
        /// メニューリストのマージンを含めたリスト１行分の長さ
        /// </summary>
        private const double LIST_HEIGHT = 30;

        /// <summary>
        /// メニューリストの最大表示マージンを含めたメンバ数
        /// </summary>
        private const double LIST_MAXLINE = 7;

        #endregion

        #region メンバ変数

        /// <summary>
        /// リスト表示用データ
        /// </summary>
        private ObservableCollection<TagEditDataSource> _ViewListData;

        /// <summary>
        /// システムタグリスト
        /// </summary>
        private List<TagEditDataSource> _SystemTagList;

        /// <summary>
        /// タグ付け対象のノートデータ(ノートが選択されている場合)
        /// </summary>
        private NoteData _NoteData;

        /// <summary>
        /// タグ付け対象のノート一覧(ノートブックが選択されている場合)
        /// </summary>
        private List<NotebookListData> _NotebookList;

        /// <summary>
        /// 処理中フラグ
        /// </summary>
        private bool _IsProcessing;

        /// <summary>
        /// OK押下フラグ
        /// </summary>
        private bool _IsCommit;

        #endregion

        #region プロパティ

        /// <summary>
        /// リスト表示用データの取得
        /// </summary>
        public List<TagEditDataSource> ViewListData
        {
            get 
            {
                if (_ViewListData == null)
                {
                    return null;
                }
                // キャンセル押下の場合はnull
                if (!_IsCommit)
                {
                    // Cancel, Escape or any close without OK leaves _IsCommit false, so the caller
                    // has nothing to apply.
                    return null;
                }

                // The new list holds the same entry objects, system tags included, so adding to or
                // removing from it does not touch the dialog's collection.
                return new List<TagEditDataSource>(_ViewListData);
            }
        }

        #endregion

        #region パブリック メソッド
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="noteData">ノートデータ</param>
        public TagEditDialog(NoteData noteData)
        {
            // Construct picks its mode by whether _NoteData is null, so _NotebookList must be null
            // in this mode.
            _NoteData = noteData;
            _NotebookList = null;

            // 内部メソッドコール
            Construct();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="notebookList">ノートブック＋ノート一覧のビュー（ノートブックリスト）</param>
        public TagEditDialog(List<NotebookListData> notebookList)
        {
            _NoteData = null;
            // _NoteData must stay null so Construct walks this list; the list is only read during
            // Construct, which clears the field afterwards.
            _NotebookList = notebookList;

            // 内部メソッドコール
            Construct();
        }
        #endregion
        #endregion

        #region プライベート メソッド
        #region コンストラクタ

        /// <summary>
        /// コンストラクタの共通処理
        /// </summary>
        private void Construct()
        {
            // コンポーネントを初期化
            InitializeComponent();

            // ダイアログの初期化
            this.Title = ResourceManager.GetMessage("LABEL_TAGEDIT");
            this.SetResourceReference(Window.IconProperty, "Icon_App");
            this.ShowInTaskbar = false;
            // The dialog centres on the main window, and Closed_MyWindow hands activation back to
            // it.
            this.Owner = MainWindow.GetInstance();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Escape is handled for the whole window, so it hides the dialog from any focused
            // control without setting _IsCommit.
            this.KeyDown += KeyDown_MyWindow;

            // テキストボックスにウォーターマークを設定する
            CreateTagText.WatermarkText = ResourceManager.GetMessage("WATERMARK_ADD_TAG");
            CreateTagText.InitializeArea();
            //新規タグ作成テキスト文字数制限
            CreateTagText.MaxLength = 255;

            // 文字表示
            AddTagButton.Content = ResourceManager.GetMessage("AppendButton_Content");
            OKButton.Content = ResourceManager.GetMessage("OKButton_Content");
            CancelButton.Content = ResourceManager.GetMessage("CancelButton_Content");

            // リスト項目の追加
            _ViewListData = new ObservableCollection<TagEditDataSource>();

            // タグリストを取得して、ローカルキャッシュ上のタグリスト(削除予定とアプリ上の削除以外)
            List<TagListData> masterTagList = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => 
                                                                                item.DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete
                                                                            &&  item.DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete).ToList();


            // Three groups: checked means every target has the tag, noteHasTag means only some do,
            // and noHasTag means none do. In single-note mode noteHasTag stays empty because
            // checkedFlg is never cleared there.
            List<TagListData> checkedTag = new List<TagListData>();
            List<TagListData> noteHasTag = new List<TagListData>();
            List<TagListData> noHasTag = new List<TagListData>();

            foreach (TagListData tag in masterTagList)
            {
                // checkedFlg is cleared by any target that lacks the tag, and hasTagFlg is set by
                // any target that has it.
                bool checkedFlg = true;

                bool hasTagFlg = false;
                if (_NoteData != null)
                {
                    // タグ設定済判定
                    if (_NoteData.DDC_note_exist_tagId(tag.DDC_tlist_tagId))
                    {
                        hasTagFlg = true;
                    }
                }
                else
                {
                    // タグ設定済判定
                    foreach (NotebookListData targetNote in _NotebookList)
                    {
                        // A target counts as having the tag when any of the tag's use entries
                        // carries that target's notebook id. Example with targets A, B, C: a tag
                        // used in A and C sets hasTagFlg at A, clears checkedFlg at B and breaks
                        // there. A tag used only in C clears checkedFlg at A and B, then sets
                        // hasTagFlg at C. Both cases end in noteHasTag. An empty target list
                        // leaves the tag in noHasTag.
                        List<Control.Data.TagUseNoteData> useNoteList = tag.DDC_tlist_get_TagUseNoteDataList();
                        bool hasTagInNote = useNoteList.Any(note => note.NotebookId == targetNote.DDC_nlist_notebookId);
                        if (hasTagInNote)
                        {
                            hasTagFlg = true;
                        }
                        else
                        {
                            checkedFlg = false;
                            if (hasTagFlg)
                            {
                                // Once one target has the tag and another lacks it, the result can
                                // only be the partial group, so the remaining targets are skipped.
                                break;
                            }
                        }
                    }
                }

                if (hasTagFlg)
                {
                    if (checkedFlg)
                    {
                        checkedTag.Add(tag);
                    }
                    else
                    {
                        noteHasTag.Add(tag);
                    }
                }
                else
                {
                    noHasTag.Add(tag);
                }
            }

            // The notebook list is only needed for this classification and is cleared here.
            _NotebookList = null;

            // システムタグ、お気に入りタグの追加
            _SystemTagList = new List<TagEditDataSource>();

            List<TagListData> editTag;
            // Descending on the booleans puts system tags first, then favourite tags, then the
            // rest by tag text. Each group is sorted separately, so all checked tags come before
            // partial ones, which come before unused ones.
            editTag = checkedTag.OrderByDescending(tag => tag.DDC_tlist_IsSystemTag).ThenByDescending(tag => tag.DDC_tlist_isFavoriteTag).ThenBy(tag => tag.DDC_tlist_tagText).ToList();
            foreach (TagListData tag in editTag)
            {
                // true, null and false become the checkbox states: checked, indeterminate (only
                // some targets) and unchecked.
                TagEditDataSource tagData = this.AddViewDataByList(tag, true);
                if(tag.DDC_tlist_IsSystemTag)
                {
                    // System tags still go into _ViewListData so ViewListData returns them. They
                    // are also recorded here so the displayed copies can drop the same instances.
                    _SystemTagList.Add(tagData);
                }
            }

            editTag = noteHasTag.OrderByDescending(tag => tag.DDC_tlist_IsSystemTag).ThenByDescending(tag => tag.DDC_tlist_isFavoriteTag).ThenBy(tag => tag.DDC_tlist_tagText).ToList();
            foreach (TagListData tag in editTag)
            {
                TagEditDataSource tagData = this.AddViewDataByList(tag, null);
                if (tag.DDC_tlist_IsSystemTag)
                {
                    _SystemTagList.Add(tagData);
                }
            }

            editTag = noHasTag.OrderByDescending(tag => tag.DDC_tlist_IsSystemTag).ThenByDescending(tag => tag.DDC_tlist_isFavoriteTag).ThenBy(tag => tag.DDC_tlist_tagText).ToList();
            foreach (TagListData tag in editTag)
            {
                TagEditDataSource tagData = this.AddViewDataByList(tag, false);
                if (tag.DDC_tlist_IsSystemTag)
                {
                    _SystemTagList.Add(tagData);
                }
            }

            // Window本体の設定
            double itemCount = LIST_MAXLINE;
            // Traced: itemCount becomes 7 - 7 = 0, so Height = 409 - 0 * 30 = 409 whatever the
            // number of tags.
            itemCount = LIST_MAXLINE - itemCount;
            this.Height = MENU_HEIGHT - itemCount * LIST_HEIGHT;

            //Tag 表示メッセージを追加
            this.HeaderMessage1.Text = ResourceManager.GetMessage("RegistConfirmHeader3");
        }

        /// <summary>
        /// リスト項目の追加
        /// </summary>
        /// <param name="data">表示データ</param>
        /// <param name="isChecked">三態目</param>
        private TagEditDataSource AddViewDataByList(TagListData data, bool? isChecked)
        {
            // IsNew is false because every tag here already exists in the local cache.
            TagEditDataSource viewData = new TagEditDataSource()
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

        #region イベント

        /// <summary>
        /// ウインドウロード
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生オブジェクトパラメータ</param>
        private void Loaded_MyWindow(object sender, RoutedEventArgs e)
        {
            // The display list is a separate collection, so removing system tags leaves
            // _ViewListData whole. The entries are shared, so checkbox changes reach both.
            ObservableCollection<TagEditDataSource> editList = new ObservableCollection<TagEditDataSource>(_ViewListData);

            foreach (TagEditDataSource systemTag in _SystemTagList)
            {
                editList.Remove(systemTag);
            }

            this.TagSelectList.ItemsSource = editList;
            // Focus starts in the new-tag box rather than the list.
            this.CreateTagText.Focus();
        }

        /// <summary>
        /// ウインドウクローズ
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生オブジェクトパラメータ</param>
        private void Closed_MyWindow(object sender, EventArgs e)
        {
            this.Owner.Activate();
        }

        /// <summary>
        /// リスト項目の追加
        /// </summary>
        /// <param name="data">表示データ</param>
        /// <param name="isChecked">三態目</param>
        private void AddViewData(TagListData data, bool? isChecked)
        {
            // Builds the same entry as AddViewDataByList but does not return it.
            TagEditDataSource viewData = new TagEditDataSource()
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
        /// ウインドウキー押下
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生オブジェクトパラメータ</param>
        private void KeyDown_MyWindow(object sender, KeyEventArgs e)
        {
            if (Key.Escape == e.Key)
            {
                // Hide keeps the instance alive so the caller can still read ViewListData
                // afterwards. Because _IsCommit stays false, that read returns null.
                this.Hide();
            }
        }

        /// <summary>
        /// リスト項目キー押下
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生オブジェクトパラメータ</param>
        private void KeyDown_TagSelectList(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Key.Space != e.Key)
            {
                return;
            }

            TagEditDataSource tag = TagSelectList.SelectedItem as TagEditDataSource;

            if (tag == null)
            {
                return;
            }

            // System tags cannot be toggled from the keyboard, even though the display lists
            // normally leave them out.
            if (!tag.IsNotSystemTag)
            {
                return;
            }

            // Unchecked or indeterminate goes to checked, and checked goes to unchecked, so Space
            // never puts a tag back into the partial state.
            if (tag.IsUsed == false || tag.IsUsed == null)
            {
                tag.IsUsed = true;
            }
            else
            {
                tag.IsUsed = false;
            }
        }

        /// <summary>
        /// リスト項目フォーカス取得
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生オブジェクトパラメータ</param>
        private void GotFocus_TagSelectList(object sender, RoutedEventArgs e)
        {
            // When the list first gets focus with nothing selected, row 0 is selected so a Space
            // press acts at once.
            if (-1 == this.TagSelectList.SelectedIndex)
            {
                this.TagSelectList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// タグチェックボックスクリック
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生オブジェクトパラメータ</param>
        private void Click_TagCheckBox(object sender, RoutedEventArgs e)
        {
            // 処理対象のチェックボックス
            System.Windows.Controls.CheckBox senderImpl = sender as System.Windows.Controls.CheckBox;

            if (null == senderImpl)
            {
                return;
            }

            // タグリストから固有の番号のタグを取得
            IEnumerable<TagEditDataSource> data = this._ViewListData.Where(item => senderImpl.Tag.ToString() == item.TagId);

            // The checkbox's Tag is compared as a string with each TagId, and the first match is
            // used. With no match the click is left as WPF set it.
            if (0 == data.Count())
            {
                return;
            }

            TagEditDataSource tag = data.ToArray()[0];

            // タグチェックリストのフォーカスを移動させる
            ((System.Windows.UIElement)this.TagSelectList.ItemContainerGenerator.ContainerFromItem(tag)).Focus();

            // タグチェックリストから選択中のタグリストを指定している
            this.TagSelectList.SelectedItem = tag;

            // 小ロジック。設定されたチェックボックスの種類を設定する
            if (null == senderImpl.IsChecked)
            {
                senderImpl.IsChecked = false;
            }
            else
            {
                senderImpl.IsChecked = true;
            }
        }

        /// <summary>
        /// OKボタンクリック
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生オブジェクトパラメータ</param>
        private void Click_OKButton(object sender, RoutedEventArgs e)
        {
            // The flag is set before hiding and never reset, so every later read of ViewListData
            // returns the list.
            _IsCommit = true;

            // ウィンドウを閉じる
            this.Hide();
        }

        /// <summary>
        /// キャンセルボタンクリック
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生オブジェクトパラメータ</param>
        private void Click_CancelButton(object sender, RoutedEventArgs e)
        {
            // ウィンドウを閉じる
            this.Hide();
        }

        /// <summary>
        /// タグ追加ボタンクリック
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生オブジェクトパラメータ</param>
        private void Click_AddTagButton(object sender, RoutedEventArgs e)
        {
            // The flag guards against re-entry while adding. The finally block clears it on every
            // path, including the early returns after an error message.
            if (this._IsProcessing)
            {
                return;
            }

            this._IsProcessing = true;

            try
            {
                // Any earlier error is cleared before this attempt's checks run.
                ErrorMessage.Text = string.Empty;

                // All Trim End
                string tagText = this.CreateTagText.Text.TrimEnd(' ', '\t');

                // IsNoneInput is checked as well as the length, so text the box reports as no
                // input is also rejected.
                if ((null == tagText) || (0 == tagText.Length) || this.CreateTagText.IsNoneInput)
                {
                    // タグ名が指定されていない
                    this.ErrorMessage.Text = ResourceManager.GetMessage("WDVE0001");
                    return;
                }

                // 仮のID発番
                string tempID = Numbering.GetTemporaryTagID();

                // A null ID is read as the tag limit having been reached, and 1000 is passed as
                // the message argument.
                if (null == tempID)
                {
                    // タグが登録上限数に達している
                    this.ErrorMessage.Text = ResourceManager.GetMessage("WDVE0124", new string[] { 1000.ToString() });
                    return;
                }

                // 使用不可文字のチェック
                if (!DDCCode.CheckIllegalChar(tagText))
                {
                    // The message lists the disallowed characters returned by
                    // DDCCode.GetIllegarCharStr.
                    this.ErrorMessage.Text = ResourceManager.GetMessage("WDVW0008", new string[] { DDCCode.GetIllegarCharStr() });
                    return;
                }

                // タグ名が同じものがあるか？
                IEnumerable<string> dupListData = this._ViewListData.Where(item => item.TagName == tagText).Select(item => item.TagName);
                if (0 < dupListData.Count())
                {
                    // タグ名重複
                    this.ErrorMessage.Text = ResourceManager.GetMessage("WDVW0010");
                    return;
                }

                // データ追加
                TagEditDataSource addTag = new TagEditDataSource()
                {
                    TagId = tempID,
                    TagName = tagText,
                    IsUsed = true,
                    IsNotSystemTag = true,
                    IsNew = true
                };
                // The new tag is appended unsorted at the end and starts checked. IsNew marks it
                // as created in this dialog.
                this._ViewListData.Add(addTag);

                // システムタグとリストを合わせる
                ObservableCollection<TagEditDataSource> editList = new ObservableCollection<TagEditDataSource>(_ViewListData);

                foreach (TagEditDataSource systemTag in _SystemTagList)
                {
                    editList.Remove(systemTag);
                }

                this.TagSelectList.ItemsSource = editList;
                // The new row is at the end of the list, so it is scrolled into view.
                this.TagSelectList.ScrollIntoView(addTag);
            }
            finally
            {
                this._IsProcessing = false;
            }
        }

        #endregion
        #endregion
    }
}
