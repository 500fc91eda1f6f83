using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data {
    //ボタンDataクラス
    public class ButtonListData : AbstractListData {
        //SelectListView.ButtonKindに対応したデータ
        public int ButtonKind { get; set; }

        /// <summary>
        /// Only PREVIOUS_PAGE_BUTTON is the previous-page button. Any other value, including the
        /// default 0, is treated as the next-page button.
        /// </summary>
        public override ListDataKind GetListKind() {
            if( this.ButtonKind == (int)ListDataKind.PREVIOUS_PAGE_BUTTON ) {
                return ListDataKind.PREVIOUS_PAGE_BUTTON;
            }
            return ListDataKind.NEXT_PAGE_BUTTON;
        }

        /// <summary>
        /// Returns PREVIOUS_PAGE_BUTTON only for the exact, case-sensitive text "PreviousPageButton".
        /// Anything else, including null, gives NEXT_PAGE_BUTTON.
        /// </summary>
        public int GetListkindFromParent( string buttonName ) {
            if( buttonName == "PreviousPageButton" ) {
                return (int)ListDataKind.PREVIOUS_PAGE_BUTTON;
            }
            return (int)ListDataKind.NEXT_PAGE_BUTTON;
        }
    }
}
