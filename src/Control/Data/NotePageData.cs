/*
 * Holds one notebook page's state for the serializer: a page number, attachment properties and
 * handwriting entries each keyed by content ID, and the writing file's content ID, name and type.
 * ValueOf builds a page from a JSON object. Each attachment or handwriting entry goes through the
 * add methods, which stamp it with the page number already set on the page, so pageNo has to be
 * read first. SerializeAsync and DeserializeAsync hand the instance to AbstractData with its
 * concrete type, and the OnDeserializing hook clears the change flag on every load. Lookups by an
 * unknown content ID return null rather than throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using  Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace  Pelvitia.MyCloudBoard.Device.Desktop.Control.Data {
    
    [DataContract]
    public class NotePageData :
        AbstractData, IExtensibleDataObject {
        
        #region データ
        
        /// <summary>
        /// Change flag. Order = 1 places it after the unordered members when serialized, and
        /// OnDeserializing resets it to false before member values are applied.
        /// </summary>
        [DataMember(Order = 1)]
        private bool l1 = false;
        
        /// <summary>
        /// Page number kept as text. "0" is the value of a freshly constructed page, and ValueOf
        /// replaces it with the JSON pageNo converted to a string.
        /// </summary>
        [DataMember()]
        private string s1 = "0";
        
        /// <summary>
        /// Attachments keyed by DDC_attach_contentsId, so there is at most one entry per content
        /// ID.
        /// </summary>
        [DataMember()]
        private Dictionary<string, AttachmentPropertyData> s2 = new Dictionary<string, AttachmentPropertyData>();
        
        /// <summary>
        /// Handwriting entries keyed by DDC_hand_handWritingContentsId, one entry per ID.
        /// </summary>
        [DataMember()]
        private Dictionary<string, HandWritingData> s3 = new Dictionary<string, HandWritingData>();
        
        /// <summary>
        /// Writing-file content ID as text. ValueOf fills it from a long, so a JSON value of 42 is
        /// stored as "42".
        /// </summary>
        [DataMember()]
        private string s4 = "0";

        [DataMember()]
        private string s5 = "";

        [DataMember]
        private string s6 = "";

        #endregion
        
        #region プロパティ
        
        /// <summary>
        /// 何らかのファイルに変更があったか。
        /// </summary>
        public Boolean DDC_page_isWritingPageFileChange {
            get { return this.l1; }
            set { this.l1 = value; }
        }
        
        /// <summary>
        /// ページ番号を返します。
        /// </summary>
        public string DDC_page_pageNo {
            set { this.s1 = value; }
            get { return this.s1; }
        }
        
        /// <summary>
        /// 添付ファイルの件数を返します。
        /// </summary>
        public int DDC_page_attachmentCount {
            get { return this.s2.Count; }
        }
        
        /// <summary>
        /// 添付ファイルのプロパティを返します。
        /// </summary>
        public AttachmentPropertyData DDC_page_get_attach(string contentsId) {
            // The ContainsKey check makes an unknown ID yield null instead of the
            // KeyNotFoundException the indexer would raise.
            if (this.s2.ContainsKey(contentsId))
                return this.s2[contentsId];
            return null;
        }
        
        /// <summary>
        /// 添付ファイルのコンテナＩＤ一覧を返す。
        /// </summary>
        public ICollection<string> DDC_page_get_all_attache_contentIds() {
            // Returns a snapshot array of the keys, so callers can add or remove attachments while
            // iterating over the result. A page with no attachments yields a zero-length array.
            if (this.s2.Count == 0)
                return new string[0];
            string[] work = new string[this.s2.Count];
            this.s2.Keys.CopyTo(work, 0);
            return work;
        }
        
        /// <summary>
        /// 添付ファイルのプロパティを返します。
        /// </summary>
        public ICollection<AttachmentPropertyData> DDC_page_get_all_attachs() {
            // Unlike the ID list, this is the dictionary's live Values view. It reflects later
            // adds and removes and cannot be enumerated while the page is being changed.
            return this.s2.Values;
        }
        
        /// <summary>
        /// 添付ファイルのプロパティを追加。
        /// </summary>
        public void DDC_page_add_attach(AttachmentPropertyData new_data) {
            // Stamps the attachment with this page's number before storing it, which modifies the
            // caller's object. An existing entry with the same content ID is replaced, so this
            // behaves the same as DDC_page_update_attach.
            new_data.DDC_attach_pageNo = this.DDC_page_pageNo;
            string key = new_data.DDC_attach_contentsId;
            if (this.s2.ContainsKey(key)) {
                this.s2[key] = new_data;
                return;
            }
            this.s2.Add(key, new_data);
        }
        
        /// <summary>
        /// この添付ファイルを削除。
        /// </summary>
        public void DDC_page_remove_attach(AttachmentPropertyData del_data) {
            // Only the argument's content ID is used. Removing an ID that is not present does
            // nothing.
            this.s2.Remove(del_data.DDC_attach_contentsId);
        }
        
        /// <summary>
        /// この添付ファイルを更新。
        /// </summary>
        public void DDC_page_update_attach(AttachmentPropertyData edit_data) {
            // Same steps as DDC_page_add_attach: stamp the page number, then replace or insert by
            // content ID.
            edit_data.DDC_attach_pageNo = this.DDC_page_pageNo;
            string key = edit_data.DDC_attach_contentsId;
            if (this.s2.ContainsKey(key)) {
                this.s2[key] = edit_data;
                return;
            }
            this.s2.Add(key, edit_data);
        }
        
        /// <summary>
        /// 手書きファイルの件数を返す。
        /// </summary>
        public int DDC_page_handWritingCount {
            get { return this.s3.Count; }
        }
        
        /// <summary>
        /// 指定の手書きファイルを返します。
        /// </summary>
        public HandWritingData DDC_page_get_handWriting(string contentsId) {
            if (this.s3.ContainsKey(contentsId))
                return this.s3[contentsId];
            return null;
        }
        
        /// <summary>
        /// 全ての手書きデータを返します。
        /// </summary>
        public ICollection<HandWritingData> DDC_page_all_get_handWritings() {
            return this.s3.Values;
        }
        
        /// <summary>
        /// 手書きファイルを追加。
        /// </summary>
        public void DDC_page_add_handWriting(HandWritingData new_data) {
            // Stamps the entry with this page's number and replaces any entry already held under
            // the same handwriting content ID.
            new_data.DDC_hand_pageNo = this.DDC_page_pageNo;
            string key = new_data.DDC_hand_handWritingContentsId;
            if (this.s3.ContainsKey(key)) {
                this.s3[key] = new_data;
                return;
            }
            this.s3.Add(key, new_data);
        }
        
        /// <summary>
        /// この手書きファイルを削除。
        /// </summary>
        public void DDC_page_remove_handWriting(HandWritingData del_data) {
            // Removes by handwriting content ID only; an absent ID is ignored.
            this.s3.Remove(del_data.DDC_hand_handWritingContentsId);
        }
        
        /// <summary>
        /// この手書きファイルを更新。
        /// </summary>
        public void DDC_page_update_handWriting(HandWritingData edit_data) {
            // Same replace-or-insert steps as DDC_page_add_handWriting.
            edit_data.DDC_hand_pageNo = this.DDC_page_pageNo;
            string key = edit_data.DDC_hand_handWritingContentsId;
            if (this.s3.ContainsKey(key)) {
                this.s3[key] = edit_data;
                return;
            }
            this.s3.Add(key, edit_data);
        }
        
        /// <summary>
        /// 記入ファイルのコンテンツＩＤ。
        /// </summary>
        public string DDC_page_writingContentsId {
            set { this.s4 = value; }
            get { return this.s4; }
        }

        public string DDC_page_writingFileName {
            set { this.s5 = value; }
            get { return this.s5; }
        }

        public string DDC_page_writingFileType {
            set { this.s6 = value; }
            get { return this.s6; }
        }

        #endregion

        /// <summary>
        /// オブジェクトをコピーする。
        /// </summary>
        public NotePageData DeepCopy(){
            // Delegates to the base DeepCopy with the concrete type and casts the result back.
            return this.DeepCopy(typeof(NotePageData)) as NotePageData;
        }

        /// <summary>
        /// データを生成する。
        /// （返却データのフィールドに不正があろうと起動失敗とせずデフォルト値で要求処理を継続する）
        /// </summary>
        public static NotePageData ValueOf(JsonObject jsonData){
            NotePageData result = new NotePageData();
            // pageNo is read as an Int32 with 0 as the fallback and stored as text. It must be set
            // before the loops below, because each add copies it into the child entries.
            result.DDC_page_pageNo = JsonUtility.GetNamedInt32(jsonData, "pageNo", 0).ToString();

            JsonArray attachArray = JsonUtility.GetNamedArray(jsonData, "attachement");
            if (attachArray != null) {
                for (int i = 0, i_len = attachArray.Count; i < i_len; i++) {
                    // Each array element is parsed by the child type's ValueOf. If content IDs
                    // repeat, only the last element with that ID is kept.
                    JsonObject attachJson = attachArray.GetObjectAt((uint)i);
                    AttachmentPropertyData attach = AttachmentPropertyData.ValueOf(attachJson);
                    result.DDC_page_add_attach(attach);
                }
            }

            JsonArray handWritingArray = JsonUtility.GetNamedArray(jsonData, "handWriting");
            if (handWritingArray != null) {
                for (int i = 0, i_len = handWritingArray.Count; i < i_len; i++) {
                    JsonObject handWritingJson = handWritingArray.GetObjectAt((uint)i);
                    HandWritingData handWriting = HandWritingData.ValueOf(handWritingJson);
                    result.DDC_page_add_handWriting(handWriting);
                }
            }
            result.DDC_page_writingContentsId = JsonUtility.GetNamedLong(jsonData, "writingContentsId", 0L).ToString();

            // A null name becomes "". A present one is percent-decoded, so "a%20b.png" becomes "a
            // b.png".
            result.DDC_page_writingFileName = JsonUtility.GetNamedString(jsonData, "writingFileName");
            if (result.DDC_page_writingFileName == null)
            {
                result.DDC_page_writingFileName = "";
            }else{
                result.DDC_page_writingFileName = Uri.UnescapeDataString(result.DDC_page_writingFileName);
            }

            // The type is kept as received, with only null replaced by "".
            result.DDC_page_writingFileType = JsonUtility.GetNamedString(jsonData, "writingFileType");
            if (result.DDC_page_writingFileType == null)
            {
                result.DDC_page_writingFileType = "";
            }

            return result;
        }

        /// <summary>
        /// シリアライズ
        /// </summary>
        public static void SerializeAsync(StorageFile outFile, NotePageData data){
            AbstractData.SerializeAsync(outFile, typeof(NotePageData), data);
        }

        /// <summary>
        /// デシリアライズ
        /// </summary>
        public static NotePageData DeserializeAsync(StorageFile inFile){
            return AbstractData.DeserializeAsync(inFile, typeof(NotePageData)) as NotePageData;
        }

        // 初期化
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context) {
            // Runs before member values are read, so a stream lacking this member still leaves the
            // flag false.
            this.DDC_page_isWritingPageFileChange = false;
        }

        //バージョンUP時の拡張用 ランタイムで特に処理していないので対応不能なときはシリアライザのデフォルトに従う
        public ExtensionDataObject ExtensionData {
            get { return _ExtensionData; }
            set { _ExtensionData = value; }
        }

        private ExtensionDataObject _ExtensionData;
    }
    
}
