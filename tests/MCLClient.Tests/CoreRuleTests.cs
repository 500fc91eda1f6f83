using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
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
            NotebookListData older = new NotebookListData { DDC_nlist_notebookId = "1", DDC_nlist_updateDate = "2026/01/02 10:00:00" };
            NotebookListData newer = new NotebookListData { DDC_nlist_notebookId = "2", DDC_nlist_updateDate = "2026/11/02 10:00:00" };

            // A fresh UserSettingEntity supplies the sort key, so this pins the order a new user
            // gets before any setting is saved.
            List<NotebookListData> sorted = NotebookControl.SortNoteList(new UserSettingEntity().HomePageSortingKey, new List<NotebookListData> { older, newer }).ToList();

            // Assert.Equal on sequences compares element by element, so order counts as well as
            // membership.
            Assert.Equal(new[] { newer, older }, sorted);
        }

        [Fact]
        public void TheBasicCourseAddsImagesOnly()
        {
            DDCCode.CFJMemberClassType basic = DDCCode.CourseId2MemberClass("1");

            Assert.Equal(DDCCode.CFJMemberClassType.Basic, basic);
            // The extension check ignores case: an upper-case JPG still counts as an image.
            Assert.True(DDCCode.IsSupportFile(basic, "photo.JPG"));
            Assert.False(DDCCode.IsSupportFile(basic, "report.pdf"));
            // A size limit of 0 is how the basic course refuses a type; course "2" accepts the
            // same file below.
            Assert.Equal(0UL, DDCCode.GetSupportFileSize(basic, DDCCode.FileName2MimeType("report.pdf")));
            Assert.True(DDCCode.IsSupportFile(DDCCode.CourseId2MemberClass("2"), "report.pdf"));
        }

        [Fact]
        public void ExportingIntoAFolderThatIsGoneFailsAtOnce()
        {
            string file = System.IO.Path.GetTempFileName();
            try
            {
                // The download exports a cached attachment under a unique name; a missing target
                // folder is an error, not a name clash to number around.
                StorageFolder gone = new StorageFolder(System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N")));
                Task copy = Task.Run(() => new StorageFile(file).CopyAsync(gone, "photo.jpg", NameCollisionOption.GenerateUniqueName));

                // WaitAny gives -1 if the copy is still running after 30 seconds, so a copy that
                // never ends fails the test instead of blocking the run.
                Assert.Equal(0, Task.WaitAny(new[] { copy }, System.TimeSpan.FromSeconds(30)));
                // Task.Run wraps the failure in an AggregateException; the inner one is what
                // CopyAsync threw.
                Assert.IsAssignableFrom<System.IO.IOException>(copy.Exception.InnerException);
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

            // The outer exception is built from codes alone, so both values must come from the
            // inner server status.
            DDCServerException wrapped = new DDCServerException("WDCE0001", new DDCServerException(new RestResultStatus(status), "WDCE0002"));

            Assert.Equal("stale", wrapped.ReturnMessage);
            Assert.Equal("E77", wrapped.ErrorDetailCode);
        }
    }
}
