using System.Runtime.Serialization.Json;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest
{
    /// <summary>
    /// リクエスト結果情報Entityクラス(FILE APIの場合)。
    /// </summary>
    public class RestFileResultEntity
    {
        /// <summary>
        /// 処理結果
        /// </summary>
        private RestControle.RestResultType _Result;
        /// <summary>
        /// ダウンロードファイル情報
        /// </summary>
        private StorageFile _OutFile;

        /// <summary>
        /// 処理結果
        /// </summary>
        public RestControle.RestResultType Result
        {
            get { return _Result; }
        }

        /// <summary>
        /// ダウンロードファイル情報
        /// </summary>
        public StorageFile OutFile
        {
            get { return _OutFile; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="result">処理結果</param>
        /// <param name="outFile">ダウンロードファイル情報</param>
        public RestFileResultEntity(RestControle.RestResultType result, StorageFile outFile)
        {
            // Both values are fixed at construction and exposed only through getters. OutFile is
            // stored as passed, so it is null whenever the caller passes null.
            _Result = result;
            _OutFile = outFile;
        }
    }
}
