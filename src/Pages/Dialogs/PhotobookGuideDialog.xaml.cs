/*
 * Shows a photobook guide window with a localized picture, a link to the help page and a checkbox
 * for hiding the guide. Each time the window is activated, the checkbox is loaded from the current
 * user's settings. Closing through the close button writes the checkbox back to those settings and
 * saves them. Escape closes the window without saving.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs
{
	/// <summary>
	/// Interaction logic for PhotobookGuideDialog.xaml
	/// </summary>
	public partial class PhotobookGuideDialog : Window
	{
		/// <summary>
		/// マイフォトブックガイドダイアログ
		/// </summary>
		public PhotobookGuideDialog()
		{
			this.InitializeComponent();
			this.SetResourceReference(Window.IconProperty, "Icon_App");
			this.ShowInTaskbar = false;
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			this.KeyDown += this.KeyDown_MyWindow;
			this.Owner = null;
			this.PhotobookDetail.Content = ResourceManager.GetMessage("PhotobookDetail_Content");
			this.HideGuideCheck.Content = ResourceManager.GetMessage("HideGuidePage");
			this.Title = ResourceManager.GetMessage("Photobook_Title");
			this.CloseButton.Content = ResourceManager.GetMessage("CloseButton_Content");
			this.HideGuideCheck.Content = ResourceManager.GetMessage("HideCuide_Content");
			StringBuilder stringBuilder = new StringBuilder();
			// The image file name comes from the localized messages and is made relative one
			// folder up. For example, a message value "guide.png" becomes "../guide.png".
			stringBuilder.Append("../");
			stringBuilder.Append(ResourceManager.GetMessage("IMG_Photobook_Guide"));
			this.PhotobookImage.Source = new BitmapImage(new Uri(stringBuilder.ToString(), UriKind.Relative));
		}

		private void Click_PhotobookDetail(object sender, RoutedEventArgs e)
		{
			// OpenExternalProgram reports failure by returning false, and that case shows an error
			// box owned by the main window.
			bool flag = Utility.OpenExternalProgram("http://help.example/mycloud/library/about/photobook.html");
			if (!flag)
			{
				System.Windows.MessageBox.Show(
					MainWindow.GetInstance(),
					ResourceManager.GetMessage("WDVE5008"),
					ResourceManager.GetMessage("APP_NAME"),
					MessageBoxButton.OK,
					MessageBoxImage.Hand
				);
			}
		}

		private void Click_CloseButton(object sender, RoutedEventArgs e)
		{
			UserSettingEntity currentUser = UserSettingManager.GetCurrentUser();
			if (currentUser == null)
			{
				this.Close();
			}
			else
			{
				// An indeterminate checkbox (null) is stored as false.
				currentUser.IsPhotobookGuide = this.HideGuideCheck.IsChecked ?? false;
			}
			try
			{
				// Any exception raised by the save call is swallowed so that the window still
				// closes.
				UserSettingManager.SaveAsync(currentUser);
			}
			catch (Exception)
			{
			}
			this.Close();
		}

		private void KeyDown_MyWindow(object sender, KeyEventArgs e)
		{
			if (Key.Escape == e.Key)
			{
				this.Close();
			}
		}

		private void Activated_MyWindow(object sender, EventArgs e)
		{
			// The checkbox is refreshed on every activation so it always shows the saved setting.
			// With no current user, it keeps its present state.
			UserSettingEntity currentUser = UserSettingManager.GetCurrentUser();
			if (currentUser == null)
			{
				return;
			}
			this.HideGuideCheck.IsChecked = new bool?(currentUser.IsPhotobookGuide);
		}
	}
}
