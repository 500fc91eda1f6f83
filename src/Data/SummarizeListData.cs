/*
 * List item for the note selection screen. It pairs a tag's ID and name with a note count, a
 * representative note, a check state and a flag for the empty case. All properties except TagId
 * are set through the base SetProperty.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data {
    //ノート選択画面リストデータ抽象クラス
    public class SummarizeListData : AbstractListData {
        private string _TagText = string.Empty;
        /// <summary>
        /// Kept as text and starts as "0", so a new item shows a zero count until one is set.
        /// </summary>
        private string _NoteNum = "0";
       /// <summary>
       /// Null until a caller assigns a note.
       /// </summary>
       private NotebookListData _ViewNoteData = null; 
       private bool _IsChecked = false;
        /// <summary>
        /// タグID:
        /// </summary>
        public string TagId { get; set; }
        /// <summary>
        /// タグ名
        /// </summary>
        public string TagText {
            get {
                return this._TagText;
            }
            set {
                base.SetProperty(ref this._TagText, value, null);
            }
        }
        public NotebookListData ViewNoteData
        {
            get
            {
                return _ViewNoteData;
            }
            set
            {
                base.SetProperty(ref this._ViewNoteData, value, null);
            }
        }

        /// <summary>
        /// ノート数
        /// </summary>
        public string NoteNum {
            get {
                return this._NoteNum;
            }
            set {
                base.SetProperty(ref this._NoteNum, value, null);
            }
        }

        /// <summary>
        /// チェックボックスの初期状態
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return this._IsChecked;
            }
            set
            {
                base.SetProperty(ref this._IsChecked, value, null);
            }
        }

        /// <summary>
        /// Starts false, so an item counts as having content until a caller marks it otherwise.
        /// </summary>
        bool _IsParseEnd = false;
        /// <summary>
        /// コンテンツが存在しない場合はtrue
        /// </summary>
        public bool IsParseEnd
        {
            get
            {
                return _IsParseEnd;
            }
            set
            {
                base.SetProperty(ref this._IsParseEnd, value, null);
            }
        }

        /// <summary>
        /// Always SUMMARIZE, whatever the item holds.
        /// </summary>
        public override ListDataKind GetListKind() {
            return ListDataKind.SUMMARIZE;
        }
    }
}
