/*
 * Hosts a XAML-defined control whose constructor fills CommentLabel with localized text from
 * ResourceManager; its explicit Dispose implementation does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop
{
    /// <summary>
    /// DetailDisplay.xaml の相互作用ロジック
    /// </summary>
    public partial class DetailDisplay : UserControl, IDisposable
    {

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DetailDisplay()
        {
            InitializeComponent();

            // The element only exists after InitializeComponent, so the text has to be set after
            // that call.
            CommentLabel.Text = ResourceManager.GetMessage("MainPageCommentLabel_Text");
        }

        #endregion

        #region IDisposableメンバ

        /// <summary>
        /// リソースを解放します。
        /// </summary>
        void IDisposable.Dispose()
        {
        }

        #endregion

    }
}
