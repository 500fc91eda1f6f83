/*
 * Holds one notebook's ids, title, sync timestamp, pages and tag ids as a data-contract object.
 * ValueOf builds it from server JSON, and the static serialize helpers write it to or read it from
 * a temporary file through AbstractData. Pages live in a dictionary keyed by each page's page
 * number, so adding a page whose number already exists replaces the earlier one. Tags live in a
 * list that DDC_note_add_tagid keeps free of nulls and duplicates. ResetContentsEditFlag walks
 * every page with its attachments and handwriting entries to clear their change flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
    /// <summary>
    /// ノートブック情報
    /// </summary>
    [DataContract]
    //Start 2014/08/18 Bug-7765 ノートブックをお気に入りに登録後、編集した。→写真情報がなくなる
    public class NoteData : AbstractData
    //End 2014/08/18 Bug-7765 ノートブックをお気に入りに登録後、編集した。→写真情報がなくなる
    {
        #region メンバ変数

        // ドロアーID
        [DataMember]
        private string s1 = "0";

        // バインダーID
        [DataMember]
        private string s2 = "0";

        // ノートブックID
        [DataMember]
        private string s3 = "0";

        // ノートブックタイトル
        [DataMember]
        private string s4 = "";

        // メタ情報同期日時
        // 追加先：端末内データ保持情報
        [DataMember]
        private string s5 = "";

        // ノートページリスト
        [DataMember]
        private Dictionary<String, NotePageData> s6 = new Dictionary<String, NotePageData>();

        // ノートタグ情報
        [DataMember]
        private List<String> s7 = new List<String>();

        #endregion

        #region セッター、&ゲッター

        /// <summary>
        /// ノートブックドロアーID セットゲットメソッド
        /// </summary>
        public string DDC_note_drawerId
        {
            get { return this.s1; }
            set { this.s1 = value; }
        }

        /// <summary>
        /// ノートブックバインダーID セットゲットメソッド
        /// </summary>
        public string DDC_note_binderId
        {
            get { return this.s2; }
            set { this.s2 = value; }
        }

        /// <summary>
        /// ノートブックID セットゲットメソッド
        /// </summary>
        public string DDC_note_notebookId
        {
            get { return this.s3; }
            set { this.s3 = value; }
        }

        /// <summary>
        /// ノートブックタイトル
        /// 追加先：端末内データ保持情報
        /// </summary>
        public string DDC_note_notebookTitle
        {
            get
            {
                return this.s4;
            }
            set
            {
                // Unlike the other setters, the title goes through the base SetProperty helper
                // instead of assigning the field directly.
                SetProperty(ref this.s4, value);
            }
        }

        /// <summary>
        /// メタ情報同期日時
        /// 追加先：端末内データ保持情報
        /// </summary>
        public string DDC_note_syncDate
        {
            get { return this.s5; }
            set { this.s5 = value; }
        }
        #endregion

        #region セッター、&ゲッター ページ用処理
        /// <summary>
        /// ノートページ数取得メソッド
        /// </summary>
        public int DDC_note_pageCount
        {
            get
            {
                // Counts dictionary entries, which is the number of distinct page numbers, since
                // pages sharing a number replace one another.
                return this.s6.Count;
            }
        }

        /// <summary>
        /// ノートタグ数取得メソッド
        /// </summary>
        public int DDC_note_tagCount
        {
            get
            {
                return this.s7.Count;
            }
        }

        /// <summary>
        /// ページNO取得メソッド
        /// </summary>
        /// <returns>pageNOリスト</returns>
        public List<String> DDC_note_get_all_pageNo()
        {
            // Copies the keys so the caller gets an independent list; sorting it never touches the
            // dictionary.
            List<String> returnList = new List<String>(this.s6.Keys);

            // Sort uses the default string comparer, so page numbers order as text, not as
            // numbers: keys "1", "2", "10" come back as "1", "10", "2".
            returnList.Sort();

            return returnList;
        }

        /// <summary>
        /// ページ取得メソッド
        /// </summary>
        /// <param name="pageNo">ページＮＯ</param>
        /// <returns>ページ情報を返す</returns>
        public NotePageData DDC_note_get_page(String pageNo)
        {
            // An absent page number yields null rather than the KeyNotFoundException the indexer
            // would throw, so callers must check the result.
            if (this.s6.ContainsKey(pageNo))
            {
                return this.s6[pageNo];
            }

            return null;
        }

        /// <summary>
        /// ページ取得メソッド
        /// </summary>
        /// <returns>ページ一覧を返す</returns>
        public ICollection<NotePageData> DDC_note_get_all_pages()
        {
            // Returns the dictionary's live value collection, not a copy: it reflects later adds
            // and removes, and adding or removing pages while enumerating it throws
            // InvalidOperationException.
            return this.s6.Values;
        }

        /// <summary>
        /// ページを追加メソッド
        /// </summary>
        public void DDC_note_add_page(NotePageData new_data)
        {
            // The key is read from the page itself, so a page's number must be set before the page
            // is added.
            String key = new_data.DDC_page_pageNo;

            // An existing entry with the same page number is overwritten, so a duplicate number
            // never throws; DDC_note_update_page behaves identically.
            if (this.s6.ContainsKey(key))
            {
                this.s6[key] = new_data;
            }
            else
            {
                this.s6.Add(key, new_data);
            }
        }

        /// <summary>
        /// ページ削除メソッド
        /// </summary>
        public void DDC_note_remove_page(NotePageData del_data)
        {
            // Removal is by page number only: a different object with the same number removes the
            // stored page, and an unknown number leaves the dictionary unchanged.
            this.s6.Remove(del_data.DDC_page_pageNo);
        }

        /// <summary>
        /// ページ編集メソッド
        /// </summary>
        public void DDC_note_update_page(NotePageData edit_data)
        {
            // Same insert-or-replace as DDC_note_add_page, so editing a page that is not present
            // adds it.
            String key = edit_data.DDC_page_pageNo;

            if (this.s6.ContainsKey(key))
            {
                this.s6[key] = edit_data;
            }
            else
            {
                this.s6.Add(key, edit_data);
            }
        }
        #endregion

        #region タグ情報に関連するメソッド
        /// <summary>
        /// 格納する全てのタグを取得
        /// </summary>
        public List<String> DDC_note_noteTags
        {
            // Hands out a copy, so callers changing the returned list do not alter the stored
            // tags.
            get { return new List<String>(this.s7); }
            set
            {
                // Clears and refills the existing list, bypassing DDC_note_add_tagid, so nulls or
                // duplicates in the incoming list are kept as given.
                this.s7.Clear();
                this.s7.AddRange(value);
            }
        }

        /// <summary>
        /// タグを追加メソッド
        /// </summary>
        public void DDC_note_add_tagid(string tagId)
        {
            // A null id is ignored, and an id already present is not added again.
            if (tagId == null)
            {
                return;
            }

            if (!this.s7.Contains(tagId))
            {
                this.s7.Add(tagId);
            }
        }

        /// <summary>
        /// タグを削除メソッド
        /// </summary>
        public void DDC_note_remove_tagid(string tagId)
        {
            // Removes every occurrence, which also covers duplicates that came in through the
            // DDC_note_noteTags setter.
            this.s7.RemoveAll(delegate(string target)
            {
                return target == tagId;
            });
        }

        /// <summary>
        /// タグを全て削除メソッド
        /// </summary>
        public void DDC_note_remove_tagid()
        {
            // Replaces the list with an empty one, so the tag count becomes zero.
            this.s7 = new List<string>();
        }

        /// <summary>
        /// 特定タグ存在判定
        /// </summary>
        public Boolean DDC_note_exist_tagId(string tagId)
        {
            return this.s7.Contains(tagId);
        }

        /// <summary>
        /// 指定リスト内タグがノートブックに存在するか判定
        /// パラメータリスト内1つでも存在ればtrue
        /// </summary>
        /// <param name="tagIdList">判定したいタグIDリスト</param>
        public Boolean DDC_note_exist_tagId(List<string> tagIdList)
        {
            // Returns true on the first id found in this notebook; an empty list returns false.
            foreach (String tagId in tagIdList)
            {
                if (this.DDC_note_exist_tagId(tagId))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region 独自処理

        /// <summary>
        /// ノートデータ内すべての編集フラグをリセット
        /// 追加先：ノート画面から別画面に遷移する際にリセットするフラグバグ修正
        /// </summary>
        public void ResetContentsEditFlag()
        {
            // Clears the change flag on every page, then on each attachment and handwriting entry
            // of that page, so after this call no contained item reports itself as changed.
            foreach (NotePageData pageData in this.DDC_note_get_all_pages())
            {
                // ページ編集フラグ
                pageData.DDC_page_isWritingPageFileChange = false;

                // 添付ファイル、手書きデータ編集フラグ
                foreach (AttachmentPropertyData attachData in pageData.DDC_page_get_all_attachs())
                {
                    attachData.DDC_attach_isAttachFileChange = false;
                }

                foreach (HandWritingData handData in pageData.DDC_page_all_get_handWritings())
                {
                    handData.DDC_hand_isHandWritingFileChange = false;
                }
            }
        }

        public NoteData DeepCopy()
        {
            // Delegates to the base copy with this concrete type; the as cast yields null if the
            // base returns something other than a NoteData.
            return DeepCopy(typeof(NoteData)) as NoteData;
        }

        // 静的生成メソッド
        public static NoteData ValueOf(JsonObject jsonData)
        {
            // Missing numeric ids fall back to the default 0 passed in and are stored as decimal
            // strings, matching the "0" field defaults.
            NoteData returnData = new NoteData();
            // ドロアーID
            returnData.DDC_note_drawerId = (JsonUtility.GetNamedLong(jsonData,
                "drawerId", 0L)).ToString();
            // バインダーID
            returnData.DDC_note_binderId = (JsonUtility.GetNamedLong(jsonData,
                "binderId", 0L)).ToString();
            // ノートブックID
            returnData.DDC_note_notebookId = (JsonUtility.GetNamedLong(jsonData,
                "notebookId", 0L)).ToString();
            // ノートブックタイトル
            returnData.DDC_note_notebookTitle = JsonUtility.GetNamedString(jsonData,
                "notebookTitle");

            // A missing title comes back null and is replaced by an empty string; syncDate below
            // gets the same treatment.
            if (returnData.DDC_note_notebookTitle == null)
            {
                returnData.DDC_note_notebookTitle = "";
            }
            // メタ情報同期日時
            returnData.DDC_note_syncDate = JsonUtility.GetNamedString(jsonData,
                "syncDate");

            if (returnData.DDC_note_syncDate == null)
            {
                returnData.DDC_note_syncDate = "";
            }

            // ノートブックページID取得
            JsonArray pages = JsonUtility.GetNamedArray(jsonData, "page");
            // Each page object goes through NotePageData.ValueOf and DDC_note_add_page, so when
            // two pages in the array share a page number, the later one wins.
            if (pages != null)
            {
                int pageSize = pages.Count;
                for (int idx = 0; idx < pageSize; idx++)
                {
                    // ページ情報のJSON形式データを1ページごとに取得
                    JsonObject pageJson = pages.GetObjectAt((uint)idx);

                    // 情報をセット
                    NotePageData pageData = NotePageData.ValueOf(pageJson);

                    // ノートブックページID取得追加
                    returnData.DDC_note_add_page(pageData);
                }
            }

            // タグ情報追加
            JsonArray tags = JsonUtility.GetNamedArray(jsonData, "tag");
            if (tags != null)
            {
                int size_tag = tags.Count;
                for (int idx_tag = 0; idx_tag < size_tag; idx_tag++)
                {
                    // タグ情報のJSON形式データを1件ごとに取得
                    JsonObject tagJson = tags.GetObjectAt((uint)idx_tag);
                    // A tag object without tagId yields "0", and repeated ids are dropped by
                    // DDC_note_add_tagid.
                    string tagId = (JsonUtility.GetNamedLong(tagJson, "tagId", 0L)).ToString();

                    returnData.DDC_note_add_tagid(tagId);
                }
            }

            return returnData;
        }

        /// <summary>
        /// ノートブック編集用情報一時ファイル書き出し
        /// </summary>
        /// <param name="outFile">一時ファイルオブジェクト</param>
        /// <param name="data">ノートブック情報</param>
        public static void SerializeAsync(StorageFile outFile, NoteData data)
        {
            // Passes the concrete type so the base helper writes with the NoteData contract.
            AbstractData.SerializeAsync(outFile, typeof(NoteData), data);
        }

        /// <summary>
        /// ノートブック編集用情報一時ファイル読み込み
        /// </summary>
        /// <param name="inFile">一時ファイルオブジェクト</param>
        /// <returns>noteData - 正常、null - エラー</returns>
        public static NoteData DeserializeAsync(StorageFile inFile)
        {
            // The as cast turns a failed or mismatched read into null, matching the documented
            // return.
            return AbstractData.DeserializeAsync(inFile, typeof(NoteData)) as NoteData;
        }

        /// <summary>
        /// 文字列に変換
        /// </summary>
        /// <returns>文字列</returns>
        public override string ToString()
        {
            StringBuilder returnValue = new StringBuilder();
            returnValue.Append("{");
            returnValue.AppendFormat("drawerId={0}", s1);
            returnValue.AppendFormat(",binderId={0}", s2);
            returnValue.AppendFormat(",notebookId={0}", s3);
            returnValue.AppendFormat(",title={0}", s4);
            returnValue.AppendFormat(",syncDate={0}", s5);
            returnValue.AppendFormat(",tagCount={0}", s6);
            returnValue.Append(",tags=");

            foreach (string tag in s7)
            {
                // Every tag, including the last, is followed by a comma.
                returnValue.AppendFormat("{0},", tag);
            }

            returnValue.Append("}");

            return returnValue.ToString();
        }
        #endregion
    }
}
