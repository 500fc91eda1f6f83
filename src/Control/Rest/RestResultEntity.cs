using System.Runtime.Serialization.Json;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest
{
    /// <summary>
    /// リクエスト結果情報Entityクラス(更新処理APIの場合)。
    /// </summary>
    public class RestResultEntity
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
        /// コンストラクタ
        /// </summary>
        /// <param name="result">処理結果</param>
        /// <param name="statusData">リクエスト結果状態</param>
        public RestResultEntity(RestControle.RestResultType result, JsonObject statusData)
        {
            _Result = result;

            // Without a status object Status stays null. Code that reads Status must check for
            // null first, as the search code does before choosing which exception to throw.
            if (statusData != null)
            {
                _Status = new RestResultStatus(statusData);
            }
        }
    }
}
