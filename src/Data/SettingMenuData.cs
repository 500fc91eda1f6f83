/*
 * Settings menu entry that holds a display label and an event, which its owner fires through
 * RunMenuChange.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data
{
    public class SettingMenuData : AbstractData
    {
        private string _Label;
        public string Label {
            get { return this._Label; }
            set
            {
                this._Label = value;
                // Raised with a null name rather than "Label", and on every set, even when the
                // value is unchanged.
                OnPropertyChanged(null);
            }
        }

        public delegate void OnChangeMenuDelegate();
        public event OnChangeMenuDelegate OnChangeMenu;

        /// <summary>
        /// 右表示ページの切り替え処理
        /// </summary>
        public void RunMenuChange() {
            // With no subscribers this does nothing.
            if ( this.OnChangeMenu != null ) {
                this.OnChangeMenu();
            }
        }

    }
}
