/*
 * Describes one shared file for display: its image URI, its name and a size text. The constructor
 * turns a byte count into a short text of about three digits followed by a localized unit.
 */
using System;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using System.Windows;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data
{
    public class SharedDataSource : AbstractData
    {
        private Uri _ImageUri;
        public Uri ImageUri {
            get { return this._ImageUri; }
            set {
                base.SetProperty(ref this._ImageUri, value, null);
            }
        }

        private string _fileName;
        public string FileName {
            get { return this._fileName; }
            set {
                base.SetProperty(ref this._fileName, value, null);
            }
        }

        private string _fileSize;
        public string FileSize {
            get { return this._fileSize; }
            set {
                base.SetProperty(ref this._fileSize, value, null);
            }
        }

        public SharedDataSource(Uri uri, string fileName, UInt64 fileSize) {
            this.ImageUri = uri;

            this.FileName = fileName;

            // Five units in increasing order; GetUpperBound(0) is 4, so the TB label is the last
            // step.
            string[] unit = new string[] { 
                ResourceManager.GetMessage("FILESIZEUNIT_BYTE"),
                ResourceManager.GetMessage("FILESIZEUNIT_KB"),
                ResourceManager.GetMessage("FILESIZEUNIT_MB"),
                ResourceManager.GetMessage("FILESIZEUNIT_GB"),
                ResourceManager.GetMessage("FILESIZEUNIT_TB")};
            int unitCount = 0;
            double size = (double)fileSize;
            // Steps up one unit while the value is 1000 or more, dividing by 1024, and stops at
            // the last unit: 1,500,000 bytes becomes about 1464.8 KB, then about 1.43 MB.
            while (size >= 1000) {
                if (unitCount < unit.GetUpperBound(0)) {
                    size /= 1024;
                    unitCount++;
                } else {
                    break;
                }
            }
            int viewSize = (int)size;
            // Decimals left over after the integer part, within three digits; 1.43 has one integer
            // digit, so it gets two decimals.
            int decimalPlaces = 3 - viewSize.ToString().Length;
            if (decimalPlaces > 0) {
                // Truncates rather than rounds: 1.4305 becomes 143, then 1.43, shown as "1.43 MB";
                // 1000 bytes becomes 0.97 KB.
                viewSize = (int)(size * Math.Pow(10, decimalPlaces));
                size = viewSize / Math.Pow(10, decimalPlaces);
                string f = string.Format("F{0}", decimalPlaces);
                this.FileSize = string.Format("{0} {1}",
                                              size.ToString(f),
                                              unit[unitCount]);
                return;
            }

            // Reached when the integer part has three or more digits, such as 500 bytes; any
            // fraction is dropped.
            viewSize = (int)size;
            this.FileSize = string.Format("{0} {1}",
                                          viewSize.ToString(),
                                          unit[unitCount]);
        }
    }
}
