/*
 * Progress window, owned by the main window, that shows a bar over a caller-given range together
 * with an optional status message. The caller advances it through UpdateProgress and polls
 * IsCancel. Clicking the cancel link only raises that flag, disables the link and shows a notice,
 * so stopping the work and closing the window are left to the caller.
 */
using System.Windows;
using fd = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs
{
    /// <summary>
    /// 進捗状況ダイアログ
    /// </summary>
    public partial class ProgressDialog : Window
    {
        /// <summary>
        /// 進捗ダイアログのコンストラクタ
        /// </summary>
        /// <param name="minValue">最小値</param>
        /// <param name="maxValue">最大値</param>
        /// <param name="message">種類メッセージ</param>
        public ProgressDialog(double minValue, double maxValue, string message = null)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.Owner = MainWindow.GetInstance();
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            this.DialogTitle.Text = fd.ResourceManager.GetMessage("APP_NAME");
            this.CancelLinkLabel.Text = fd.ResourceManager.GetMessage("CancelButton_Content");

            // The bar starts at minValue, so a dialog built with (0, 10) opens empty and shows
            // half full after UpdateProgress(5).
            this.Progress.Value = minValue;
            this.Progress.Minimum = minValue;
            this.Progress.Maximum = maxValue;

            if (message != null)
            {
                this.NotifyMessage.Text = message;
            }
        }

        /// <summary>
        /// 進捗更新
        /// </summary>
        /// <param name="currentValue">現在の値</param>
        /// <param name="message">種類メッセージ</param>
        public void UpdateProgress(double currentValue, string message = null)
        {
            // A null message keeps the text already shown, so callers can update the value alone.
            if (message != null)
            {
                this.NotifyMessage.Text = message;
            }

            this.Progress.Value = currentValue;
        }

        /// <summary>
        /// キャンセルリンクをクリック
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント</param>
        private void Click_CancelLink(object sender, RoutedEventArgs e)
        {
            this._IsCancel = true;
            // Disabled so a second click cannot repeat the cancel handling.
            this.CancelLink.IsEnabled = false;
            this.NotifyMessage.Text = fd.ResourceManager.GetMessage("WDVI5004");
        }

        /// <summary>キャンセルフラグ</summary>
        private bool _IsCancel = false;
        /// <summary>キャンセルフラグ</summary>
        public bool IsCancel { get { return _IsCancel; } }
    }
}
