/*
 * Wraps an ordered list of servicer entries for serialization. ValueOf reads the "servicer" array
 * from a JSON object and appends one ServicerListData per element in array order. The copy,
 * serialize and deserialize methods pass the concrete type to AbstractData.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
    [DataContract]
    public class ServicerList:
        AbstractData {
        
        #region データ
        
        [DataMember()]
        private List<ServicerListData> s1 = new List<ServicerListData>();
        
        #endregion
        
        #region メソッド
        
        /// <summary>
        /// サービサーの件数
        /// </summary>
        public int ServicerCount {
            get { return this.s1.Count; }
        }
        
        /// <summary>
        /// サービサーを格納したリスト
        /// </summary>
        public List<ServicerListData> Servicers {
            // Returns the live list, so callers that add or remove entries change this object
            // directly.
            get { return s1; }
        }
        
        #endregion
        /// <summary>
        /// オブジェクトをコピーする。
        /// </summary>
        public ServicerList DeepCopy(){
            return this.DeepCopy(typeof(ServicerList)) as ServicerList;
        }

        /// <summary>
        /// データを生成する。
        /// （返却データのフィールドに不正があろうと起動失敗とせずデフォルト値で要求処理を継続する）
        /// </summary>
        public static ServicerList ValueOf(JsonObject jsonData){
            ServicerList result = new ServicerList();
            JsonArray servicerLsArray = JsonUtility.GetNamedArray(jsonData, "servicer");
            // When the array lookup returns null, the list stays empty instead of failing.
            if (servicerLsArray != null){
                for (int i = 0, i_len = servicerLsArray.Count; i < i_len; i++) {
                    JsonObject servicerJson = servicerLsArray.GetObjectAt((uint)i);
                    ServicerListData servicer = ServicerListData.ValueOf(servicerJson);
                    result.s1.Add(servicer);
                }
            }
            return result;
        }

        /// <summary>
        /// シリアライズ
        /// </summary>
        public static void SerializeAsync(StorageFile outFile, ServicerList data){
            AbstractData.SerializeAsync(outFile, typeof(ServicerList), data);
        }

        /// <summary>
        /// デシリアライズ
        /// </summary>
        public static ServicerList DeserializeAsync(StorageFile inFile){
            return AbstractData.DeserializeAsync(inFile, typeof(ServicerList)) as ServicerList;
        }
    }
    
}
