using System.Runtime.Serialization.Json;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest
{
    /// <summary>
    /// リクエスト結果情報Entityクラス(JSON APIの場合)。
    /// </summary>
    public class RestJsonResultEntity
    {
        /// <summary>
        /// 処理結果
        /// </summary>
        private RestControle.RestResultType _Result;
        /// <summary>
        /// リクエスト結果状態
        /// </summary>
        private RestResultStatus _Status;
        /// <summary>
        /// 処理結果情報
        /// </summary>
        private JsonObject _ProcResultData;

        /// <summary>
        /// 処理結果
        /// </summary>
        public RestControle.RestResultType Result
        {
            get { return _Result; }
        }

        /// <summary>
        /// リクエスト結果状態
        /// </summary>
        public RestResultStatus Status
        {
            get { return _Status; }
        }

        /// <summary>
        /// 処理結果情報
        /// </summary>
        public JsonObject ProcResultData
        {
            get { return _ProcResultData; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="result">処理結果</param>
        /// <param name="procResultData">処理結果情報</param>
        /// <param name="statusData">リクエスト結果状態</param>
        public RestJsonResultEntity(RestControle.RestResultType result, JsonObject procResultData, JsonObject statusData)
        {
            _Result = result;

            // ProcResultData is kept as passed, with no null check.
            _ProcResultData = procResultData;
            // Status stays null when the response carried no status object. Callers use that null
            // to choose between a DDCControlException and a DDCServerException carrying the
            // status, so it must not be replaced by an empty status.
            if (statusData != null)
            {
                _Status = new RestResultStatus(statusData);
            }
        }
    }
}
