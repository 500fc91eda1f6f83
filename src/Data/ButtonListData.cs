using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data {
    //ボタンDataクラス
    public class ButtonListData : AbstractListData {
        //SelectListView.ButtonKindに対応したデータ
        public int ButtonKind { get; set; }

        /// <summary>
        /// Only kind 5 is the previous-page button. Any other value, including the default 0, is
        /// treated as the next-page button.
        /// </summary>
        public override ListDataKind GetListKind() {
            int kind = this.ButtonKind;
            if( kind == 5 ) {
                return ListDataKind.PREVIOUS_PAGE_BUTTON;
            }
            return ListDataKind.NEXT_PAGE_BUTTON;
        }

        /// <summary>
        /// Returns 5 only for the exact, case-sensitive text "PreviousPageButton". Anything else,
        /// including null, gives 6.
        /// </summary>
        public int GetListkindFromParent( string flag ) {
            if( flag == "PreviousPageButton" ) {
                return 5;
            }
            return 6;
        }
    }
}
