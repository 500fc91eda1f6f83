/*
 * Drives a four-step guide shown as a UserControl. _CurrentPage records which step is on screen,
 * and the Next and Back handlers each switch on it to load that step's localized message, page
 * number and image from ResourceManager keys before moving the field by one step. The constructor
 * paints step one directly, so its setup must stay in line with the One branch reached through
 * Back. Leaving the guide, by Skip or by Next on the last step, saves the hide-guide checkbox into
 * the current user's settings and asks MainWindow to show HomePage. Progress display is handed off
 * to MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// GuidePage.xaml の相互作用ロジック
    /// </summary>
    public partial class GuidePage : UserControl, IDisposable
    {
        /// <summary>
        /// Steps of the guide, numbered from zero. Each handler's switch has one case per step it
        /// can leave, so a new step needs cases in both Next and Back.
        /// </summary>
        enum PageCount
        {   
            One = 0,
            Two,
            Three,
            Four
        }
        /// <summary>
        /// Step currently displayed. The constructor sets it to One, and only the Next and Back
        /// handlers change it, each time to a neighbouring step.
        /// </summary>
        private PageCount _CurrentPage;

        public GuidePage(List<object> pageParamList, Dictionary<string, object> pageState)
        {
            this.InitializeComponent();

            // Step one starts with no Back button and no detail link, the same state that Back
            // restores when it returns to One.
            UseDetail.Visibility = Visibility.Collapsed;
            BackButton.Visibility = System.Windows.Visibility.Collapsed;
            // Every caption comes from ResourceManager by key, so page text follows the resource
            // set rather than the XAML.
            this.GuideTitleLabel.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                    "GuideTitleLabel_Text"
                                                    );

            GuideMessage.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                    "GuideMessage_1"
                                                    );

            GuidePageNumber.Text =  Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                    "GuidePageNumber_1"
                                                    );

            NextButton.Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                "NextButton_Content"
                                                );

            BackButton.Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                "BackButton_Content"
                                                );

            SkipButton.Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                "SkipButton_Content"
                                                );
            
            HideGuideCheck.Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                "HideGuideCheck_Content"
                                                );
            
            UseDetail.Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                "UseDetail_Content");

            // Image paths are "../" followed by the resource value, read as a relative Uri; a
            // resource value such as a.png becomes ../a.png.
            StringBuilder buf = new StringBuilder();
            buf.Append("../");
            buf.Append(Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                "IMG_Guide_1"
                                                ));

            GuideImage.Source = new BitmapImage(new Uri(buf.ToString(), UriKind.Relative));

            // Must match the screen state set above, because the handlers rely on this field alone
            // to know which step is shown.
            this._CurrentPage = PageCount.One;

            Utility.Collect_FullGC();
        }

        void IDisposable.Dispose()
        {
        }

        /// <summary>
        /// Leaves the guide: it shows progress, stores whether the guide should be hidden next
        /// time, and navigates home. Next on the last step also takes this path.
        /// </summary>
        private void Click_SkipButton(object sender, RoutedEventArgs e)
        {
            // isHiddenAppbar is left at its default of true.
            StartProgress(ResourceManager.GetMessage("WDVI0008"));

            // ユーザ設定
            UserSettingEntity userSetting = UserSettingManager.GetCurrentUser();
            // With no current user setting, a fresh entity is used so the checkbox choice is still
            // saved.
            if (userSetting == null)
            {
                userSetting = new UserSettingEntity();
            }
            // The checkbox is collapsed on steps two to four but keeps its checked state, so the
            // choice made on step one is what gets saved even when leaving from the last step.
            userSetting.IsViewGuide = HideGuideCheck.IsChecked.Value;

            UserSettingManager.SaveAsync(userSetting);

            // Asks the MainWindow singleton to show HomePage, passing no parameter list or page
            // state.
            MainWindow.GetInstance().NavigatePage(typeof(HomePage), null, null, true);
        }

        /// <summary>
        /// Moves one step back. There is no case for One, so a click there changes nothing; the
        /// button is collapsed on that step in any case.
        /// </summary>
        private void Click_BackButton(object sender, RoutedEventArgs e)
        {
            // Same "../" prefix scheme as in the constructor; the step's image key is appended in
            // each case.
            StringBuilder buf = new StringBuilder();
            buf.Append("../");

            switch (this._CurrentPage)
            {
                case PageCount.Two:
                    UseDetail.Visibility = Visibility.Collapsed;
                    BackButton.Visibility = System.Windows.Visibility.Collapsed;
                    GuideMessage.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                            "GuideMessage_1"
                                                            );

                    GuidePageNumber.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                            "GuidePageNumber_1"
                                                            );
                    // The hide-guide checkbox is offered only on step one, so it is shown again
                    // here after Next collapsed it.
                    HideGuideCheck.Visibility = Visibility.Visible;

                    buf.Append(Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                "IMG_Guide_1"
                                                ));

                    GuideImage.Source = new BitmapImage(new Uri(buf.ToString(), UriKind.Relative));
                    this._CurrentPage = PageCount.One;
                    break;
                case PageCount.Three:
                    UseDetail.Visibility = Visibility.Collapsed;
                    // Step two keeps Back visible because step one still lies behind it.
                    BackButton.Visibility = System.Windows.Visibility.Visible;
                    GuideMessage.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                            "GuideMessage_2"
                                                            );

                    GuidePageNumber.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                            "GuidePageNumber_2"
                                                            );

                    buf.Append(Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                "IMG_Guide_2"
                                                ));

                    GuideImage.Source = new BitmapImage(new Uri(buf.ToString(), UriKind.Relative));
                    this._CurrentPage = PageCount.Two;
                    break;
                // PageCount.Three + 1 has the value of PageCount.Four, so this case handles Back
                // from the last step.
                case PageCount.Three + 1:
                    // Undoes what Next did on entering the last step: Skip, which was disabled and
                    // faded to 0.4, is enabled at full opacity, and Next gets its normal caption
                    // back.
                    UseDetail.Visibility = Visibility.Collapsed;
                    BackButton.Visibility = System.Windows.Visibility.Visible;
                    GuideMessage.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                            "GuideMessage_3"
                                                            );

                    GuidePageNumber.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                            "GuidePageNumber_3"
                                                            );

                    //ご使用いただくにあたって、詳しくは「ご使用の手引き」をお読みください。のリンクテキストを隠す
                    UseDetail.Visibility = Visibility.Collapsed;
                    //スキップボタンを有効にする
                    SkipButton.IsEnabled = true;
                    SkipButton.Opacity = 1;
                    //次へボタンの表示を元に戻す
                    NextButton.Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                                    "NextButton_Content"
                                                                    );

                    buf.Append(Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                "IMG_Guide_3"
                                                ));

                    GuideImage.Source = new BitmapImage(new Uri(buf.ToString(), UriKind.Relative));
                    this._CurrentPage = PageCount.Three;
                    break;
            }
        }

        /// <summary>
        /// Moves one step forward, touching the same controls as Back in the opposite direction. On
        /// Four it leaves the guide instead of advancing.
        /// </summary>
        private void Click_NextButton(object sender, RoutedEventArgs e)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("../");

            switch (this._CurrentPage)
            {
                case PageCount.One:
                    UseDetail.Visibility = Visibility.Collapsed;
                    BackButton.Visibility = System.Windows.Visibility.Visible;
                    GuideMessage.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                            "GuideMessage_2"
                                                            );

                    GuidePageNumber.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                            "GuidePageNumber_2"
                                                            );
                    // Hidden from step two onward; Back restores it only when returning to One.
                    HideGuideCheck.Visibility = Visibility.Collapsed;

                    buf.Append(Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                "IMG_Guide_2"
                                                ));

                    GuideImage.Source = new BitmapImage(new Uri(buf.ToString(), UriKind.Relative));
                    this._CurrentPage = PageCount.Two;
                    break;
                case PageCount.Two:
                    UseDetail.Visibility = Visibility.Collapsed;
                    BackButton.Visibility = System.Windows.Visibility.Visible;
                    GuideMessage.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                            "GuideMessage_3"
                                                            );

                    GuidePageNumber.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                            "GuidePageNumber_3"
                                                            );

                    buf.Append(Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                "IMG_Guide_3"
                                                ));

                    GuideImage.Source = new BitmapImage(new Uri(buf.ToString(), UriKind.Relative));
                    this._CurrentPage = PageCount.Three;
                    break;
                case PageCount.Three:
                    // Last step: the detail link appears, Skip is disabled, and Next is relabelled
                    // from the NextButton_4 key, since pressing it now closes the guide.
                    UseDetail.Visibility = Visibility.Visible;
                    BackButton.Visibility = System.Windows.Visibility.Visible;
                    GuideMessage.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                        "GuideMessage_4"
                                                        );

                    GuidePageNumber.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                        "GuidePageNumber_4"
                                                        );

                    //ご使用いただくにあたって、詳しくは「ご使用の手引き」をお読みくださいのリンクテキストを表示する
                    UseDetail.Visibility = Visibility.Visible;
                    //スキップボタンを無効にする
                    SkipButton.IsEnabled = false;
                    SkipButton.Opacity = 0.4;
                    //次へボタンを「閉じる」に変更

                    NextButton.Content = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                                    "NextButton_4"
                                                                    );

                    buf.Append(Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage(
                                                "IMG_Guide_4"
                                                ));

                    GuideImage.Source = new BitmapImage(new Uri(buf.ToString(), UriKind.Relative));
                    // From here Next reaches the Four case and Back reaches the Three + 1 case,
                    // which reverses these changes.
                    this._CurrentPage = PageCount.Four;
                    break;
                case PageCount.Four:
                    // Next on the last step takes the same exit path as Skip, passing on its own
                    // sender and event args.
                    this.Click_SkipButton(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Opens a fixed guide address through Utility.OpenExternalProgram. A false result is
        /// reported in an error box owned by the main window, with the WDVE5008 message and the
        /// APP_NAME text as caption.
        /// </summary>
        private void Click_UseDetail(object sender, RoutedEventArgs e)
        {
            bool isProcess = false;
            isProcess = Pelvitia.MyCloudBoard.Device.Desktop.Common.Utility.OpenExternalProgram("http://support.example/mycloud/library/support/guide/win7.html");

            if (!isProcess)
            {
                MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE5008"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        #region プログレスバー ＆ エラーメッセージ 制御関数

        /// <summary>
        /// プログレスバー表示関数
        /// 
        /// カテゴリ：プログレスバー
        /// </summary>
        /// <param name="isHiddenAppbar">アプリバーを閉じる場合に指定する</param>
        private void StartProgress(string message, bool isHiddenAppbar = true)
        {
            // Passes the call straight to the MainWindow singleton, which owns the progress
            // display.
            MainWindow.GetInstance().StartProgress(message, isHiddenAppbar);
        }

        /// <summary>
        /// プログレスバー非表示関数
        /// 
        /// カテゴリ：プログレスバー
        /// </summary>
        /// <param name="isError">例外発生の場合はTrueを指定</param>
        private void StopProgress(bool isError = false)
        {
            // Same pass-through for hiding progress, with isError forwarded unchanged.
            MainWindow.GetInstance().StopProgress(isError);
        }
        #endregion

    }
}
