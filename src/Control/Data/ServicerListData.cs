/*
 * One servicer entry: an ID, a name, a launch parameter string and a boot type number. ValueOf
 * fills it from a JSON object with fallbacks so no field is left null: null text becomes "" and
 * numbers default to 0. The copy, serialize and deserialize methods pass this concrete type to
 * AbstractData.
 */
using System;
using System.Runtime.Serialization;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
    [DataContract]
    public class ServicerListData:
        AbstractData {
        
        #region データ
        
        [DataMember()]
        private String s1 = "";
        
        [DataMember()]
        private String s2 = "";
        
        [DataMember()]
        private String s3 = "";
        
        /// <summary>
        /// No initializer, so a new instance starts at 0 until ValueOf or the setter assigns it.
        /// </summary>
        [DataMember()]
        private Int32 s4;
        
        #endregion
        
        #region プロパティ
        
        /// <summary>
        /// サービサーＩＤ
        /// </summary>
        public String ServicerId {
            set { this.s1 = value; }
            get { return this.s1; }
        }
        
        /// <summary>
        /// サービサー名
        /// </summary>
        public String ServicerName {
            set { this.s2 = value; }
            get { return this.s2; }
        }
        
        /// <summary>
        /// サービサー起動パラメータ
        /// </summary>
        public String ServicerParam {
            set { this.s3 = value; }
            get { return this.s3; }
        }
        
        /// <summary>
        /// ＫＩＮＴＯＮＥ起動区分
        /// </summary>
        public Int32 BootType {
            set { this.s4 = value; }
            get { return this.s4; }
        }
        #endregion
        /// <summary>
        /// オブジェクトをコピーする。
        /// </summary>
        public ServicerListData DeepCopy(){
            return this.DeepCopy(typeof(ServicerListData)) as ServicerListData;
        }
        
        /// <summary>
        /// データを生成する。
        /// （返却データのフィールドに不正があろうと起動失敗とせずデフォルト値で要求処理を継続する）
        /// </summary>
        public static ServicerListData ValueOf(JsonObject jsonData){
            ServicerListData result = new ServicerListData();
            // The ID is read as a long with 0 as the fallback and stored as text, so 1234 becomes
            // "1234" and the fallback becomes "0".
            result.ServicerId = JsonUtility.GetNamedLong(jsonData, "servicerId", 0L).ToString();
            // A null result is replaced with "" so callers never see a null name; the parameter
            // below is handled the same way.
            result.ServicerName = JsonUtility.GetNamedString(jsonData, "servicerName");
            if (result.ServicerName == null){
                result.ServicerName = "";
            }
            result.ServicerParam = JsonUtility.GetNamedString(jsonData, "servicerParam");
            if (result.ServicerParam == null){
                result.ServicerParam = "";
            }
            // 0 is passed as the fallback, and the number is stored without any range check.
            result.BootType = JsonUtility.GetNamedInt32(jsonData, "bootType", 0);
            return result;
        }

        /// <summary>
        /// シリアライズ
        /// </summary>
        public static void SerializeAsync(StorageFile outFile, ServicerListData data){
            AbstractData.SerializeAsync(outFile, typeof(ServicerListData), data);
        }

        /// <summary>
        /// デシリアライズ
        /// </summary>
        public static ServicerListData DeserializeAsync(StorageFile inFile){
            return AbstractData.DeserializeAsync(inFile, typeof(ServicerListData)) as ServicerListData;
        }
    }
    
}
