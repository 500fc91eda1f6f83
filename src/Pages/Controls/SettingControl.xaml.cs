/*
 * Settings panel that mirrors the current user's stored settings in checkboxes and sliders,
 * enables the save button only while the on-screen values differ from the stored ones, and writes
 * them back on save. UpdateViewData fills the controls from UserSettingManager.GetCurrentUser.
 * Every checkbox, slider and selection handler calls CheckModifier, which compares the controls
 * with the stored entity and switches SaveSettingButton.IsEnabled. Click_SaveSettingButton copies
 * the controls into the entity through SaveSetting, then stops, starts or re-times automatic sync
 * depending on what changed. When the user entity cannot be obtained, _IsFatalError is set and
 * NotifyError hides the setting groups.
 */
#region Namespaces

using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;

#endregion Namespaces

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls
{
    /// <summary>
    /// SettingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingControl : UserControl
    {
        #region Attributes

        /// <summary>
        /// ユーザー情報取得に失敗したかどうか
        /// </summary>
        private Boolean _IsFatalError = false;

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// コンストラクター
        /// </summary>
        public SettingControl()
        {
            // InitializeComponent creates the named elements, so it has to run before any of the
            // text assignments below.
            this.InitializeComponent();

            // テキストを設定する
            this.AutoSyncGroupLabel.Text = ResourceManager.GetMessage("LABEL_AUTOSYNC");
            this.AutoSyncIntervalLabel.Text = ResourceManager.GetMessage("SyncIntervalLabelTextBlock_Text");
            this.AutoSaveGroupLabel.Text = ResourceManager.GetMessage("LABEL_AUTOSAVE");
            this.AutoSaveIntervalLabel.Text = ResourceManager.GetMessage("SaveIntervalLabelTextBlock_Text");
            this.AutoResizeGroupLabel.Text = ResourceManager.GetMessage("LABEL_AUTORESIZE");
            this.ResizeThresholdLabel.Text = ResourceManager.GetMessage("ResizeThresholdLabelTextBlock_Text");
            this.ResizePixelSizeLabel.Text = ResourceManager.GetMessage("ResizePixelSizeLabelTextBlock_Text");
            this.SaveSettingButton.Content = ResourceManager.GetMessage("SaveSettingButton_Content");

            // チェックボックスのテキストを設定する
            this.IsAutoSync.Content = ResourceManager.GetMessage("LABEL_AUTOSYNC_CHECK");
            this.IsAutoSave.Content = ResourceManager.GetMessage("LABEL_AUTOSAVE_CHECK");
            this.IsAutoResize.Content = ResourceManager.GetMessage("LABEL_AUTORESIZE_CHECK");

            this.GuidePageGroupLabel.Text = ResourceManager.GetMessage("LABEL_VIEWGUIDE");
            this.IsViewGuide.Content = ResourceManager.GetMessage("LABEL_VIEWGUIDE_CHECK");
            this.PhotobookGuideGroupLabel.Text = ResourceManager.GetMessage("LABEL_PHOTOBOOK_GUIDE");
            this.IsViewPhotobookGuide.Content = ResourceManager.GetMessage("LABEL_PHOTOBOOK_GUIDE_CHECK");

            // 保存ボタンをマスクする
            this.SaveSettingButton.IsEnabled = false;

            // 通知欄は黒字
            this.NotifyMessage.SetResourceReference(TextBlock.ForegroundProperty, "ColorBrush_Black");
            // The notice starts in black; NotifyError turns the same TextBlock red, and a
            // successful save sets it back to black.
            this.NotifyMessage.Text = ResourceManager.GetMessage("WDVI5002");
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// 表示データを更新する
        /// </summary>
        public void UpdateViewData()
        {
            // ユーザーデータを取得する
            UserSettingEntity userSetting = UserSettingManager.GetCurrentUser();
            // Without a user entity the controls are left unfilled, and the fatal flag makes
            // NotifyError collapse the setting groups.
            if (userSetting == null)
            {
                this._IsFatalError = true;
                this.NotifyError(ResourceManager.GetMessage("WDVE0003"));
                return;
            }

            // 自動同期のチェックボックスの値の更新
            this.IsAutoSync.IsChecked = userSetting.IsAutoSync;
            // The handler is called directly with null arguments because it only calls
            // CheckModifier, which ignores sender and args and returns false while the control is
            // not yet loaded.
            this.Checked_IsAutoSync(null, null);

            // 自動同期間隔のスライダの設定
            this.AutoSyncIntervalSlider.Value = (Double)userSetting.AutoSyncInterval;

            // 自動保存のチェックボックスの値の更新
            this.IsAutoSave.IsChecked = userSetting.IsAutoSave;
            this.Checked_IsAutoSave(null, null);

            // 自動保存間隔のスライダの設定
            this.AutoSaveIntervalSlider.Value = (Double)userSetting.AutoSaveInterval;

            // 自動リサイズのチェックボックスの値の更新
            this.IsAutoResize.IsChecked = userSetting.IsAutoResize;
            this.Checked_IsAutoResize(null, null);

            // リサイズの閾値のスライダの設定
            this.ResizeThresholdSlider.Value = (Double)userSetting.ResizeThreshold;

            // リサイズのピクセルサイズのスライダの設定
            this.ResizePixelSizeSlider.Value = (Double)userSetting.ResizePixelSize;

            // 総なめガイドのチェックボックスの値の更新
            this.IsViewGuide.IsChecked = !userSetting.IsViewGuide;

            // フォトブックガイドのチェックボックスの値の更新
            this.IsViewPhotobookGuide.IsChecked = !userSetting.IsPhotobookGuide;
        }

        #region フィールド変更時処理

        /// <summary>
        /// 自動同期のチェック時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Checked_IsAutoSync(Object sender, RoutedEventArgs e)
        {
            // Checkbox handlers do not read the new value themselves; CheckModifier re-reads every
            // control and compares it with the stored entity.
            this.CheckModifier(true);
        }

        /// <summary>
        /// 自動保存のチェック時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Checked_IsAutoSave(Object sender, RoutedEventArgs e)
        {
            this.CheckModifier(true);
        }

        /// <summary>
        /// 自動リサイズのチェック時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Checked_IsAutoResize(Object sender, RoutedEventArgs e)
        {
            this.CheckModifier(true);
        }

        /// <summary>
        /// フォルダ/タグ画面のチェック時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Checked_IsFolderTag(Object sender, RoutedEventArgs e)
        {
            // CheckModifier compares no folder/tag value, so this call can enable the save button
            // only when one of the other settings differs.
            this.CheckModifier(true);
        }

        /// <summary>
        /// 総なめガイドページのチェック時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Checked_IsViewGuidePage(Object sender, RoutedEventArgs e)
        {
            this.CheckModifier(true);
        }

        /// <summary>
        /// フォトブックガイドのチェック時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Checked_IsViewPhotobookGuide(Object sender, RoutedEventArgs e)
        {
            this.CheckModifier(true);
        }

        /// <summary>
        /// 自動同期間隔のスライダの値変更時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void ValueChanged_AutoSyncIntervalSlider(Object sender, RoutedEventArgs e)
        {
            // 自動同期間隔の分数を表示する
            Int32 seconds = (Int32)this.AutoSyncIntervalSlider.Value;
            // The slider value is truncated before display, e.g. 15.7 shows as 15 followed by the
            // minutes unit text; CheckModifier and SaveSetting use the same cast, so the label
            // matches what is compared and stored.
            StringBuilder message = new StringBuilder();
            message.Append(seconds);
            message.Append(ResourceManager.GetMessage("Degree_Minutes_Text"));
            this.AutoSyncInterval.Text = message.ToString();

            // 保存ボタンを制御する
            this.CheckModifier(true);
        }

        /// <summary>
        /// 自動保存間隔のスライダの値変更時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void ValueChanged_AutoSaveIntervalSlider(Object sender, RoutedEventArgs e)
        {
            // 自動保存間隔の分数を表示する
            Int32 seconds = (Int32)this.AutoSaveIntervalSlider.Value;
            // Same pattern as the sync interval: the truncated value plus the minutes unit text.
            StringBuilder message = new StringBuilder();
            message.Append(seconds);
            message.Append(ResourceManager.GetMessage("Degree_Minutes_Text"));
            this.AutoSaveInterval.Text = message.ToString();

            // 保存ボタンを制御する
            this.CheckModifier(true);
        }

        /// <summary>
        /// リサイズの閾値のスライダの値変更時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void ValueChanged_ResizeThresholdSlider(Object sender, RoutedEventArgs e)
        {
            // リサイズの閾値の値を表示する
            Int32 threshold = (Int32)this.ResizeThresholdSlider.Value;
            // The threshold is shown as an integer followed by the MB unit text.
            StringBuilder message = new StringBuilder();
            message.Append(threshold);
            message.Append(ResourceManager.GetMessage("Degree_MB_Text"));
            this.ResizeThreshold.Text = message.ToString();

            // 保存ボタンを制御する
            this.CheckModifier(true);
        }

        /// <summary>
        /// フォルダタグのレイヤー数の値変更時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void SelectionChanged_FolderTagLayers(Object sender, RoutedEventArgs e)
        {
            // 保存ボタンを制御する
            this.CheckModifier(true);
        }

        /// <summary>
        /// リサイズのピクセルサイズのスライダの値変更時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void ValueChanged_ResizePixelSizeSlider(Object sender, RoutedEventArgs e)
        {
            // リサイズのピクセルサイズの値を表示する
            Int32 pixelSize = (Int32)this.ResizePixelSizeSlider.Value;
            // The pixel size is shown as an integer followed by the pixel unit text.
            StringBuilder message = new StringBuilder();
            message.Append(pixelSize);
            message.Append(ResourceManager.GetMessage("Degree_Pixel_Text"));
            this.ResizePixelSize.Text = message.ToString();

            // 保存ボタンを制御する
            this.CheckModifier(true);
        }

        /// <summary>
        /// 設定保存ボタンの押下時処理
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Click_SaveSettingButton(Object sender, RoutedEventArgs e)
        {
            // 保存ボタンをマスクする
            this.SaveSettingButton.IsEnabled = false;

            // ユーザーデータを取得する
            UserSettingEntity userSetting = UserSettingManager.GetCurrentUser();
            // The button was already disabled above, so after this fatal path it stays disabled.
            if (userSetting == null)
            {
                this._IsFatalError = true;
                this.NotifyError(ResourceManager.GetMessage("WDVE0003"));
                return;
            }

            // 現在値を保存する
            Boolean isAutoSyncOld = userSetting.IsAutoSync;
            // The old sync values are captured before SaveSetting overwrites the entity; they are
            // needed afterwards to decide whether sync has to be stopped, started or re-timed.
            Int32 autoSyncIntervalOld = userSetting.AutoSyncInterval;

            // 設定を格納する
            if (!this.SaveSetting(true, userSetting))
            {
                // SaveSetting has already shown the error and re-enabled the button, because it is
                // called with isNotifyError true.
                return;
            }

            // 自動同期の値が変更された場合
            if (isAutoSyncOld != userSetting.IsAutoSync)
            {
                // 自動同期しない設定にされた場合
                if (!userSetting.IsAutoSync)
                {
                    // 自動同期を停止する
                    SynchronizationControl.SuspendAutoSync();
                }
                else
                {
                    // 自動同期を再開する
                    DataControlResultType result = DataControlResultType.Normal;
                    // A non-null resultMessage marks that one of the three catch blocks ran. The
                    // specific exception types are caught before Exception so that each gets its
                    // own message.
                    String resultMessage = null;
                    try
                    {
                        result = SynchronizationControl.StartAutoSyncAsync();
                    }
                    catch (DDCServerException ddce)
                    {
                        // Server errors report both the server's return message and its detail
                        // code.
                        resultMessage = ResourceManager.GetMessage("WDVE0064", ddce.ReturnMessage, ddce.ErrorDetailCode);
                    }
                    catch (DDCControlException ddce2)
                    {
                        resultMessage = ResourceManager.GetMessage("WDVE0142", ddce2.Message);
                    }
                    catch (Exception ex)
                    {
                        resultMessage = ResourceManager.GetMessage("WDVE0063", ex.Message);
                    }
                    if (resultMessage != null)
                    {
                        // 通知欄にメッセージを表示する
                        this.NotifyError(resultMessage);

                        // Restore the previous value so that the next Save sees the change again.
                        userSetting.IsAutoSync = isAutoSyncOld;
                        // The checkbox itself stays checked, so CheckModifier keeps seeing a
                        // difference. A failure of this second save is ignored, and the button is
                        // re-enabled so the user can try again.
                        try
                        {
                            UserSettingManager.SaveAsync(userSetting);
                        }
                        catch
                        { }

                        // 保存ボタンを活性化する
                        this.SaveSettingButton.IsEnabled = true;

                        return;
                    }

                    // Only Normal and UnknownUserId are handled here; any other result falls
                    // through to the success notice at the end.
                    switch (result)
                    {
                        case DataControlResultType.Normal:
                            break;

                        case DataControlResultType.UnknownUserId:
                            // An unknown user id is treated like a missing user: the fatal flag
                            // collapses the setting groups.
                            this._IsFatalError = true;
                            this.NotifyError(ResourceManager.GetMessage("WDVE0066"));
                            return;
                    }
                }
            }
            // 自動同期の値は変更されていなく、自動同期の間隔が変更されており、自動同期が有効な場合
            else if ((autoSyncIntervalOld != userSetting.AutoSyncInterval) && userSetting.IsAutoSync)
            {
                // 自動同期のタイマーを変更する
                try
                {
                    // Exceptions from changing the timer are swallowed, so the success notice
                    // below is shown in any case.
                    SynchronizationControl.ChangeAutoSyncTimerAsync();
                }
                catch
                { }
            }

            // Reached when sync was stopped, started without an exception (except for
            // UnknownUserId), re-timed, or left unchanged.
            this.NotifyMessage.SetResourceReference(TextBlock.ForegroundProperty, "ColorBrush_Black");
            this.NotifyMessage.Text = ResourceManager.GetMessage("WDVI5003");
        }

        #endregion フィールド変更時処理

        /// <summary>
        /// 保存ボタンの活性状態を制御する
        /// </summary>
        /// <param name="isNotifyError">エラー通知するかどうか</param>
        /// <returns>true:設定が変更された false:設定変更なし</returns>
        public Boolean CheckModifier(Boolean isNotifyError = true)
        {
            // ロード前は処理しない
            if (!this.IsLoaded)
            {
                // Before Loaded the button state is not touched, so the disabled state set in the
                // constructor stays in place.
                return false;
            }

            // ユーザーデータを取得する
            UserSettingEntity userSetting = UserSettingManager.GetCurrentUser();
            if (userSetting == null)
            {
                // With isNotifyError false a missing user only returns false, without setting the
                // fatal flag or showing a message.
                if (isNotifyError)
                {
                    this._IsFatalError = true;
                    this.NotifyError(ResourceManager.GetMessage("WDVE0003"));
                }
                return false;
            }

            // The checks run in a fixed order and the first difference wins. Slider values are
            // cast to int, so a stored 30 against a slider at 30.4 counts as unchanged. Reading
            // .Value assumes each checkbox's IsChecked is true or false, not null.
            if (userSetting.IsAutoSync != this.IsAutoSync.IsChecked.Value)
            {
                this.SaveSettingButton.IsEnabled = true;
                return true;
            }
            else if (userSetting.AutoSyncInterval != (Int32)this.AutoSyncIntervalSlider.Value)
            {
                this.SaveSettingButton.IsEnabled = true;
                return true;
            }
            else if (userSetting.IsAutoSave != this.IsAutoSave.IsChecked.Value)
            {
                this.SaveSettingButton.IsEnabled = true;
                return true;
            }
            else if (userSetting.AutoSaveInterval != (Int32)this.AutoSaveIntervalSlider.Value)
            {
                this.SaveSettingButton.IsEnabled = true;
                return true;
            }
            else if (userSetting.IsAutoResize != this.IsAutoResize.IsChecked.Value)
            {
                this.SaveSettingButton.IsEnabled = true;
                return true;
            }
            else if (userSetting.ResizeThreshold != (Int32)this.ResizeThresholdSlider.Value)
            {
                this.SaveSettingButton.IsEnabled = true;
                return true;
            }
            else if (userSetting.ResizePixelSize != (Int32)this.ResizePixelSizeSlider.Value)
            {
                this.SaveSettingButton.IsEnabled = true;
                return true;
            }
            else if (userSetting.IsViewGuide != (!this.IsViewGuide.IsChecked.Value))
            {
                this.SaveSettingButton.IsEnabled = true;
                return true;
            }
            else if (userSetting.IsPhotobookGuide != (!this.IsViewPhotobookGuide.IsChecked.Value))
            {
                this.SaveSettingButton.IsEnabled = true;
                return true;
            }

            // All nine values match the stored entity, so there is nothing to save.
            this.SaveSettingButton.IsEnabled = false;
            return false;
        }

        /// <summary>
        /// 設定を保存する
        /// </summary>
        /// <param name="isNotifyError">エラー通知するかどうか</param>
        /// <param name="userSetting">ユーザーの設定</param>
        /// <returns>保存成功の有無(true:成功 false:失敗)</returns>
        public Boolean SaveSetting(Boolean isNotifyError, UserSettingEntity userSetting = null)
        {
            // Click_SaveSettingButton passes the entity it already fetched, so the old sync values
            // it captured come from the same object that is updated here.
            if (userSetting == null)
            {
                // ユーザーデータを取得する
                userSetting = UserSettingManager.GetCurrentUser();
                if (userSetting == null)
                {
                    if (isNotifyError)
                    {
                        this._IsFatalError = true;
                        this.NotifyError(ResourceManager.GetMessage("WDVE0003"));
                    }
                    return false;
                }
            }

            // エンティティへの格納
            userSetting.IsAutoSync = this.IsAutoSync.IsChecked.Value;
            // Sliders are truncated to int here as well, matching the comparison in CheckModifier.
            userSetting.AutoSyncInterval = (Int32)this.AutoSyncIntervalSlider.Value;
            userSetting.IsAutoSave = this.IsAutoSave.IsChecked.Value;
            userSetting.AutoSaveInterval = (Int32)this.AutoSaveIntervalSlider.Value;
            userSetting.IsAutoResize = this.IsAutoResize.IsChecked.Value;
            userSetting.ResizeThreshold = (Int32)this.ResizeThresholdSlider.Value;
            userSetting.ResizePixelSize = (Int32)this.ResizePixelSizeSlider.Value;
            // Both guide checkboxes are stored inverted: a checked box saves false, e.g.
            // IsViewGuide checked gives userSetting.IsViewGuide = false. UpdateViewData and
            // CheckModifier apply the same negation.
            userSetting.IsViewGuide = !this.IsViewGuide.IsChecked.Value;
            userSetting.IsPhotobookGuide = !this.IsViewPhotobookGuide.IsChecked.Value;

            try
            {
                // Any exception counts as a failed save. The entity has already been changed in
                // memory at this point.
                UserSettingManager.SaveAsync(userSetting);
            }
            catch (Exception ex)
            {
                if (isNotifyError)
                {
                    this.NotifyError(ResourceManager.GetMessage("WDVE0176", ex.Message));
                    // The button is re-enabled so the user can retry. In silent mode the button is
                    // left as it was.
                    this.SaveSettingButton.IsEnabled = true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// エラー通知
        /// </summary>
        /// <param name="message">通知メッセージ</param>
        private void NotifyError(String message)
        {
            // Every error is shown in red. Only when the fatal flag is set are the sync, save and
            // resize groups collapsed; the guide checkboxes stay visible.
            this.NotifyMessage.Text = message;
            this.NotifyMessage.SetResourceReference(TextBlock.ForegroundProperty, "ColorBrush_Red");
            if (this._IsFatalError == true)
            {
                // コントロールを非表示にする
                this.AutoSyncGroup.Visibility = Visibility.Collapsed;
                this.AutoSaveGroup.Visibility = Visibility.Collapsed;
                this.AutoResizeGroup.Visibility = Visibility.Collapsed;
                // 保存ボタンは非活性とする
                this.SaveSettingButton.IsEnabled = false;
            }
        }

        #endregion Methods
    }
}
