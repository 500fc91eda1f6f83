/*
 * Shows the application version dialog. The constructor fills the title, the icon and every label
 * from ResourceManager messages, and both the OK button and the Escape key close the window, which
 * is centered on the main window and kept out of the taskbar.
 */
using System.Windows;
using System.Windows.Input;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs
{
    /// <summary>
    /// VersionDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionDialog : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VersionDialog()
        {
            this.InitializeComponent();

            // タイトルを設定する
            Title = ResourceManager.GetMessage("LABEL_VERSION_DIALOG", ResourceManager.GetMessage("APP_NAME"));
            this.SetResourceReference(IconProperty, "Icon_App");

            // MyWindow のプロパティーを設定する
            this.ShowInTaskbar = false;                // タスクバーに表示しない
            // The owner has to be set before the window is shown, because CenterOwner on the next
            // line places the dialog relative to it.
            this.Owner = MainWindow.GetInstance();     // オーナウインドウを設定する
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // MyWindow のイベントを設定する
            this.KeyDown += new KeyEventHandler(this.KeyDown_MyWindow);

            // 表示項目を設定する
            CompanyNameLabel.Text = ResourceManager.GetMessage("COMPANY_NAME");
            AppNameLabel.Text     = ResourceManager.GetMessage("APP_NAME");
            // The version shown is the file version of the assembly that holds this code, read
            // from its file on disk through its Location path, then formatted by the
            // LABEL_VERSION_VALUE2 message.
            System.Diagnostics.FileVersionInfo ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            VersionLabel.Text     = ResourceManager.GetMessage("LABEL_VERSION_VALUE2", ver.FileVersion );
            CopyrightLabel.Text   = ResourceManager.GetMessage("Copyright_Text");
            OKButton.Content      = ResourceManager.GetMessage("LABEL_OK");
        }

        /// <summary>
        /// キー操作イベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyDown_MyWindow(object sender, KeyEventArgs e)
        {
            // Only Escape is handled; every other key is left to the window's normal handling.
            switch (e.Key)
            {
                // エスケープキー:ダイアログを閉じる
                case Key.Escape:
                    this.Close();
                    break;

                default:
                    break;
            }
        }

        private void Click_OKButton(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
