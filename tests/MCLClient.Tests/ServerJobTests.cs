/*
 * These tests drive the client's REST and certification calls against a StubServer that
 * ServerFixture starts once for the whole "Server" collection. The fixture starts the server, logs
 * in, takes the first drawer and binder, and posts notes through a multipart body it builds
 * itself. The static SessionEntity.AuthKey is shared by the fixture, every test and every
 * RestControle call. For that reason each test's constructor logs in again, and some tests clear
 * or replace the key. Notes and tags pile up on the one server across tests, so checks find items
 * by id or by a unique text instead of counting them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;
using Stubs.Server;
using Xunit;
using R = Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest.RestControle.RestResultType;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Tests
{
    /// <summary>
    /// The server replacement on the client's default URL, one user, and the first drawer and
    /// binder of the drawer and binder lists, as LocalCacheManager.InitCacheAsync picks them.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// The login tests use these credentials, and they must match the single account given to
        /// the server at construction.
        /// </summary>
        public const string Mail = "user@example.com";
        public const string Password = "secret";

        /// <summary>
        /// The server gets its one account as "mail:password", and that is the form the login call
        /// is checked against.
        /// </summary>
        public readonly StubServer Server = new StubServer(StubServer.DefaultPort, Mail + ":" + Password);
        public readonly string DrawerId;
        public readonly string BinderId;

        public ServerFixture()
        {
            // The server must be listening before Login, and Login must set AuthKey before the
            // list calls.
            this.Server.Start();
            this.Login();
            // First() throws on an empty drawer list, so fixture construction fails and every test
            // in the collection fails with it.
            this.DrawerId = DrawerList.ValueOf(RestControle.DDC_REST_getDrawerList().ProcResultData).DDC_dlist_get_all_drawers().First().DDC_dlist_drawerId;
            this.BinderId = BinderList.ValueOf(RestControle.DDC_REST_getBinderList(this.DrawerId).ProcResultData).DDC_note_get_all_binders().First().DDC_blist_binderId;
        }

        /// <summary>Logs in as the client does and puts the key in the session.</summary>
        public string Login()
        {
            RestJsonResultEntity result = RestControle.DDC_REST_login(Mail, Password);
            // Every later RestControle call reads its key from this static property rather than
            // from an argument.
            SessionEntity.AuthKey = JsonUtility.GetNamedString(result.ProcResultData, "authkey");
            return SessionEntity.AuthKey;
        }

        /// <summary>
        /// Puts a one-page note with a memo and an attachment on the server through notebook/regist,
        /// in the client's multipart form (RestControle.PostFileAsync can't run under Mono).
        /// </summary>
        public NoteData PostNote(string title, byte[] attachment, params string[] tagIds)
        {
            // The boundary is a fresh GUID, so its text is unlikely to appear inside any part's
            // payload.
            string boundary = Guid.NewGuid().ToString();
            MemoryStream body = new MemoryStream();
            // The helper writes one part: a boundary line, a Content-Type only for file parts, the
            // Content-Disposition, a blank line, the bytes, then CRLF. For example,
            // part("pageCount", "1", null, null) writes "--{boundary}\r\nContent-Disposition:
            // form-data; name=\"pageCount\"\r\n\r\n1\r\n".
            Action<string, string, string, byte[]> part = (name, value, fileName, file) =>
            {
                string head = "--" + boundary + "\r\n" + (file == null ? "" : "Content-Type: application/octet-stream\r\n")
                    + "Content-Disposition: form-data; name=\"" + name + "\"" + (file == null ? "" : "; filename=\"" + Uri.EscapeDataString(fileName) + "\"") + "\r\n\r\n";
                byte[] bytes = Encoding.UTF8.GetBytes(head);
                body.Write(bytes, 0, bytes.Length);
                // If file bytes are given they are written as they are, and the text value is
                // ignored. Otherwise the value is encoded as UTF-8.
                bytes = file ?? Encoding.UTF8.GetBytes(value);
                body.Write(bytes, 0, bytes.Length);
                // The trailing CRLF ends the part so that the next boundary line begins on its own
                // line.
                body.Write(new byte[] { 13, 10 }, 0, 2);
            };
            part("authKey", SessionEntity.AuthKey, null, null);
            part("drawerId", this.DrawerId, null, null);
            part("binderId", this.BinderId, null, null);
            part("notebookTitle", title, null, null);
            part("pageCount", "1", null, null);
            // The fields indexed [0] describe page 1: one attachment, no handwriting, a memo file
            // and the attachment file.
            part("pageNo[0]", "1", null, null);
            part("attachementCount[0]", "1", null, null);
            part("handWritingCount[0]", "0", null, null);
            part("writingText[0]", null, "writingPage_1.xml", Encoding.UTF8.GetBytes("<memo/>"));
            part("writingFileType[0]", "1", null, null);
            part("attachementFile[0]", null, "my photo.jpg", attachment);
            part("fileType[0]", "1", null, null);
            // With no tag ids, tagCount is "0" and the loop writes no tagId parts.
            part("tagCount", tagIds.Length.ToString(), null, null);
            for (int i = 0; i < tagIds.Length; i++)
            {
                part("tagId[" + i + "]", tagIds[i], null, null);
            }
            // A closing boundary has "--" after it, and this marks the end of the form.
            byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n\r\n");
            body.Write(end, 0, end.Length);

            using (WebClient client = new WebClient())
            {
                // The header must name the same boundary that the body uses, or the server cannot
                // split the parts.
                client.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
                byte[] answer = client.UploadData(this.Server.BaseUrl + "/front/api/v1/notebook/regist/", body.ToArray());
                JsonObject envelope = JsonValue.Parse(Encoding.UTF8.GetString(answer)).GetObject();
                // The reply is a JSON envelope with the note under "result". That object carries
                // the notebookId and syncDate that later calls need.
                return NoteData.ValueOf(JsonUtility.GetNamedObject(envelope, "result"));
            }
        }

        public void Dispose()
        {
            // The key is cleared before the server goes away, so nothing left in the process
            // reuses a key for a server that is gone.
            SessionEntity.AuthKey = null;
            this.Server.Dispose();
        }
    }

    /// <summary>
    /// Every class marked [Collection("Server")] shares one ServerFixture. xUnit does not run tests
    /// of one collection in parallel, and that matters because AuthKey is static.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// The jobs that talk to the server, at the deepest point of each path that runs under Mono:
    /// CertificationControl where it runs, else the RestControle call the Control class makes and
    /// the parse it applies. ListControl, TagControl, SearchControl, NotebookControl and
    /// LocalCacheManager need the current user, which UserSettingManager only loads or saves under
    /// an AsyncLock (App.InitThread), so they stop before the server here.
    /// </summary>
    [Collection("Server")]
    public class ServerJobTests
    {
        private readonly ServerFixture fx;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test begins with a freshly logged-in
        /// key, even after one that cleared or replaced it.
        /// </summary>
        public ServerJobTests(ServerFixture fx)
        {
            this.fx = fx;
            fx.Login();
        }

        // The items as NotebookList.ValueOf reads them; its add takes an AsyncLock (App.InitThread).
        private static List<NotebookListData> Notebooks(RestJsonResultEntity result)
        {
            // The result code is asserted first, so a failed call shows its code instead of a
            // parse error on the missing array.
            Assert.Equal(R.Normal, result.Result);
            JsonArray items = JsonUtility.GetNamedArray(result.ProcResultData, "notebook");
            // JsonArray is indexed by uint, hence the cast on each position.
            return Enumerable.Range(0, items.Count).Select(i => NotebookListData.ValueOf(items.GetObjectAt((uint)i))).ToList();
        }

        [Fact]
        public void LoginGivesAKeyAndUserIdAndAWrongPasswordIsAnAuthError()
        {
            RestJsonResultEntity ok = RestControle.DDC_REST_login(ServerFixture.Mail, ServerFixture.Password);
            Assert.Equal(R.Normal, ok.Result);
            Assert.NotNull(JsonUtility.GetNamedString(ok.ProcResultData, "authkey"));
            // long.MinValue is the default when "userId" is absent, so a value different from it
            // shows the field was present.
            Assert.NotEqual(long.MinValue, JsonUtility.GetNamedLong(ok.ProcResultData, "userId", long.MinValue));

            Assert.Equal(R.AuthError, RestControle.DDC_REST_login(ServerFixture.Mail, "wrong").Result);
        }

        [Fact]
        public void NotebookListOfTheFirstDrawerAndBinderNamesAPostedNote()
        {
            // Other tests also post to this binder, so the note is picked out by its id and not by
            // its position.
            NoteData note = this.fx.PostNote("List me", new byte[] { 1 });

            NotebookListData item = Notebooks(RestControle.DDC_REST_getNotebookList(this.fx.DrawerId, this.fx.BinderId))
                .Single(n => n.DDC_nlist_notebookId == note.DDC_note_notebookId);
            Assert.Equal("List me", item.DDC_nlist_notebookTitle);
            // ListControl.GetNotebookListAsync compares syncDate with DateTime.Parse under ja-JP.
            DateTime.Parse(item.DDC_nlist_syncDate, new CultureInfo("ja-JP"));
        }

        [Fact]
        public void NoteDetailAndItsFilesComeDown()
        {
            byte[] photo = { 0xFF, 0xD8, 0x00, 0x42 };
            NoteData posted = this.fx.PostNote("Detail", photo);
            // Each run gets a unique folder with a trailing separator, and it is removed in
            // finally even if an assertion fails.
            string dir = Path.Combine(Path.GetTempPath(), "MCLClientTests_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            try
            {
                RestJsonResultEntity detail = RestControle.DDC_REST_getNotebookData(this.fx.DrawerId, this.fx.BinderId, posted.DDC_note_notebookId);
                Assert.Equal(R.Normal, detail.Result);
                NotePageData page = NoteData.ValueOf(detail.ProcResultData).DDC_note_get_all_pages().Single();
                AttachmentPropertyData attach = page.DDC_page_get_all_attachs().Single();
                Assert.Equal("my photo.jpg", attach.DDC_attach_fileName);

                RestFileResultEntity file = RestControle.DDC_REST_getAttachmentFile(this.fx.DrawerId, this.fx.BinderId, posted.DDC_note_notebookId,
                    attach.DDC_attach_contentsId, new StorageFolder(dir), attach.DDC_attach_fileName);
                // The downloaded file must match the posted bytes exactly, the 0x00 included.
                Assert.Equal(photo, File.ReadAllBytes(file.OutFile.Path));

                RestFileResultEntity memo = RestControle.DDC_REST_getWritingPage(this.fx.DrawerId, this.fx.BinderId, posted.DDC_note_notebookId,
                    page.DDC_page_writingContentsId, new StorageFolder(dir), page.DDC_page_writingFileName);
                Assert.Equal("<memo/>", File.ReadAllText(memo.OutFile.Path));

                RestJsonResultEntity property = RestControle.DDC_REST_getAttachmentProperty(this.fx.DrawerId, this.fx.BinderId, posted.DDC_note_notebookId, attach.DDC_attach_contentsId);
                Assert.Equal(R.Normal, property.Result);
                // SetAttribute fills the attachment from the property reply. Four bytes were
                // posted, so the expected size is 4.
                attach.SetAttribute(property.ProcResultData);
                Assert.Equal((long)photo.Length, attach.DDC_attach_fileSize);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DeleteRemovesTheNoteAndTheGoneNoteIsNoneNotebook()
        {
            NoteData note = this.fx.PostNote("Delete me", new byte[] { 1 });

            // The delete call is given the syncDate that the post returned.
            Assert.Equal(R.Normal, RestControle.DDC_REST_deleteNotebook(this.fx.DrawerId, this.fx.BinderId, note.DDC_note_notebookId, note.DDC_note_syncDate).Result);
            Assert.DoesNotContain(Notebooks(RestControle.DDC_REST_getNotebookList(this.fx.DrawerId, this.fx.BinderId)),
                n => n.DDC_nlist_notebookId == note.DDC_note_notebookId);

            // NotebookControl counts NoneNotebook on delete as deleted; the detail reports the note gone.
            Assert.Equal(R.NoneNotebook, RestControle.DDC_REST_deleteNotebook(this.fx.DrawerId, this.fx.BinderId, note.DDC_note_notebookId, note.DDC_note_syncDate).Result);
            Assert.Equal(R.NoneNotebook, RestControle.DDC_REST_getNotebookData(this.fx.DrawerId, this.fx.BinderId, note.DDC_note_notebookId).Result);
        }

        [Fact]
        public void TagIsRegisteredOnceRenamedAndDeleted()
        {
            RestJsonResultEntity created = RestControle.DDC_REST_createTag("Travel");
            Assert.Equal(R.Normal, created.Result);
            string tagId = JsonUtility.GetNamedString(created.ProcResultData, "tagId");
            // Registering the same text a second time is refused with RegistedTagText, and no
            // second tag is created.
            Assert.Equal(R.RegistedTagText, RestControle.DDC_REST_createTag("Travel").Result);

            Assert.Equal(R.Normal, RestControle.DDC_REST_updateTag(tagId, "Trips").Result);
            // The tag is looked up by id in the full list, so the new text is checked no matter
            // what other tags exist.
            Assert.Equal("Trips", TagList.ValueOf(RestControle.DDC_REST_getAllTagList().ProcResultData).DDC_tlist_get_tag(tagId).DDC_tlist_tagText);

            Assert.Equal(R.Normal, RestControle.DDC_REST_deleteTag(tagId).Result);
            // After the delete, DDC_tlist_get_tag gives null for the id and does not throw.
            Assert.Null(TagList.ValueOf(RestControle.DDC_REST_getAllTagList().ProcResultData).DDC_tlist_get_tag(tagId));
        }

        [Fact]
        public void SearchByTitleFindsOnlyMatchingNotes()
        {
            NoteData hit = this.fx.PostNote("Weekly plan", new byte[] { 1 });
            NoteData miss = this.fx.PostNote("Shopping", new byte[] { 1 });

            // "plan" is a part of "Weekly plan" and not of "Shopping", so one note should match
            // and the other should not.
            SearchNotebookCondition condition = new SearchNotebookCondition { DrawerId = this.fx.DrawerId, BinderId = this.fx.BinderId, NotebookTitle = "plan" };
            List<string> found = Notebooks(RestControle.DDC_REST_searchNotebook(condition)).Select(n => n.DDC_nlist_notebookId).ToList();
            Assert.Contains(hit.DDC_note_notebookId, found);
            Assert.DoesNotContain(miss.DDC_note_notebookId, found);
        }

        [Fact]
        public void SearchByTagFindsTheTaggedNote()
        {
            // A GUID in the text keeps this tag from clashing with tags left by earlier tests,
            // which would give RegistedTagText and no tagId.
            string tagId = JsonUtility.GetNamedString(RestControle.DDC_REST_createTag("Search " + Guid.NewGuid().ToString("N")).ProcResultData, "tagId");
            NoteData tagged = this.fx.PostNote("Tagged", new byte[] { 1 }, tagId);
            NoteData other = this.fx.PostNote("Untagged", new byte[] { 1 });

            SearchTagCondition condition = new SearchTagCondition();
            condition.AddTagList(tagId);
            List<string> found = Notebooks(RestControle.DDC_REST_searchTag(condition)).Select(n => n.DDC_nlist_notebookId).ToList();
            Assert.Contains(tagged.DDC_note_notebookId, found);
            Assert.DoesNotContain(other.DDC_note_notebookId, found);
        }

        [Fact]
        public void AccountInfoNamesTheLoggedInUserAndCourse()
        {
            // The call uses whatever key is in SessionEntity.AuthKey, here the one set by this
            // test's constructor.
            AccountResultEntity result = CertificationControl.GetAccountInfoAsync();

            Assert.Equal(DDCCode.DataControlResultType.Normal, result.Result);
            Assert.Equal(ServerFixture.Mail, result.AccountInfo.MailAddress);
            Assert.Equal(StubServer.BasicCourseId, result.AccountInfo.CourseId);
        }

        [Fact]
        public void ServicerListLeadsToThePhotobookSaveConfirm()
        {
            // Single() also checks that the server lists exactly one servicer.
            ServicerListData servicer = ServicerList.ValueOf(RestControle.DDC_REST_getServicerList().ProcResultData).Servicers.Single();
            string userId = CertificationControl.GetAccountInfoAsync().AccountInfo.UserId;

            // DDC_REST_confirmPBSaveData derives this address, then posts through PostFileAsync
            // (App.InitThread), so the multipart post is made here and the answer parsed as
            // PhotobookPage does.
            string uri = servicer.ServicerParam.Substring(0, servicer.ServicerParam.LastIndexOf('/') + 1) + "saveconfirm";
            using (WebClient client = new WebClient())
            {
                // Each confirm sets its own Content-Type with a new boundary, because the same
                // client also sends the UploadValues form in between.
                Func<PhotobookConfirmSaveData> confirm = () =>
                {
                    string boundary = Guid.NewGuid().ToString();
                    client.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
                    byte[] answer = client.UploadData(uri, Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"userId\"\r\n\r\n"
                        + userId + "\r\n--" + boundary + "--\r\n\r\n"));
                    return PhotobookConfirmSaveData.ValueOf(JsonValue.Parse(Encoding.UTF8.GetString(answer)).GetObject());
                };
                // Before anything is posted to servicerParam there is no saved data to confirm.
                Assert.False(confirm().ExistSaveData);

                // The browser posts the chosen notes to servicerParam; the editor then holds a save.
                client.UploadValues(servicer.ServicerParam, new System.Collections.Specialized.NameValueCollection { { "drawerId[0]", this.fx.DrawerId }, { "notebookCount", "0" }, { "restartFlag", "OFF" } });
                PhotobookConfirmSaveData saved = confirm();
                Assert.True(saved.ExistSaveData);
                Assert.NotNull(saved.ExpirationDate);
            }
        }

        [Fact]
        public void WithoutAKeyACallIsAnAuthError()
        {
            // The cleared key holds only for this test, because the next test's constructor logs
            // in again.
            SessionEntity.AuthKey = null;

            Assert.Equal(DDCCode.DataControlResultType.AuthError, CertificationControl.GetAccountInfoAsync().Result);
        }

        [Fact]
        public void AKeyMadeStaleByANewLoginFailsTheLoginCheck()
        {
            // The current key is saved before the new login. The assertions then show that only
            // the newest key passes the login check.
            string stale = SessionEntity.AuthKey;
            this.fx.Login();
            Assert.Equal(DDCCode.DataControlResultType.Normal, CertificationControl.LoginCheckAsync());

            SessionEntity.AuthKey = stale;
            Assert.Equal(DDCCode.DataControlResultType.AuthError, CertificationControl.LoginCheckAsync());
        }
    }
}
