/*
 * Runs the settings dialog, where a list of five menu entries switches which panel is shown beside
 * it. CreateViewData builds the entries and ties each one to its own handler; selecting an entry
 * in the list runs that handler through the entry. Each handler that leaves the settings panel,
 * and closing the window, first calls PostSettingPanel so unsaved edits can be saved. The account
 * entry checks the login and fetches data on a background task, sending every UI change back
 * through the dispatcher. When that check fails it records a login cause, so OnLoginFinish knows
 * whether to close the dialog or reload the account view.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs
{
    /// <summary>
    /// 環境設定ダイアログ
    /// </summary>
    public partial class SettingDialog : Window
    {
        /// <summary>
        /// ViewMenuDataゲッター :XAMLからデータバインディング用
        /// </summary>
        public ObservableCollection<SettingMenuData> ViewMenuData
        {
            get { return _ViewMenuData; }
        }

        /// <summary>
        /// Each value doubles as a list index: the constructor casts it to MenuList.SelectedIndex,
        /// so the order here must match the order in which CreateViewData adds entries (Setting 0,
        /// Loginout 1, Account 2, PrivacyPolicy 3, Support 4).
        /// </summary>
        public enum ActivateMenuKindType
        {
            Setting = 0,
            Loginout,
            Account,
            PrivacyPolicy,
            Support,
        }
        /// <summary>
        /// Records why the login panel was shown; OnLoginFinish reads it to choose what happens
        /// after a login.
        /// </summary>
        private enum LoginCauseType
        {
            Normal,
            GetAccountInfo
        }

        private LoginCauseType _LoginCause;
        private ObservableCollection<SettingMenuData> _ViewMenuData;
        /// <summary>
        /// Kept as a field so OnLoginFinish can switch its label to the logout text after a login
        /// started from the account view.
        /// </summary>
        private SettingMenuData _LoginoutMenuData;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="activeMenu"></param>
        public SettingDialog(ActivateMenuKindType activeMenu = ActivateMenuKindType.Setting)
        {
            this.InitializeComponent();

            // 基本設定
            this.Title = ResourceManager.GetMessage("LABEL_SETTING");
            this.SetResourceReference(Window.IconProperty, "Icon_App");
            this.ShowInTaskbar = false;
            this.Owner = MainWindow.GetInstance();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Escape closes the window, so it passes through the same closing path as any other
            // close.
            this.KeyDown += KeyDown_MyWindow;

            // Must run before the index is set, because it fills the list and sets the DataContext
            // that the menu list binds to; with no items the index would have nothing to select.
            CreateViewData();

            // For example, ActivateMenuKindType.Account casts to 2 and selects the third entry,
            // which is the account entry.
            MenuList.SelectedIndex = (int)activeMenu;
        }

        /// <summary>
        /// 画面表示時に編集するデータの生成
        /// </summary>
        private void CreateViewData()
        {
            // 項目の生成
            _ViewMenuData = new ObservableCollection<SettingMenuData>();
            // メニュー一覧のデータ生成 - 環境設定
            SettingMenuData settingMenuData = new SettingMenuData();
            settingMenuData.Label = ResourceManager.GetMessage("LABEL_SETTING");
            settingMenuData.OnChangeMenu += OnChangeMenu_Setting;
            _ViewMenuData.Add(settingMenuData);
            // メニュー一覧のデータ生成 - ログアウト
            SettingMenuData loginoutMenuData = new SettingMenuData();
            // A non-null, non-empty AuthKey is taken as logged in, so the entry offers logout;
            // otherwise it offers login.
            if (SessionEntity.AuthKey != null && 0 < SessionEntity.AuthKey.Length)
            {
                loginoutMenuData.Label = ResourceManager.GetMessage("LABEL_LOGOUT");
            }
            else
            {
                loginoutMenuData.Label = ResourceManager.GetMessage("LABEL_LOGIN2");
            }
            loginoutMenuData.OnChangeMenu += OnChangeMenu_Loginout;
            // Only this entry's label changes later, so it is the only entry kept in a field.
            _LoginoutMenuData = loginoutMenuData;
            _ViewMenuData.Add(loginoutMenuData);
            LoginDescription.Text = ResourceManager.GetMessage("LoginDescription_Text");
            // メニュー一覧のデータ生成 - アカウント情報
            SettingMenuData accountMenuData = new SettingMenuData();
            accountMenuData.Label = ResourceManager.GetMessage("LABEL_ACCOUNTINFO");
            accountMenuData.OnChangeMenu += OnChangeMenu_Account;
            _ViewMenuData.Add(accountMenuData);
            // メニュー一覧のデータ生成 - プライバシーポリシー
            SettingMenuData privacyPolicyMenuData = new SettingMenuData();
            privacyPolicyMenuData.Label = ResourceManager.GetMessage("LABEL_POLICY");
            privacyPolicyMenuData.OnChangeMenu += OnChangeMenu_PrivacyPolicy;
            _ViewMenuData.Add(privacyPolicyMenuData);
            // メニュー一覧のデータ生成 - サポートサイト
            SettingMenuData supportSiteMenuData = new SettingMenuData();
            supportSiteMenuData.Label = ResourceManager.GetMessage("LABEL_SUPPORT");
            supportSiteMenuData.OnChangeMenu += OnChangeMenu_SupportSite;
            _ViewMenuData.Add(supportSiteMenuData);

            // Set after the collection is complete; the data context exposes _ViewMenuData as
            // MenuListData for binding.
            this.DataContext = new SettingDialogDataContext(this);
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            VersionLabel.Text = ResourceManager.GetMessage("LABEL_VERSION_VALUE1",
                                            ResourceManager.GetMessage("APP_NAME"), fileVersionInfo.FileVersion, ResourceManager.GetMessage("Copyright_Text"));

            return;
        }

        /// <summary>
        /// イベントハンドル - 終了時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Closing_MyWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Offers to save pending settings edits before the window goes away.
            PostSettingPanel();

            // Drops the binding source so the list no longer refers to the menu data.
            this.DataContext = null;
        }

        /// <summary>
        /// キー入力ハンドル - 押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyDown_MyWindow(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(Key.Escape == e.Key)
            {
                this.Close();
            }
            return;
        }

        /// <summary>
        /// リストアイテム選択 - 環境設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectionChanged_MenuList(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes a selection adds no items, so there is nothing to switch
            // to.
            if(0 == e.AddedItems.Count)
            {
                return;
            }

            SettingMenuData selectItem = e.AddedItems[0] as SettingMenuData;
            if(null == selectItem)
            {
                return;
            }
            // Runs the handler that CreateViewData attached to this entry's OnChangeMenu.
            selectItem.RunMenuChange();
        }

        /// <summary>
        /// イベントハンドル - メニュー切り替え：環境設定
        /// </summary>
        private void OnChangeMenu_Setting()
        {
            SettingPanel.Visibility = Visibility.Visible;
            LoginDescription.Visibility = Visibility.Collapsed;
            LoginPanel.Visibility = Visibility.Collapsed;
            LinkPanel.Visibility = Visibility.Collapsed;
            AccountPanel.Visibility = Visibility.Collapsed;

            // Reloads the panel's displayed values each time it is shown again.
            SettingPanel.UpdateViewData();
            return;
        }

        /// <summary>
        /// イベントハンドル - メニュー切り替え：ログアウト
        /// </summary>
        private void OnChangeMenu_Loginout()
        {
            // Runs before the panels change, while the settings panel may still be visible, so
            // unsaved edits are offered first.
            PostSettingPanel();

            if (SessionEntity.AuthKey != null && 0 < SessionEntity.AuthKey.Length)
            {
                LoginDescription.Visibility = Visibility.Collapsed;
                LoginPanel.Visibility = Visibility.Collapsed;

                // The default button is No, so pressing Enter does not log out.
                MessageBoxResult logoutConfirm = MessageBox.Show(this, ResourceManager.GetMessage("WDVI0002"),
                    ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (MessageBoxResult.Yes == logoutConfirm)
                {
                    // The dialog closes before the main window handles the logout.
                    Close();
                    MainWindow.GetInstance().AcceptLougout(true, true);
                    return;
                }
            }
            else
            {
                LoginDescription.Visibility = Visibility.Visible;
                LoginPanel.Visibility = Visibility.Visible;
                // Sets the login panel's IsAllowAnotherLogin to true here; the account path sets
                // it to false.
                LoginPanel.IsAllowAnotherLogin = true;
                // Tells OnLoginFinish to close the dialog after a successful login.
                _LoginCause = LoginCauseType.Normal;
            }

            SettingPanel.Visibility = Visibility.Collapsed;
            LinkPanel.Visibility = Visibility.Collapsed;
            AccountPanel.Visibility = Visibility.Collapsed;

            return;
        }
        
        /// <summary>
        /// イベントハンドル - メニュー切り替え：アカウント情報
        /// </summary>
        private void OnChangeMenu_Account()
        {
            // Saves the cursor and disables all input until the background work ends; the finally
            // block below restores both.
            Cursor cursorBack = this.Cursor;
            this.Cursor = Cursors.Wait;
            MenuList.IsEnabled = false;
            SettingPanel.IsEnabled = false;
            LoginPanel.IsEnabled = false;
            LinkPanel.IsEnabled = false;
            AccountPanel.IsEnabled = false;

            PostSettingPanel();

            SettingPanel.Visibility = Visibility.Collapsed;
            LoginDescription.Visibility = Visibility.Collapsed;
            LoginPanel.Visibility = Visibility.Collapsed;
            LinkPanel.Visibility = Visibility.Collapsed;
            // Resets the panel before it is shown, so values from an earlier visit are not
            // displayed while loading.
            AccountPanel.ChangeInitMode();
            AccountPanel.Visibility = Visibility.Visible;

            // Written by the background task and read by its continuation, which runs only after
            // the task has finished.
            AccountInfo accountInfoTask = null;
            bool taskResult = false;
            Task.Factory.StartNew(() =>
            {
                // Called at the start of both the task and its continuation, since each may run on
                // a worker thread.
                App.InitThread();

                try
                {
                    // Three outcomes: Normal carries on to the fetch, Offline shows a message in
                    // the account panel, and any other result switches to the login panel.
                    DataControlResultType authCheckResult = CertificationControl.LoginCheckAsync();
                    switch (authCheckResult)
                    {
                        case DataControlResultType.Normal:
                            break;

                        case DataControlResultType.Offline:
                            // Wait blocks this worker until the UI thread has applied the change,
                            // so the return below happens after the UI update.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                AccountPanel.NotifyMessage.Text = ResourceManager.GetMessage("WDVE0006");
                            })).Wait();
                            return;

                        default:
                            // The login panel is shown with IsAllowAnotherLogin false and the
                            // cause GetAccountInfo, so a successful login reruns this account load
                            // instead of closing the dialog.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                AccountPanel.Visibility = Visibility.Collapsed;
                                LoginDescription.Visibility = Visibility.Visible;
                                LoginPanel.Visibility = Visibility.Visible;
                                LoginPanel.IsAllowAnotherLogin = false;
                                _LoginCause = LoginCauseType.GetAccountInfo;
                            })).Wait();
                            return;
                    }

                    AccountResultEntity accountInfoResult = CertificationControl.GetAccountInfoAsync();
                    switch (accountInfoResult.Result)
                    {
                        case DataControlResultType.Normal:
                            // The account is stored but not shown yet; the continuation shows it
                            // on the UI thread.
                            accountInfoTask = accountInfoResult.AccountInfo;
                            break;

                        default:
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                AccountPanel.NotifyMessage.Text = ResourceManager.GetMessage("WDVE0006");
                            })).Wait();
                            return;
                    }

                    // Set only after both steps succeed; every early return leaves it false, so
                    // the continuation does nothing.
                    taskResult = true;
                }
                catch (DDCServerException DDCServerExc)
                {
                    // Server errors show the server's return message and detail code; other
                    // control errors show their message; anything else shows a generic message.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        AccountPanel.NotifyMessage.Text = ResourceManager.GetMessage("WDVE5003", DDCServerExc.ReturnMessage, DDCServerExc.ErrorDetailCode);
                    })).Wait();
                    return;
                }
                catch (DDCControlException DDCcontroExc)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        AccountPanel.NotifyMessage.Text = ResourceManager.GetMessage("WDVE5002", DDCcontroExc.Message);
                    })).Wait();
                    return;
                }
                catch (Exception)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        AccountPanel.NotifyMessage.Text = ResourceManager.GetMessage("WDVE5004");
                    })).Wait();
                    return;
                }
                finally
                {
                    // Runs on every exit, including the early returns, so the controls are always
                    // enabled again.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        this.Cursor = cursorBack;
                        MenuList.IsEnabled = true;
                        SettingPanel.IsEnabled = true;
                        LoginPanel.IsEnabled = true;
                        LinkPanel.IsEnabled = true;
                        AccountPanel.IsEnabled = true;
                    })).Wait();
                }
            }).ContinueWith((tt) =>
            {
                //親のスレッドで操作する場合には必要
                App.InitThread();

                // False whenever an error or a login prompt has already been shown.
                if (false == taskResult)
                {
                    return;
                }

                if (null == accountInfoTask)
                {
                    return;
                }

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    AccountPanel.SetAccountInfo(accountInfoTask);

                    // Index 2 is the account entry; it may have no container yet, hence the null
                    // check.
                    ListViewItem viewItem = MenuList.ItemContainerGenerator.ContainerFromIndex(2) as ListViewItem;
                    if (null != viewItem)
                    {
                        viewItem.Focus();
                    }
                })).Wait();

                return;
            });
        }

        /// <summary>
        /// イベントハンドル - メニュー切り替え：プライバシーポリシー
        /// </summary>
        private void OnChangeMenu_PrivacyPolicy()
        {
            // Saves pending edits before leaving, like the other menu handlers.
            PostSettingPanel();

            SettingPanel.Visibility = Visibility.Collapsed;
            LoginDescription.Visibility = Visibility.Collapsed;
            LoginPanel.Visibility = Visibility.Collapsed;
            AccountPanel.Visibility = Visibility.Collapsed;
            LinkPanel.Visibility = Visibility.Visible;
            // The description names the link target by the policy label, and the link text holds
            // the address that Click_LinkPanelLink opens.
            LinkPanelDescription.Text = ResourceManager.GetMessage("LABEL_LINK", ResourceManager.GetMessage("LABEL_POLICY"));
            LinkPanelLabel.Text = "http://vendor.example/about/compliance/privacy/";
            return;
        }

        /// <summary>
        /// イベントハンドル - メニュー切り替え：サポートサイト
        /// </summary>
        private void OnChangeMenu_SupportSite()
        {
            PostSettingPanel();

            SettingPanel.Visibility = Visibility.Collapsed;
            LoginDescription.Visibility = Visibility.Collapsed;
            LoginPanel.Visibility = Visibility.Collapsed;
            AccountPanel.Visibility = Visibility.Collapsed;
            LinkPanel.Visibility = Visibility.Visible;
            // Uses the same link panel as the privacy policy entry, with a different label and
            // address.
            LinkPanelDescription.Text = ResourceManager.GetMessage("LABEL_LINK", ResourceManager.GetMessage("LABEL_SUPPORT")); //サポートサイト
            LinkPanelLabel.Text = "http://support.example/mycloud/library/"; //サポートサイトURL
            return;
        }

        /// <summary>
        /// イベントハンドル - ログイン処理終了
        /// </summary>
        /// <param name="result"></param>
        private void OnLoginFinish(LoginControl.LoginResultType result)
        {
            // Refreshes the main window's user name on every result, before any branch below.
            MainWindow.GetInstance().UpdateLoginUserName();

            switch (_LoginCause)
            {
                case LoginCauseType.Normal:
                    switch (result)
                    {
                        // A normal login just closes the dialog.
                        case LoginControl.LoginResultType.Logined:
                            Close();
                            break;

                        // After a login as another user, auto sync is suspended, the dialog
                        // closes, and the main window goes back to its first page, HomePage.
                        case LoginControl.LoginResultType.AnotherLogined:
                            SynchronizationControl.SuspendAutoSync();
                            this.Close();
                            MainWindow.GetInstance().NavigateFirstPage(typeof(HomePage), null);
                            break;

                        default:
                            break;
                    }
                    break;

                case LoginCauseType.GetAccountInfo:
                    switch (result)
                    {
                        // A login made to reach the account view relabels the login entry to
                        // logout and loads the account again; any other result leaves the login
                        // panel as it is.
                        case LoginControl.LoginResultType.Logined:
                            _LoginoutMenuData.Label = ResourceManager.GetMessage("LABEL_LOGOUT");
                            OnChangeMenu_Account();
                            break;

                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// イベントハンドル - 既定ブラウザでリンク先を開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_LinkPanelLink(object sender, RoutedEventArgs e)
        {
            // Opens whatever text the link label holds; a false return is taken as no default
            // browser found.
            Boolean rtn = Utility.OpenExternalProgram(LinkPanelLabel.Text);
            if (!rtn)
            {
                //既定のブラウザが見つからない場合
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE5008"), ResourceManager.GetMessage("APP_NAME"),
                        MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 環境設定パネルの確定処理
        /// </summary>
        private void PostSettingPanel()
        {
            // Does nothing unless the settings panel is currently shown, so leaving other panels
            // never prompts.
            if (Visibility.Collapsed == SettingPanel.Visibility)
            {
                return;
            }

            // Prompts only when the panel reports changes.
            if (!SettingPanel.CheckModifier())
            {
                return;
            }
            // Defaults to No; answering No skips saving and leaves the settings panel's edits as
            // they were.
            MessageBoxResult saveConfirm = MessageBox.Show(this, ResourceManager.GetMessage("WDVI5001"), ResourceManager.GetMessage("APP_NAME"),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (MessageBoxResult.Yes == saveConfirm)
            {
                SettingPanel.SaveSetting(false);
            }
        }
    }
}
