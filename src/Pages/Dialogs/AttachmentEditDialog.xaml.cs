/*
 * Shows a small popup just above the given button that offers to select a file or delete the
 * attachment. Either choice hides the popup and raises OnAttachmentEditSelectFinish with the
 * matching kind, so a handler must be attached before a click. Losing activation reactivates the
 * owner and closes the popup, unless closing has already begun, and Escape only hides it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs
{
    /// <summary>
    /// AttachmentEditDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class AttachmentEditDialog
    {
        public event OnAttachmentEditSelectFinishDelegate OnAttachmentEditSelectFinish;

        /// <summary>
        /// Set once Closing fires, so Deactivated_Window skips reactivating the owner and calling
        /// Close on a window that is already closing.
        /// </summary>
        private bool _IsClose = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sender">基準ボタン</param>
        public AttachmentEditDialog(Button sender)
        {
            InitializeComponent();

            this.ShowInTaskbar = false;
            this.Owner = MainWindow.GetInstance();
            this.SelectFileButton.Content = ResourceManager.GetMessage("SelectFileText_Text");
            this.DeleteButton.Content = ResourceManager.GetMessage("DeleteText_Text");

            System.Windows.Point point = sender.PointToScreen(new Point(0, 0));
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            // The popup's right edge lines up with the button's right edge, and its bottom edge
            // sits on the button's top edge. For example, a button at (300, 500) with width 80 and
            // a 120×60 popup gives Left 260 and Top 440.
            this.Left = point.X - this.Width + sender.ActualWidth;
            this.Top = point.Y - this.Height;
        
            this.KeyDown += this.KeyDown_MyWindow;

            this.Closing += this.Closing_MyWindow;
        }

        public void Click_SelectFileButton(object sender, RoutedEventArgs e)
        {
            // The popup is hidden before the handler runs, so it is gone while the chosen
            // attachment action proceeds.
            this.Hide();
            this.OnAttachmentEditSelectFinish(DDCCode.AttachmentEditKindType.SelectFile);
        }

        public void Click_DeleteButton(object sender, RoutedEventArgs e)
        {
            this.Hide();
            this.OnAttachmentEditSelectFinish(DDCCode.AttachmentEditKindType.DeleteFile);
        }

        private void Loaded_Window(object sender, RoutedEventArgs e)
        {
            this.SelectFileButton.Focus();
        }

        private void Deactivated_Window (object sender, System.EventArgs e)
        {
            // 閉じているときはフォーカスやアクティベート不要.
            if (this._IsClose)
            {
                return;
            }

            // The owner is activated first so focus goes back to the main window and not to
            // another application.
            this.Owner.Activate();
            this.Close();
        }

        private void KeyDown_MyWindow(object sender, KeyEventArgs e)
        {
            if (Key.Escape == e.Key)
            {
                // Escape only hides the popup, so _IsClose stays false.
                this.Hide();
            }
        }

        private void Closing_MyWindow(object sender, System.EventArgs e)
        {
            this._IsClose = true;
        }
        public delegate void OnAttachmentEditSelectFinishDelegate(DDCCode.AttachmentEditKindType result);
    }
}
