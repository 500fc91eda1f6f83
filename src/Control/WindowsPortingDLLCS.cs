/*
 * Provides file, folder, stream, JSON, timer, calendar and connectivity classes built on
 * System.IO, the .NET thread pool and the framework JSON reader. StorageFolder and StorageFile
 * wrap path strings. A folder path always ends with a separator, and child paths are built by
 * appending names to it. Opening a StorageFile wraps a FileStream in IRandomAccessStream or
 * PortingInputStream. DataReader and DataWriter cast back to those wrappers to move bytes, holding
 * them in a PortingBuffer. JsonValue.Parse turns text into nested JsonObject and JsonArray
 * collections that Stringify can write back as text.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.ObjectModel;
using System.Collections.Generic;

#region MCL固有

#region Controlクラス

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
    /// ノートパソコン結果クラス
    /// </summary>
    public class NotebookResultEntity
    {
        /// <summary>
        /// Set only by the constructor; the class exposes no setters, so a result never changes
        /// after creation.
        /// </summary>
        Common.DDCCode.DataControlResultType _Result;
        /// <summary>
        /// 処理結果
        /// </summary>
        public Common.DDCCode.DataControlResultType Result { get { return _Result; } }

        Data.NoteData _ResultNoteData;
        /// <summary>
        /// 取得したノート情報
        /// </summary>
        public Data.NoteData resultNoteData { get { return _ResultNoteData; } }

        /// <summary>
        /// ノートパソコン結果クラスのコンストラクタ
        /// </summary>
        /// <param name="result">処理結果</param>
        /// <param name="resultNoteData">取得したノート情報</param>
        public NotebookResultEntity(Common.DDCCode.DataControlResultType result, Data.NoteData resultNoteData)
        {
            // Both values are stored exactly as given, and a null note is kept as null.
            _Result = result;
            _ResultNoteData = resultNoteData;
        }

    }

    /// <summary>
    /// アカウント情報取得結果クラス
    /// </summary>
    public class AccountResultEntity
    {
        Common.DDCCode.DataControlResultType _Result;
        /// <summary>
        /// 処理結果
        /// </summary>
        public Common.DDCCode.DataControlResultType Result { get { return _Result; } }

        Data.AccountInfo _AccountInfo;
        /// <summary>
        /// 取得したアカウント情報
        /// </summary>
        public Data.AccountInfo AccountInfo { get { return _AccountInfo; } }

        /// <summary>
        /// アカウント情報取得結果クラスのコンストラクタ
        /// </summary>
        /// <param name="result">処理結果</param>
        /// <param name="accountInfo">取得したアカウント情報</param>
        public AccountResultEntity(Common.DDCCode.DataControlResultType result, Data.AccountInfo accountInfo)
        {
            // Stores the result code and account exactly as given, and neither can change
            // afterwards.
            _Result = result;
            _AccountInfo = accountInfo;
        }

    }
}

#endregion

#region Commonクラス

#region PortingApplicationDataクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public static class PortingApplicationData
    {
        /// <summary>
        /// Stays null when the static constructor fails to create or open the cache folder.
        /// </summary>
        static StorageFolder localFolder = null;

        /// <summary>
        /// Runs once, on first use of the class. The root is the roaming application-data folder,
        /// then "Pelvitia\My Cloud\", then the resource text "CacheRootDirName". The separator
        /// check avoids a doubled backslash.
        /// </summary>
        static PortingApplicationData()
        {
            StringBuilder strPath = new StringBuilder("");
            strPath.Append(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            if (!strPath.ToString().EndsWith("\\") && !strPath.ToString().EndsWith("/"))
            {
                strPath.Append("\\");
            }
            strPath.Append(@"Pelvitia\My Cloud\");
            strPath.Append(Common.ResourceManager.GetMessage("CacheRootDirName"));



            // Any exception while creating the directory is swallowed, so callers of LocalFolder
            // have to handle a null value.
            try
            {
                if (!Directory.Exists(strPath.ToString()))
                {
                    Directory.CreateDirectory(strPath.ToString());
                }
                localFolder = new StorageFolder(strPath.ToString());
            }
            catch (Exception)
            {
                // nop
            }
        }

        public static StorageFolder LocalFolder
        {
            get
            {
                return localFolder;
            }
        }
    }
}

#endregion

#region LanguageMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    // ResourceLoaderクラス
    public sealed class ResourceLoader
    {
        public string GetString(string resource)
        {
            // Looks the key up in the assembly's resources; ResourceManager.GetString returns null
            // for a missing key.
            return Properties.Resources.ResourceManager.GetString(resource);
        }
    }
}
#endregion

#region CalendarMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public sealed class Calendar
    {
        private System.Globalization.CultureInfo cultureInfo;
        private DateTime currentDateTime;

        /// <summary>
        /// Only the first language is used, and calendar and clock are ignored. If languages is
        /// empty, cultureInfo stays null and the ToString calls below fall back to the current
        /// culture.
        /// </summary>
        public Calendar(IEnumerable<string> languages, string calendar, string clock)
        {
            foreach (string s in languages)
            {
                cultureInfo = new System.Globalization.CultureInfo(s);
                break;
            }
        }

        /// <summary>
        /// 年月日を%5dのように表示形式に整数値を含む文字列で返す
        /// </summary>
        /// <param name="minDigits"></param>
        /// <returns></returns>
        public string DayAsPaddedString(int minDigits)
        {
            // Builds a composite format such as "{0,3}", which right-aligns with spaces, not
            // zeros: day 7 with minDigits 3 gives "  7". Before SetDateTime is called, the date is
            // DateTime.MinValue, so the day is 1.
            return string.Format("{0," + minDigits.ToString() + "}", currentDateTime.Day);
        }

        public string MonthAsString()
        {
            return currentDateTime.ToString("MMMM", cultureInfo);
        }

        public string MonthNumberAsString()
        {
            // The % makes "M" a single custom specifier, giving the month with no leading zero,
            // such as "3" rather than "03".
            return currentDateTime.ToString("%M", cultureInfo);
        }

        public string YearAsString()
        {
            return currentDateTime.ToString("yyyy", cultureInfo);
        }

        public string YearMonthAsString()
        {
            // Produces six characters, a four-digit year followed by a two-digit month, with no
            // separator.
            return currentDateTime.ToString("yyyyMM", cultureInfo);
        }

        public void SetDateTime(DateTime argDateTime)
        {
            // Every formatting method reads this value, so call this first.
            currentDateTime = argDateTime;
        }
    }
}
#endregion

#region CalendarIdentifiersMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    // メンバ定数しか持たない静的クラスとする
    public static class CalendarIdentifiers
    {
        public static string Gregorian
        {
            get
            {
                // https://msdn.microsoft.com/ja-jp/library/windows/apps/windows.globalization.calendaridentifiers.gregorian
                return "Gregorian";
            }
        }
    }
}
#endregion

#region ClockIdentifiersMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    // メンバ定数しか持たない静的クラスとする
    public static class ClockIdentifiers
    {
        public static string TwentyFourHour
        {
            get
            {
                // https://msdn.microsoft.com/ja-jp/library/windows/apps/windows.globalization.clockidentifiers.twentyfourhour.aspx
                return "TwentyFourHour";
            }
        }
    }
}
#endregion

#region IInputStreamMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    class PortingInputStream : IInputStream
    {
        public System.IO.Stream InternalStream { get; set; }

        public void Dispose()
        {
            // Closing the wrapper closes the wrapped stream, which the caller must have set
            // beforehand.
            this.InternalStream.Close();
        }
    }
}
#endregion

#region IOutputStreamMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    class PortingOutputStream : IOutputStream
    {
        public System.IO.Stream InternalStream { get; set; }

        public void Dispose()
        {
            this.InternalStream.Close();
        }

        public bool Flush()
        {
            // Always reports true; a failure surfaces as an exception from Stream.Flush instead.
            this.InternalStream.Flush();
            return true;
        }
    }
}
#endregion

#region IRandomAccessStreamMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    // IRandomAccessStream クラス（を参考とし IInputStream, IOutputStream, IDisposable を実装した抽象実装クラス）
    public class IRandomAccessStream : IInputStream, IOutputStream
    {
        // internaleがないとIStorageFile.OpenAsync(accessMode)が使えない
        #region internale
        public System.IO.Stream InternalStream { get; set; }
        #endregion

        #region IInputStreamの実装
        /// <summary>
        /// Reflects the live length of the wrapped stream, in bytes.
        /// </summary>
        public ulong Size
        {
            get { return (ulong)this.InternalStream.Length; }
            // The assigned value becomes the new stream length, truncating or extending it.
            set { this.InternalStream.SetLength((long)value); }
        }
        public void Dispose() { this.InternalStream.Dispose(); }
        #endregion

        #region IOutputStreamの実装
        public bool Flush() { this.InternalStream.Flush(); return true; }
        #endregion

        #region IRandomAccessStreamの実装
        /// <summary>
        /// Positions are always measured from the start of the stream; a value above long.MaxValue
        /// turns negative in the cast and Seek throws.
        /// </summary>
        public void Seek(ulong position) { this.InternalStream.Seek((long)position, System.IO.SeekOrigin.Begin); }
        #endregion
    }

    /// <summary>
    /// Adds nothing; OpenReadAsync returns this type so callers can tell a read stream from a write
    /// stream.
    /// </summary>
    public class IRandomAccessStreamWithContentType : IRandomAccessStream
    {
    }
}
#endregion

#region IBufferMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
    /// StrageFileアクセスのバッファクラス
    /// </summary>
    class PortingBuffer : IBuffer
    {
        /// <summary>
        /// Holds its own copy of the bytes: both the constructor and the Buffer setter clone what
        /// they are given, so later changes to the source array do not show here.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Kept equal to buffer.Length by every assignment, and 0 when the buffer is null.
        /// </summary>
        public uint Length { get; set; }

        public byte[] Buffer
        {
            get { return this.buffer; }
            set
            {
                this.buffer = (value.Clone() as byte[]);
                this.Length = (uint)this.buffer.Length;
            }
        }

        public PortingBuffer(Byte[] src)
        {
            // ファイル読み込み時用途（書き込み時は値が入るまで未確保とする）
            if (src == null)
            {
                // A null source gives an empty buffer with Length 0 and no array.
                this.buffer = null;
                this.Length = 0;
            }
            else
            {
                this.buffer = (src.Clone() as byte[]);
                this.Length = (uint)this.buffer.Length;
            }
        }
    }
}
#endregion

#region ThreadPoolクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public static class ThreadPool
    {
        public static void RunAsync(System.Threading.WaitCallback handler, WorkItemPriority priority)
        {
            // Queues the handler with null state, and the priority value has no effect on
            // scheduling.
            System.Threading.ThreadPool.QueueUserWorkItem(handler);
        }
    }
}
#endregion

#region ThreadPoolTimerMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    class ThreadPoolTimerTaskInfo
    {
        /// <summary>
        /// Set right after registration, and used by Callback to unregister the wait once Cancel
        /// signals the event.
        /// </summary>
        public System.Threading.RegisteredWaitHandle Handle = null;
        public System.TimeSpan timer;
        public ThreadPoolTimerTaskInfo(System.TimeSpan value)
        {
            this.timer = value;
        }
    }
    public sealed class ThreadPoolTimer
    {
        private System.TimeSpan internalPeriod;
        private TimerElapsedHandler internalHandler;
        /// <summary>
        /// Starts unsignaled. Cancel signals it, and that signal, instead of a timeout, stops the
        /// periodic callbacks.
        /// </summary>
        private System.Threading.AutoResetEvent internalEv;

        public System.TimeSpan Period
        {
            get { return internalPeriod; }
        }

        public void Cancel()
        {
            this.internalEv.Set();
        }

        public static ThreadPoolTimer CreatePeriodicTimer(TimerElapsedHandler handler, System.TimeSpan period)
        {
            ThreadPoolTimer pt = new ThreadPoolTimer();
            pt.CreateThreadPoolTimer(handler, period);
            return pt;
        }

        private void CreateThreadPoolTimer(TimerElapsedHandler handler, System.TimeSpan period)
        {
            this.internalPeriod = period;
            this.internalHandler = handler;
            this.internalEv = new System.Threading.AutoResetEvent(false);

            ThreadPoolTimerTaskInfo state = new ThreadPoolTimerTaskInfo(this.internalPeriod);

            // With executeOnlyOnce set to false, the wait repeats. Each period that passes without
            // the event being signaled calls Callback with timedOut true, so the handler runs once
            // per period until Cancel is called.
            state.Handle = System.Threading.ThreadPool.RegisterWaitForSingleObject(internalEv, new System.Threading.WaitOrTimerCallback(Callback), state, internalPeriod, false);
        }

        private void Callback(Object state, Boolean timedOut)
        {
            ThreadPoolTimerTaskInfo obj = state as ThreadPoolTimerTaskInfo;

            // A signaled event means Cancel was called, so the wait is unregistered and the
            // handler does not run. Every timeout instead invokes the handler with this timer.
            if ((timedOut == false) && (obj.Handle != null))
            {
                obj.Handle.Unregister(null);
            }
            else
            {
                this.internalHandler(this);
            }
        }
    }
}
#endregion

#region ConnectionProfileMemberクラス、NetworkInformationMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public sealed class ConnectionProfile
    {
        /// <summary>
        /// 通信状態を取得
        /// </summary>
        /// <returns></returns>
        public NetworkConnectivityLevel GetNetworkConnectivityLevel()
        {
            // NetworkConnectivityLevel.None       … ネットワークに接続されていない
            // NetworkConnectivityLevel.InternetAccess … ネットワークに接続されている
            NetworkConnectivityLevel level = NetworkConnectivityLevel.None; // 通信なし

            int description;
            // Only two levels are ever produced: None unless the utility reports a connection,
            // then InternetAccess.
            if (Device.Desktop.Common.Utility.InternetGetConnectedState(out description))
            {
                level = NetworkConnectivityLevel.InternetAccess; // 通信
            }
            return level;
        }
    }

    public static class NetworkInformation
    {
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            // Each call returns a new profile, and the connection state is checked only when
            // GetNetworkConnectivityLevel is called.
            ConnectionProfile cp = new ConnectionProfile();
            return cp;
        }
    }
}
#endregion

#region JsonValueMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public class JsonValue
    {
        // 【例外時: MCNPortBaseException】
        // 以下の戻り値での利用しかないようなので全て JsonObject 固定
        //    Windows.Data.Json.JsonObject Windows.Data.Json.JsonValue.GetObject()
        //    Windows.Data.Json.JsonValue.GetNamedObject("querys");
        //    Windows.Data.Json.JsonValue.GetNamedObject("options");
        //    Windows.Data.Json.JsonValue.GetNamedObject("documents");
        //    WindowsJsonValue.GetNamedObject("filters"); // null → JsonObject型の空オブジェクトを返す（処理汎用性 を 簡素化する）
        //    Windows.Data.Json.JsonValue.GetNamedObject("documentsSingle");
        //    public static JsonObject Deserialize(string input);
        // （string から生成する）習作 static メソッド付きクラス
        private JsonObject _Json;
        public static JsonValue Parse(string input)
        {
            return new JsonValue(input);
        }

        // よくわからないので .GetObject のようなメソッドにより素直に戻り値を受け取れるように（.Net 的に見て）冗長なクラス作りをしている
        public JsonObject GetObject()
        {
            return _Json;
        }

        /// <summary>
        /// Member names match the values of the "type" attribute that the framework JSON reader
        /// puts on each XML element, so Enum.Parse can map an attribute straight to a member.
        /// </summary>
        private enum XmlType
        {
            @string,
            number,
            boolean,
            @object,
            array,
            @null
        }

        private JsonValue(string input)
        {
            System.Xml.Linq.XElement xml;

            // The JSON reader maps the JSON text onto XML elements that carry a type attribute.
            // Max quotas lift the reader's size limits, and malformed JSON throws while loading.
            using (var reader = System.Runtime.Serialization.Json.JsonReaderWriterFactory.CreateJsonReader(System.Text.Encoding.UTF8.GetBytes(input), System.Xml.XmlDictionaryReaderQuotas.Max))
            {
                xml = System.Xml.Linq.XElement.Load(reader);
            }

            // Only a JSON object is accepted at the top level; an array or a primitive at the root
            // throws ArgumentException.
            if (GetElementType(xml) != XmlType.@object) // Json の最上位が object 固定
            {
                throw new ArgumentException();
            }

            _Json = new JsonObject();
            ParseXml(xml, _Json);

            xml = null;
        }

        private void ParseXml(System.Xml.Linq.XElement element, JsonObject current)
        {
            // Walks the members in document order. A duplicate name makes Dictionary.Add throw
            // ArgumentException.
            foreach (System.Xml.Linq.XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                XmlType type = GetElementType(child);
                switch (type)
                {
                    case XmlType.@string:
                    case XmlType.number:
                    case XmlType.boolean:
                    {
                        // Strings, numbers and booleans are all stored as their text. For example,
                        // 42 becomes "42" and true becomes "true", and GetNamedNumber and
                        // GetNamedBoolean parse that text back.
                        current.Add(name, child.Value);
                        break;
                    }
                    case XmlType.@object:
                    {
                        JsonObject o = new JsonObject();
                        ParseXml(child, o);
                        current.Add(name, o);
                        break;
                    }
                    // Each array element is parsed as an object, with its child elements as
                    // members, and added in order.
                    case XmlType.array:
                    {
                        JsonArray array = new JsonArray();
                        foreach (System.Xml.Linq.XElement item in child.Elements())
                        {
                            var o = new JsonObject();
                            ParseXml(item, o);
                            array.Add(o);
                        }
                        current.Add(name, array);
                        break;
                    }
                }
            }
        }

        private XmlType GetElementType(System.Xml.Linq.XElement element)
        {
            // Every element produced by the JSON reader carries a type attribute; if one did not,
            // reading .Value would throw NullReferenceException.
            return (XmlType)Enum.Parse(typeof(XmlType), element.Attribute("type").Value);
        }


    }

    public sealed class JsonObject : System.Collections.Generic.Dictionary<string, object>
    {
        public JsonObject()
            : base()
        {
        }
        public JsonObject(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Both a missing name and a value that is not a JsonArray throw MCNPortBaseException; the
        /// same pattern guards the other GetNamed accessors.
        /// </summary>
        public JsonArray GetNamedArray(string name)
        {
            if (!ContainsKey(name))
            {
                throw new MCNPortBaseException();
            }

            JsonArray array = this[name] as JsonArray;
            if (array == null)
            {
                throw new MCNPortBaseException();
            }

            return array;
        }

        public bool GetNamedBoolean(string name)
        {
            if (!ContainsKey(name))
            {
                throw new MCNPortBaseException();
            }

            // Parses the stored text, so only "true" or "false", in any letter case, succeed;
            // anything else throws FormatException.
            return Boolean.Parse(this[name].ToString());
        }

        public Double GetNamedNumber(string name)
        {
            if (!ContainsKey(name))
            {
                throw new MCNPortBaseException();
            }

            // Double.Parse uses the current culture, so the stored text must match that culture's
            // decimal separator.
            return Double.Parse(this[name].ToString());
        }

        public JsonObject GetNamedObject(string name)
        {
            if (!ContainsKey(name))
            {
                throw new MCNPortBaseException();
            }

            JsonObject o = this[name] as JsonObject;
            if (o == null)
            {
                throw new MCNPortBaseException();
            }

            return o;
        }

        public string GetNamedString(string name)
        {
            if (!ContainsKey(name))
            {
                throw new MCNPortBaseException();
            }

            // Returns the ToString text of whatever is stored. For a nested object or array, that
            // is its type name rather than JSON.
            return this[name].ToString();
        }

        public JsonValue GetNamedValue(string name)
        {
            if (!ContainsKey(name))
            {
                throw new MCNPortBaseException();
            }

            JsonValue v = this[name] as JsonValue;
            if (v == null)
            {
                throw new MCNPortBaseException();
            }

            return v;
        }

        public string Stringify()
        {
            StringBuilder sb = new StringBuilder();
            // Keys are written in dictionary enumeration order, separated by commas, and values
            // are turned into text by the recursive overload.
            sb.Append("{");
            string delimiter = "";
            foreach(string name in this.Keys)
            {
                object o = this[name];

                sb.AppendFormat("{0}\"{1}\":{2}", delimiter, name, Stringify(o));

                delimiter = ",";
            }
            
            sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Nested objects and arrays recurse, strings are quoted and escaped, and any other value
        /// is written via ToString. A null value throws NullReferenceException at the ToString
        /// call.
        /// </summary>
        private string Stringify(object current)
        {
            StringBuilder sb = new StringBuilder();
            string delimiter = "";
            if(current is JsonObject)
            {
                JsonObject json = current as JsonObject;
                sb.Append("{");
                foreach(string name in json.Keys)
                {
                    var obj = json[name];

                    sb.AppendFormat("{0}\"{1}\":{2}", delimiter, name, Stringify(obj));
                    delimiter = ",";
                }
                sb.Append("}");
            }else if(current is JsonArray)
            {
                JsonArray json = current as JsonArray;
                sb.Append("[");
                foreach(var obj in json)
                {
                    sb.AppendFormat("{0}{1}", delimiter, Stringify(obj));
                    delimiter = ",";
                }
                sb.Append("]");
            }else if(current is string){
                return QuoteString((string)current);
            }else{
                return current.ToString();
            }
            return sb.ToString();
        }

        private static string QuoteString(string s)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') { sb.Append('\\').Append(c); }
                else if (c < ' ') { sb.AppendFormat("\\u{0:x4}", (int)c); }
                else { sb.Append(c); }
            }
            return sb.Append('"').ToString();
        }
    }

    // System.Collections.Generic.List<object> を継承した JsonArray クラス
    public sealed class JsonArray : System.Collections.Generic.List<object>
    {
        public JsonArray()
            : base()
        {
        }
        public JsonArray(int capacity)
            : base(capacity)
        {
        }

        public JsonObject GetObjectAt(uint index)
        {
            // Count is compared as an unsigned value, and 2147483647 is int.MaxValue, so the later
            // cast to int cannot overflow. For example, index 3 on a 3-item array throws.
            if ((Count <= index) || ((2147483647u) < index))
            {
                throw new MCNPortBaseException();
            }

            // An element that is not a JsonObject also throws MCNPortBaseException rather than
            // returning null.
            JsonObject o = this[(int)index] as JsonObject;
            if (o == null)
            {
                throw new MCNPortBaseException();
            }

            return o;
        }
    }
}

#endregion

#region StorageItemContentPropertiesMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
    /// イメージクラス
    /// </summary>
    public sealed class ImageProperties
    {
        private string filePath { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path"></param>
        public ImageProperties(string path)
        {
            // 作成
            DateTime dt = System.IO.File.GetCreationTime(path);
            // The creation time, in local time, becomes an offset using the local zone. It is read
            // once here and not refreshed afterwards.
            DateTaken = new DateTimeOffset(dt);
            this.filePath = path;
        }

        /// <summary>
        /// 作成日
        /// </summary>
        public DateTimeOffset DateTaken { get; set; }


        /// <summary>
        /// 横幅
        /// </summary>
        public int Width
        {
            get
            {
                int width = 0;
                // Each read reopens and decodes the file, so the file must still exist at this
                // path and only the first frame's size is returned.
                using (System.IO.FileStream stream = new System.IO.FileStream(this.filePath, System.IO.FileMode.Open))
                {
                    System.Windows.Media.Imaging.BitmapDecoder decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(stream
                        , System.Windows.Media.Imaging.BitmapCreateOptions.None
                        , System.Windows.Media.Imaging.BitmapCacheOption.Default);
                    width = decoder.Frames[0].PixelWidth;
                }
                return width;
            }
        }
        /// <summary>
        /// 高さ
        /// </summary>
        public int Height
        {
            get
            {
                int height = 0;
                using (System.IO.FileStream stream = new System.IO.FileStream(this.filePath, System.IO.FileMode.Open))
                {
                    System.Windows.Media.Imaging.BitmapDecoder decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(stream
                        , System.Windows.Media.Imaging.BitmapCreateOptions.None
                        , System.Windows.Media.Imaging.BitmapCacheOption.Default);
                    height = decoder.Frames[0].PixelHeight;
                }
                return height;
            }
        }
    }

    /// <summary>
    /// SortageItemContentProperitiesクラス
    /// </summary>
    public sealed class StorageItemContentProperties
    {
        private ImageProperties imageProp = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path"></param>
        public StorageItemContentProperties(string path)
        {
            // Image properties are built for every StorageFile at construction, so the creation
            // time is read even for files that are not images.
            this.imageProp = new ImageProperties(path);
        }

        /// <summary>
        /// イメージを取得
        /// </summary>
        /// <returns></returns>
        public ImageProperties GetImagePropertiesAsync()
        {
            return this.imageProp;
        }
    }
}
#endregion

#region WindowsRuntimeStorageExtensionsMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public static class WindowsRuntimeStorageExtensions
    {
        public static Stream OpenStreamForWriteAsync(this IStorageFile windowsRuntimeFile)
        {
            return new FileStream(windowsRuntimeFile.Path, System.IO.FileMode.Create);
        }
    }
}
#endregion

#region StorageFileMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
    /// IStorageFileクラス
    /// </summary>
    public sealed class StorageFile : IStorageFile
    {
        // " と ) は絶対に使えない
        const string failerPrefixName = "(";
        const string failerSuffixName = ")";

        System.Uri orgUri;
        string fullPath = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="newFullPath"></param>
        public StorageFile(string newFullPath)
        {
            this.fullPath = newFullPath;
            this.Init();
        }

        public StorageFile(System.Uri newUriPath)
        {
            this.orgUri = newUriPath;
            this.fullPath = newUriPath.LocalPath;
            this.Init();
        }

        /// <summary>
        /// 各データの初期化
        /// </summary>
        private void Init()
        {
            this.ItemProp = new StorageItemContentProperties(fullPath);
        }

        #region IStorageFileの実装
        /// <summary>
        /// コンテントタイプを取得
        /// </summary>
        public string ContentType
        {
            get
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(this.fullPath);
                string contentType = "application/unknown";
                // Looks up the lower-cased extension, such as ".png", under HKEY_CLASSES_ROOT. If
                // there is no key or no Content Type value, "application/unknown" is returned.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(fi.Extension.ToLower());
                if (key != null)
                {
                    object value = key.GetValue("Content Type");
                    if (value != null)
                    {
                        contentType = value.ToString();
                    }
                }
                return contentType;
            }
        }

        public DateTimeOffset DateCreated
        {
            get { return System.IO.File.GetCreationTime(fullPath); }
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(this.fullPath); }
        }

        public string Path
        {
            get { return this.fullPath; }
        }

        public UInt64 Length
        {
            get
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(this.fullPath);
                return (ulong)fi.Length;
            }
        }

        public string DisplayName
        {
            get
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(this.fullPath);
                // Cuts the extension off the file name, so "a.b.txt" gives "a.b", and a name with
                // no extension is returned whole.
                return fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);
            }
        }

        public string FileType
        {
            get
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(this.fullPath);
                return fi.Extension;
            }
        }

        private StorageItemContentProperties ItemProp
        {
            get;
            set;
        }

        public StorageItemContentProperties Properties
        {
            get { return this.ItemProp; }
        }

        public StorageFile CopyAsync(IStorageFolder destinationFolder, string desiredNewName, NameCollisionOption option)
        {
            StorageFile storeFile;

            StorageFolder destFolder = (StorageFolder)destinationFolder;
            // The new name is combined with the destination folder path; the destination must be a
            // StorageFolder, or the cast throws.
            string strNewPath = System.IO.Path.Combine(destFolder.Path, desiredNewName);
            if (option == NameCollisionOption.GenerateUniqueName)
            {
                System.IO.IOException exOld = null;
                try
                {
                    System.IO.File.Copy(this.fullPath, strNewPath, false);
                    storeFile = new StorageFile(strNewPath);
                }
                catch (System.IO.IOException ex)
                {
                    // The IOException is rethrown unless the target exists, so only a name
                    // collision leads to numbered retries.
                    if (!System.IO.File.Exists(strNewPath)) { throw; }
                    exOld = ex;
                    // 別名で試行
                    string baseName = System.IO.Path.GetFileNameWithoutExtension(desiredNewName);
                    string extname = System.IO.Path.GetExtension(desiredNewName);

                    // たまたまファイルがない場合は 最初には成功するので再生成
                    for (int i = 1; i < int.MaxValue; i++)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(baseName);
                        sb.Append(failerPrefixName);
                        sb.Append(i);
                        sb.Append(failerSuffixName);
                        sb.Append(extname);

                        strNewPath = System.IO.Path.Combine(destFolder.Path, sb.ToString());
                        try
                        {
                            System.IO.File.Copy(this.fullPath, strNewPath, false);
                            storeFile = new StorageFile(strNewPath);
                        }
                        catch (System.IO.IOException retryEx)
                        {
                            if (!System.IO.File.Exists(strNewPath)) { throw; }
                            exOld = retryEx;
                            continue;
                        }
                        return storeFile;
                    }
                    // 終了できなかった場合は 最後に発生した実質例外を再スローする
                    throw exOld;
                }
            }
            else
            {
                // 同じ場合は上書き
                System.IO.File.Copy(this.fullPath, strNewPath, true);
                return new StorageFile(strNewPath);
            }
            // Reached only when the first copy under GenerateUniqueName succeeded without a
            // collision.
            return storeFile;
        }

        public void DeleteAsync()
        {
            System.IO.File.Delete(this.fullPath);
        }

        public void DeleteAsync(StorageDeleteOption option)
        {
            // The option has no effect; the file is deleted in the same way as by the overload
            // without it.
            System.IO.File.Delete(this.fullPath);
        }

        public static StorageFile GetFileFromApplicationUriAsync(System.Uri uri)
        {
            // Uses the local path of the URI, so it only resolves URIs that map to a file path.
            return new StorageFile(uri);
        }

        public static StorageFile GetFileFromPathAsync(string path)
        {
            return new StorageFile(path);
        }

        public IRandomAccessStream OpenAsync(FileAccessMode accessMode)
        {
            // Read returns the same read-only stream as OpenReadAsync; any other mode opens the
            // file for writing.
            if (accessMode == FileAccessMode.Read)
            {
                return this.OpenReadAsync();
            }

            IRandomAccessStream a = null;

            // FileMode.Create empties an existing file or creates a new one, so opening for write
            // always starts at zero length.
            FileStream s = System.IO.File.Open(this.fullPath, FileMode.Create, FileAccess.Write);
            a = new IRandomAccessStream();
            a.InternalStream = s;
            return a;
        }

        public IRandomAccessStreamWithContentType OpenReadAsync()
        {
            IRandomAccessStreamWithContentType ire;

            FileStream s = System.IO.File.OpenRead(this.fullPath);
            ire = new IRandomAccessStreamWithContentType();
            ire.InternalStream = s;

            return ire;
        }

        public IInputStream OpenSequentialReadAsync()
        {
            PortingInputStream p;

            // The returned wrapper owns the FileStream, so disposing it, or a DataReader over it,
            // closes the file.
            FileStream s = System.IO.File.OpenRead(this.fullPath);
            p = new PortingInputStream();
            p.InternalStream = s;
            return p;
        }
        #endregion
    }
}
#endregion

#region StorageFolderMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
    /// ディレクトリクラス
    /// </summary>
    public sealed class StorageFolder : IStorageFolder
    {
        // " と ) は絶対に使えない
        const string failerPrefixName = "(";
        const string failerSuffixName = ")";

        string directoryPath = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path"></param>
        public StorageFolder(string path)
        {
            this.directoryPath = path;

            // Appends a backslash unless the path already ends with a separator, so child paths
            // can be built by simple concatenation.
            if (!path.EndsWith("\\") && !path.EndsWith("/"))
            {
                this.directoryPath += "\\";
            }
        }

        #region IStorageFolderの実装
        /// <summary>
        /// フォルダ名を取得
        /// </summary>
        public string Name
        {
            // Because directoryPath ends with a separator, GetDirectoryName returns the whole path
            // without that separator: "C:\a\b\" gives "C:\a\b".
            get { return System.IO.Path.GetDirectoryName(this.directoryPath); }
        }

        /// <summary>
        /// パスを取得
        /// </summary>
        public string Path
        {
            get { return this.directoryPath; }
        }

        /// <summary>
        /// ファイルを作成
        /// </summary>
        /// <param name="desiredName">名前</param>
        /// <returns></returns>
        public StorageFile CreateFileAsync(string desiredName)
        {
            // 存在してもエラーにはならない
            string path = this.directoryPath + desiredName;

            // Only the path is built here; no file exists on disk until a stream is opened for
            // writing.
            return new StorageFile(path);
        }

        /// <summary>
        /// ファイルを作成
        /// </summary>
        /// <param name="desiredName">名前</param>
        /// <param name="options">ファイルが存在する時のオプション</param>
        /// <returns></returns>
        public StorageFile CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            string path = this.directoryPath + desiredName;

            StorageFile ret;
            switch (options)
            {
                case CreationCollisionOption.OpenIfExists:
                    {
                        // 存在 → そのまま開く
                        if (System.IO.File.Exists(path))
                        {
                            ret = new StorageFile(path);
                        }
                        else
                        {
                            // 存在しない
                            // using is required to close FileStream
                            using (System.IO.File.Create(path)) { }

                            ret = new StorageFile(path);
                        }
                        break;
                    }
                // File.Create cuts an existing file to zero length, so its old contents are lost.
                case CreationCollisionOption.ReplaceExisting:
                    {
                        // 存在 → 入替
                        // 存在しない → 生成
                        // using is required to close FileStream
                        using (System.IO.File.Create(path)) { }

                        ret = new StorageFile(path);
                        break;
                    }
                case CreationCollisionOption.FailIfExists:
                    {
                        // using is required to close FileStream
                        using (System.IO.File.Open(path, System.IO.FileMode.CreateNew)) { }

                        ret = new StorageFile(path);
                        break;
                    }
                case CreationCollisionOption.GenerateUniqueName:
                    {
                        // 存在 → 別名で生成
                        // 存在しない → 生成
                        System.IO.IOException exOld = null;
                        try
                        {
                            using (System.IO.FileStream strm = System.IO.File.Open(path, System.IO.FileMode.CreateNew)) { }
                            ret = new StorageFile(path);
                        }
                        catch (System.IO.IOException ex)
                        {
                            // Only a collision, meaning the file now exists, leads to numbered
                            // retries; any other IOException is rethrown.
                            if (!System.IO.File.Exists(path)) { throw; }
                            exOld = ex;
                            // 別名で試行
                            string baseName = System.IO.Path.GetFileNameWithoutExtension(desiredName);
                            string extname = System.IO.Path.GetExtension(desiredName);

                            // たまたまファイルがない場合は 最初には成功するので再生成
                            for (int i = 1; i < int.MaxValue; i++)
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(baseName);
                                sb.Append(failerPrefixName);
                                sb.Append(i);
                                sb.Append(failerSuffixName);
                                sb.Append(extname);

                                path = System.IO.Path.Combine(this.directoryPath, sb.ToString());
                                try
                                {
                                    using (System.IO.FileStream strm = System.IO.File.Open(path, System.IO.FileMode.CreateNew)) { }
                                    ret = new StorageFile(path);
                                }
                                catch (System.IO.IOException oex)
                                {
                                    if (!System.IO.File.Exists(path)) { throw; }
                                    exOld = oex;
                                    continue;
                                }
                                return ret;
                            }
                            // 終了できなかった場合は 最後に発生した実質例外を再スローする
                            throw exOld;
                        }
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
            }

            return ret;
        }

        /// <summary>
        /// フォルダを取得
        /// </summary>
        /// <param name="name">フォルダ名</param>
        /// <returns>フォルダ</returns>
        public StorageFolder GetFolderAsync(string name)
        {
            // No existence check is made, so the returned folder may point to a directory that
            // does not exist.
            string newPath = this.directoryPath + name;
            StorageFolder ret = new StorageFolder(newPath);
            return ret;
        }

        /// <summary>
        /// フォルダを作成
        /// </summary>
        /// <param name="desiredName">フォルダ名</param>
        /// <param name="options">フォルダが存在していた場合の動作</param>
        /// <returns></returns>
        public StorageFolder CreateFolderAsync(string desiredName, CreationCollisionOption options)
        {
            // Returns the folder whether it was just created or already existed.
            string path = this.directoryPath + desiredName;

            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            return new StorageFolder(path);
        }

        /// <summary>
        /// 削除
        /// </summary>
        /// <param name="option"></param>
        public void DeleteAsync(StorageDeleteOption option)
        {
            // Tries a recursive delete up to 8 times with no pause between tries, and rethrows the
            // exception from the eighth failure. The first success stops the loop.
            for (int i = 0; i < 8; i++)
            {
                try
                {
                    System.IO.Directory.Delete(this.directoryPath, true);
                    break;
                }
                catch (Exception)
                {
                    if (i < 7)
                    {
                        continue;
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// ファイルを取得
        /// </summary>
        /// <param name="name">ファイル名</param>
        /// <returns>ファイル</returns>
        public StorageFile GetFileAsync(string name)
        {
            string path = this.directoryPath + name;
            // Unlike CreateFileAsync, the file must already exist, or FileNotFoundException is
            // thrown with the full path as its message.
            if (!System.IO.File.Exists(path))
            {
                throw new System.IO.FileNotFoundException(path);
            }

            return new StorageFile(path);
        }

        /// <summary>
        /// ファイル一覧を取得
        /// </summary>
        /// <returns>ファイル一覧</returns>
        public ReadOnlyCollection<StorageFile> GetFilesAsync()
        {
            System.Collections.Generic.List<StorageFile> lc = new System.Collections.Generic.List<StorageFile>();

            // Lists only files directly inside this folder, in the order Directory.GetFiles
            // returns them.
            string[] paths = System.IO.Directory.GetFiles(this.directoryPath);
            for (int i = 0; i < paths.Length; i++)
            {
                lc.Add(new StorageFile(paths[i]));
            }
            ReadOnlyCollection<StorageFile> sfile = new System.Collections.ObjectModel.ReadOnlyCollection<StorageFile>(lc);

            return sfile;
        }

        public static StorageFolder GetFolderFromPathAsync(string path)
        {
            return new StorageFolder(path);
        }

        /// <summary>
        /// フォルダ一覧を取得
        /// </summary>
        /// <returns>フォルダ一覧</returns>
        public ReadOnlyCollection<StorageFolder> GetFoldersAsync()
        {
            System.Collections.Generic.List<StorageFolder> lc = new System.Collections.Generic.List<StorageFolder>();

            // Lists only the immediate subfolders, each given a trailing separator by the
            // StorageFolder constructor.
            string[] paths = System.IO.Directory.GetDirectories(this.directoryPath);
            for (int i = 0; i < paths.Length; i++)
            {
                lc.Add(new StorageFolder(paths[i]));
            }

            ReadOnlyCollection<StorageFolder> sfile = new System.Collections.ObjectModel.ReadOnlyCollection<StorageFolder>(lc);

            return sfile;
        }
        #endregion
    }

}
#endregion

#region WindowsRuntimeStreamExtensionsMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
    /// MoveOut/RegainおよびFileMaintenanceManagerで使用
    /// </summary>
    //WindowsRuntimeを拡張する
    public static class WindowsRuntimeStreamExtensions
    {
        public static System.IO.Stream AsStreamForRead(this IInputStream windowsRuntimeStream)
        {
            // Returns the wrapped FileStream itself, so closing either object closes the same
            // file. A stream that is not a PortingInputStream gives null here and fails.
            PortingInputStream sinfo = windowsRuntimeStream as PortingInputStream;
            return sinfo.InternalStream;
        }
    }
}
#endregion


#region DataReaderMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
    /// DataReader
    /// </summary>
    public sealed class DataReader : IDisposable
    {
        private IInputStream internalStream = null;
        private IBuffer internalBuffer = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="inputStream"></param>
        public DataReader(IInputStream inputStream)
        {
            this.internalStream = inputStream;
            this.internalBuffer = null;
        }

        public void Dispose()
        {
            // Disposing the reader also closes the input stream it was given.
            this.internalStream.Dispose();
            this.internalBuffer = null;
        }

        /// <summary>
        /// 同期読み取り
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public uint LoadAsync(uint count)
        {
            // The buffer is allocated at the full count even if fewer bytes are read, so its
            // Length can exceed the returned count.
            Byte[] buf = new Byte[count];
            PortingInputStream p = this.internalStream as PortingInputStream;
            int ret = p.InternalStream.Read(buf, 0, (int)count);
            // At end of stream, Read returns 0 and the previously loaded buffer is kept.
            if (ret > 0)
            {
                this.internalBuffer = new PortingBuffer(buf);
            }

            return (uint)ret;
        }

        /// <summary>
        /// string文字列を読み取り
        /// </summary>
        /// <param name="codeUnitCount"></param>
        /// <returns></returns>
        public string ReadString(uint codeUnitCount)
        {
            string value = null;
            if (this.internalBuffer == null)
            {
                // ReadString needs LoadAsync to have read at least one byte first.
                throw new MCNPortBaseException();
            }

            PortingBuffer b = this.internalBuffer as PortingBuffer;

            // codeUnitCount counts UTF-8 bytes of the loaded buffer, as LoadAsync returns them. A
            // count past the buffer throws ArgumentOutOfRangeException.
            value = System.Text.Encoding.UTF8.GetString(b.Buffer, 0, (int)codeUnitCount);
            return value;
        }
    }
}
#endregion

#region DataWriterMemberクラス
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public sealed class DataWriter : IDisposable
    {
        private IOutputStream internalStream = null;
        private IBuffer internalBuffer = null;

        public DataWriter(IOutputStream outputStream)
        {
            this.internalStream = outputStream;
        }

        /// <summary>
        /// Disposing the writer also disposes the output stream it was given.
        /// </summary>
        public void Dispose() { this.internalStream.Dispose(); }

        /// <summary>
        /// 永続化を意味するがPortingInputStreamクラスが0で初期化している必要がある
        /// 初期化が確実ではないためここでメモリ上にあるとみなして適切に処理して良いものか
        /// </summary>
        /// <returns>成功／失敗</returns>
        public bool Flush()
        {
            PortingOutputStream p = this.internalStream as PortingOutputStream;
            // The stream must be a PortingOutputStream, or the cast gives null and this throws.
            return p.Flush();
        }

        /// <summary>
        /// バッファを内部ストリームに書き込み
        /// </summary>
        public void StoreAsync()
        {
            // Writes the bytes from the most recent WriteString. Calling this before any
            // WriteString throws NullReferenceException, because no buffer exists yet.
            PortingOutputStream p = this.internalStream as PortingOutputStream;
            PortingBuffer b = this.internalBuffer as PortingBuffer;
            p.InternalStream.Write(b.Buffer, 0, (int)b.Length);
        }

        /// <summary>
        /// string文字列を出力
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public uint WriteString(string value)
        {
            Byte[] buf;
            //ファイルのエンコードが途中でANSI変更したりしていたのでUTF8を指定しないと作られたファイルが壊れるので注意
            buf = System.Text.Encoding.UTF8.GetBytes(value);
            // Each call replaces the pending buffer, so only the last string written before
            // StoreAsync reaches the stream.
            this.internalBuffer = new PortingBuffer(buf);

            // Returns the UTF-8 byte count, not the character count; for example, "あ" returns 3.
            return this.internalBuffer.Length;
        }
    }
}
#endregion

#endregion

#endregion
