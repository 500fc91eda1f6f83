using System;
using System.IO.Ports;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
        #region 例外クラス
    #region MCNPortBaseException
    /// <summary>
    /// ベースの例外クラス
    /// </summary>
    [Serializable()]
    public class MCNPortBaseException : Exception
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MCNPortBaseException()
            : base()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message"></param>
        public MCNPortBaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public MCNPortBaseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected MCNPortBaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
    #endregion
    #endregion
   }
