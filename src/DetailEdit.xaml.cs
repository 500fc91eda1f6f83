/*
 * A WPF user control whose constructor limits the title editor to 255 characters and fills the
 * title and comment labels with text from ResourceManager; disposal does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop
{
    /// <summary>
    /// DetailEdit.xaml の相互作用ロジック
    /// </summary>
    public partial class DetailEdit : UserControl, IDisposable
    {
        #region constructor

        public DetailEdit()
        {
            // This must run first, because TitleEditor and the labels only exist once the XAML is
            // loaded.
            InitializeComponent();
            this.TitleEditor.MaxLength = 255;
            this.TitleLabel.Text = ResourceManager.GetMessage("MainPageTitleLabel_Text", new string[0]);
            this.CommentLabel.Text = ResourceManager.GetMessage("MainPageCommentLabel_Text", new string[0]);
        }

        #endregion

        /// <summary>
        /// This is an explicit implementation, so it can only be called through an IDisposable
        /// reference.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }
}
