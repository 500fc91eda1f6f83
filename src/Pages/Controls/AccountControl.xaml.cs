/*
 * Account panel that shows the login ID, user name, course and storage use with a colored gauge,
 * using labels from the localized message resources. ChangeInitMode hides all five info rows for
 * the initial state. SetAccountInfo fills those rows and shows them again, so calling it after
 * ChangeInitMode restores the full panel.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls {
    /// <summary>
    /// AccountControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AccountControl : UserControl {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AccountControl() {
            // Must run before the label assignments below, because it creates the named elements
            // they set.
            this.InitializeComponent();

            //ラベルの翻訳
            LoginIdLabel.Text           = ResourceManager.GetMessage("AccountInfoLoginId_Text");
            UserNameLabel.Text          = ResourceManager.GetMessage("AccountInfoUserName_Text");
            CourseLabel.Text            = ResourceManager.GetMessage("AccountInfoCourse_Text");
            UsedDiskLabel.Text          = ResourceManager.GetMessage("AccountInfoUsedDisk_Text");
            CourseChangeButton.Content  = ResourceManager.GetMessage("AccountInfoCourseChange_Content");

        }

        /// <summary>
        /// 初期時の表示モードを変更
        /// </summary>
        public void ChangeInitMode() {
            LoginIdGrid.Visibility = Visibility.Collapsed;
            UserNameGrid.Visibility = Visibility.Collapsed;
            CourceLabelGrid.Visibility = Visibility.Collapsed;
            UsedDiskGrid.Visibility = Visibility.Collapsed;
            ButtonGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// アカウントの情報を設定する
        /// </summary>
        /// <param name="accountInfo">設定対象のアカウント情報</param>
        public void SetAccountInfo( AccountInfo accountInfo ) {
            // Clears any earlier notice each time new account data is shown.
            NotifyMessage.Text = string.Empty;

            //ログインID
            string mailAddress = accountInfo.MailAddress;
            //ユーザ名
            string userName = accountInfo.UserName;
            //コース名
            string courseName = accountInfo.CourseName;

            //使用ストレージ容量（GB単位に変更）
            double storageUsgage = accountInfo.StorageUsage / 1024d / 1024d;
            //総ストレージ容量（GB単位に変更）
            double storageSize = accountInfo.StorageSize / 1024d / 1024d;

            LoginId.Text = mailAddress;
            UserName.Text = userName;
            Course.Text = courseName;

            StringBuilder sb = new StringBuilder();
            // Both values were divided by 1024 twice above, so 5,242,880 becomes "5.00"; F2 always
            // gives two decimals.
            sb.AppendFormat("{0} GB / {1} GB", storageUsgage.ToString("F2"), storageSize.ToString("F2"));
            UsedDisk.Text = sb.ToString();

            // Scales the bar in the converted units, so Value divided by Maximum is the used
            // share.
            UsedDiskProgressBar.Maximum = storageSize;
            UsedDiskProgressBar.Minimum = 0;
            UsedDiskProgressBar.Value = storageUsgage;

           // With zero or negative usage, the bar keeps whatever Foreground it already had.
           if (0 < storageUsgage) {
              SolidColorBrush color;
              // Full or over-capacity use takes the top color. This also covers a total of zero,
              // so the division below is never by zero.
              if( storageSize <= storageUsgage ) {
                color = new SolidColorBrush( Color.FromArgb( 255, 255, 0, 0 ) );
              }
              else {
                double ratio = storageUsgage / storageSize;         // ゲージ割合
                // Bands: 80% up to full uses the same color as the full case, 60% up to 80% uses a
                // second color, and below 60% a third; usage of 7 out of 10 gives 0.7, the middle
                // band.
                if( 1.00d > ratio && 0.8d <= ratio ) {
                  color = new SolidColorBrush( Color.FromArgb( 255, 255, 0, 0 ) );
                }else if( 0.8d > ratio && 0.6d <= ratio ) {
                  color = new SolidColorBrush( Color.FromArgb( 255, 255, 102, 0 ) );
                }else {
                  color = new SolidColorBrush( Color.FromArgb( 255, 0, 102, 255 ) );
                }
              }
              UsedDiskProgressBar.Foreground = color;
            }

            // Undoes ChangeInitMode by showing all five rows again.
            LoginIdGrid.Visibility = Visibility.Visible;
            UserNameGrid.Visibility = Visibility.Visible;
            CourceLabelGrid.Visibility = Visibility.Visible;
            UsedDiskGrid.Visibility = Visibility.Visible;
            ButtonGrid.Visibility = Visibility.Visible;
        }

        #region ユーザイベント

        /// <summary>
        /// 「コースを変更する」ボタンclick
        /// </summary>
        /// <param name="sender">送信元コントローラ</param>
        /// <param name="e">送信されるイベント</param>
        private void Click_CourseChangeButton( object sender, RoutedEventArgs e ) {
            //コース変更サイトを開く
            bool result = Utility.OpenExternalProgram( "https://support.example/loginredirect/" );

            // サイトの起動失敗時
            if ( !result ){
               //サイトの起動に失敗しました
              MessageBox.Show( MainWindow.GetInstance(),
                             ResourceManager.GetMessage( "WDVE5008" ),
                             ResourceManager.GetMessage( "APP_NAME" ),
                             MessageBoxButton.OK,
                             MessageBoxImage.Error
                            );
            }
        }

        #endregion ユーザイベント
    }
}
