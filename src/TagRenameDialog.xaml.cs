/*
 * Lets the user rename or delete a tag, validating the new name against the cached tag list. No
 * exit path closes the window: OK, Delete, Cancel and Escape all hide it. The caller then reads
 * the outcome from IsDefinition, IsRequestDelete, IsRequireShowTagBrowse and NewTagName. OK sets
 * all four only when validation passes, Delete sets the first two, and Cancel or Escape leave
 * every value as it was.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages;

namespace Pelvitia.MyCloudBoard.Device.Desktop
{
	public partial class TagRenameDialog : Window
	{
		/// <summary>
		/// 定義ボタン押下で編集が行われたか
		/// </summary>
		private bool _IsDefinition = false;
		/// <summary>
		/// True after a successful OK that changed the name, or after Delete. A successful OK with
		/// an unchanged name sets it back to false.
		/// </summary>
		public bool IsDefinition
		{
			get { return this._IsDefinition; }
		}

		/// <summary>
		/// 定義ボタン押下で削除が要求されたか
		/// </summary>
		private bool _IsRequestDelete = false;
		public bool IsRequestDelete
		{
			get { return this._IsRequestDelete; }
		}

		/// <summary>
		/// 表示バインドが必要か
		/// </summary>
		private bool _IsRequireShowTagBrowse = false;
		/// <summary>
		/// Set only by a successful OK, and never cleared afterwards.
		/// </summary>
		public bool IsRequireShowTagBrowse
		{
			get { return this._IsRequireShowTagBrowse; }
		}

		/// <summary>
		/// 編集対象のデータ
		/// </summary>
		private BrowseTagData _TagData;
		public BrowseTagData TagData
		{
			get { return this._TagData; }
		}

		/// <summary>
		/// 新しいタグ名
		/// </summary>
		private string _NewTagName;
		/// <summary>
		/// Stays null until a successful OK, and holds the box text exactly as typed.
		/// </summary>
		public string NewTagName
		{
			get { return this._NewTagName; }
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="baseElement">基準要素</param>
		/// <param name="tagData">編集対象のデータ</param>
		public TagRenameDialog(UIElement baseElement, BrowseTagData tagData)
		{
			this.InitializeComponent();
			this.Title = ResourceManager.GetMessage("LABEL_TAGEDIT");
			this.SetResourceReference(Window.IconProperty, "Icon_App");
			this.ShowInTaskbar = false;

			// 親ウインドウセット.
			this.Owner = MainWindow.GetInstance();

			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			this.KeyDown += this.KeyDown_MyWindow;

			// MaxLength初期値
			this.TagNameTextBox.MaxLength = 255;

			// 別ウィンドウで変更するのでバインド下はここに.
			this._TagData = tagData;
			// The box starts with the current tag text, which CheckInputTagName later compares
			// against to detect an unchanged name.
			this.TagNameTextBox.Text = tagData.TagText;
			this.DeleteTagButton.Content = ResourceManager.GetMessage("DeleteTagButton_Content");
			this.OKButton.Content = ResourceManager.GetMessage("OKButton_Content");
			this.CancelButton.Content = ResourceManager.GetMessage("CancelButton_Content");

			this.HeaderMessage1.Text = ResourceManager.GetMessage("TagPageName_Text");
			// The description shows the tag's notebook count, substituted as text into the
			// message.
			this.HeaderMessage2.Text = ResourceManager.GetMessage("TagDescriptionLabel", tagData.NotebookNum.ToString());
		}

		private void Loaded_MyWindow(object sender, RoutedEventArgs e)
		{
			this.TagNameTextBox.Focus();
		}

		private void Closed_MyWindow(object sender, CancelEventArgs e)
		{
			// Runs when this handler fires and hands activation back to the main window.
			this.Owner.Activate();
		}

		private void KeyDown_MyWindow(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				this.Hide();
			}
		}

		private void Click_OKButton(object sender, RoutedEventArgs e)
		{
			bool isEdit;
			// On failure, CheckInputTagName has already shown the error message, and none of the
			// result fields are touched.
			if (!this.CheckInputTagName(out isEdit))
			{
				return;
			}
			this._IsDefinition = isEdit;
			this._IsRequestDelete = false;
			// The untrimmed text is stored. For example, typing "abc  " for a tag named "abc"
			// passes as unchanged (IsDefinition false), yet NewTagName is "abc  ".
			this._NewTagName = this.TagNameTextBox.Text;
			this._IsRequireShowTagBrowse = true;
			this.Hide();
		}

		private bool CheckInputTagName(out bool isEdit)
		{
			// Only trailing spaces and tabs are trimmed, and only for validation. Leading
			// whitespace is kept.
			string text = this.TagNameTextBox.Text.TrimEnd(new char[] { ' ', '\t' });

			// An empty name, or one made only of trailing spaces and tabs, is rejected with the
			// required-input message.
			if (text == null || text.Length == 0 || this.TagNameTextBox.Text.Length == 0)
			{
				this.HeaderMessage1.Visibility = Visibility.Hidden;
				this.ErrorMessage.Visibility = Visibility.Visible;
				this.ErrorMessage.Text = ResourceManager.GetMessage("WDVE0001");
				isEdit = true;
				return false;
			}

			if (!DDCCode.CheckIllegalChar(text))
			{
				this.HeaderMessage1.Visibility = Visibility.Hidden;
				this.ErrorMessage.Visibility = Visibility.Visible;
				// The error message lists the disallowed characters taken from DDCCode.
				this.ErrorMessage.Text = ResourceManager.GetMessage("WDVW0008", DDCCode.GetIllegarCharStr());
				isEdit = true;
				return false;
			}

			// Keeping the current name is accepted without checking for duplicates, and isEdit
			// reports that nothing changed.
			if (this._TagData.TagText == text)
			{
				isEdit = false;
				return true;
			}
			// Cached tags with the same text count as duplicates, except those waiting for
			// deletion or being deleted. A name held by a tag that is being removed can therefore
			// be reused.
			IEnumerable<string> sameNames = from item in from item in LocalCacheManager.GetTagList().GetInternalTagData().Values
																	where item.DDC_tlist_tagText == text && item.DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete && item.DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete
																	select item
													select item.DDC_tlist_tagText;

			if (0 < sameNames.Count<string>())
			{
				this.HeaderMessage1.Visibility = Visibility.Hidden;
				this.ErrorMessage.Visibility = Visibility.Visible;
				this.ErrorMessage.Text = ResourceManager.GetMessage("WDVW0010");
				isEdit = true;
				return false;
			}
			isEdit = true;
			return true;

		}

		private void Click_CancelButton(object sender, RoutedEventArgs e)
		{
			this.Hide();
		}
		private void Click_DeleteTagButton(object sender, RoutedEventArgs e)
		{
			// Delete does not set IsRequireShowTagBrowse or NewTagName, so they keep any earlier
			// values.
			this._IsDefinition = true;
			this._IsRequestDelete = true;
			this.Hide();
		}
	}
}
