/*
 * Caches the full tag set as a dictionary from tag ID to TagListData, together with a cache
 * version number. ValueOf builds it from the "tag" array in a JSON object, and a later element
 * with the same tag ID replaces an earlier one. Loading goes through AbstractData, and the
 * OnDeserializing hook first sets the version to 0. As a result, a file lacking the version member
 * reads as 0, while an instance created with new reports 1. IExtensibleDataObject keeps members
 * unknown to this class so they survive a round trip.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
    [DataContract]
    public class TagList:
        AbstractData,IExtensibleDataObject {
        
        // キャッシュ生成時のバージョン番号
        [DataMember(Order=1)]
        private Int32 l1 = 1;
        
        /// <summary>
        /// TagListData（Key：タグＩＤ）
        /// </summary>
        [DataMember()]
        private Dictionary<string, TagListData> s1 = new Dictionary<string, TagListData>();
        #region プロパティ

        //バージョンUP時の拡張用 ランタイムで特に処理していないので対応不能なときはシリアライザのデフォルトに従う
        public ExtensionDataObject ExtensionData {
            get { return _ExtensionData; }
            set { _ExtensionData = value; }
        }

        private ExtensionDataObject _ExtensionData;
        
        /// <summary>
        /// キャッシュ生成時のバージョン番号
        /// </summary>
        public int DDC_tlist_CacheVersion {
            get { return this.l1; }
            set { this.l1 = value; }
        }
        
        /// <summary>
        /// タグの件数を返します。
        /// </summary>
        public int DDC_tlist_tagCount {
            get {
                return this.s1.Count;
            }
        }
        #endregion
        #region メソッド拡張用に最低限ほしい
        /// <summary>
        /// Key：タグＩＤ、値：TagListDataを取得
        /// </summary>
        public Dictionary<string, TagListData> GetInternalTagData()
        {
            // Returns the internal dictionary itself, not a copy, so changes made through it alter
            // this list.
            return this.s1;
        }
        #endregion
        /// <summary>
        /// 指定のタグＩＤが存在する場合はTagListDataを返却、そうでなければNULLを返す
        /// </summary>
        public TagListData DDC_tlist_get_tag(string tagId) {
            if (this.s1.ContainsKey(tagId))
                return this.s1[tagId];
            return null;
        }
        
        /// <summary>
        /// 全てのタグＩＤを返す。
        /// </summary>
        public ICollection<string> DDC_tlist_all_get_tagIds() {
            // Returns a snapshot array of the IDs; an empty list returns a zero-length array.
            if (this.s1.Count == 0)
                return new string[0];
            string[] work = new string[this.s1.Count];
            this.s1.Keys.CopyTo(work, 0);
            return work;
        }
        
        /// <summary>
        /// 指定のＴａｇＬｉｓｔＤａｔａをDDCに登録。
        /// </summary>
        private void DDC_tlist_add_tag(TagListData new_data) {
            // A duplicate ID overwrites the earlier entry rather than being rejected.
            string key =new_data.DDC_tlist_tagId;
            if (this.s1.ContainsKey(key)) {
                this.s1[key] = new_data;
            } else {
                this.s1.Add(key, new_data);
            }
        }
        /// <summary>
        /// オブジェクトをコピーする。
        /// </summary>
        public TagList DeepCopy(){
            return this.DeepCopy(typeof(TagList)) as TagList;
        }

        /// <summary>
        /// データを生成する。
        /// （返却データのフィールドに不正があろうと起動失敗とせずデフォルト値で要求処理を継続する）
        /// </summary>
        public static TagList ValueOf(JsonObject jsonData){
            TagList result = new TagList();

            // When the lookup returns null, the list stays empty.
            JsonArray tagArray = JsonUtility.GetNamedArray(jsonData, "tag");
            if (tagArray != null) {
                for (int i = 0, i_len = tagArray.Count; i < i_len; i++) {
                    JsonObject tagJson = tagArray.GetObjectAt((uint)i);
                    TagListData tag = TagListData.ValueOf(tagJson);
                    result.DDC_tlist_add_tag(tag);
                }
            }
            return result;
        }

        /// <summary>
        /// シリアライズ
        /// </summary>
        public static void SerializeAsync(StorageFile outFile, TagList data){
            AbstractData.SerializeAsync(outFile, typeof(TagList), data);
        }

        /// <summary>
        /// デシリアライズ
        /// </summary>
        public static TagList DeserializeAsync(StorageFile inFile){
            return AbstractData.DeserializeAsync(inFile, typeof(TagList)) as TagList;
        }

        //初期化
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context) {
            // Runs before members are read; the data contract serializer does not execute field
            // initializers, so this sets the starting value for loaded instances.
            this.l1 = 0;
        }
    }
    
}
