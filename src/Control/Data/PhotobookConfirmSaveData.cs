/*
 * Converts a JSON object about saved restore data into three values: whether restore data exists,
 * its expiration text, and whether the save was manual or automatic. ExistSaveData is true only
 * when existSaveData is exactly "ON". GetRestartFlagString maps a bool back to the same "ON" and
 * "OFF" strings.
 */
using System;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
    /// <summary>
    /// フォトブック管理用リストデータクラス
    /// </summary>
    public class PhotobookConfirmSaveData
    {
        /// <summary>
        /// 導入再起動中フラグ用文字列
        /// </summary>
        private const string RESTART_FLAG_ON = "ON";
        /// <summary>
        /// Counterpart of RESTART_FLAG_ON. Only GetRestartFlagString uses it, since parsing treats
        /// every value other than "ON" as false.
        /// </summary>
        private const string RESTART_FLAG_OFF = "OFF";

        /// <summary>
        /// 手動・自動復元データ有無フラグ
        /// </summary>
        public Boolean ExistSaveData { get; set; }

        /// <summary>
        /// 自動復元データ有効期限
        /// </summary>
        public String ExpirationDate { get; set; }

        /// <summary>
        /// 外部ファイル保存区分（最新状態／手動保存状態）
        /// </summary>
        public SaveDataKindType SaveDataKind { get; set; }
        /// <summary>
        /// Undefined (0) is used when saveDataKind is null or unrecognised.
        /// </summary>
        public enum SaveDataKindType
        {
            Undefined = 0,
            Manual = 1,
            Auto = 2,
        }

        /// <summary>
        /// データを生成する。
        /// </summary>
        /// <param name="jsonData">JSONデータ</param>
        /// <returns>処理結果データ</returns>
        public static PhotobookConfirmSaveData ValueOf(JsonObject jsonData)
        {
            PhotobookConfirmSaveData result = new PhotobookConfirmSaveData();

            string existSaveDataStr = JsonUtility.GetNamedString(jsonData, "existSaveData");
            // The comparison is exact and case-sensitive, so "on", "OFF" or null all give false.
            if (existSaveDataStr != null && RESTART_FLAG_ON == existSaveDataStr)
            {
                //復元要として設定
                result.ExistSaveData = true;
            }
            else
            {
                //復元不要として設定
                result.ExistSaveData = false;
            }
            // Stored as received, so it stays null when the lookup returns null.
            result.ExpirationDate = JsonUtility.GetNamedString(jsonData, "expirationDate");
            string SaveDataKindStr = JsonUtility.GetNamedString(jsonData, "saveDataKind");
            // Mapping is case-sensitive: "manual" gives Manual, "auto" gives Auto, and null or
            // anything else, such as "Auto", gives Undefined.
            if (SaveDataKindStr == null)
            {
                result.SaveDataKind = SaveDataKindType.Undefined;
            }
            else if ("manual" == SaveDataKindStr)
            {
                result.SaveDataKind = SaveDataKindType.Manual;
            }
            else if ("auto" == SaveDataKindStr)
            {
                result.SaveDataKind = SaveDataKindType.Auto;
            }
            else
            {
                result.SaveDataKind = SaveDataKindType.Undefined;
            }
            return result;
        }
        /// <summary>
        /// 導入再起動中フラグに紐づく活性/非活性化テキストを取得する。
        /// </summary>
        /// <param name="restartFlag">導入再起動中フラグ</param>
        /// <returns>RESTART_FLAG_OFF／RESTART_FLAG_ON</returns>
        public static string GetRestartFlagString(bool restartFlag)
        {
            return restartFlag ? RESTART_FLAG_ON : RESTART_FLAG_OFF;
        }
    }
}
