/*
 * Base type for entries in a list display, where each subclass reports its kind through
 * GetListKind and the Is properties compare that kind so callers can branch without matching the
 * enum themselves. Each entry also carries a row and column span.
 */
using System.Runtime.Serialization;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data
{
	/// <summary>
	/// 一覧表示データの抽象型
	/// </summary>
	[DataContract]
	public abstract class AbstractListData : AbstractData
	{
		public enum ListDataKind
		{
			CALENDAR,
			TITLE_INITIAL,
			SPACER,
			NOTEBOOK,
			SUMMARIZE,
			PREVIOUS_PAGE_BUTTON,
			NEXT_PAGE_BUTTON,
		}

		/// <summary>
		/// Called on every read of the Is properties below, so each one reflects the subclass's
		/// current answer.
		/// </summary>
		public abstract ListDataKind GetListKind();
		public bool IsCalendar {
			get {
				return ListDataKind.CALENDAR == GetListKind();
			}
		}
		public bool IsTitleInitial {
			get {
				return ListDataKind.TITLE_INITIAL == GetListKind();
			}
		}
		public bool IsNotebook {
			get {
				return ListDataKind.NOTEBOOK == GetListKind();
			}
		}
		public bool IsSummarize {
			get {
				return ListDataKind.SUMMARIZE == GetListKind();
			}
		}
		public bool IsPreviousPageButton {
			get {
				return ListDataKind.PREVIOUS_PAGE_BUTTON == GetListKind();
			}
		}
		public bool IsNextPageButton {
			get {
				return ListDataKind.NEXT_PAGE_BUTTON == GetListKind();
			}
		}

		/// <summary>
		/// Both spans start at 1, so an entry fills one cell unless set otherwise.
		/// </summary>
		public int _RowSpan = 1;
		public int _ColumnSpan = 1;
		public int RowSpan
		{
			get { return _RowSpan; }
			set { _RowSpan = value; }
		}
		public int ColumnSpan
		{
			get { return _ColumnSpan; }
			set { _ColumnSpan = value; }
		}


		protected AbstractListData()
		{
		}
	}
}
