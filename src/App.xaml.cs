/*
 * Startup decides whether this process is the first running copy by trying to open a named IPC
 * server channel whose name is the product name plus the assembly GUID. The first copy takes a
 * mutex of the same name, shows the splash screen and main window, and then either hands
 * command-line files to the main window or shows the start page picked by SelectDispWindowAsync. A
 * later copy instead connects to the first copy's remote object, forwards its file arguments,
 * brings the existing window to the front and shuts down. On exit, home-page view state is copied
 * from the session into the user settings and saved, logout runs, and the mutex is released. The
 * splash window is a static shared between ShowSplashScreen and CloseSplashScreen and is guarded
 * by a lock.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages;
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;

namespace Pelvitia.MyCloudBoard.Device.Desktop
{
    /// <summary>
    /// アプリケーション管理クラス
    /// </summary>
    public partial class App : System.Windows.Application
    {

        #region Variable

        private const int SW_NORMAL = 1;
        /// <summary>
        /// Win32 ShowWindow command that restores a minimized window without activating it, used
        /// before the foreground call below.
        /// </summary>
        private const int SW_SHOWNOACTIVATE = 4;

        // ウィンドウ生成待機用
        static SplashWindow _SplashWindow = null;
        /// <summary>
        /// Serializes ShowSplashScreen and CloseSplashScreen so the shared _SplashWindow field is
        /// never read and replaced at the same time.
        /// </summary>
        static object _SplashWindowLock = new object();

        /// <summary>
        /// Created only by the first copy; Application_Exit treats null as "nothing to release",
        /// which is the case in a copy that shut down early.
        /// </summary>
        private static System.Threading.Mutex _mutex = null;

        // メインウィンドウ
        public Pages.MainWindow mainWindow;

        /// <summary>
        /// In the first copy this is the local object published over IPC; in a later copy it is a
        /// proxy to that object in the first copy.
        /// </summary>
        private static RemoteObject _IpcRemoteObject = null;

        #endregion

        #region Function

        /// <summary>
        /// 初期画面を選択する
        /// </summary>
        /// <returns></returns>
        private Type SelectDispWindowAsync()
        {
            // コモン設定ロード
            CommonSettingEntity cmmSettingEntity = CommonSettingManager.LoadAsync();

            // サーバを登録していない場合はウェルカムページ
            if (!cmmSettingEntity.IsRegistCFJ)
            {
                // Without server registration the welcome page is chosen before any user settings
                // are read.
                return typeof(Pages.WelcomePage);
            }

            // ユーザ設定ロード
            UserSettingEntity userSettingEntity = null;
            // A null or empty previous user ID leaves userSettingEntity null, which also leads to
            // the welcome page.
            if (cmmSettingEntity.BeforeLoginUserId != null && 0 < cmmSettingEntity.BeforeLoginUserId.Length)
            {
                userSettingEntity = UserSettingManager.LoadAsync(cmmSettingEntity.BeforeLoginUserId);
            }
            if (userSettingEntity == null)
            {
                return typeof(Pages.WelcomePage);
            }

            // Any exception, a non-Normal result or a missing authkey falls through to the checks
            // below; for example, online with auto-login on and an error reply skips the offline
            // branch and ends at the welcome page with IsAutoLogin still true.
            if (Utility.IsOnline() && userSettingEntity.IsAutoLogin)
            {
                try
                {
                    // 自動ログイン
                    RestJsonResultEntity restJsonResultEntity = RestControle.DDC_REST_auto_login(userSettingEntity);
                    // Normal means success; the session is filled only when an authkey also came back.
                    if (restJsonResultEntity.Result == RestControle.RestResultType.Normal)
                    {
                        string authkey = JsonUtility.GetNamedString(restJsonResultEntity.ProcResultData, "authkey");
                        if (authkey != null)
                        {
                            // セッションに認証キー等を保存
                            SessionEntity.AuthKey = authkey;
                            SessionEntity.LoginId = userSettingEntity.CFJLoginId;
                            SessionEntity.Password = userSettingEntity.Password;
                            SessionEntity.LoginUserId = cmmSettingEntity.BeforeLoginUserId;
                            SessionEntity.IsAutoLogin = true;

                            // ガイドページを表示するかを判定
                            if (!userSettingEntity.IsViewGuide)
                            {
                                // A false IsViewGuide sends the user to the guide page before the
                                // home page.
                                return typeof(Pages.GuidePage);
                            }

                            return typeof(Pages.HomePage);
                        }
                    }
                }
                catch
                {
                    // 処理なし
                }
            }

            // オフラインかつ自動ログインの場合
            if (!Utility.IsOnline() && userSettingEntity.IsAutoLogin)
            {
                // セッションにログインユーザのセットを行う
                SessionEntity.LoginUserId = cmmSettingEntity.BeforeLoginUserId;
                // The offline path sets no AuthKey or Password, so the home page opens with only
                // the user IDs taken from the common settings.
                SessionEntity.LoginId = cmmSettingEntity.BeforeLoginId;
                SessionEntity.IsAutoLogin = true;

                // ホームページへ遷移
                return typeof(Pages.HomePage);
            }

            // 直前に使用したメールアドレスを復元
            SessionEntity.LoginId = cmmSettingEntity.BeforeLoginId;
            // Even though no login happened, the session keeps the last login ID and the user's
            // auto-login flag for the welcome page to use.
            SessionEntity.IsAutoLogin = userSettingEntity.IsAutoLogin;

            // 以外の場合はウェルカムページへ
            return typeof(Pages.WelcomePage);
        }

        /// <summary>
        /// 文化圏情報データの初期化を行う
        /// </summary>
        public static void InitThread()
        {
            // 文化圏の日本をセットする
            CultureInfo ci = new CultureInfo("ja-JP");

            // 和暦年対応
            ci.DateTimeFormat.Calendar = new GregorianCalendar(GregorianCalendarTypes.Localized);

            // Culture is set only on the thread that calls this, which at startup is the
            // application's startup thread.
            Thread.CurrentThread.CurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
        }

        /// <summary>
        /// アプリケーション起動時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // 言語情報の初期化を行う
            InitThread();

            // Stays empty if the GUID cannot be read, so the port and mutex names fall back to the
            // product name alone.
            String assemblyGuid = "";
            try
            {
                System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                // Without a GuidAttribute the cast yields null and Value throws; the catch leaves
                // assemblyGuid empty, so the name is the product name alone.
                GuidAttribute guidAttributeLib = (GuidAttribute)Attribute.GetCustomAttribute(myAssembly, typeof(GuidAttribute));
                assemblyGuid = guidAttributeLib.Value;
            }
            catch
            {
            }

            StringBuilder path = new System.Text.StringBuilder();
            path.Append(System.Windows.Forms.Application.ProductName);
            path.Append(assemblyGuid);

            // 以下のRemoteインターフェイスはアプリケーション単位で分ける
            // （アプリケーション間の通信はComponent指向にした方が良いとのこと）

            // Assembly.GetExecutingAssembly().FullNameを使わないのは、同じプロセスで動作させた場合に
            // 一方が起動していると、もう片方が起動できない致命的な問題点があるため

            // ウィンドウハンドラの登録をチャンネル＋ポート名との
            string mcl_client_ipc_name = "MCL_Client_IPC";
            // StartIpcServer returns false only when building the channel throws a
            // RemotingException, and this branch treats that as another copy already owning the
            // port.
            if (StartIpcServer(path.ToString(), mcl_client_ipc_name))
            {
                _mutex = new Mutex(false, System.Windows.Forms.Application.ProductName + assemblyGuid);
                // The mutex is created unowned, and a zero timeout tries to take it without
                // waiting; the result is not checked.
                _mutex.WaitOne(0, false);

                // 起動中フォームの登録
                this.mainWindow = new Pages.MainWindow();

                // スプラッシュ画面の表示
                ShowSplashScreen();

                // コマンドラインの引数で起動している場合
                if (e.Args.Length > 0)
                {
                    // 引数のファイルを新規アップロードメニューで開く
                    this.mainWindow.RecieveFile(new RemoteObject.RemoteEventArgs(e.Args));
                }
                else
                {
                    // 初期ページ画面
                    this.mainWindow.Show(SelectDispWindowAsync());
                }
            }
            else
            {
                // SDエクスプローラからの呼出し
                if (System.Environment.GetCommandLineArgs().Length > 1)
                {
                    // Index 0 of GetCommandLineArgs is the executable path, so more than one entry
                    // means files were passed; only the files (e.Args) go to the running copy.
                    StartIpcClient(path.ToString(), mcl_client_ipc_name);
                    // Sends only the file arguments to the first copy through the proxy set up by
                    // StartIpcClient.
                    IpcRemoteObject.Send(e.Args);
                }

                // 多重起動対策　プロセスが起動していたら何もせず終了する
                IntPtr handle = Utility.FindWindow(null, ResourceManager.GetMessage("APP_NAME"));
                // FindWindow returns a zero handle when no window has the resource title;
                // activation is then skipped, but the process still shuts down.
                if (0 != handle.ToInt64())
                {
                    // 一時的にアクティブにする
                    if (Utility.IsIconic(handle))
                    {
                        // 最小化の場合
                        Utility.ShowWindow(handle, SW_SHOWNOACTIVATE); // ウィンドウをアクティブにせず表示
                    }
                    // -1 lets any process take the foreground, so the SetForegroundWindow call
                    // that follows can bring up the other copy's window.
                    Utility.AllowSetForegroundWindow(-1);
                    Utility.SetForegroundWindow(handle);
                }

                // 処理の終了
                Shutdown();
                // The main window is never created in this copy, so nothing else runs after
                // Shutdown.
                return;
            }
        }

        /// <summary>
        /// アプリケーション終了時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Does nothing if the splash screen was never shown or was already closed.
            CloseSplashScreen();

            // ユーザ設定情報の保存
            UserSettingEntity userSettingEntity = UserSettingManager.GetCurrentUser();
            if (userSettingEntity != null)
            {
                 // Copies the home view state kept in the session into the user settings, so the
                 // next start can restore it.
                 userSettingEntity.HomePageDisplayMode = SessionEntity.HomePageDisplayMode;
                 userSettingEntity.HomePageSortingKey = SessionEntity.SortingKey;
                 userSettingEntity.HomePageBrowseTagId = SessionEntity.HomePageBrowseTagId;
                try
                {
                    // Errors are ignored so that logout and the mutex release still run.
                    UserSettingManager.SaveAsync(userSettingEntity);
                }
                catch
                {
                    // 処理なし
                }
            }

            // ログアウト処理
            try
            {
                // Runs even if saving failed, and any exception here is also swallowed.
                CertificationControl.LogoutAsync(false, false);
            }
            catch
            {
                // 処理なし
            }

            // 中止処理
            if (_mutex == null)
            {
                return;
            }
            try
            {
                // Release happens before Close, and the field is set to null so a second exit call
                // returns early above; a failed release is absorbed by the empty catch.
                _mutex.ReleaseMutex();
                _mutex.Close();
                _mutex = null;
            }
            catch { }
        }

        /// <summary>
        /// スプラッシュ画面の表示
        /// </summary>
        public static void ShowSplashScreen()
        {
            // Monitor.Enter/Exit in try/finally behaves the same as a lock statement on
            // _SplashWindowLock.
            Monitor.Enter(_SplashWindowLock);
            try
            {
                // スプラッシュ画面生成
                _SplashWindow = new SplashWindow();
                _SplashWindow.Show();

            }
            finally
            {
                Monitor.Exit(_SplashWindowLock);
            }
        }

        /// <summary>
        /// スプラッシュ画面のクローズ
        /// </summary>
        public static void CloseSplashScreen()
        {
            Monitor.Enter(_SplashWindowLock);
            try
            {
                // 既に表示している場合
                if (_SplashWindow != null)
                {
                    // 一瞬だけ待機する。
                    System.Threading.Thread.Sleep(300);

                    // The 300 ms sleep happens while the lock is held, blocking both the caller
                    // and any ShowSplashScreen call on another thread.
                    _SplashWindow.Close();
                    _SplashWindow = null;
                }
            }
            finally
            {
                Monitor.Exit(_SplashWindowLock);
            }
        }

        public static RemoteObject IpcRemoteObject
        {
            get { return _IpcRemoteObject; }
        }

        /// <summary>
        /// サーバ側のIPC通信で必要なチャンネルとオブジェクトの設定を行う処理
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static bool StartIpcServer(string portName, string uri)
        {
            IpcServerChannel ipc;
            try
            {
                //アプリケーション単位で共通のチャンネル、またはオブジェクトを登録下場合、ポートの使用管理エラーが発生することがあります。
                //これを回避する為に、ポート番号、またはURIを一つのアプリケーションで重複して使用しないように注意して下さい。
                // 接続は同じユーザのプロセスに限定する
                Hashtable properties = new Hashtable();
                properties["portName"] = portName;
                // Exclusive use stops another process from opening a server on the same port name.
                properties["exclusiveAddressUse"] = true;
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    // The current user's account name becomes the authorized group, so only
                    // processes running as this user can connect.
                    properties["authorizedGroup"] = identity.User.Translate(typeof(NTAccount)).Value;
                }
                BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
                // The Low filter level limits what the binary formatter will deserialize from
                // incoming calls.
                provider.TypeFilterLevel = TypeFilterLevel.Low;
                ipc = new IpcServerChannel(properties, provider);
            }
            catch (RemotingException)
            {
                return false;
            }
            ChannelServices.RegisterChannel(ipc, true);
            _IpcRemoteObject = new RemoteObject();
            // Publishes this single instance under uri, so every client call reaches the same
            // RemoteObject that IpcRemoteObject returns.
            RemotingServices.Marshal(IpcRemoteObject, uri, typeof(RemoteObject));
            return true;
        }

        /// <summary>
        /// クライアント側のIPC通信で必要なチャンネルとオブジェクトの設定を行う処理
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="uri"></param>
        public static void StartIpcClient(string portName, string uri)
        {
            //IPCクライアント側でチャンネルを登録
            IpcClientChannel ipc = new IpcClientChannel();
            ChannelServices.RegisterChannel(ipc, true);

            //リモートオブジェクトへの参照取得
            _IpcRemoteObject = (RemoteObject)Activator.GetObject(
                typeof(RemoteObject), String.Format("ipc://{0}/{1}", portName, uri));
        }

        #endregion

    }
}
