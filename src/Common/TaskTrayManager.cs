/*
 * Owns one tray icon whose context menu offers settings, version information and exit, and shows
 * info or error balloons through that icon. Init builds the icon and menu once, and Fin hides and
 * disposes them and clears both fields, so Init can build them again afterwards. The other members
 * check those fields for null and do nothing before Init or after Fin. The settings item has its
 * own field so its Enabled state can be switched later.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Common
{
    /// <summary>
    /// タスクトレイ管理クラス（通知バルーンとメニュー：環境設定／バージョン情報／終了）
    /// </summary>
    public static class TaskTrayManager
    {
        /// バルーンの表示時間（ミリ秒）
        private const int BALLOON_TIMEOUT = 5000;

        /// <summary>
        /// Null whenever the tray is not initialized; Init, Fin and ShowBalloon all use this as the
        /// initialized test.
        /// </summary>
        private static NotifyIcon _NotifyIcon = null;
        private static ToolStripMenuItem _SettingMenuItem = null;

        /// <summary>
        /// タスクトレイ初期化
        /// </summary>
        public static void Init()
        {
            // MainWindow.Show が複数回呼ばれても1つだけ表示する
            if (null != _NotifyIcon)
            {
                return;
            }

            // Handlers are attached at construction, and the items are added in menu order:
            // settings, version, a separator, then exit.
            _SettingMenuItem = new ToolStripMenuItem(ResourceManager.GetMessage("LABEL_SETTING"), null, Click_SettingMenu);
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add(_SettingMenuItem);
            menu.Items.Add(new ToolStripMenuItem(ResourceManager.GetMessage("LABEL_VERSION"), null, Click_VersionMenu));
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(new ToolStripMenuItem(ResourceManager.GetMessage("LABEL_EXIT"), null, Click_ExitMenu));

            _NotifyIcon = new NotifyIcon();
            _NotifyIcon.Icon = SystemIcons.Application;
            _NotifyIcon.Text = ResourceManager.GetMessage("APP_NAME");
            _NotifyIcon.ContextMenuStrip = menu;
            // Visible is set last, so the icon appears in the tray only after its menu and tooltip
            // text are ready.
            _NotifyIcon.Visible = true;
        }

        /// <summary>
        /// タスクトレイ終了処理
        /// </summary>
        public static void Fin()
        {
            if (null == _NotifyIcon)
            {
                return;
            }
            // Hidden before disposal so the icon leaves the tray; the menu strip is disposed as
            // well as the icon.
            _NotifyIcon.Visible = false;
            _NotifyIcon.ContextMenuStrip.Dispose();
            _NotifyIcon.Dispose();
            _NotifyIcon = null;
            _SettingMenuItem = null;
        }

        /// <summary>
        /// 環境設定メニューを有効にする
        /// </summary>
        public static void EnableSettingMenu()
        {
            // Before Init or after Fin the field is null and the call does nothing;
            // DisableSettingMenu follows the same rule.
            if (null != _SettingMenuItem)
            {
                _SettingMenuItem.Enabled = true;
            }
        }

        /// <summary>
        /// 環境設定メニューを無効にする
        /// </summary>
        public static void DisableSettingMenu()
        {
            if (null != _SettingMenuItem)
            {
                _SettingMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// 情報の通知
        /// </summary>
        /// <param name="message">メッセージ</param>
        public static void ShowInfomation(string message)
        {
            ShowBalloon(message, ToolTipIcon.Info);
        }

        /// <summary>
        /// エラーの通知
        /// </summary>
        /// <param name="message">メッセージ</param>
        public static void ShowError(string message)
        {
            ShowBalloon(message, ToolTipIcon.Error);
        }

        private static void ShowBalloon(string message, ToolTipIcon icon)
        {
            // 未初期化（終了後など）の場合は通知先がない
            NotifyIcon notifyIcon = _NotifyIcon;
            // The null check and the ShowBalloonTip call act on the same local copy, so clearing
            // the field in between cannot affect this call; a null or empty message is dropped.
            if (null == notifyIcon || string.IsNullOrEmpty(message))
            {
                return;
            }
            // The balloon title is always the app name, and BALLOON_TIMEOUT passes 5000 ms as the
            // timeout.
            notifyIcon.ShowBalloonTip(BALLOON_TIMEOUT, ResourceManager.GetMessage("APP_NAME"), message, icon);
        }

        /// <summary>
        /// 環境設定メニュー押下（メイン画面の設定ボタンと同じ）
        /// </summary>
        private static void Click_SettingMenu(object sender, EventArgs e)
        {
            var _settingDialog = new SettingDialog(SettingDialog.ActivateMenuKindType.Setting);
            // ShowDialog is modal, so this handler does not return until the dialog closes.
            _settingDialog.ShowDialog();
        }

        /// <summary>
        /// バージョン情報メニュー押下
        /// </summary>
        private static void Click_VersionMenu(object sender, EventArgs e)
        {
            var _versionDialog = new VersionDialog();
            _versionDialog.ShowDialog();
        }

        /// <summary>
        /// 終了メニュー押下（メイン画面を閉じる。終了確認はメイン画面の Closing で行う）
        /// </summary>
        private static void Click_ExitMenu(object sender, EventArgs e)
        {
            // Closes the single MainWindow instance rather than ending the process directly.
            MainWindow.GetInstance().Close();
        }
    }
}
