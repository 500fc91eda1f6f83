/*
 * Reads the status node of a JSON API response into four read-only values: a return code and three
 * text fields. The constructor does all the reading in one pass through JsonUtility, and each
 * value falls back to a default, so callers can read the properties without null checks. The
 * return code defaults to int.MinValue. Each text field defaults to an empty string.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest
{
    /// <summary>
    /// リクエスト結果状態Entityクラス。
    /// </summary>
    public class RestResultStatus
    {

        /// <summary>
        /// 返却コード
        /// </summary>
        private int _ReturnCode = int.MinValue;

        /// <summary>
        /// 返却メッセージ
        /// </summary>
        private string _ReturnMessage = "";

        /// <summary>
        /// エラー詳細コード
        /// </summary>
        private string _ErrorDetailCode = "";

        /// <summary>
        /// エラー項目名
        /// </summary>
        private string _ErrorItem = "";

        /// <summary>
        /// 返却コード
        /// </summary>
        public int ReturnCode
        {
            get { return _ReturnCode; }
        }

        /// <summary>
        /// 返却メッセージ
        /// </summary>
        public string ReturnMessage
        {
            get { return _ReturnMessage; }
        }

        /// <summary>
        /// エラー詳細コード
        /// </summary>
        public string ErrorDetailCode
        {
            get { return _ErrorDetailCode; }
        }

        /// <summary>
        /// エラー項目名
        /// </summary>
        public string ErrorItem
        {
            get { return _ErrorItem; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="statusNode">リクエスト結果</param>
        public RestResultStatus(JsonObject statusNode)
        {
            // int.MinValue is passed as the helper's fallback and matches the field initializer,
            // so a missing code can be told apart from any ordinary return code.
            _ReturnCode = JsonUtility.GetNamedInt32(statusNode, "returnCode", int.MinValue);
            _ReturnMessage = JsonUtility.GetNamedString(statusNode, "returnMessage");
            // Any null the helper hands back is replaced with an empty string; the same rule is
            // repeated for the error detail code and the error item below.
            if (_ReturnMessage == null)
            {
                _ReturnMessage = "";
            }
            _ErrorDetailCode = JsonUtility.GetNamedString(statusNode, "errorDetailCode");
            if (_ErrorDetailCode == null)
            {
                _ErrorDetailCode = "";
            }
            _ErrorItem = JsonUtility.GetNamedString(statusNode, "errorItem");
            if (_ErrorItem == null)
            {
                _ErrorItem = "";
            }
        }
    }
}
