/*
 * Pins down rules of the desktop control layer with xUnit facts: sorting by the default key, which
 * files each member class may add, exporting into a missing folder, concurrent temporary ids, AND
 * tag search over the local cache, reading UTF-8 text, and wrapping server exceptions. Each test
 * builds its own inputs. The tag search fills static caches in LocalCacheManager and resets them
 * to null in a finally block. Temporary files are deleted the same way, so no test leaves state
 * behind for the next.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Xunit;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Tests
{
    /// <summary>
    /// The rules of the core layer that the jobs rest on.
    /// </summary>
    public class CoreRuleTests
    {
        [Fact]
        public void TheStoredDefaultSortKeySortsTheListByUpdateDateNewestFirst()
        {
            // The two dates share day and time and differ only by month, so the expected order
            // rests on the month alone.
            NotebookListData older = new NotebookListData { DDC_nlist_notebookId = "1", DDC_nlist_updateDate = "2026/01/02 10:00:00" };
            NotebookListData newer = new NotebookListData { DDC_nlist_notebookId = "2", DDC_nlist_updateDate = "2026/11/02 10:00:00" };

            // The key comes from a freshly constructed UserSettingEntity, so this checks the
            // default value rather than a saved choice. The list is passed oldest first.
            List<NotebookListData> sorted = NotebookControl.SortNoteList(new UserSettingEntity().HomePageSortingKey, new List<NotebookListData> { older, newer }).ToList();

            // A sort that kept input order, or sorted oldest first, would yield older then newer
            // and fail here.
            Assert.Equal(new[] { newer, older }, sorted);
        }

        [Fact]
        public void TheBasicCourseAddsImagesOnly()
        {
            DDCCode.CFJMemberClassType basic = DDCCode.CourseId2MemberClass("1");

            Assert.Equal(DDCCode.CFJMemberClassType.Basic, basic);
            // The upper-case extension checks that matching does not depend on case.
            Assert.True(DDCCode.IsSupportFile(basic, "photo.JPG"));
            Assert.False(DDCCode.IsSupportFile(basic, "report.pdf"));
            // A zero size limit means the basic class may add no file of this MIME type at all.
            Assert.Equal(0UL, DDCCode.GetSupportFileSize(basic, DDCCode.FileName2MimeType("report.pdf")));
            // The same file that basic rejects is accepted for course "2".
            Assert.True(DDCCode.IsSupportFile(DDCCode.CourseId2MemberClass("2"), "report.pdf"));
        }

        [Fact]
        public void ExportingIntoAFolderThatIsGoneFailsAtOnce()
        {
            // GetTempFileName creates an empty file, so the copy source exists.
            string file = System.IO.Path.GetTempFileName();
            try
            {
                // The download exports a cached attachment under a unique name; a missing target
                // folder is an error, not a name clash to number around.
                StorageFolder gone = new StorageFolder(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N")));
                // The copy runs on its own task so that a copy that never returns cannot block the
                // test.
                Task copy = Task.Run(() => new StorageFile(file).CopyAsync(gone, "photo.jpg", NameCollisionOption.GenerateUniqueName));

                // WaitAny returns 0 only if the copy ended within 30 seconds and -1 on timeout.
                Assert.Equal(0, Task.WaitAny(new[] { copy }, System.TimeSpan.FromSeconds(30)));
                // A faulted task's Exception is an AggregateException, so the IOException is
                // checked as its inner exception.
                Assert.IsAssignableFrom<System.IO.IOException>(copy.Exception.InnerException);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void TemporaryIdsAskedForAtOnceDiffer()
        {
            // LongRunning gives each of the eight requests its own thread, so the calls overlap in
            // time.
            Task<string>[] asks = Enumerable.Range(0, 8).Select(_ => Task.Factory.StartNew(() => Numbering.GetTemporaryContentsID(), TaskCreationOptions.LongRunning)).ToArray();

            // The distinct count equals eight only if no two requests got the same id.
            Assert.Equal(asks.Length, asks.Select(ask => ask.Result).Distinct().Count());
        }

        [Fact]
        public void AnAndTagSearchOfTheCacheKeepsOnlyNotesWithEveryTag()
        {
            NotebookList notes = new NotebookList();
            TagList tags = new TagList();
            foreach (string notebookId in new[] { "1", "2", "3" })
            {
                notes.GetInternalNotebookData().Add(notebookId, new NotebookListData { DDC_nlist_notebookId = notebookId });
            }
            SearchTagCondition condition = new SearchTagCondition();
            // Tag 10 marks notes 1 and 2 and tag 20 marks notes 2 and 3, so only note 2 carries
            // both.
            foreach (string[] tagAndNotes in new[] { new[] { "10", "1", "2" }, new[] { "20", "2", "3" } })
            {
                TagListData tag = new TagListData { DDC_tlist_tagId = tagAndNotes[0] };
                tag.DDC_tlist_add_TagUseNoteData(new TagUseNoteData { NotebookId = tagAndNotes[1] });
                tag.DDC_tlist_add_TagUseNoteData(new TagUseNoteData { NotebookId = tagAndNotes[2] });
                tags.GetInternalTagData().Add(tag.DDC_tlist_tagId, tag);
                condition.AddTagList(tag.DDC_tlist_tagId);
            }
            // These caches are static, so they stay filled until the finally block clears them.
            LocalCacheManager.InitNotebookListCache(notes);
            LocalCacheManager.InitTagListCache(tags);
            try
            {
                // The true argument is the AND case; an OR search would return notes 1, 2 and 3.
                SearchResultEntity result = SearchControl.SearchTagAsync(condition, true);

                Assert.Equal(new[] { "2" }, result.resultNotebookList.Select(note => note.DDC_nlist_notebookId));
            }
            finally
            {
                LocalCacheManager.InitNotebookListCache(null);
                LocalCacheManager.InitTagListCache(null);
            }
        }

        [Fact]
        public void ReadingUtf8TextTakesTheBytesThatWereLoaded()
        {
            string file = System.IO.Path.GetTempFileName();
            try
            {
                // UTF8Encoding(false) writes no byte order mark, so the file holds only the
                // encoded text.
                System.IO.File.WriteAllText(file, "メモ", new System.Text.UTF8Encoding(false));
                using (DataReader reader = new DataReader(new StorageFile(file).OpenSequentialReadAsync()))
                {
                    // The load asks for 1024 bytes, more than the file holds, so the string must
                    // be read from the count actually loaded.
                    Assert.Equal("メモ", reader.ReadString(reader.LoadAsync(1024)));
                }
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void AWrappingServerExceptionKeepsTheServerMessageAndDetail()
        {
            JsonObject status = JsonValue.Parse("{\"status\":{\"returnCode\":2203,\"returnMessage\":\"stale\",\"errorDetailCode\":\"E77\"}}").GetObject().GetNamedObject("status");

            // The outer exception gets only a code, so the asserted message and detail can only
            // come from the wrapped inner exception.
            DDCServerException wrapped = new DDCServerException("WDCE0001", new DDCServerException(new RestResultStatus(status), "WDCE0002"));

            Assert.Equal("stale", wrapped.ReturnMessage);
            Assert.Equal("E77", wrapped.ErrorDetailCode);
        }
    }
}
