/*
 * Small popup anchored just below the button that opened it, offering an account-info button and a
 * login/logout button whose label depends on whether a session auth key is present. Clicking
 * either button hides the window and reports the choice through OnAccountSelectFinish, and Escape
 * also hides it. Losing activation reactivates the owner and closes the window. _IsClose, set by
 * the Closing handler, stops that close from running again once closing has begun.
 */
#region Namespaces

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;

#endregion Namespaces

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs
{
    /// <summary>
    /// AccountDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class AccountDialog : Window
    {
        #region Attributes

        /// <summary>
        /// ダイアログウィンドウが閉じられているかどうか
        /// </summary>
        private Boolean _IsClose = false;

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// コンストラクター
        /// </summary>
        public AccountDialog(Button sender)
        {
            this.InitializeComponent();

            // 設定
            this.ShowInTaskbar = false;
            // Deactivated_Window calls Owner.Activate, so the dialog relies on an owner being set
            // here.
            this.Owner = MainWindow.GetInstance();

            // ウィンドウイベントの登録
            this.KeyDown += new System.Windows.Input.KeyEventHandler(KeyDown_MyWindow);
            this.Closing += new System.ComponentModel.CancelEventHandler(Closing_MyWindow);

            // ボタンの場所に表示する
            var point = sender.PointToScreen(new Point(0, 0));
            // Manual startup location is needed for Left and Top to take effect. The button's
            // top-left point in screen coordinates is shifted down by its height, e.g. a button at
            // (100, 40) with height 24 places the dialog at Left 100, Top 64.
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Left = point.X;
            this.Top = point.Y + sender.ActualHeight;

            // 画面に表示する文字列を設定する
            this.AccountButton.Content = ResourceManager.GetMessage("LABEL_ACCOUNTINFO");
            // A null or empty auth key means no session, so the second button offers login instead
            // of logout.
            if ((null != SessionEntity.AuthKey) && (0 < SessionEntity.AuthKey.Length))
            {
                this.LogoutButton.Content = ResourceManager.GetMessage("LABEL_LOGOUT");
            }
            else
            {
                this.LogoutButton.Content = ResourceManager.GetMessage("LABEL_LOGIN2");
            }
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// 押下時処理完了通知
        /// </summary>
        /// <param name="result">結果</param>
        public delegate void OnAccountSelectFinishDelegate(AccountKindType result);

        /// <summary>
        /// 押下時処理完了通知
        /// </summary>
        public event OnAccountSelectFinishDelegate OnAccountSelectFinish;

        #endregion Events

        #region Methods

        /// <summary>
        /// アカウント押下時の処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        public void Click_AccountButton(Object sender, RoutedEventArgs e)
        {
            // Hide keeps the window instance; the subscriber decides what to do with the Account
            // choice.
            this.Hide();
            // 選択結果を通知する
            this.OnAccountSelectFinish(AccountKindType.Account);
        }

        /// <summary>
        /// ログアウト押下時の処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        public void Click_LogoutButton(Object sender, RoutedEventArgs e)
        {
            this.Hide();

            // 選択結果を通知する
            this.OnAccountSelectFinish(AccountKindType.Logout);
        }

        /// <summary>
        /// ウィンドウ初期処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Loaded_Window(Object sender, RoutedEventArgs e)
        {
            // フォーカスを与える
            this.AccountButton.Focus();
        }

        /// <summary>
        /// ウィンドウ非活性時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Deactivated_Window(Object sender, EventArgs e)
        {
            // 他にアクティブにする
            if (this._IsClose)
            {
                return;
            }
            // The owner is activated before Close, which raises Closing and sets _IsClose, so
            // later Deactivated events return early.
            this.Owner.Activate();
            this.Close();
        }

        #region キー操作処理

        /// <summary>
        /// キー押下時の処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void KeyDown_MyWindow(Object sender, KeyEventArgs e)
        {
            // 画面を閉じる
            if (Key.Escape == e.Key)
            {
                // Escape only hides the window, so Closing is not raised and _IsClose stays false.
                this.Hide();
            }
        }

        /// <summary>
        /// ウィンドウクローズ時の処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Closing_MyWindow(Object sender, EventArgs e)
        {
            // Once set, the flag makes Deactivated_Window skip its close logic.
            this._IsClose = true;
        }

        #endregion キー操作処理

        #endregion Methods
    }
}
