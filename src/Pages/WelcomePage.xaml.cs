/*
 * Runs the post-login flow and then opens the next page. The constructor shows the title image,
 * resets the main window and subscribes the page to its own LoginSuccess event. When OnLoginFinish
 * gets a result other than None, it shows a progress dialog, hides the login grid and raises
 * LoginSuccess. The handler then runs the per-user local cache setup on a BackgroundWorker. When
 * that work completes, it closes the progress dialog and opens GuidePage or HomePage, depending on
 * the current user's guide flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    public partial class WelcomePage : UserControl, IDisposable
    {
        /// <summary>
        /// ログイン（認証）処理
        /// 「title.jpg」を表示する
        /// </summary>
        #region 宣言部
        #endregion

        #region 生成部

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="pageParamList">parameter of the page</param>
        /// <param name="pageState">value state</param>
        public WelcomePage(List<object> pageParamList, Dictionary<string, object> pageState)
        {
            InitializeComponent();

            //「title.jpg」
            StringBuilder sb = new StringBuilder();
            // The image path is built relative to the application's location: "../" followed by
            // the file name taken from the resource message IMG_TitleLog.
            sb.Append("../");
            sb.Append(ResourceManager.GetMessage("IMG_TitleLog"));
            TitleImage.Source = new BitmapImage(new Uri(sb.ToString(), UriKind.Relative));

            //[添加页面加载完成事件，已完成登录操作后，进入相应页面]
            LoginSuccess += WelcomePage_LoginSuccess;

            //メインウィンドウを取得し、初期化を行う
            MainWindow.GetInstance().InitWindow(null);

            //右上のユーザ名部分を更新
            MainWindow.GetInstance().UpdateLoginUserName();

            //強制GC
            Utility.Collect_FullGC();
        }

        void IDisposable.Dispose()
        {
        }

        #endregion

        #region 自定义方法

        /// <summary>
        /// ユーザごとのローカルキャッシュDB初期化
        /// </summary>
        private void InitLocalCache()
        {
            // This stays null on success and is set only by one of the catch blocks below, so a
            // non-null value is what triggers the error dialog.
            string initErrorMsg = null;

            try
            {
                //初始化LocalCache
                LocalCacheManager.InitCacheAsync();
            }
            catch (DDCServerException ex)
            {
                // Server exceptions report their detail code under WDVE0108. This catch must come
                // before the general Exception catch, which reports the exception message under
                // WDVE0107.
                initErrorMsg = ResourceManager.GetMessage("WDVE0108", ex.ErrorDetailCode);
            }
            catch (Exception ex)
            {
                initErrorMsg = ResourceManager.GetMessage("WDVE0107", ex.Message);
            }

            if (initErrorMsg != null)
            {
                // This runs on the worker thread, so the message box is marshalled to the UI
                // dispatcher. Wait blocks the worker until the user closes the dialog, so the
                // completed handler (closing progress and navigating) runs only after that.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                 new Action(() =>
                 {
                     MessageBox.Show(MainWindow.GetInstance(), initErrorMsg, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                 })).Wait();
            }
        }
        #endregion

        #region 事件
        /// <summary>
        /// 登录成功
        /// </summary>
        public event EventHandler LoginSuccess;

        /// <summary>
        /// バックグラウンド処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            //ユーザごとのローカルキャッシュDB初期化
            InitLocalCache();
        }

        protected virtual void OnLoginSuccess(Object sender, EventArgs e)
        {
            // The constructor always subscribes WelcomePage_LoginSuccess, so this check matters
            // only if that subscription is removed. The incoming sender is ignored and this page
            // is passed instead.
            if (LoginSuccess != null)
            {
                LoginSuccess(this, e);
            }
        }

        /// <summary>
        /// ログイン成功処理
        /// バックグラウンド処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WelcomePage_LoginSuccess(object sender, EventArgs e)
        {
            // The worker is started from a UI event, so RunWorkerCompleted is raised back on the
            // UI thread, where it can safely call MainWindow and navigate.
            var bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// バックグラウンド処理終了時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //処理中ダイアログを閉じる
            MainWindow.GetInstance().StopProgress(false);

            //説明をみるフラグを確認し、説明を見て無い場合
            UserSettingEntity user = UserSettingManager.GetCurrentUser();
            // A missing current user is treated the same as one who has not seen the guide, so it
            // is sent to GuidePage.
            if (user == null || !user.IsViewGuide)
            {
                //初期設定画面に遷移する
                MainWindow.GetInstance().NavigatePage(typeof(GuidePage), null);
            }
            else
            {
                //ホーム画面に遷移する
                MainWindow.GetInstance().NavigatePage(typeof(HomePage), null);
            }

        }

        /// <summary>
        /// 登录事件
        /// 根据结果，进入相应页面
        /// </summary>
        private void OnLoginFinish(LoginControl.LoginResultType result)
        {
            // init status と判定された場合は画面遷移しない
            if(LoginControl.LoginResultType.None == result)
            {
                // With the None result, nothing changes: no progress dialog is shown and the login
                // grid stays visible.
                return;
            }

            //処理中ダイアログを表示
            MainWindow.GetInstance().StartProgress(ResourceManager.GetMessage("WDVI0007"), true);
            // ログイン処理の場合
            //ログイン画面を隠す
            MainGrid.Visibility = Visibility.Collapsed;

            // The event arguments are null; WelcomePage_LoginSuccess does not read them.
            OnLoginSuccess(this, null);
        }
        #endregion
    }
}
