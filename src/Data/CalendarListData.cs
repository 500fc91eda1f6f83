/*
 * Group tile for a calendar date that splits one date string into year, month name, month number,
 * year-month and day texts for display.
 */
using System;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data {
    public class CalendarListData : AbstractGroupTileListData {
        private string _Year;
        private string _Month;
        private string _MonthNumber;
        private string _Day;
        private string _YearMonth;

        public override ListDataKind GetListKind() {
            return ListDataKind.CALENDAR;
        }
        public string Year {
            get { return this._Year; }
            set {
                base.SetProperty(ref this._Year, value, null);
            }
        }
        public string Month {
            get { return this._Month; }
            set {
                base.SetProperty(ref this._Month, value, null);
            }
        }
        public string MonthNumber {
            get { return this._MonthNumber; }
            set {
                base.SetProperty(ref this._MonthNumber, value, null);
            }
        }
        public string Day {
            get { return this._Day; }
            set {
                base.SetProperty(ref this._Day, value, null);
            }
        }

        public string yearMonth {
            get { return _YearMonth; }
            set
            {
                base.SetProperty(ref _YearMonth, value, null);
            }
        }


        /// <summary>
        /// Takes a palette color before anything else, so each instance advances the shared color
        /// sequence even when the date is missing or invalid. All texts start empty. A null or
        /// empty string returns with them blank, and a string that DateTime.Parse rejects is caught
        /// and also leaves them blank, because parsing happens before any field is set.
        /// </summary>
        public CalendarListData(string datetime)  {
            this.SetRandomColor();
            this.Year  = "";
            this.Month = "";
            this.MonthNumber = "";
            this.yearMonth = "";
            this.Day = "";
            if (datetime == null || datetime.Length == 0) {
                return;
            }
            try {
                Calendar cal = Utility.GetUSCalender();
                // DateTime.Parse uses the current culture's date formats.
                cal.SetDateTime(DateTime.Parse(datetime));
                this.Year  = cal.YearAsString();
                // Month is upper-cased, unlike the other texts, which are kept as the calendar
                // returns them.
                this.Month = cal.MonthAsString().ToUpper();
                this.MonthNumber = cal.MonthNumberAsString();
                this.yearMonth = cal.YearMonthAsString();
                this.Day = cal.DayAsPaddedString(1);
            } catch {
            }
        }

    }
}
