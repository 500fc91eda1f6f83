/*
 * Describes one tag: its ID, text, creation and update dates, a sync status, a system flag, a
 * favorite flag, temporary tag IDs and the notebooks that use it. ValueOf fills only the ID, text
 * and dates from JSON; the other members keep their initial values until set. Notebook links are
 * matched on drawer, binder and notebook ID together. OnDeserializing resets the version, the link
 * list and the favorite flag before members are read, so data lacking them gives version 0, an
 * empty list and false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
    [DataContract]
    public class TagListData :
        AbstractData, IExtensibleDataObject
    {

        #region データ

        /// <summary>
        /// Backing store for DDC_tlist_status, kept as an int and cast to DDCCode.TagSyncStatus on
        /// each read.
        /// </summary>
        [DataMember()]
        private int l1 = 7;

        [DataMember()]
        private String s1 = "0";

        [DataMember()]
        private String s2 = "";

        [DataMember()]
        private String s3 = "";

        [DataMember()]
        private String s4 = "";

        //キャッシュ生成時のバージョン番号
        [DataMember(Order = 1)]
        private Int32 l4 = 1;
        #endregion

        #region プロパティ
        /// <summary>
        /// 同期状態
        /// </summary>
        public DDCCode.TagSyncStatus DDC_tlist_status
        {
            get
            {
                return (DDCCode.TagSyncStatus)l1;
            }
            set
            {
                l1 = (int)value;
            }
        }

        [DataMember()]
        private List<string> l2 = new List<string>();
        /// <summary>
        /// 一時タグＩＤの一覧を返します。
        /// </summary>
        public List<string> DDC_tlist_temporaryTagId
        {
            // Hands out a copy, so changes to the returned list do not reach the tag;
            // DDC_tlist_add_temporaryTagId is the way to add.
            get { return new List<string>(this.l2); }
        }

        public void DDC_tlist_add_temporaryTagId(string tagId)
        {
            // Null and already-present IDs are ignored.
            if (tagId == null)
                return;
            if (!this.l2.Contains(tagId))
                this.l2.Add(tagId);
        }

        [DataMember]
        private bool l3;

        public bool DDC_tlist_IsSystemTag
        {
            get { return l3; }
            set { l3 = value; }
        }

        /// <summary>
        /// キャッシュ生成時のバージョン番号
        /// </summary>
        public int DDC_tlist_CacheVersion
        {
            get { return this.l4; }
            set { this.l4 = value; }
        }
        /// <summary>
        /// Order = 1 makes this member, like the version and the favorite flag, follow the
        /// unordered members when serialized.
        /// </summary>
        [DataMember(Order = 1)]
        System.Collections.Generic.List<TagUseNoteData> l5 = new System.Collections.Generic.List<TagUseNoteData>();
        /// <summary>
        /// タグを使用している野帳を追加する
        /// </summary>
        public void DDC_tlist_add_TagUseNoteData(TagUseNoteData value)
        {
            l5.Add(value);
        }
        /// <summary>
        /// Unlike the temporary IDs, this returns the live list.
        /// </summary>
        public System.Collections.Generic.List<TagUseNoteData> DDC_tlist_get_TagUseNoteDataList()
        {
            return l5;
        }
        public TagUseNoteData DDC_tlist_get_TagUseNoteData(string drawerId, string binderId, string notebookId)
        {
            // Returns the first entry whose three IDs all match by string equality, or null when
            // none does.
            var result = from item in DDC_tlist_get_TagUseNoteDataList()
                         where item.DrawerID == drawerId && item.BinderId == binderId && item.NotebookId == notebookId
                         select item;
            if (result.Count() == 0)
                return null;
            return result.ToArray()[0];
        }
        /// <summary>
        /// 指定の野帳との紐づきを削除する
        /// </summary>
        public int DDC_tlist_remove_TagUseNoteData(string drawerId, string binderId, string notebookId)
        {
            // Removes every matching entry, not just the first, and returns how many were removed;
            // 0 means none matched.
            var removeCount = l5.RemoveAll(target =>
                target.DrawerID == drawerId && target.BinderId == binderId && target.NotebookId == notebookId);
            return removeCount;
        }
        /// <summary>
        /// 野帳との紐づきをすべて削除する
        /// </summary>
        public void DDC_tlist_removeAll_TagUseNoteData()
        {
            // Assigns a new list, so a list obtained earlier from DDC_tlist_get_TagUseNoteDataList
            // keeps its old entries and is no longer part of this tag.
            l5 = new System.Collections.Generic.List<TagUseNoteData>();
        }


        [DataMember(Order = 1)]
        private bool l6;

        public bool DDC_tlist_isFavoriteTag
        {
            set
            {
                l6 = value;
            }
            get
            {
                return l6;
            }
        }

        public bool DDC_tlist_isEditableScreen
        {
            get
            {
                // True only when the tag is neither a system tag nor a favorite; for example,
                // system false and favorite true gives false.
                return !(DDC_tlist_IsSystemTag || DDC_tlist_isFavoriteTag);
            }
        }
        /// <summary>
        /// タグＩＤ
        /// </summary>
        public String DDC_tlist_tagId
        {
            set { this.s1 = value; }
            get { return this.s1; }
        }
        /// <summary>
        /// タグの文字列
        /// </summary>
        public String DDC_tlist_tagText
        {
            // Goes through the base SetProperty rather than a plain assignment like the other
            // setters.
            set { this.SetProperty(ref s2, value, null); }
            get { return this.s2; }
        }
        /// <summary>
        /// タグの作成日時
        /// </summary>
        public String DDC_tlist_createDate
        {
            set { this.s3 = value; }
            get { return this.s3; }
        }
        /// <summary>
        /// タグの更新日時
        /// </summary>
        public String DDC_tlist_updateDate
        {
            set { this.s4 = value; }
            get { return this.s4; }
        }
        #endregion
        /// <summary>
        /// オブジェクトをコピーする。
        /// </summary>
        public TagListData DeepCopy(){
            return this.DeepCopy(typeof(TagListData)) as TagListData;
        }

        /// <summary>
        /// データを生成する。
        /// （返却データのフィールドに不正があろうと起動失敗とせずデフォルト値で要求処理を継続する）
        /// </summary>
        public static TagListData ValueOf(JsonObject jsonData){
            TagListData result = new TagListData();
            // The tag ID is read as a long with 0 as the fallback, so a missing value gives "0",
            // the same value a new instance holds.
            result.DDC_tlist_tagId = JsonUtility.GetNamedLong(jsonData, "tagId", 0L).ToString();

            // Each text field falls back to "" when the lookup returns null, so none is left null.
            result.DDC_tlist_tagText = JsonUtility.GetNamedString(jsonData, "tagText");
            if (result.DDC_tlist_tagText == null){
                result.DDC_tlist_tagText = "";
            }
            result.DDC_tlist_createDate = JsonUtility.GetNamedString(jsonData, "createDate");
            if (result.DDC_tlist_createDate == null){
                result.DDC_tlist_createDate = "";
            }
            result.DDC_tlist_updateDate = JsonUtility.GetNamedString(jsonData, "updateDate");
            if (result.DDC_tlist_updateDate == null){
                result.DDC_tlist_updateDate = "";
            }
            return result;
        }

        /// <summary>
        /// シリアライズ
        /// </summary>
        public static void SerializeAsync(StorageFile outFile, TagListData data){
            AbstractData.SerializeAsync(outFile, typeof(TagListData), data);
        }

        /// <summary>
        /// デシリアライズ
        /// </summary>
        public static TagListData DeserializeAsync(StorageFile inFile){
            return AbstractData.DeserializeAsync(inFile, typeof(TagListData)) as TagListData;
        }

        // 初期化
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context) 
        {
            // The serializer does not run field initializers, so without the new list a missing l5
            // would stay null.
            this.l4 = 0;
            this.l5 = new System.Collections.Generic.List<TagUseNoteData>();
            l6 = false;
        }

        public ExtensionDataObject ExtensionData
        {
            get { return _ExtensionData; }
            set { _ExtensionData = value; }
        }

        private ExtensionDataObject _ExtensionData;

    }
}
