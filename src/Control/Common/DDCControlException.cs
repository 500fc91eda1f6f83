using System;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Common
{
    /// <summary>
    /// 業務制御処理エラー。メッセージコードはリソースのメッセージに変換する。
    /// </summary>
    public class DDCControlException : Exception
    {
        /// <summary>
        /// エラー詳細コード
        /// </summary>
        public string ErrorDetailCode { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="code">メッセージコード</param>
        public DDCControlException(string code)
            : base(ResourceManager.GetMessage(code))
        {
            this.ErrorDetailCode = code;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="code">メッセージコード</param>
        /// <param name="inner">原因の例外</param>
        public DDCControlException(string code, Exception inner)
            : base(ResourceManager.GetMessage(code), inner)
        {
            this.ErrorDetailCode = code;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">表示メッセージ</param>
        /// <param name="errorDetailCode">エラー詳細コード</param>
        public DDCControlException(string message, string errorDetailCode)
            : this(message, errorDetailCode, false)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message">表示メッセージ、またはメッセージコード</param>
        /// <param name="errorDetailCode">エラー詳細コード</param>
        /// <param name="isMessageCode">messageがメッセージコードならtrue</param>
        public DDCControlException(string message, string errorDetailCode, bool isMessageCode)
            : base(isMessageCode ? ResourceManager.GetMessage(message) : message)
        {
            this.ErrorDetailCode = errorDetailCode;
        }
    }

    /// <summary>
    /// 業務制御処理メッセージ表示エラー。メッセージをそのまま表示する。
    /// </summary>
    public class DDCMessageException : DDCControlException
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="code">メッセージコード</param>
        public DDCMessageException(string code)
            : base(code)
        {
        }
    }
}
