// Wire formats of the note server replacement: the JSON it writes, and the form-urlencoded and
// multipart/form-data bodies the client (RestControle) sends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Stubs.Server
{
    /// <summary>
    /// A JSON object written in member order. Null members are left out; values are strings,
    /// integers, nested objects or lists of objects (the client reads every array item as an object).
    /// </summary>
    public class Json
    {
        private readonly List<KeyValuePair<string, object>> members = new List<KeyValuePair<string, object>>();

        public Json Add(string name, object value)
        {
            if (value != null)
            {
                this.members.Add(new KeyValuePair<string, object>(name, value));
            }
            return this;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb, this);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, object value)
        {
            if (value is Json)
            {
                sb.Append('{');
                string delimiter = "";
                foreach (KeyValuePair<string, object> member in ((Json)value).members)
                {
                    sb.Append(delimiter);
                    WriteString(sb, member.Key);
                    sb.Append(':');
                    Write(sb, member.Value);
                    delimiter = ",";
                }
                sb.Append('}');
            }
            else if (value is string)
            {
                WriteString(sb, (string)value);
            }
            else if (value is IEnumerable)
            {
                sb.Append('[');
                string delimiter = "";
                foreach (object item in (IEnumerable)value)
                {
                    sb.Append(delimiter);
                    Write(sb, item);
                    delimiter = ",";
                }
                sb.Append(']');
            }
            else
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                if (c == '"' || c == '\\')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < 0x20)
                {
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            sb.Append('"');
        }
    }

    /// <summary>A file part of a multipart body: its (escaped) file name and bytes.</summary>
    public class Upload
    {
        public string Name;
        public byte[] Data;
    }

    /// <summary>The fields of one request, from a form-urlencoded or a multipart body.</summary>
    public class Request
    {
        private static readonly Regex NameRegex = new Regex("(?:^|;)\\s*name=\"([^\"]*)\"", RegexOptions.IgnoreCase);
        private static readonly Regex FileNameRegex = new Regex(";\\s*filename=\"([^\"]*)\"", RegexOptions.IgnoreCase);

        public string Path;
        public readonly Dictionary<string, List<string>> Fields = new Dictionary<string, List<string>>();
        public readonly Dictionary<string, Upload> Files = new Dictionary<string, Upload>();

        public static Request Read(HttpListenerRequest http)
        {
            Request rq = new Request();
            rq.Path = http.Url.AbsolutePath;
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                http.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string contentType = http.ContentType ?? "";
            Match boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && boundary.Success)
            {
                rq.ReadMultipart(body, boundary.Groups[1].Value);
            }
            else
            {
                rq.ReadForm(Encoding.UTF8.GetString(body));
            }
            foreach (string key in http.QueryString.AllKeys)
            {
                if (key != null)
                {
                    rq.AddField(key, http.QueryString[key]);
                }
            }
            return rq;
        }

        public string Get(string key)
        {
            List<string> values;
            return this.Fields.TryGetValue(key, out values) ? values[0] : null;
        }

        public List<string> GetAll(string key)
        {
            List<string> values;
            return this.Fields.TryGetValue(key, out values) ? values : new List<string>();
        }

        public long Long(string key, long defaultValue)
        {
            long value;
            return long.TryParse(this.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>A required integer field: a missing or malformed one is a parameter error (400).</summary>
        public long Id(string key)
        {
            long value;
            if (!long.TryParse(this.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new ApiError(400, StubServer.RcParam, "invalid parameter", key);
            }
            return value;
        }

        public Upload File(string key)
        {
            Upload file;
            return this.Files.TryGetValue(key, out file) ? file : null;
        }

        private void AddField(string key, string value)
        {
            List<string> values;
            if (!this.Fields.TryGetValue(key, out values))
            {
                values = new List<string>();
                this.Fields.Add(key, values);
            }
            values.Add(value);
        }

        private void ReadForm(string body)
        {
            foreach (string pair in body.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                this.AddField(Uri.UnescapeDataString(key.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' ')));
            }
        }

        // Parts are cut at each "--boundary". A part's headers end at the first blank line; its
        // body runs to the next boundary less one CRLF. A null file from the client is a name-only
        // part with nothing after the blank line, so it reads as an empty field.
        private void ReadMultipart(byte[] body, string boundary)
        {
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] blankLine = Encoding.ASCII.GetBytes("\r\n\r\n");
            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
                {
                    break;
                }
                int next = IndexOf(body, delimiter, start);
                int end = next < 0 ? body.Length : next;
                if (start + 1 < end && body[start] == '\r' && body[start + 1] == '\n')
                {
                    start += 2;
                }
                int headerEnd = IndexOf(body, blankLine, start);
                if (headerEnd < 0 || headerEnd > end)
                {
                    headerEnd = end;
                }
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                int dataStart = Math.Min(headerEnd + blankLine.Length, end);
                int dataEnd = end;
                if (dataEnd - dataStart >= 2 && body[dataEnd - 2] == '\r' && body[dataEnd - 1] == '\n')
                {
                    dataEnd -= 2;
                }
                string name = null;
                string fileName = null;
                foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                    {
                        string disposition = line.Substring(line.IndexOf(':') + 1).Trim();
                        Match nameMatch = NameRegex.Match(disposition);
                        Match fileMatch = FileNameRegex.Match(disposition);
                        name = nameMatch.Success ? nameMatch.Groups[1].Value : null;
                        fileName = fileMatch.Success ? fileMatch.Groups[1].Value : null;
                    }
                }
                if (name != null)
                {
                    if (fileName != null)
                    {
                        byte[] data = new byte[dataEnd - dataStart];
                        Buffer.BlockCopy(body, dataStart, data, 0, data.Length);
                        this.Files[name] = new Upload { Name = fileName, Data = data };
                    }
                    else
                    {
                        this.AddField(name, Encoding.UTF8.GetString(body, dataStart, dataEnd - dataStart));
                    }
                }
                pos = next;
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = Math.Max(from, 0); i <= data.Length - pattern.Length; i++)
            {
                if (data[i] != pattern[0])
                {
                    continue;
                }
                int k = 1;
                while (k < pattern.Length && data[i + k] == pattern[k])
                {
                    k++;
                }
                if (k == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>An answer other than plain success: HTTP status, returnCode and message.</summary>
    public class ApiError : Exception
    {
        public readonly int Http;
        public readonly int Code;
        public readonly string Item;

        public ApiError(int http, int code, string message, string item = "")
            : base(message)
        {
            this.Http = http;
            this.Code = code;
            this.Item = item;
        }
    }
}
