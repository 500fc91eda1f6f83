using System.Windows;
using System.Windows.Controls;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input.StylusPlugIns;

using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    ///スプラッシュウィンドウクラス
    /// </summary>
    public partial class SplashWindow : Window
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SplashWindow()
        {
            this.InitializeComponent();
            this.CopyrightLabel.Text = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.ResourceManager.GetMessage("Copyright_Text");

            // 起動時のタスクバーには表示しない
            this.ShowInTaskbar = false;
            // 起動時は画面中央に表示する
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        #endregion
    }
}
