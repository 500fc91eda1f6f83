/*
 * Holds the HTTP status code and the parsed JSON body of one request as read-only values, both set
 * once by the constructor.
 */
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest
{
    /// <summary>
    /// リクエスト結果（アップロード情報）
    /// </summary>
    public class RestJsonSimpleResultEntity
    {
        /// <summary>
        /// HTTPステータスコード
        /// </summary>
        private uint _HttpStatusCode = 200;

        /// <summary>
        /// Parsed JSON body of the response, stored as given, so it may be null.
        /// </summary>
        private JsonObject _ResultData;

        /// <summary>
        /// HTTPステータスコード（ステータスコード == 200：成功）
        /// </summary>
        public uint HttpStatusCode
        {
            get
            {
                return _HttpStatusCode;
            }
        }

        public JsonObject ResultData
        {
            get
            {
                return _ResultData;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="httpStatusCode">HTTPステータスコード</param>
        public RestJsonSimpleResultEntity(uint httpStatusCode, JsonObject resultData)
        {
            // The field initializer of 200 is always overwritten here, so it never survives
            // construction.
            _HttpStatusCode = httpStatusCode;
            _ResultData = resultData;
        }
    }
}
