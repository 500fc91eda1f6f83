/*
 * Message window that shows a caller-supplied title and multi-line text centred over the given
 * owner, and is closed by its localised OK button or by the Escape key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs
{
    /// <summary>
    /// MultiLineMessageDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class MultiLineMessageDialog : Window
    {
        /// <summary>
        /// 複数行ダイアログのコンストラクタ
        /// </summary>
        /// <param name="owner">オーナーになるウインドウ</param>
        /// <param name="title">ダイアログタイトル</param>
        /// <param name="message">メッセージ</param>
        public MultiLineMessageDialog(Window owner, string title, string message)
        {
            InitializeComponent();
            this.Owner = owner;
            // Owner is assigned on the line above because CenterOwner positions the window
            // relative to it.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            // 画面キー処理設定
            this.KeyDown += this.KeyDown_MyWindow;
            this.OkButton.Content = ResourceManager.GetMessage("OKButton_Content");
            this.Title = title;
            // A resource reference rather than a direct value, so the icon is looked up by the key
            // Icon_App in the resource tree and follows changes to that resource.
            this.SetResourceReference(Window.IconProperty, "Icon_App");
            this.MessageText.Text = message;
        }

        /// <summary>
        /// OKボタンをクリックしたときのイベント
        /// </summary>
        /// <param name="sender">イベント発行オブジェクト</param>
        /// <param name="e">イベント情報</param>
        private void Click_OkButton(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// キーダウン
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void KeyDown_MyWindow(object sender, KeyEventArgs e)
        {
            // Escape and the OK button both end the dialog the same way, and neither sets a result
            // for the caller.
            if (Key.Escape == e.Key)
            {
                // 閉じる
                Close();
            }
        }
    }
}
