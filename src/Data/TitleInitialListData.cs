/*
 * Group header tile that shows the first character of a title on a color taken from the shared
 * palette.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data {
    /// <summary>
    /// ノート一覧　タップサイズ変更対応 見出しデータクラス
    /// </summary>
    public class TitleInitialListData : AbstractGroupTileListData {
        private string _TitleInitial;

        public override ListDataKind GetListKind() {
            return ListDataKind.TITLE_INITIAL;
        }

        /// <summary>
        /// 見出し文字
        /// </summary>
        public string TitleInitial {
            get { return _TitleInitial; }
            set {
                base.SetProperty( ref this._TitleInitial, value, null ); 
            }
        }

        /// <summary>
        /// Takes the next shared palette color, then keeps one character, so "Apple" gives "A". The
        /// title must be non-null and non-empty, or Substring throws.
        /// </summary>
        public TitleInitialListData( string title ) {
            SetRandomColor();
            this.TitleInitial = title.Substring(0,1);
        }
    }
}
