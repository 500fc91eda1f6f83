/*
 * Collects a login ID and password, checks them, and runs the login call on a background task so
 * the window stays responsive. Click_LoginButton is reached from the button or the Enter key. It
 * validates with CheckInput, locks the inputs and shows a busy cursor with StartProgress, then
 * calls CertificationControl.LoginAsync on a worker thread. Results and exceptions are sent back
 * to the dispatcher, which sets NotifyMessage, raises OnLoginFinish on success and restores the
 * inputs with StopProgress. After the first click, change handlers re-run CheckInput as the user
 * types, and _IsViewLoginError keeps a login error on screen during that live checking.
 */
using System;

using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;

using CertificationControl = Pelvitia.MyCloudBoard.Device.Desktop.Control.CertificationControl;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls
{
    /// <summary>
    /// ログイン画面部品
    /// </summary>
    public partial class LoginControl : UserControl
    {
        // ログイン完了通知イベント
        public enum LoginResultType
        {
            /// <summary>
            /// Passed to OnLoginFinish: Logined for a Normal result and AnotherLogined for an
            /// AnotherUserLogin result.
            /// </summary>
            Logined = 0,
            AnotherLogined = 1,
            None = 2
        }
        public delegate void OnLoginFinishDelegate(LoginResultType result);
        /// <summary>
        /// Raised on the UI thread, and only for those two successful results; error results only
        /// update NotifyMessage and never raise it.
        /// </summary>
        public event OnLoginFinishDelegate OnLoginFinish;

        // タイトルの表示／非表示
        bool _IsTitleVisible = true;
        public bool IsTitleVisible
        {
            set 
            {
                _IsTitleVisible = value;
            }
        }

        // 別ログイン許可フラグ
        bool _IsAllowAnotherLogin;
        /// <summary>
        /// Write-only flag that is passed as the last argument to LoginAsync, so it has to be set
        /// before the user clicks Login.
        /// </summary>
        public bool IsAllowAnotherLogin
        {
            set 
            {
                _IsAllowAnotherLogin = value;
            }
        }

        // ログインボタン押下済みフラグ
        bool _IsClickedLoginButton;

        // ログイン失敗時に入力チェックの何れにせよ保持したいメッセージがあるかどうかのフラグ
        bool _IsViewLoginError;

        // ビジーカーソル待避用
        Cursor _CursorBackup;

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LoginControl()
        {
            // The named elements used below are created here, so the label texts must be assigned
            // after this call.
            InitializeComponent();

            // メッセージを設定する
            LoginIdLabel.Text = ResourceManager.GetMessage("LoginIdLabel_Text");
            PasswordLabel.Text = ResourceManager.GetMessage("PasswordLabel_Text");
            SaveLoginInfo.Content = ResourceManager.GetMessage("SaveLoginInfo_Content");
            LoginButton.Content = ResourceManager.GetMessage("LoginButton_Content");
            CreateAccount.Content = ResourceManager.GetMessage("CreateAccount_Content");
            ServiceInfo.Content = ResourceManager.GetMessage("ServiceInfo_Content");
        }

        #endregion

        #region イベント処理（ログインウィンドウ）

        /// <summary>
        /// 表示イベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント情報</param>
        private void Loaded_MyControl(object sender, RoutedEventArgs e)
        {
            // If the session cache holds a non-empty login ID, it is filled in and the password
            // box gets focus; otherwise the ID box gets focus.
            if ((Control.Cache.SessionEntity.LoginId != null) &&
                (0 < Control.Cache.SessionEntity.LoginId.Length))
            {
                LoginId.Text = Control.Cache.SessionEntity.LoginId;
                Password.Focus();
            }
            else
            {
                LoginId.Focus();
            }

            // 保存情報チェックボックスはON
            SaveLoginInfo.IsChecked = true;
        }

        /// <summary>
        /// キー操作イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyDown_MyControl(object sender, KeyEventArgs e)
        {
            // Pressing Enter anywhere in the control takes the same path as the button; the
            // handler does not read the event args, so null is passed.
            if (Key.Return == e.Key)
            {
                Click_LoginButton(sender, null);
            }
        }

        /// <summary>
        /// ログインボタン押下イベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント情報</param>
        private void Click_LoginButton(object sender, RoutedEventArgs e)
        {
            // エラー有無をクリアする
            _IsViewLoginError = false;

            // ログインボタン初回押下判定
            if (!_IsClickedLoginButton)
            {
                // 直近の入力チェック結果メッセージを表示させないため、処理を登録する
                this.LoginId.TextChanged += TextChanged_LoginId4Login;
                this.Password.PasswordChanged += PasswordChanged_Password;

                // The flag makes the handlers attach only once; without it, each click would add
                // another subscription and CheckInput would run several times per keystroke.
                _IsClickedLoginButton = true;
            }

            // 入力チェック
            if (!CheckInput(true))
            {
                // CheckInput(true) has already set the message and moved focus to the empty field.
                return;
            }

            //--------------------------------->>

            bool isLogined = false;

            // 処理中の飾り付けを行う
            StartProgress();

            // The values are read on the UI thread before the task starts, because the worker
            // thread cannot touch these controls.
            string loginId = LoginId.Text;
            string password = Password.Password;
            bool isAutoSave = SaveLoginInfo.IsChecked.Value;

            // 非同期処理が異常終了したであろうタスク結果
            // （事前に例外が捕捉されたりしていたら、ここまで到達していないはずの情報）
            DataControlResultType loginResult = DataControlResultType.SystemError;

            // 非同期処理タスク結果
            // 異常終了したであろうタスク結果
            bool taskResult = false;

            // タスク
            Task.Factory.StartNew(new Action(() =>
            {
                // スレッドごとに必要な情報で初期化する
                App.InitThread();

                // LoginAsync is called synchronously on the worker and returns a result code. If
                // it throws, one of the catches shows a message, sets the error flag, restores the
                // UI, then returns with taskResult still false.
                try
                {
                    // CertificationControlクラス直接の参照だとReSharperが誤検知するため、別名定義
                    loginResult = CertificationControl.LoginAsync(loginId, password, isAutoSave, _IsAllowAnotherLogin);
                }
                catch (DDCServerException ex)
                {
                    // メインスレッドにて、終了状態を画面表示する
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        // The message includes the server's return message and error detail code.
                        // Wait() blocks the worker until this UI update has finished, so the
                        // continuation cannot start before it.
                        NotifyMessage.Text = ResourceManager.GetMessage("WDVE0013", ex.ReturnMessage, ex.ErrorDetailCode);
                        _IsViewLoginError = true;

                        // 処理中の飾りを解除する
                        StopProgress();

                        // ログイン未完了の場合は、ログインIDにフォーカスする
                        if (!isLogined)
                        {
                            LoginId.Focus();
                        }
                    })).Wait();

                    // これ以上処理を進めない
                    return;
                }
                catch (DDCControlException ex)
                {
                    // メインスレッドにて、終了状態を画面表示する
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        // The catch order matters: DDCServerException is tested first, then
                        // DDCControlException, and only other exceptions reach the general handler
                        // below.
                        NotifyMessage.Text = ResourceManager.GetMessage("WDVE0139", ex.Message);
                        _IsViewLoginError = true;

                        // 処理中の飾りを解除する
                        StopProgress();

                        // ログイン未完了の場合は、ログインIDにフォーカスする
                        if (!isLogined)
                        {
                            LoginId.Focus();
                        }
                    })).Wait();

                    // これ以上処理を進めない
                    return;
                }
                catch (Exception ex)
                {
                    // メインスレッドにて、終了状態を画面表示する
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        // Any other exception falls through to this handler and shows its own
                        // message with the exception text.
                        NotifyMessage.Text = ResourceManager.GetMessage("WDVE0014", ex.Message);
                        _IsViewLoginError = true;

                        // 処理中の飾りを解除する
                        StopProgress();

                        // ログイン未完了の場合は、ログインIDにフォーカスする
                        if (!isLogined)
                        {
                            LoginId.Focus();
                        }
                    })).Wait();

                    // これ以上処理を進めない
                    return;
                }

                // 正常終了
                taskResult = true;
            }))
            // タスク後処理
            // 非同期処理結果を取得する
            .ContinueWith(tt =>
            {
                // スレッドごとに必要な情報で初期化する
                App.InitThread();

                // タスク実行中に異常が発生したので、後続処理を行わない
                if (!taskResult)
                {
                    // メインスレッドにて、終了状態を画面表示する
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        // 処理中の飾りを解除する
                        StopProgress();

                        // ログイン未完了の場合は、ログインIDにフォーカスする
                        if (!isLogined)
                        {
                            // This branch runs only after a catch returned early; those catches
                            // already restored the UI, so this repeats the same reset on the UI
                            // thread.
                            LoginId.Focus();
                        }

                    })).Wait();

                    //------- ここまで -------
                    return;
                }

                // メインスレッドにて、終了状態を画面表示する
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {

                    // コードに応じて、メッセージを変える
                    switch (loginResult)
                    {
                        // isLogined is a local captured by every closure here and is set to true
                        // only in this switch. Because of that, the focus checks in the catch
                        // blocks always see it as false.
                        case DataControlResultType.Normal:
                            if (OnLoginFinish != null)
                            {
                                OnLoginFinish(LoginResultType.Logined);
                            }

                            isLogined = true;
                            break;
                        // This case still counts as a finished login, so the handler is told
                        // AnotherLogined and focus is not moved back to the ID box.
                        case DataControlResultType.AnotherUserLogin://ログイン済み拒否
                            if (OnLoginFinish != null)
                            {
                                OnLoginFinish(LoginResultType.AnotherLogined);
                            }

                            isLogined = true;
                            break;
                        // This case and the cases below leave isLogined false, so after
                        // StopProgress the ID box gets focus again for a retry.
                        case DataControlResultType.AnotherUserLoginError://別ログイン確認
                            NotifyMessage.Text = ResourceManager.GetMessage("WDVE0106");
                            _IsViewLoginError = true;
                            break;
                        case DataControlResultType.AuthError:
                            NotifyMessage.Text = ResourceManager.GetMessage("WDVE0011");
                            _IsViewLoginError = true;
                            break;
                        // This case shows the same message as AuthError.
                        case DataControlResultType.NoneRegistServiceError://規約位置情報なし
                            NotifyMessage.Text = ResourceManager.GetMessage("WDVE0011");
                            _IsViewLoginError = true;
                            break;
                        case DataControlResultType.Offline:
                            NotifyMessage.Text = ResourceManager.GetMessage("WDVE0012");
                            _IsViewLoginError = true;
                            break;
                        // NoneTarget and every result not listed, including the initial
                        // SystemError value, show the same message.
                        case DataControlResultType.NoneTarget:
                            NotifyMessage.Text = ResourceManager.GetMessage("WDVE0015");
                            _IsViewLoginError = true;
                            break;
                        default:
                            NotifyMessage.Text = ResourceManager.GetMessage("WDVE0015");
                            _IsViewLoginError = true;
                            break;
                    }

                    // 処理中の飾りを解除する
                    StopProgress();

                    // ログイン未完了の場合は、ログインIDにフォーカスする
                    if (!isLogined)
                    {
                        // On success the inputs are enabled again but focus is left where it is,
                        // because the handler has already been told about the login.
                        LoginId.Focus();
                    }

                })).Wait();

                //------- ここまで -------
            });

            // 非同期処理を待たない
        }

        /// <summary>
        /// 新規登録ボタン押下イベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント情報</param>
        private void Click_CreateAccount(object sender, RoutedEventArgs e)
        {
            // メッセージ画面で表示させるか迷ったが、下記にした
            //   繰り返し開かれた際に邪魔なため（資料同様 一回押下で誘導中ウィンドウを開き、繰り返しは行わない）
            //   開かれなかったことの判別情報が必要性が低いため
            // 情報を提供する画面ではない点で、情報案内ボタンと相違させる
            bool startResult = Utility.OpenExternalProgram(@"https://library.cloudservice.example/welcome/index.html?lpfrom=app_win-old");

            // If OpenExternalProgram returns false, an error box is shown, owned by the main
            // window; nothing is shown on success.
            if (startResult == false)
            {
                // URL起動失敗時の場合
                MessageBox.Show(MainWindow.GetInstance(),
                    ResourceManager.GetMessage("WDVE5008"),
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 情報案内ボタン押下イベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント情報</param>
        private void Click_ServiceInfo(object sender, RoutedEventArgs e)
        {
            // メッセージ画面で表示させるか迷ったが、下記にした
            //   繰り返し開かれた際に邪魔なため（資料同様 一回押下で誘導中ウィンドウを開き、繰り返しは行わない）
            //   開かれなかったことの判別情報が必要性が低いため
            // 情報を提供する画面ではない点で、新規登録ボタンと相違させる
            bool startResult = Utility.OpenExternalProgram(@"http://news.cloudservice.example/mycloud/library/news/index.html");

            // Same failure handling as the create-account button, with the same message.
            if (startResult == false)
            {
                // URL起動失敗時の場合
                MessageBox.Show(MainWindow.GetInstance(),
                    ResourceManager.GetMessage("WDVE5008"),
                    ResourceManager.GetMessage("APP_NAME"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// ログインIDの入力に対する入力チェック
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント情報</param>
        private void TextChanged_LoginId4Login(object sender, RoutedEventArgs e)
        {
            // 入力チェック
            CheckInput();
        }

        /// <summary>
        /// パスワードに対する入力チェック
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント情報</param>
        private void PasswordChanged_Password(object sender, RoutedEventArgs e)
        {
            // 入力チェック
            CheckInput();
        }

        #endregion

        #region プライベートメソッド（ログインウィンドウ）

        /// <summary>
        /// ログインIDの入力チェック
        /// </summary>
        /// <param name="isLoginButtonPress"></param>
        /// <returns></returns>
        private bool CheckInput(bool isLoginButtonPress = false)
        {
            string loginId = LoginId.Text;
            string password = Password.Password;

            // A null or empty string counts as not entered. Whitespace counts as entered, so "  "
            // passes this check.
            bool isEnteredLoginId = ((loginId != null) && (0 < loginId.Length));
            bool isEnteredPassword = ((password != null) && (0 < password.Length));

            // The checks run in a fixed order: both fields empty gives WDVE0008, a missing ID
            // gives WDVE0009, a missing password gives WDVE0010. For example, ID "abc" with an
            // empty password reaches the third check.
            if ((!isEnteredLoginId) && (!isEnteredPassword))
            {
                // エラーが残っている場合は維持する
                if (!_IsViewLoginError)
                {
                    NotifyMessage.Text = ResourceManager.GetMessage("WDVE0008");
                }

                // ログインボタン押下時には、ログインID入力を促す
                if (isLoginButtonPress)
                {
                    // Focus moves only for a button press, so live checking while typing never
                    // takes focus away from the field in use.
                    LoginId.Focus();
                }

                return false;
            }

            if (!isEnteredLoginId)
            {
                // エラーが残っている場合は維持する
                if (!_IsViewLoginError)
                {
                    NotifyMessage.Text = ResourceManager.GetMessage("WDVE0009");
                }

                // ログインボタン押下時には、ログインID入力を促す
                if (isLoginButtonPress)
                {
                    LoginId.Focus();
                }

                return false;
            }

            if (!isEnteredPassword)
            {
                // エラーが残っている場合は維持する
                if (!_IsViewLoginError)
                {
                    NotifyMessage.Text = ResourceManager.GetMessage("WDVE0010");
                }

                // ログインボタン押下時には、パスワード入力を促す
                if (isLoginButtonPress)
                {
                    Password.Focus();
                }

                return false;
            }

            // ログインボタン押下以外ではというフラグ判定を行う
            if (!isLoginButtonPress)
            {
                // During live checking with both fields filled, the message is cleared, including
                // a kept login error. On a button press the text is left for the login result to
                // replace.
                NotifyMessage.Text = "";
            }

            return true;
        }

        /// <summary>
        /// 処理中の飾り付けを行う
        /// </summary>
        private void StartProgress()
        {
            // ビジーカーソルにあらかじめ切り替える
            _CursorBackup = Cursor;
            // The previous cursor is saved so StopProgress can restore it; StartProgress has to
            // run before StopProgress, or the cursor is set back to whatever the backup field
            // holds.
            Cursor = Cursors.Wait;

            // MainPageでの親のカーソルを変更する
            try
            {
                // The main window's cursor follows this control's cursor; any exception is ignored
                // so the login still goes on.
                MainWindow.GetInstance().Cursor = Cursor;
            }
            catch
            {
                // MainWindowでエラーが起こってもここでは放置する

                // 判明しているエラー事象
                // System.Windows.Markup.XamlParseException (0x80131501): 通信エラーが発生しました。詳細情報は InnerException を参照してください。
                // InitializeComponent across thread
            }

            // コントロールを非活性にする
            LoginId.IsEnabled = false;
            // ServiceInfo is not disabled here, so it stays usable while the login runs.
            Password.IsEnabled = false;
            SaveLoginInfo.IsEnabled = false;
            LoginButton.IsEnabled = false;
            CreateAccount.IsEnabled = false;
        }

        /// <summary>
        /// 処理中の飾りを解除する
        /// </summary>
        private void StopProgress()
        {
            // コントロールを活性に戻す
            LoginId.IsEnabled = true;
            // Turns back on the same five controls that StartProgress turned off.
            Password.IsEnabled = true;
            SaveLoginInfo.IsEnabled = true;
            LoginButton.IsEnabled = true;
            CreateAccount.IsEnabled = true;

            // カーソルは元に戻す
            Cursor = _CursorBackup;

            // MainPageのカーソルを元に戻す
            try
            {
                // As in StartProgress, failures while setting the main window's cursor are
                // ignored.
                MainWindow.GetInstance().Cursor = Cursor;
            }
            catch
            {
                // MainWindowでエラーが起こってもここでは放置する

                // 判明しているエラー事象
                // System.Windows.Markup.XamlParseException (0x80131501): 通信エラーが発生しました。詳細情報は InnerException を参照してください。
                // InitializeComponent across thread
            }
        }

        #endregion
    }
}
