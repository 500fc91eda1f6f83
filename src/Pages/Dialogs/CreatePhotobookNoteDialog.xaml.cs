/*
 * Small popup that lets the user choose whether a photobook is created from the library or from
 * local content, and reports the choice through OnPhotobookSelectFinish. The constructor localises
 * both captions, makes the main window the owner and places the popup above the button that opened
 * it, with their right edges aligned. A button click hides the popup and reports CreateLibrary or
 * CreateLocal. Losing activation reports Unknwon and closes the popup unless Closing has already
 * set _IsClose, while Escape only hides it without reporting anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs
{
    /// <summary>
    /// CreatePhotobookNoteDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CreatePhotobookNoteDialog : Window
    {
        /// <summary>
        /// フォトブック作成種別選択ダイアログ
        /// </summary>
        /// <param name="sender">sender</param>
        public CreatePhotobookNoteDialog(Button sender)
        {
            InitializeComponent();

            this.ShowInTaskbar = false;
            this.Owner = MainWindow.GetInstance();
            this.LibrarySelectButton.Content = ResourceManager.GetMessage("LibrarySelectButton_Content");
            this.LocalSelectButton.Content = ResourceManager.GetMessage("LocalSelectButton_Content");

            System.Windows.Point point = sender.PointToScreen(new System.Windows.Point(0, 0));
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            // Aligns the popup's right edge with the button's right edge and leaves a 5-unit gap
            // above it; a button at (400, 500) with Width 80 under a 200 x 100 popup gives Left
            // 280, Top 395.
            this.Left = point.X - (this.Width - sender.Width);
            this.Top = point.Y - this.Height - 5;

            // 画面キー処理設定
            this.KeyDown += this.KeyDown_MyWindow;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Closing_MyWindow);
        }

        public delegate void OnPhotobookSelectFinishDelegate(DDCCode.CreatePhotobookKindType result);
        /// <summary>
        /// Invoked without a null check by both click handlers and by Deactivated_Window, so a
        /// subscriber must be attached before the popup is shown.
        /// </summary>
        private OnPhotobookSelectFinishDelegate _onPhotobookSelectFinish;
        /// <summary>
        /// On選択終了デリゲート
        /// </summary>
        public event OnPhotobookSelectFinishDelegate OnPhotobookSelectFinish
        {
            add
            {
                _onPhotobookSelectFinish += value;
            }
            remove
            {
                _onPhotobookSelectFinish -= value;
            }
        }

        /// <summary>
        /// ライブラリ選択ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Click_LibrarySelectButton(object sender, RoutedEventArgs e)
        {
            // Hide rather than Close, so the window is not closing and _IsClose stays false while
            // the handler runs.
            Hide();
            _onPhotobookSelectFinish(DDCCode.CreatePhotobookKindType.CreateLibrary);
        }

        /// <summary>
        /// ローカル選択ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Click_LocalSelectButton(object sender, RoutedEventArgs e)
        {
            Hide();
            _onPhotobookSelectFinish(DDCCode.CreatePhotobookKindType.CreateLocal);
        }

        /// <summary>
        /// ロードイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Loaded_Window(object sender, RoutedEventArgs e)
        {
            // ボタンのフォーカスをロード時に当てておく
            this.LibrarySelectButton.Focus();
        }

        /// <summary>
        /// ダイアログがフォーカスを失ったときに発生するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Deactivated_Window(object sender, EventArgs e)
        {
            if (_IsClose)
            {
                return;
            }
            this.Owner.Activate();
            // Reports Unknwon so the caller learns that the popup was dismissed by clicking
            // elsewhere, before Close ends it.
            this._onPhotobookSelectFinish(DDCCode.CreatePhotobookKindType.Unknwon);
            this.Close();
        }

        /// <summary>
        /// キーダウン
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void KeyDown_MyWindow(object sender, KeyEventArgs e)
        {
            if (Key.Escape == e.Key)
            {
                // ダイアログを表示しない
                Hide();
            }
        }

        /// <summary>
        /// クローズイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Closing_MyWindow(object sender, EventArgs e)
        {
            _IsClose = true;
        }
        /// <summary>
        /// Set by Closing_MyWindow; it keeps Deactivated_Window from reporting and closing again
        /// while the window is already closing.
        /// </summary>
        private bool _IsClose = false;
    }
}
