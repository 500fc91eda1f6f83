/*
 * Carries a server-side failure as an exception. The shown message is the resource text for a
 * message code, and the server's return message and error detail code travel with it. The second
 * constructor wraps an earlier server exception and copies that exception's server fields, so a
 * re-throw with a new message still carries them.
 */
using System;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Common
{
    /// <summary>
    /// サーバー処理エラー。サーバーの返却メッセージとエラー詳細コードを持つ。
    /// </summary>
    public class DDCServerException : Exception
    {
        /// <summary>
        /// 返却メッセージ
        /// </summary>
        public string ReturnMessage { get; private set; }

        /// <summary>
        /// エラー詳細コード
        /// </summary>
        public string ErrorDetailCode { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="status">リクエスト結果状態</param>
        /// <param name="code">メッセージコード</param>
        public DDCServerException(RestResultStatus status, string code)
            : base(ResourceManager.GetMessage(code))
        {
            this.ReturnMessage = status.ReturnMessage;
            this.ErrorDetailCode = status.ErrorDetailCode;
        }

        /// <summary>
        /// コンストラクタ(サーバー情報は原因の例外から引き継ぐ)
        /// </summary>
        /// <param name="code">メッセージコード</param>
        /// <param name="inner">原因の例外</param>
        public DDCServerException(string code, DDCServerException inner)
            : base(ResourceManager.GetMessage(code), inner)
        {
            // inner must not be null: the base call accepts a null inner exception, but this line
            // then reads its members and throws.
            this.ReturnMessage = inner.ReturnMessage;
            this.ErrorDetailCode = inner.ErrorDetailCode;
        }
    }
}
