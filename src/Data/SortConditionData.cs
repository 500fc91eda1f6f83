/*
 * Holds one sort choice for a list and derives its display text and arrow icon from the sort key.
 * Setting SortKind picks a localized condition name that the ascending and descending forms of
 * each key share. DisplayPageLabel formats that name into a page label on its first read.
 */
using System;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data
{
    public class SortConditionData : AbstractData
    {
        /// <summary>
        /// ソート種別
        /// </summary>
        private DDCCode.SortingKey _SortKind ;
        /// <summary>
        /// Only the six paired key families set a name. Any other value leaves the previous name in
        /// place, which is null before the first recognised key.
        /// </summary>
        public DDCCode.SortingKey SortKind
        {
            get { return _SortKind; }
            set
            {
                _SortKind = value;
                // Raised by name because AsDescendingImageUri is computed from SortKind and has no
                // setter.
                OnPropertyChanged("AsDescendingImageUri");
                switch( _SortKind ) {
                    case( DDCCode.SortingKey.CREATEDATE_ASCENDING ):
                    case( DDCCode.SortingKey.CREATEDATE_DESCENDING ):
                        // Ascending and descending forms share one label; the direction is shown
                        // only by the icon.
                        this._ConditionName = ResourceManager.GetMessage("SORT_CREATE_DATE_LABEL");
                        break;
                    case( DDCCode.SortingKey.UPDATEDATE_ASCENDING ):
                    case( DDCCode.SortingKey.UPDATEDATE_DESCENDING ):
                        this._ConditionName = ResourceManager.GetMessage("SORT_UPDATE_DATE_LABEL");
                        break;
                    case( DDCCode.SortingKey.LASTVIEWDATE_ASCENDING ):
                    case( DDCCode.SortingKey.LASTVIEWDATE_DESCENDING ):
                        this._ConditionName = ResourceManager.GetMessage("SORT_VIEW_DATE_LABEL");
                        break;
                    case( DDCCode.SortingKey.SHOOTDATE_ASCENDING ):
                    case( DDCCode.SortingKey.SHOOTDATE_DESCENDING ):
                        this._ConditionName = ResourceManager.GetMessage("SORT_SHOT_DATE_LABEL");
                        break;
                    case( DDCCode.SortingKey.TITLE_ASCENDING ):
                    case( DDCCode.SortingKey.TITLE_DESCENDING ):
                        this._ConditionName = ResourceManager.GetMessage("SORT_TITLE_LABEL");
                        break;
                    case( DDCCode.SortingKey.SIZE_ASCENDING ):
                    case( DDCCode.SortingKey.SIZE_DESCENDING ):
                        this._ConditionName = ResourceManager.GetMessage("SORT_SIZE_LABEL");
                        break;
                }                    
            }
        }

        /// <summary>
        /// ソート条件名
        /// </summary>
        private string _ConditionName;
        /// <summary>
        /// ソート条件名プロパティ
        /// </summary>
        public string ConditionName
        {
            get { return this._ConditionName; }
        }

        /// <summary>
        /// 画面表示用ソート条件ラベル名(表示する文字列を形成して返す)
        /// </summary>
        private string _DisplayPageLabel = null;
        /// <summary>
        /// Formatted once from ConditionName and then kept, so a SortKind set after the first read
        /// does not change the returned text; SortKind has to be set before this is read.
        /// </summary>
        public string DisplayPageLabel
        {
            get {
                if (this._DisplayPageLabel == null ) {
                    this._DisplayPageLabel = ResourceManager.GetMessage("SORT_LABEL_FMT", this.ConditionName);
                }
                return this._DisplayPageLabel;
            }
        }
        /// <summary>
        /// 昇降順切り替え用のUri
        /// </summary>
        public Uri AsDescendingImageUri
        {
            // Each ascending key maps to the down icon, while descending keys and any other value
            // fall to the default up icon. A new Uri is built on every read.
            get
            {
                Uri retUri;
                switch (this.SortKind)
                {
                    case DDCCode.SortingKey.CREATEDATE_ASCENDING:
                    case DDCCode.SortingKey.SHOOTDATE_ASCENDING:
                    case DDCCode.SortingKey.TITLE_ASCENDING:
                    case DDCCode.SortingKey.UPDATEDATE_ASCENDING:
                    case DDCCode.SortingKey.LASTVIEWDATE_ASCENDING:
                    case DDCCode.SortingKey.SIZE_ASCENDING:
                        retUri = new Uri("ms-appx:///Image/Icon/SortCond_down.png");
                        break;
                    default:
                        retUri = new Uri("ms-appx:///Image/Icon/SortCond_up.png");
                        break;
                }
        
        
                return retUri;
            }
        }


        /// <summary>
        /// 選択中を表すフラグ
        /// </summary>
        private bool _IsSelected;
        public bool IsSelected
        {
            get { return this._IsSelected; }
            set
            {
                this._IsSelected = value;
                // Passes a null name rather than "IsSelected", and raises even when the value does
                // not change.
                OnPropertyChanged(null);
            }
        }

    }
}
