/*
 * Small popup that lets the user pick how to start a new note: select a file, select a folder or
 * create an empty note. The constructor localises the three captions, makes the main window the
 * owner and places the popup just under the button that opened it. Each choice hides the popup and
 * passes the matching kind to the OnNoteTypeSelectFinish handlers. Escape only hides it, and
 * losing activation closes it unless the _IsClose flag shows that the window is already closing.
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
    /// CreateNewNoteDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CreateNewNoteDialog : Window
    {
        /// <summary>
        /// ノート作成種別選択ダイアログ
        /// </summary>
        /// <param name="sender">sender</param>
        public CreateNewNoteDialog(Button sender)
        {
            InitializeComponent();

            this.ShowInTaskbar = false;
            this.Owner = MainWindow.GetInstance();
            this.SelectFileButton.Content = ResourceManager.GetMessage("SelectFileText_Text");
            this.SelectFolderButton.Content = ResourceManager.GetMessage("SelectFolderText_Text");
            this.CreateNoteButton.Content = ResourceManager.GetMessage("CreateNoteText_Text");

            // Screen position of the button's top-left corner; for a button at (100, 200) with
            // ActualHeight 30 the popup opens at Left 105, Top 230, just below it.
            System.Windows.Point point = sender.PointToScreen(new System.Windows.Point(0, 0));
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Left = point.X + 5;
            this.Top = point.Y + sender.ActualHeight;

            // 画面キー処理設定
            this.KeyDown += this.KeyDown_MyWindow;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Closing_MyWindow);
        }

        public delegate void OnNoteTypeSelectFinishDelegate(DDCCode.CreateNoteKindType result);
        /// <summary>
        /// Backing field for the event; the click handlers invoke it directly with no null check,
        /// so a handler must be attached before the popup is shown.
        /// </summary>
        private OnNoteTypeSelectFinishDelegate _onNoteTypeSelectFinish;
        /// <summary>
        /// On選択終了デリゲート
        /// </summary>
        public event OnNoteTypeSelectFinishDelegate OnNoteTypeSelectFinish
        {
            add
            {
                _onNoteTypeSelectFinish += value;
            }
            remove
            {
                _onNoteTypeSelectFinish -= value;
            }
        }

        /// <summary>
        /// ファイル選択ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Click_SelectFileButton(object sender, RoutedEventArgs e)
        {
            // Hidden first so the popup is off screen before the handler runs; it is hidden rather
            // than closed, so the instance is not closing while the callback runs.
            Hide();
            _onNoteTypeSelectFinish(DDCCode.CreateNoteKindType.SelectFile);
        }

        /// <summary>
        /// フォルダ選択ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Click_SelectFolderButton(object sender, RoutedEventArgs e)
        {
            Hide();
            _onNoteTypeSelectFinish(DDCCode.CreateNoteKindType.SelectFolder);
        }

        /// <summary>
        /// ノート作成ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Click_CreateNoteButton(object sender, RoutedEventArgs e)
        {
            Hide();
            _onNoteTypeSelectFinish(DDCCode.CreateNoteKindType.NewNote);
        }

        /// <summary>
        /// ロードイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Loaded_Window(object sender, RoutedEventArgs e)
        {
            // ボタンのフォーカスをロード時に当てておく
            this.SelectFileButton.Focus();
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
            // The owner is reactivated before Close so focus returns to the main window; no kind
            // is reported to the handlers on this path.
            this.Owner.Activate();
            this.Close();
        }
        /// <summary>
        /// キーダウン
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void KeyDown_MyWindow(object sender, KeyEventArgs e)
        {
            // Escape only hides the popup; no Closing event runs and the handlers receive no
            // choice.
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
        /// Stays false until Closing fires, so a Deactivated raised while the window is closing
        /// returns early instead of calling Close again.
        /// </summary>
        private bool _IsClose = false;
    }
}
