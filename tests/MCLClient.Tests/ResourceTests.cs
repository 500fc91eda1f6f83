/*
 * Checks that ResourceManager.GetMessage fills the embedded WDVE0013 template with its two
 * arguments, in the order they are passed.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Xunit;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void GetMessageFormatsTheEmbeddedTemplateWithItsArguments()
        {
            Assert.Equal("Login failed. bad password (code E1)", ResourceManager.GetMessage("WDVE0013", "bad password", "E1"));
        }
    }
}
