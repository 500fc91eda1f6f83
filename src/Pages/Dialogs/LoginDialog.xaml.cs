/*
 * Shows a login window owned by the main window and centred over it. The constructor loads a
 * localized title image and caption, then passes the permission for another user's login on to the
 * embedded login panel. When OnLoginFinish runs, it refreshes the main window's user name for any
 * result other than None, stores the result for LoginResult and closes. Escape closes without
 * storing anything, so LoginResult then stays None.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs
{
    /// <summary>
    /// LoginDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class LoginDialog : Window
    {
        /// <summary>
        /// ログイン操作結果
        /// </summary>
        public LoginControl.LoginResultType LoginResult
        {
            get
            {
                // Holds None until OnLoginFinish stores a result, so callers should read it after
                // the window has closed.
                return this._LoginResult;
            }
        }

        /// <summary>
        /// ログイン操作結果
        /// </summary>
        private LoginControl.LoginResultType _LoginResult = LoginControl.LoginResultType.None;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LoginDialog(bool isAllowAnotherLogin)
        {
            this.InitializeComponent();

            StringBuilder sb = new StringBuilder();

            // The resource string is a path, and prefixing "../" makes it a relative URI for the
            // BitmapImage.
            sb.Append("../");
            sb.Append(ResourceManager.GetMessage("IMG_TitleLog"));
            this.TitleImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(sb.ToString(), UriKind.Relative));

            // The LABEL_LOGIN text is formatted with the application name as its argument.
            this.Title = ResourceManager.GetMessage("LABEL_LOGIN", ResourceManager.GetMessage("APP_NAME"));

            this.SetResourceReference(Window.IconProperty, "Icon_App");

            // 不可視でよい
            this.ShowInTaskbar = false;

            // ターゲットウィンドウはメインウィンドウ
            this.Owner = MainWindow.GetInstance();

            // 画面中央に表示する
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // ESCキーで画面を閉じるようにする
            this.KeyDown += new KeyEventHandler(KeyDown_MyWindow);

            // 別人でのログインを許可されているかどうかをセットする
            this.LoginPanel.IsAllowAnotherLogin = isAllowAnotherLogin;
        }

        /// <summary>
        /// ログインイベント
        /// </summary>
        /// <param name="result"></param>
        private void OnLoginFinish(LoginControl.LoginResultType result)
        {
            // ログイン成功の場合は、MainWindowのユーザ名表示を更新する
            if (result != LoginControl.LoginResultType.None)
            {
                // Only None skips this refresh; every other result value triggers it.
                MainWindow.GetInstance().UpdateLoginUserName();
            }

            // ログイン結果をセット
            this._LoginResult = result;

            // 閉じる
            this.Close();
        }

        /// <summary>
        /// KeyDown_MyWindowイベント
        /// </summary>
        private void KeyDown_MyWindow(object sender, KeyEventArgs e)
        {
            // Escape closes without setting _LoginResult, so LoginResult reports None.
            if (Key.Escape == e.Key)
            {
                // 閉じる
                this.Close();
            }
        }
    }
}
