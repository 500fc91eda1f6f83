using System.Collections.Generic;
using System.Linq;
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

            List<NotebookListData> sorted = NotebookControl.SortNoteList(new UserSettingEntity().HomePageSortingKey, new List<NotebookListData> { older, newer }).ToList();

            Assert.Equal(new[] { newer, older }, sorted);
        }

        [Fact]
        public void TheBasicCourseAddsImagesOnly()
        {
            DDCCode.CFJMemberClassType basic = DDCCode.CourseId2MemberClass("1");

            Assert.Equal(DDCCode.CFJMemberClassType.Basic, basic);
            Assert.True(DDCCode.IsSupportFile(basic, "photo.JPG"));
            Assert.False(DDCCode.IsSupportFile(basic, "report.pdf"));
            Assert.Equal(0UL, DDCCode.GetSupportFileSize(basic, DDCCode.FileName2MimeType("report.pdf")));
            Assert.True(DDCCode.IsSupportFile(DDCCode.CourseId2MemberClass("2"), "report.pdf"));
        }

        [Fact]
        public void AWrappingServerExceptionKeepsTheServerMessageAndDetail()
        {
            JsonObject status = JsonValue.Parse("{\"status\":{\"returnCode\":2203,\"returnMessage\":\"stale\",\"errorDetailCode\":\"E77\"}}").GetObject().GetNamedObject("status");

            DDCServerException wrapped = new DDCServerException("WDCE0001", new DDCServerException(new RestResultStatus(status), "WDCE0002"));

            Assert.Equal("stale", wrapped.ReturnMessage);
            Assert.Equal("E77", wrapped.ErrorDetailCode);
        }
    }
}
