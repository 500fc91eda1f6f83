/*
 * Shows a small popup just below the given button that offers a download or a copy choice.
 * Clicking either choice hides the popup and raises OnAdvantageSelectFinish with the matching
 * kind, so a handler must be attached before a click. When the popup loses activation it
 * reactivates its owner and closes, unless closing has already begun. Escape only hides it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs
{
    /// <summary>
    /// AdvantageDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class AdvantageDialog
    {
        public event OnAdvantageSelectFinishDelegate OnAdvantageSelectFinish;

        /// <summary>
        /// Set once Closing fires, so Deactivated_Window does not reactivate the owner and call
        /// Close again on a window that is already closing.
        /// </summary>
        private bool _IsClose = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sender">基準ボタン</param>
        public AdvantageDialog(Button sender)
        {
            InitializeComponent();

            this.ShowInTaskbar = false;
            this.Owner = MainWindow.GetInstance();
            this.DownloadButton.Content = ResourceManager.GetMessage("DownloadText_Text");
            this.CopyButton.Content = ResourceManager.GetMessage("CopyText_Text");

            System.Windows.Point point = sender.PointToScreen(new Point(0, 0));
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            // The popup sits 5 units right of the button's left edge, with its top on the button's
            // bottom edge. For example, a button at screen (100, 40) with height 24 gives Left 105
            // and Top 64.
            this.Left = point.X + 5;
            this.Top = point.Y + sender.ActualHeight;
        
            this.KeyDown += this.KeyDown_MyWindow;

            this.Closing += this.Closing_MyWindow;
        }

        public void Click_DownloadButton(object sender, RoutedEventArgs e)
        {
            // The popup is hidden before the handler runs, so it is no longer visible while the
            // chosen action proceeds.
            this.Hide();
            this.OnAdvantageSelectFinish(DDCCode.AdvantageKindType.Download);
        }

        public void Click_CopyButton(object sender, RoutedEventArgs e)
        {
            this.Hide();
            this.OnAdvantageSelectFinish(DDCCode.AdvantageKindType.Copy);
        }

        private void Loaded_Window(object sender, RoutedEventArgs e)
        {
            this.DownloadButton.Focus();
        }

        private void Deactivated_Window (object sender, System.EventArgs e)
        {
            // 閉じているときはフォーカスやアクティベート不要.
            if (this._IsClose)
            {
                return;
            }

            // The owner is activated first so focus returns to the main window when the popup goes
            // away.
            this.Owner.Activate();
            this.Close();
        }

        private void KeyDown_MyWindow(object sender, KeyEventArgs e)
        {
            if (Key.Escape == e.Key)
            {
                // Escape hides the popup without closing it, so _IsClose stays false.
                this.Hide();
            }
        }

        private void Closing_MyWindow(object sender, System.EventArgs e)
        {
            this._IsClose = true;
        }

        public delegate void OnAdvantageSelectFinishDelegate(DDCCode.AdvantageKindType result);
    }
}
