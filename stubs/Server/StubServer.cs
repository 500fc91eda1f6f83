// Stands in for the cloud note server the client talks to through Control/Rest/RestControle.cs
// (base URL DDCCode.URI_DDC_SERVER, paths /front/api/v1/...), which can't be had. It serves every
// endpoint RestControle calls, plus the Digibook servicer's saveconfirm, and keeps its data in
// memory with files under a temporary folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Stubs.Server
{
    /// <summary>
    /// The note server replacement. Users are given as "mail:password"; each has one drawer and
    /// one binder from the start. Storage is counted in KB.
    /// </summary>
    public class StubServer : IDisposable
    {
        public const int DefaultPort = 18080;
        public const string BasicCourseId = "1";
        public const string DigibookServicerId = "1";

        internal const int RcParam = 1001;
        private const int RcAuth = 2101;
        private const int RcNoneTarget = 2102;
        private const int RcNoneDrawer = 2103;
        private const int RcNoneBinder = 2104;
        private const int RcNoneNotebook = 2105;
        private const int RcNoneAttachment = 2106;
        private const int RcNoneTag = 2108;
        private const int RcUpdateConflict = 2203;
        private const int RcCreateNumLimit = 2204;
        private const int RcStorageAmountUsed = 2206;
        private const int RcRegistedTagText = 2207;

        private const string ApiPrefix = "/front/api/v1/";
        private const string DigibookPath = "/digibook/";
        private const string DateFormat = "yyyy/MM/dd HH:mm:ss";
        // The client's own caps (Numbering): 20000 notebooks, 1000 tags.
        private const int NotebookLimit = 20000;
        private const int TagLimit = 1000;
        private const long BasicStorageKB = 2L * 1024 * 1024;
        private const long PaidStorageKB = 20L * 1024 * 1024;

        private readonly object sync = new object();
        private readonly Dictionary<string, User> users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private HttpListener listener;
        private Thread loop;
        private long lastId;

        public StubServer(int port, params string[] mailPasswords)
        {
            this.Port = port;
            this.DataDirectory = Path.Combine(Path.GetTempPath(), "StubServer_" + Guid.NewGuid().ToString("N"));
            foreach (string entry in mailPasswords)
            {
                int colon = entry.IndexOf(':');
                if (colon <= 0)
                {
                    throw new ArgumentException("user must be mail:password", "mailPasswords");
                }
                string mail = entry.Substring(0, colon);
                string now = Now();
                User user = new User { Id = this.NextId(), Mail = mail, PwdHash = Sha256Hex(entry.Substring(colon + 1)) };
                user.Name = mail.Split('@')[0];
                Drawer drawer = new Drawer { Id = this.NextId(), Title = "Drawer", CreateDate = now, UpdateDate = now };
                drawer.Binders.Add(new Binder { Id = this.NextId(), Title = "Binder", CreateDate = now, UpdateDate = now });
                user.Drawers.Add(drawer);
                this.users[mail] = user;
            }
        }

        public int Port { get; private set; }

        /// <summary>The value for the client's URI_DDC_SERVER (no trailing slash).</summary>
        public string BaseUrl
        {
            get { return "http://localhost:" + this.Port; }
        }

        /// <summary>The temporary folder that holds the uploaded files.</summary>
        public string DataDirectory { get; private set; }

        public void Start()
        {
            Directory.CreateDirectory(this.DataDirectory);
            this.listener = new HttpListener();
            this.listener.Prefixes.Add(this.BaseUrl + "/");
            this.listener.Start();
            this.loop = new Thread(this.Listen) { IsBackground = true, Name = "StubServer" };
            this.loop.Start();
        }

        public void Stop()
        {
            if (this.listener == null)
            {
                return;
            }
            this.listener.Close();
            this.loop.Join(5000);
            this.listener = null;
            try
            {
                Directory.Delete(this.DataDirectory, true);
            }
            catch (IOException)
            {
            }
        }

        public void Dispose()
        {
            this.Stop();
        }

        /// <summary>Sets a user's course; the only way another course than the basic one ("1") is answered.</summary>
        public void SetCourse(string mail, string courseId)
        {
            lock (this.sync)
            {
                this.users[mail].CourseId = courseId;
            }
        }

        #region HTTP
        private void Listen()
        {
            HttpListener http = this.listener;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = http.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => this.Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                Request rq = Request.Read(context.Request);
                object answer;
                int http = 200;
                try
                {
                    lock (this.sync)
                    {
                        answer = this.Dispatch(rq);
                        if (answer is FileInfo)
                        {
                            answer = File.ReadAllBytes(((FileInfo)answer).FullName);
                        }
                    }
                }
                catch (ApiError e)
                {
                    http = e.Http;
                    answer = Envelope(e.Code, e.Message, e.Item, null);
                }
                catch (Exception e)
                {
                    http = 500;
                    answer = Envelope(9999, e.Message, "", null);
                }
                response.StatusCode = http;
                byte[] bytes;
                if (answer is byte[])
                {
                    response.ContentType = "application/octet-stream";
                    bytes = (byte[])answer;
                }
                else
                {
                    string text = answer.ToString();
                    response.ContentType = text.StartsWith("<") ? "text/html; charset=utf-8" : "application/json; charset=utf-8";
                    bytes = Encoding.UTF8.GetBytes(text);
                }
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.OutputStream.Close();
            }
            catch (Exception)
            {
                try
                {
                    response.Abort();
                }
                catch (Exception)
                {
                }
            }
        }

        private static Json Envelope(int code, string message, string item, Json result)
        {
            Json status = new Json().Add("returnCode", code).Add("returnMessage", message)
                .Add("errorDetailCode", code == 0 ? "" : code.ToString(CultureInfo.InvariantCulture)).Add("errorItem", item);
            return new Json().Add("status", status).Add("result", result);
        }

        private object Dispatch(Request rq)
        {
            if (rq.Path.StartsWith(DigibookPath, StringComparison.Ordinal))
            {
                return this.Digibook(rq);
            }
            if (!rq.Path.StartsWith(ApiPrefix, StringComparison.Ordinal))
            {
                throw new ApiError(404, RcNoneTarget, "unknown path");
            }
            string api = rq.Path.Substring(ApiPrefix.Length).TrimEnd('/');
            if (api == "authentication/auth")
            {
                return Envelope(0, "", "", this.Login(rq));
            }
            Session session;
            string authKey = rq.Get("authKey");
            if (authKey == null || !this.sessions.TryGetValue(authKey, out session))
            {
                throw new ApiError(403, RcAuth, "authentication error", "authKey");
            }
            User user = session.User;
            object result;
            switch (api)
            {
                case "authentication/confirm": result = new Json(); break;
                case "authentication/logout": this.sessions.Remove(authKey); result = new Json(); break;
                case "drawer/list": result = this.DrawerList(user); break;
                case "drawer/regist": result = this.RegistDrawer(rq, user); break;
                case "binder/list": result = this.BinderList(rq, user); break;
                case "binder/regist": result = this.RegistBinder(rq, user); break;
                case "notebook/list": result = this.NotebookList(rq, user); break;
                case "notebook/detail": result = this.NotebookDetail(rq, user); break;
                case "notebook/regist": result = this.RegistNotebook(rq, user); break;
                case "notebook/update": result = this.UpdateNotebook(rq, user); break;
                case "notebook/updateProperty": result = this.UpdateNotebookProperty(rq, user); break;
                case "notebook/delete": result = this.DeleteNotebook(rq, user); break;
                case "notebook/writingPage": result = this.WritingPage(rq, user); break;
                case "attachement/file": result = this.AttachmentFile(rq, user); break;
                case "attachement/property": result = this.AttachmentProperty(rq, user); break;
                case "attachement/thumbnail": result = this.Thumbnail(rq, user); break;
                case "attachement/thumbnailRegist": result = this.RegistThumbnail(rq, user); break;
                case "tag/list": result = TagList(user); break;
                case "tag/regist": result = this.RegistTag(rq, user); break;
                case "tag/update": result = this.UpdateTag(rq, user); break;
                case "tag/delete": result = this.DeleteTag(rq, user); break;
                case "search/notebookSearch": result = this.SearchNotebook(rq, user); break;
                case "search/tagSearch": result = this.SearchTag(rq, user); break;
                case "accountuser/userInfo": result = this.UserInfo(user); break;
                case "servicer/list": result = this.ServicerList(); break;
                default: throw new ApiError(404, RcNoneTarget, "unknown path");
            }
            return result is FileInfo ? result : Envelope(0, "", "", (Json)result);
        }
        #endregion

        #region Authentication, account, servicer
        private Json Login(Request rq)
        {
            string mail = rq.Get("mailaddress");
            string pwd = rq.Get("pwd");
            if (string.IsNullOrEmpty(mail) || string.IsNullOrEmpty(pwd))
            {
                throw new ApiError(400, RcParam, "mailaddress and pwd are required", string.IsNullOrEmpty(mail) ? "mailaddress" : "pwd");
            }
            User user;
            if (!this.users.TryGetValue(mail, out user) || !string.Equals(user.PwdHash, pwd, StringComparison.OrdinalIgnoreCase))
            {
                throw new ApiError(403, RcAuth, "mail address or password is wrong");
            }
            // One key per user and application kind: a new login makes the previous key stale.
            string appType = rq.Get("apltype") ?? "";
            foreach (string stale in this.sessions.Where(s => s.Value.User == user && s.Value.AppType == appType).Select(s => s.Key).ToList())
            {
                this.sessions.Remove(stale);
            }
            string key = Guid.NewGuid().ToString("N");
            this.sessions.Add(key, new Session { User = user, AppType = appType });
            user.LastLoginDate = Now();
            return new Json().Add("authkey", key).Add("userId", user.Id);
        }

        private Json UserInfo(User user)
        {
            bool basic = user.CourseId == BasicCourseId;
            return new Json().Add("userId", user.Id).Add("userName", user.Name).Add("mailaddress", user.Mail)
                .Add("storageUsage", ToKB(this.UsedBytes(user))).Add("storageSize", StorageKB(user))
                .Add("lastLoginDate", user.LastLoginDate).Add("status", 0)
                .Add("courseId", user.CourseId).Add("courseName", basic ? "Basic" : "Premium");
        }

        private Json ServicerList()
        {
            Json digibook = new Json().Add("servicerId", long.Parse(DigibookServicerId)).Add("servicerName", "Digibook")
                .Add("servicerParam", this.BaseUrl + DigibookPath + "edit").Add("bootType", 0);
            return new Json().Add("servicer", new List<Json> { digibook });
        }

        // The Digibook servicer: "saveconfirm" (multipart userId, no authKey, answer without
        // envelope), and the page the browser posts the chosen notebooks to.
        private object Digibook(Request rq)
        {
            if (rq.Path.TrimEnd('/') == DigibookPath + "saveconfirm")
            {
                long userId = rq.Long("userId", 0);
                if (!this.users.Values.Any(u => u.Id == userId))
                {
                    throw new ApiError(403, RcAuth, "unknown user", "userId");
                }
                User owner = this.users.Values.First(u => u.Id == userId);
                if (owner.PhotobookSaveDate == null)
                {
                    return new Json().Add("existSaveData", "OFF").Add("expirationDate", "").Add("saveDataKind", "");
                }
                // The editor keeps what was posted to it as an automatic save for 30 days.
                string expiration = DateTime.ParseExact(owner.PhotobookSaveDate, DateFormat, CultureInfo.InvariantCulture).AddDays(30).ToString(DateFormat, CultureInfo.InvariantCulture);
                return new Json().Add("existSaveData", "ON").Add("expirationDate", expiration).Add("saveDataKind", "auto");
            }
            long count = rq.Long("notebookCount", 0);
            // The posted notebooks' drawer tells whose photobook the editor now holds.
            long drawerId = rq.Long("drawerId[0]", 0);
            User editor = this.users.Values.FirstOrDefault(u => u.Drawers.Any(d => d.Id == drawerId));
            if (editor != null)
            {
                editor.PhotobookSaveDate = Now();
            }
            StringBuilder page = new StringBuilder("<html><body><p>Photobook: ");
            page.Append(count).Append(" notebook(s), restart ").Append(WebUtility.HtmlEncode(rq.Get("restartFlag") ?? "")).Append("</p><ul>");
            for (int i = 0; i < count; i++)
            {
                page.Append("<li>").Append(WebUtility.HtmlEncode(rq.Get("notebookId[" + i + "]") ?? "")).Append("</li>");
            }
            return page.Append("</ul></body></html>").ToString();
        }
        #endregion

        #region Drawers and binders
        private Json DrawerList(User user)
        {
            List<Json> drawers = user.Drawers.Select(d => new Json().Add("drawerId", d.Id).Add("permission", 1)
                .Add("drawerTitle", d.Title).Add("createDate", d.CreateDate).Add("updateDate", d.UpdateDate)
                .Add("binderCount", d.Binders.Count).Add("sharedFlg", 0)).ToList();
            return new Json().Add("storageUsage", ToKB(this.UsedBytes(user))).Add("drawer", drawers);
        }

        private Json RegistDrawer(Request rq, User user)
        {
            string now = Now();
            Drawer drawer = new Drawer { Id = this.NextId(), Title = rq.Get("drawerTitle") ?? "", CreateDate = now, UpdateDate = now };
            user.Drawers.Add(drawer);
            return new Json().Add("drawerId", drawer.Id);
        }

        private Json BinderList(Request rq, User user)
        {
            Drawer drawer = FindDrawer(rq, user);
            List<Json> binders = drawer.Binders.Select(b => new Json().Add("binderId", b.Id).Add("binderTitle", b.Title)
                .Add("createDate", b.CreateDate).Add("updateDate", b.UpdateDate)
                .Add("notebookCount", b.Notebooks.Count).Add("totalPageNum", b.Notebooks.Sum(n => n.Pages.Count))).ToList();
            return new Json().Add("drawerId", drawer.Id).Add("binder", binders);
        }

        private Json RegistBinder(Request rq, User user)
        {
            Drawer drawer = FindDrawer(rq, user);
            string now = Now();
            Binder binder = new Binder { Id = this.NextId(), Title = rq.Get("binderTitle") ?? "", CreateDate = now, UpdateDate = now };
            drawer.Binders.Add(binder);
            return new Json().Add("binderId", binder.Id);
        }

        private static Drawer FindDrawer(Request rq, User user)
        {
            long id = rq.Id("drawerId");
            Drawer drawer = user.Drawers.FirstOrDefault(d => d.Id == id);
            if (drawer == null)
            {
                throw new ApiError(404, RcNoneDrawer, "drawer not found", "drawerId");
            }
            return drawer;
        }

        private static Binder FindBinder(Request rq, User user)
        {
            Drawer drawer = FindDrawer(rq, user);
            long id = rq.Id("binderId");
            Binder binder = drawer.Binders.FirstOrDefault(b => b.Id == id);
            if (binder == null)
            {
                throw new ApiError(404, RcNoneBinder, "binder not found", "binderId");
            }
            return binder;
        }
        #endregion

        #region Notebooks
        private Json NotebookList(Request rq, User user)
        {
            Binder binder = FindBinder(rq, user);
            return ListJson(rq.Long("drawerId", 0), binder.Id, binder.Notebooks);
        }

        private static Json ListJson(long drawerId, long binderId, IEnumerable<Notebook> notebooks)
        {
            List<Json> items = notebooks.Select(n => new Json().Add("notebookId", n.Id).Add("notebookTitle", n.Title)
                .Add("pageCount", n.Pages.Count).Add("createDate", n.CreateDate).Add("updateDate", n.UpdateDate)
                .Add("readDate", n.ReadDate).Add("syncDate", n.SyncDate)).ToList();
            return new Json().Add("drawerId", drawerId).Add("binderId", binderId).Add("notebook", items);
        }

        private static Notebook FindNotebook(Request rq, User user, out Binder binder)
        {
            binder = FindBinder(rq, user);
            long id = rq.Id("notebookId");
            Notebook notebook = binder.Notebooks.FirstOrDefault(n => n.Id == id);
            if (notebook == null)
            {
                throw new ApiError(404, RcNoneNotebook, "notebook not found", "notebookId");
            }
            return notebook;
        }

        private Json NotebookDetail(Request rq, User user)
        {
            Binder binder;
            Notebook notebook = FindNotebook(rq, user, out binder);
            notebook.ReadDate = Now();
            return NoteJson(rq.Long("drawerId", 0), binder.Id, notebook);
        }

        private static Json NoteJson(long drawerId, long binderId, Notebook n)
        {
            List<Json> pages = n.Pages.Select(p => new Json().Add("pageNo", p.PageNo)
                .Add("attachement", p.Attachments.Select(a => new Json().Add("contentsId", a.Id).Add("fileName", a.FileName).Add("fileType", a.FileType)).ToList())
                .Add("handWriting", p.HandWritings.Select(h => new Json().Add("handWritingContentsId", h.Id).Add("layerNo", h.LayerNo)
                    .Add("handWritingFileName", h.FileName).Add("handWritingFileType", h.FileType)).ToList())
                .Add("writingContentsId", p.Writing.Id).Add("writingFileName", p.Writing.FileName).Add("writingFileType", p.Writing.FileType)).ToList();
            return new Json().Add("drawerId", drawerId).Add("binderId", binderId).Add("notebookId", n.Id)
                .Add("notebookTitle", n.Title).Add("syncDate", n.SyncDate)
                .Add("tag", n.Tags.Select(t => new Json().Add("tagId", t)).ToList()).Add("page", pages);
        }

        private Json RegistNotebook(Request rq, User user)
        {
            Binder binder = FindBinder(rq, user);
            if (user.Drawers.Sum(d => d.Binders.Sum(b => b.Notebooks.Count)) >= NotebookLimit)
            {
                throw new ApiError(200, RcCreateNumLimit, "too many notebooks");
            }
            Notebook notebook = this.BuildNotebook(rq, user, null);
            string now = Now();
            notebook.Id = this.NextId();
            notebook.CreateDate = notebook.UpdateDate = notebook.ReadDate = notebook.SyncDate = now;
            binder.Notebooks.Add(notebook);
            binder.UpdateDate = now;
            return NoteJson(rq.Long("drawerId", 0), binder.Id, notebook);
        }

        private Json UpdateNotebook(Request rq, User user)
        {
            Binder binder;
            Notebook old = FindNotebook(rq, user, out binder);
            CheckSyncDate(rq, old);
            Notebook notebook = this.BuildNotebook(rq, user, old);
            notebook.Id = old.Id;
            notebook.CreateDate = old.CreateDate;
            notebook.ReadDate = old.ReadDate;
            notebook.UpdateDate = Now();
            notebook.SyncDate = NextSyncDate(old.SyncDate);
            binder.Notebooks[binder.Notebooks.IndexOf(old)] = notebook;
            // Files the new version no longer holds are dropped.
            HashSet<string> kept = new HashSet<string>(Contents(notebook).Select(c => c.Path).Where(p => p != null));
            foreach (Content c in Contents(old).Where(c => c.Path != null && !kept.Contains(c.Path)))
            {
                File.Delete(c.Path);
            }
            return NoteJson(rq.Long("drawerId", 0), binder.Id, notebook);
        }

        private Json UpdateNotebookProperty(Request rq, User user)
        {
            Binder binder;
            Notebook notebook = FindNotebook(rq, user, out binder);
            notebook.Title = rq.Get("notebookTitle") ?? "";
            notebook.UpdateDate = Now();
            notebook.SyncDate = NextSyncDate(notebook.SyncDate);
            return new Json();
        }

        private Json DeleteNotebook(Request rq, User user)
        {
            Binder binder;
            Notebook notebook = FindNotebook(rq, user, out binder);
            CheckSyncDate(rq, notebook);
            binder.Notebooks.Remove(notebook);
            foreach (Content c in Contents(notebook).Where(c => c.Path != null))
            {
                File.Delete(c.Path);
            }
            return new Json();
        }

        // A client whose syncDate is not the notebook's current one works on a stale copy.
        private static void CheckSyncDate(Request rq, Notebook notebook)
        {
            if (rq.Get("syncDate") != notebook.SyncDate)
            {
                throw new ApiError(200, RcUpdateConflict, "notebook was changed since syncDate", "syncDate");
            }
        }

        // Builds a notebook from a regist/update body. The attachment and handwriting indexes run
        // across the whole note and are split into pages by attachementCount[n] and
        // handWritingCount[n]. On update, an item with a contentsId keeps its file unless a new one
        // is sent; items left out are dropped.
        private Notebook BuildNotebook(Request rq, User user, Notebook old)
        {
            Dictionary<long, Content> oldContents = old == null ? new Dictionary<long, Content>() : Contents(old).ToDictionary(c => c.Id);
            List<string> written = new List<string>();
            try
            {
                Notebook n = new Notebook { Title = rq.Get("notebookTitle") ?? "" };
                int a = 0;
                int h = 0;
                for (int p = 0; rq.Get("pageNo[" + p + "]") != null; p++)
                {
                    string idx = "[" + p + "]";
                    Page page = new Page { PageNo = rq.Long("pageNo" + idx, 0) };
                    long attachCount = rq.Long("attachementCount" + idx, 0);
                    for (long k = 0; k < attachCount; k++, a++)
                    {
                        string ai = "[" + a + "]";
                        Content c = this.TakeContent(rq, "attachementFile" + ai, "contentsId" + ai, oldContents, written);
                        c.FileType = rq.Get("fileType" + ai) ?? "";
                        foreach (string prop in AttachmentProps)
                        {
                            c.Props[prop] = rq.Get(prop + ai) ?? "";
                        }
                        page.Attachments.Add(c);
                    }
                    long handCount = rq.Long("handWritingCount" + idx, 0);
                    for (long k = 0; k < handCount; k++, h++)
                    {
                        string hi = "[" + h + "]";
                        Content c = this.TakeContent(rq, "handWritingFile" + hi, "handWritingContentsId" + hi, oldContents, written);
                        c.LayerNo = rq.Long("layerNo" + hi, 0);
                        c.FileType = rq.Get("handWritingFileType" + hi) ?? "";
                        page.HandWritings.Add(c);
                    }
                    page.Writing = this.TakeContent(rq, "writingText" + idx, "writingContentsId" + idx, oldContents, written);
                    page.Writing.FileType = rq.Get("writingFileType" + idx) ?? "";
                    n.Pages.Add(page);
                }
                long tagCount = rq.Long("tagCount", 0);
                for (int k = 0; k < tagCount; k++)
                {
                    long tagId = rq.Long("tagId[" + k + "]", 0);
                    if (!user.Tags.Any(t => t.Id == tagId))
                    {
                        throw new ApiError(404, RcNoneTag, "tag not found", "tagId[" + k + "]");
                    }
                    if (!n.Tags.Contains(tagId))
                    {
                        n.Tags.Add(tagId);
                    }
                }
                Upload thumbnail = rq.File("thumbnail");
                n.Thumbnail = thumbnail != null ? this.Save(thumbnail, new Content { Id = this.NextId() }, written) : (old == null ? null : old.Thumbnail);
                long used = this.UsedBytes(user) - (old == null ? 0 : Bytes(old)) + Bytes(n);
                if (ToKB(used) > StorageKB(user))
                {
                    throw new ApiError(200, RcStorageAmountUsed, "storage is full");
                }
                return n;
            }
            catch (Exception)
            {
                written.ForEach(File.Delete);
                throw;
            }
        }

        private static readonly string[] AttachmentProps = { "documentPage", "documentTitle", "documentSubTitle", "documentKeyword", "createUserName", "timeStamp", "exifPhotoDate" };

        private Content TakeContent(Request rq, string fileKey, string idKey, Dictionary<long, Content> oldContents, List<string> written)
        {
            Content content;
            long id = rq.Long(idKey, 0);
            if (id > 0)
            {
                Content previous;
                if (!oldContents.TryGetValue(id, out previous))
                {
                    throw new ApiError(404, RcNoneAttachment, "contents not found", idKey);
                }
                content = previous.Copy();
            }
            else
            {
                content = new Content { Id = this.NextId() };
            }
            Upload file = rq.File(fileKey);
            return file == null ? content : this.Save(file, content, written);
        }

        private Content Save(Upload file, Content content, List<string> written)
        {
            content.Path = Path.Combine(this.DataDirectory, Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(content.Path, file.Data);
            written.Add(content.Path);
            // The name stays URL-encoded as the client sent it; the client decodes it from JSON.
            content.FileName = file.Name;
            content.Size = file.Data.Length;
            return content;
        }
        #endregion

        #region Files
        private object WritingPage(Request rq, User user)
        {
            Binder binder;
            Notebook notebook = FindNotebook(rq, user, out binder);
            long id = rq.Id("contentsId");
            return FileOf(notebook.Pages.Select(p => p.Writing).FirstOrDefault(c => c.Id == id), RcNoneAttachment);
        }

        private object AttachmentFile(Request rq, User user)
        {
            return FileOf(FindAttachment(rq, user), RcNoneAttachment);
        }

        private Json AttachmentProperty(Request rq, User user)
        {
            Content c = FindAttachment(rq, user);
            if (c == null)
            {
                throw new ApiError(404, RcNoneAttachment, "attachment not found", "contentsId");
            }
            long totalPage;
            if (!long.TryParse(c.Props["documentPage"], out totalPage))
            {
                totalPage = 1;
            }
            return new Json().Add("fileName", c.FileName).Add("fileSize", c.Size).Add("fileType", c.FileType).Add("totalPage", totalPage)
                .Add("timeStamp", c.Props["timeStamp"]).Add("exifPhotoDate", c.Props["exifPhotoDate"])
                .Add("documentTitle", c.Props["documentTitle"]).Add("documentSubTitle", c.Props["documentSubTitle"])
                .Add("documentKeyword", c.Props["documentKeyword"]).Add("registUserName", c.Props["createUserName"]);
        }

        private object Thumbnail(Request rq, User user)
        {
            Binder binder;
            return FileOf(FindNotebook(rq, user, out binder).Thumbnail, RcNoneTarget);
        }

        private Json RegistThumbnail(Request rq, User user)
        {
            Binder binder;
            Notebook notebook = FindNotebook(rq, user, out binder);
            Upload file = rq.File("thumbnail");
            List<string> written = new List<string>();
            Content thumbnail = file == null ? null : this.Save(file, new Content { Id = this.NextId() }, written);
            long used = this.UsedBytes(user) - (notebook.Thumbnail == null ? 0 : notebook.Thumbnail.Size) + (thumbnail == null ? 0 : thumbnail.Size);
            if (ToKB(used) > StorageKB(user))
            {
                written.ForEach(File.Delete);
                throw new ApiError(200, RcStorageAmountUsed, "storage is full");
            }
            if (notebook.Thumbnail != null && notebook.Thumbnail.Path != null)
            {
                File.Delete(notebook.Thumbnail.Path);
            }
            notebook.Thumbnail = thumbnail;
            return new Json();
        }

        private static Content FindAttachment(Request rq, User user)
        {
            Binder binder;
            Notebook notebook = FindNotebook(rq, user, out binder);
            long id = rq.Id("contentsId");
            return notebook.Pages.SelectMany(p => p.Attachments).FirstOrDefault(c => c.Id == id);
        }

        private static FileInfo FileOf(Content content, int missingCode)
        {
            if (content == null || content.Path == null)
            {
                throw new ApiError(404, missingCode, "file not found", "contentsId");
            }
            return new FileInfo(content.Path);
        }
        #endregion

        #region Tags
        private static Json TagList(User user)
        {
            return new Json().Add("tag", user.Tags.Select(t => new Json().Add("tagId", t.Id).Add("tagText", t.Text)
                .Add("createDate", t.CreateDate).Add("updateDate", t.UpdateDate)).ToList());
        }

        private Json RegistTag(Request rq, User user)
        {
            string text = rq.Get("tagText") ?? "";
            if (user.Tags.Any(t => t.Text == text))
            {
                throw new ApiError(200, RcRegistedTagText, "tag already exists", "tagText");
            }
            if (user.Tags.Count >= TagLimit)
            {
                throw new ApiError(200, RcCreateNumLimit, "too many tags");
            }
            string now = Now();
            Tag tag = new Tag { Id = this.NextId(), Text = text, CreateDate = now, UpdateDate = now };
            user.Tags.Add(tag);
            return new Json().Add("tagId", tag.Id);
        }

        private Json UpdateTag(Request rq, User user)
        {
            Tag tag = FindTag(rq, user);
            string text = rq.Get("tagText") ?? "";
            if (user.Tags.Any(t => t != tag && t.Text == text))
            {
                throw new ApiError(200, RcRegistedTagText, "tag already exists", "tagText");
            }
            tag.Text = text;
            tag.UpdateDate = Now();
            return new Json();
        }

        private Json DeleteTag(Request rq, User user)
        {
            Tag tag = FindTag(rq, user);
            user.Tags.Remove(tag);
            foreach (Notebook n in AllNotebooks(user))
            {
                n.Tags.Remove(tag.Id);
            }
            return new Json();
        }

        // The client counts a missing tag on update/delete as NoneTarget.
        private static Tag FindTag(Request rq, User user)
        {
            long id = rq.Id("tagId");
            Tag tag = user.Tags.FirstOrDefault(t => t.Id == id);
            if (tag == null)
            {
                throw new ApiError(404, RcNoneTarget, "tag not found", "tagId");
            }
            return tag;
        }
        #endregion

        #region Search
        // Title is a case-sensitive substring; each date range compares whole days, both ends included.
        private Json SearchNotebook(Request rq, User user)
        {
            long drawerId = rq.Long("drawerId", 0);
            long binderId = rq.Long("binderId", 0);
            string title = rq.Get("notebookTitle");
            IEnumerable<Notebook> found = Scope(user, drawerId, binderId).Where(n => title == null || n.Title.IndexOf(title, StringComparison.Ordinal) >= 0);
            found = InRange(found, n => n.CreateDate, rq, "createDate");
            found = InRange(found, n => n.UpdateDate, rq, "updateDate");
            found = InRange(found, n => n.ReadDate, rq, "readDate");
            return ListJson(drawerId, binderId, found.ToList());
        }

        // conditionBranch 0 (And): every tag; 1 (Or): any tag.
        private Json SearchTag(Request rq, User user)
        {
            List<long> tagIds = new List<long>();
            foreach (string value in rq.GetAll("tagId"))
            {
                long id;
                if (!long.TryParse(value, out id))
                {
                    throw new ApiError(400, RcParam, "invalid parameter", "tagId");
                }
                tagIds.Add(id);
            }
            long branch = rq.Long("conditionBranch", -1);
            if (branch != 0 && branch != 1)
            {
                throw new ApiError(400, RcParam, "invalid parameter", "conditionBranch");
            }
            long drawerId = rq.Long("drawerId", 0);
            long binderId = rq.Long("binderId", 0);
            List<Notebook> found = Scope(user, drawerId, binderId)
                .Where(n => tagIds.Count > 0 && (branch == 0 ? tagIds.All(n.Tags.Contains) : tagIds.Any(n.Tags.Contains))).ToList();
            return ListJson(drawerId, binderId, found);
        }

        private static IEnumerable<Notebook> Scope(User user, long drawerId, long binderId)
        {
            return user.Drawers.Where(d => drawerId == 0 || d.Id == drawerId)
                .SelectMany(d => d.Binders).Where(b => binderId == 0 || b.Id == binderId).SelectMany(b => b.Notebooks);
        }

        private static IEnumerable<Notebook> InRange(IEnumerable<Notebook> notebooks, Func<Notebook, string> date, Request rq, string name)
        {
            DateTime from = ParseDay(rq, name + "From", DateTime.MinValue);
            DateTime to = ParseDay(rq, name + "To", DateTime.MaxValue.Date);
            return notebooks.Where(n =>
            {
                DateTime day = ParseDate(date(n)).Date;
                return from <= day && day <= to;
            });
        }

        private static DateTime ParseDay(Request rq, string key, DateTime absent)
        {
            string value = rq.Get(key);
            if (string.IsNullOrEmpty(value))
            {
                return absent;
            }
            DateTime date;
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                throw new ApiError(400, RcParam, "invalid date", key);
            }
            return date.Date;
        }
        #endregion

        #region Helpers
        private long NextId()
        {
            return Interlocked.Increment(ref this.lastId);
        }

        private static string Now()
        {
            return DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        private static DateTime ParseDate(string text)
        {
            return DateTime.ParseExact(text, DateFormat, CultureInfo.InvariantCulture);
        }

        // Every update changes syncDate, even twice within one second.
        private static string NextSyncDate(string previous)
        {
            DateTime next = ParseDate(Now());
            DateTime last = ParseDate(previous);
            return (next > last ? next : last.AddSeconds(1)).ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        private static string Sha256Hex(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        private static IEnumerable<Notebook> AllNotebooks(User user)
        {
            return user.Drawers.SelectMany(d => d.Binders).SelectMany(b => b.Notebooks);
        }

        private static IEnumerable<Content> Contents(Notebook n)
        {
            IEnumerable<Content> contents = n.Pages.SelectMany(p => p.Attachments.Concat(p.HandWritings).Concat(new[] { p.Writing }));
            return n.Thumbnail == null ? contents : contents.Concat(new[] { n.Thumbnail });
        }

        private static long Bytes(Notebook n)
        {
            return Contents(n).Sum(c => c.Size);
        }

        private long UsedBytes(User user)
        {
            return AllNotebooks(user).Sum(n => Bytes(n));
        }

        private static long ToKB(long bytes)
        {
            return (bytes + 1023) / 1024;
        }

        private static long StorageKB(User user)
        {
            return user.CourseId == BasicCourseId ? BasicStorageKB : PaidStorageKB;
        }
        #endregion

        #region Data
        private class User
        {
            public long Id;
            public string Mail, PwdHash, Name, CourseId = BasicCourseId, LastLoginDate = "", PhotobookSaveDate;
            public readonly List<Drawer> Drawers = new List<Drawer>();
            public readonly List<Tag> Tags = new List<Tag>();
        }

        private class Session
        {
            public User User;
            public string AppType;
        }

        private class Drawer
        {
            public long Id;
            public string Title, CreateDate, UpdateDate;
            public readonly List<Binder> Binders = new List<Binder>();
        }

        private class Binder
        {
            public long Id;
            public string Title, CreateDate, UpdateDate;
            public readonly List<Notebook> Notebooks = new List<Notebook>();
        }

        private class Tag
        {
            public long Id;
            public string Text, CreateDate, UpdateDate;
        }

        private class Notebook
        {
            public long Id;
            public string Title, CreateDate, UpdateDate, ReadDate, SyncDate;
            public readonly List<Page> Pages = new List<Page>();
            public readonly List<long> Tags = new List<long>();
            public Content Thumbnail;
        }

        private class Page
        {
            public long PageNo;
            public Content Writing;
            public readonly List<Content> Attachments = new List<Content>();
            public readonly List<Content> HandWritings = new List<Content>();
        }

        /// <summary>A stored item (writing page, attachment, handwriting, thumbnail); Path is null when no file was sent.</summary>
        private class Content
        {
            public long Id, Size, LayerNo;
            public string FileName = "", FileType = "", Path;
            public Dictionary<string, string> Props = new Dictionary<string, string>();

            public Content Copy()
            {
                Content copy = (Content)this.MemberwiseClone();
                copy.Props = new Dictionary<string, string>(this.Props);
                return copy;
            }
        }
        #endregion
    }
}
