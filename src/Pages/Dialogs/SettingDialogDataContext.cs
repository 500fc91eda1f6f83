/*
 * Data context that lets the XAML bind the dialog's menu list: MenuListData returns the dialog's
 * ViewMenuData collection, so entries added there appear in the bound list.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using System.Collections.ObjectModel;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs
{
    /// <summary>
    /// 環境設定用DataContext定義クラス
    /// </summary>
    class SettingDialogDataContext
    {
        private SettingDialog _Dialog;

        public SettingDialogDataContext(SettingDialog dialog)
        {
            _Dialog = dialog;
        }

        /// <summary>
        /// ListViewBoxの動的バインド用
        /// </summary>
        public ObservableCollection<SettingMenuData> MenuListData
        {
            get { return _Dialog.ViewMenuData; }
        }
    }
}
