/*
 * Editable state of one tag in a tag editing list: its ID, its name, whether it is not a system
 * tag, whether it is in use and whether it was newly added.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using System.Windows.Controls;
using System.Windows;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data {
    public class TagEditDataSource : AbstractData {
        private string _TagId = "";
        public string TagId {
            get {
                return this._TagId;
            }
            set {
                base.SetProperty(ref this._TagId, value, null);
            }
        }

        private string _TagName = "";
        public string TagName {
            get {
                return this._TagName;
            }
            set {
                base.SetProperty(ref this._TagName, value, null);
            }
        }

        /// <summary>
        /// Defaults to false, so a new item counts as a system tag until this is set.
        /// </summary>
        private bool _IsNotSystemTag = false;
        public bool IsNotSystemTag {
            get {
                return this._IsNotSystemTag;
            }
            set {
                base.SetProperty(ref this._IsNotSystemTag, value, null);
            }
        }

        /// <summary>
        /// Nullable, so besides true and false it can hold null; it starts as false.
        /// </summary>
        private bool? _IsUsed = false;
        public bool? IsUsed {
            get {
                return this._IsUsed;
            }
            set {
                base.SetProperty(ref this._IsUsed, value, null);
            }
        }

        #region 新規追加判別フラグ
        //  新規追加時：true
        private bool _IsNew;
        /// <summary>
        /// Set directly, without SetProperty, unlike the other properties.
        /// </summary>
        public bool IsNew {
            get { return this._IsNew; }
            set { this._IsNew = value; }
        }

        #endregion 新規追加判別フラグ
    }
}
