using System;
using System.IO;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using Xunit;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Tests
{
    public class SettingTests
    {
        /// <summary>
        /// The stored user name (lD) is encrypted on set and decrypted on the first read after a
        /// load; UserSettingManager.SaveAsync/LoadAsync do this write and read under an AsyncLock.
        /// </summary>
        [Fact]
        public void UserNameSurvivesASaveAndLoadOfTheUserSettings()
        {
            string path = Path.GetTempFileName();
            try
            {
                UserSettingEntity saved = new UserSettingEntity();
                saved.UserName = "Taro";
                UserSettingEntity.SerializeAsync(new StorageFile(path), saved);

                Assert.Equal("Taro", UserSettingEntity.DeserializeAsync(new StorageFile(path)).UserName);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
