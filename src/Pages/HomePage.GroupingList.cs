/*
 * Builds one page of at most 100 notes for the home page's note list. It sorts the stored notes,
 * picks the page start from a restored notebook or the saved scroll state, and lays out month or
 * title-initial header tiles with their notes in one flat list, with previous-page and next-page
 * buttons around them. While building, it steps through the current panel's items with
 * tileListIndex and sets needChanged at the first difference. Only then is the panel replaced on
 * the UI thread and its drawing started on a BackgroundWorker; otherwise _IsListDisplaying is
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using ListDisplayMode = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.ListDisplayMode;
using SortingKey = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.SortingKey;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    /// <summary>
    /// ホーム画面
    /// </summary>
    public partial class HomePage : UserControl, IDisposable
    {
		#region ソートとグルーピング
		/// <summary>
		/// ソートとグルーピングを適用します。
		/// </summary>
		/// <param name="isForceRefresh">ビューのリフレッシュが必要な場合はtrue。</param>
		/// <returns>ノートリストパネルを再構築した場合はtrue。</returns>
		private bool SortGroupingList(bool isForceRefresh = false)
		{
			AbstractGroupTileListData.ResetColorSequence();

			// 情報グループの初期化
			var groupingList = new ObservableCollection<ListGroup<AbstractListData>>();

			// newlist is the flat sequence handed to NoteListPanel, holding buttons, headers and
			// notes in display order.
			List<AbstractListData> newlist = new List<AbstractListData>();

			int tileRowSpan = 0;
			int tileColumnSpan = 0;
			// On a forced refresh needChanged starts true, which skips every comparison with the
			// existing panel below.
			bool needChanged = isForceRefresh;
			// tileListIndex is the position in the existing panel's StoreData that the next new
			// item must match, and it advances only while everything so far has matched.
			int tileListIndex = 0;

			// ソートキーの設定
			SortingKey sortKey;
			// Both summarize modes always sort newest-created first, and they force a rebuild when
			// the session's own sort key differs from that.
			switch (SessionEntity.HomePageDisplayMode)
			{
				case ListDisplayMode.Summarize2Thumbnail:
				case ListDisplayMode.Summarize2List:
					sortKey = SortingKey.CREATEDATE_DESCENDING;
					if (SessionEntity.SortingKey != sortKey)
					{
						needChanged = true;
					}
					break;
				default:
					sortKey = SessionEntity.SortingKey;
					break;
			}
			List<NotebookListData> sortList = NotebookControl.SortNoteList(sortKey, _StoreData).ToList();

			// Stays null when no panel exists yet, and each comparison below then sets
			// needChanged.
			List<AbstractListData> groupTileListArray = null;
			if (this.noteListPanel != null)
				groupTileListArray = this.noteListPanel.StoreData;

			// 再起動処理で遷移してきた場合ここがnullでは無くなるが、まだ画面が動いていないので
			// 現在は表示領域の初期値が１件もないため比較できない。そのため、↓のロジックがないと
			// ここで止まり、起動処理で前回の位置に戻ってくれない。
			if (SessionEntity.RestoreViewNotebookId != null)
			{
				// For search-score and last-view sorting the restored notebook is not looked up,
				// so _StartItemCount keeps its current value.
				if ((sortKey != SortingKey.SEARCH_SCORE_DESCENDING) && (sortKey != SortingKey.LASTVIEWDATE_DESCENDING))
				{
					int prevPosInList = -1;
					for (int i = 0; i < sortList.Count; i++)
					{
						NotebookListData item = sortList[i];
						if (item.DDC_nlist_notebookId == SessionEntity.RestoreViewNotebookId)
						{
							prevPosInList = i;
							break;
						}
					}
					// Example: the notebook found at index 237 gives a start of 200, so its page
					// holds indexes 200 to 299.
					if (prevPosInList != -1)
					{
						// sortされたsortListのインデックスを100で切り落とした数が今回の開始値
						_StartItemCount = (int)Math.Floor((double)prevPosInList / 100) * 100;
						if (_StartItemCount < 0)
						{
							_StartItemCount = 0;
						}
					}
				}
			}
			else
			{
				// When there is no notebook to restore, the fifth value of the saved scroll state,
				// if present, is reused as the page start.
				if ((_PageState != null) && _PageState.ContainsKey(NAVIGATE_KEY_SCROLL_STATE))
				{
					List<double> fromScroll = _PageState[NAVIGATE_KEY_SCROLL_STATE] as List<double>;
					if ((fromScroll != null) && (fromScroll.Count >= 5))
					{
						_StartItemCount = (int)fromScroll[4];
					}
				}
			}

			        // _AllIdList keeps the ids of every sorted note, not only the page taken
			        // below, and _ViewDataCount holds their total.
			        _AllIdList = sortList.Select(item => item.DDC_nlist_notebookId).ToList();
			_ViewDataCount = sortList.Count;


			int takeRange = 100;

			if (_ViewDataCount < _StartItemCount + 100) // ▼を押している場合
			{
				// Example: 250 notes with start 200 gives takeRange 50. With start 300, takeRange
				// is -50, and the branch below moves the start back to the last page.
				takeRange = _ViewDataCount - _StartItemCount;
				// 3つ目の▼を出さないためのもの
				if (takeRange <= 0)
				{
					// ノート一件も存在しない
					if (_ViewDataCount == 0)
					{
						takeRange = 0;
						_StartItemCount = 0;
					}
					// 100件よりぴったり多い
					else
					{
						// Example: 250 notes give fullPageCount 2 and remainder 50, so the page
						// starts at 200 and takes 50. Exactly 200 notes give start 100 and take
						// 100, which is the last full page.
						int fullPageCount = _ViewDataCount / 100;
						if (_ViewDataCount % 100 == 0)
						{
							_StartItemCount = (fullPageCount - 1) * 100;
							takeRange = 100;
						}
						else
						{
							_StartItemCount = fullPageCount * 100;
							takeRange = _ViewDataCount % 100;
						}
					}
				}
			}

			// 取得件数を絞る。
			sortList = sortList.GetRange(_StartItemCount, takeRange);
			
			ListGroup<AbstractListData> ItemList = new ListGroup<AbstractListData>();
			ButtonListData btnListObj = new ButtonListData();
			// A previous-page button leads the list whenever the page does not begin at the first
			// note, and it counts as matched with the existing panel's first item without a type
			// check.
			if (_StartItemCount != 0)
			{
				// tileRowSpan and tileColumnSpan are still 0 here, so the previous-page button gets zero spans.
				ButtonListData bldata = new ButtonListData { RowSpan = tileRowSpan, ColumnSpan = tileColumnSpan, ButtonKind = btnListObj.GetListkindFromParent("PreviousPageButton") };
				ItemList.Add(bldata);
				groupingList.Add(ItemList);
				newlist.Add(bldata);
				if (!needChanged)
				{
					if (groupTileListArray == null)
					{
						needChanged = true;
					}
					else
					{
						tileListIndex++;
					}
				}
			}

			// lastNoteGroupKey and tempGroup track the group being filled, and tempTileData is
			// that group's header tile, whose ChildNum counts its notes.
			string lastNoteGroupKey = null;
			ListGroup<AbstractListData> tempGroup = null;
			AbstractGroupTileListData tempTileData = null;

			foreach (var note in sortList)
			{
				// この処理が日付・月の集計です(現在日付の部分)
				string thisNoteGroupKey = "";

				// Date sorts group by the month key of the matching date, and title sorts group by
				// the first character, so an empty title gets an empty key. Any other sort key
				// leaves the key empty.
				switch (sortKey)
				{
					case SortingKey.CREATEDATE_ASCENDING:
					case SortingKey.CREATEDATE_DESCENDING:
						thisNoteGroupKey = GetFirstDayOfMonth(note.DDC_nlist_createDate);
						break;
					case SortingKey.LASTVIEWDATE_ASCENDING:
					case SortingKey.LASTVIEWDATE_DESCENDING:
						thisNoteGroupKey = GetFirstDayOfMonth(note.DDC_nlist_readDate);
						break;
					case SortingKey.SHOOTDATE_ASCENDING:
					case SortingKey.SHOOTDATE_DESCENDING:
						thisNoteGroupKey = GetFirstDayOfMonth(note.DDC_nlist_shoteDate);
						break;

					case SortingKey.TITLE_ASCENDING:
					case SortingKey.TITLE_DESCENDING:
						if (note.DDC_nlist_notebookTitle.Length > 0)
						{
							thisNoteGroupKey = note.DDC_nlist_notebookTitle.Substring(0, 1);
						}
						break;

					case SortingKey.UPDATEDATE_ASCENDING:
					case SortingKey.UPDATEDATE_DESCENDING:
						thisNoteGroupKey = GetFirstDayOfMonth(note.DDC_nlist_updateDate);
						break;

				}
				// This reads as tempGroup == null || (lastNoteGroupKey != null && the key
				// changed). When the key changes, an existing group with that key is reused along
				// with its header tile, instead of a second group being created.
				if (tempGroup == null || lastNoteGroupKey != null && thisNoteGroupKey != lastNoteGroupKey)
				{
					var enumerable = groupingList.Where((item => item.Key == thisNoteGroupKey));
					if (0 < enumerable.Count())
					{
						tempGroup = enumerable.ToArray()[0];
						if (0 < tempGroup.Count && tempGroup[0] is AbstractGroupTileListData)
						{
							tempTileData = tempGroup[0] as AbstractGroupTileListData;
						}
						else
						{
							tempTileData = null;
						}
					}
					else
					{
						tempGroup = new ListGroup<AbstractListData>();
						tempGroup.Key = thisNoteGroupKey;
						groupingList.Add(tempGroup);
					}
				}
				lastNoteGroupKey = thisNoteGroupKey;
				// Only a new, empty group gets a header tile, because a reused group already
				// starts with one.
				if (tempGroup.Count == 0)
				{
					// この初期化()はキーごとに初期化かな。
					tileRowSpan = 1;
					tileColumnSpan = 1;

					switch (sortKey)
					{
						case SortingKey.LASTVIEWDATE_ASCENDING:
						case SortingKey.LASTVIEWDATE_DESCENDING:
						case SortingKey.CREATEDATE_ASCENDING:
						case SortingKey.CREATEDATE_DESCENDING:
						case SortingKey.UPDATEDATE_ASCENDING:
						case SortingKey.UPDATEDATE_DESCENDING:
						case SortingKey.SHOOTDATE_ASCENDING:
						case SortingKey.SHOOTDATE_DESCENDING:
							tempTileData = new CalendarListData(thisNoteGroupKey);
							break;
						case SortingKey.TITLE_ASCENDING:
						case SortingKey.TITLE_DESCENDING:
							tempTileData = new TitleInitialListData(thisNoteGroupKey);
							break;
					}

					// 別日付のときはここで初期化
					tempTileData.RowSpan = tileRowSpan;
					tempTileData.ColumnSpan = tileColumnSpan;

					tempGroup.Add(tempTileData);
					newlist.Add(tempTileData);
					// A header matches the existing item at tileListIndex only when it is the same
					// tile type with the same yearMonth or TitleInitial. Header objects are
					// created anew on each call, so they are compared by value.
					if (!needChanged)
					{
						if (groupTileListArray == null)
						{
							needChanged = true;
						}
						else if (tileListIndex + 1 > groupTileListArray.Count())
						{
							needChanged = true;
						}
						else if (tempTileData is CalendarListData)
						{
							CalendarListData calendarListData = tempTileData as CalendarListData;
							CalendarListData existCalendarListData = groupTileListArray[tileListIndex] as CalendarListData;
							if (existCalendarListData == null)
							{
								needChanged = true;
							}
							else if (calendarListData.yearMonth != existCalendarListData.yearMonth)
							{
								needChanged = true;
							}
							else
							{
								tileListIndex++;
							}
						}
						else if (tempTileData is TitleInitialListData)
						{
							TitleInitialListData titleInitialListData = tempTileData as TitleInitialListData;
							TitleInitialListData existTitleInitialListData = groupTileListArray[tileListIndex] as TitleInitialListData;
							if (existTitleInitialListData == null)
							{
								needChanged = true;
							}
							else if (titleInitialListData.TitleInitial != existTitleInitialListData.TitleInitial)
							{
								needChanged = true;
							}
							else
							{
								tileListIndex++;
							}
						}
						else
						{
							needChanged = true;
						}
					}
				}

				note.RowSpan = LIST_ROW_SPAN;

				// 2画面方針の変更により 1 -> 5 へ変更
				note.ColumnSpan = LIST_COLUMN_SPAN;
				// The note is added to its group and also to the flat list, and it is counted on
				// the group's header tile when one is known.
				tempGroup.Add(note);
				newlist.Add(note);

				if (tempTileData != null)
				{
					tempTileData.ChildNum++;
				}
				
				// Unlike headers, notes must be the very same object as the existing item, so a
				// note held in a new instance triggers a rebuild.
				if (!needChanged)
				{
					if (groupTileListArray == null)
					{
						needChanged = true;
					}
					else if (tileListIndex + 1 > groupTileListArray.Count())
					{
						needChanged = true;
					}
					else if (!ReferenceEquals(note, groupTileListArray[tileListIndex]))
					{
						needChanged = true;
					}
					else
					{
						tileListIndex++;
					}
				}
			}

			if (!needChanged)
			{
				// これがないとUIリストで100件表示する際、changedがfalseになり不要な▼がたまに残ってしまう
				if (sortList.Count == 0 && groupTileListArray != null && 0 < groupTileListArray.Count())
				{
					needChanged = true;
				}
			}


			// A next-page button follows only when notes remain after this page. For example,
			// start 100 with 250 notes qualifies since 200 < 250. The existing item must then also
			// be a ButtonListData.
			if (_StartItemCount + 100 < _ViewDataCount)
			{
				ItemList = new ListGroup<AbstractListData>();
				ButtonListData bldata = new ButtonListData { RowSpan = tileRowSpan, ColumnSpan = tileColumnSpan, ButtonKind = btnListObj.GetListkindFromParent("NextPageButton") };
				ItemList.Add(bldata);
				groupingList.Add(ItemList);
				newlist.Add(bldata);
				if (!needChanged)
				{
					if (groupTileListArray == null)
					{
						needChanged = true;
					}
					else if (tileListIndex + 1 > groupTileListArray.Count() || !(groupTileListArray[tileListIndex] is ButtonListData))
					{
						needChanged = true;
					}
					else
					{
						tileListIndex++;
					}
				}
				// if文終わり
			}

			// Leftover items in the existing panel after every new item matched mean the old list
			// was longer, so the panel is rebuilt.
			if (!needChanged && groupTileListArray != null && tileListIndex != groupTileListArray.Count())
			{
				needChanged = true;
			}

			groupTileListArray = null;

			if (needChanged)
			{
				// Wait blocks until the UI thread has swapped in the new, hidden panel, so the
				// BackgroundWorker below starts only after noteListPanel refers to it.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
				{
					// 前回のノートリストパネル削除
					this.stackHomeResult.Children.Remove(this.noteListPanel);

					this.stackHomeResult.HorizontalAlignment = HorizontalAlignment.Stretch;

					// 一覧表示状態と年月配列を指定してノートリストを初期化する。
					this.noteListPanel = new NoteListPanel(ListDisplayMode.List, newlist, this.stackHomeResult.ActualHeight, this.stackHomeResult.ActualWidth);

					// イベント設定
					this.noteListPanel.InitializeCompleted += this.noteListPanel_InitializeCompleted;
					this.noteListPanel.DisplayCompleted += this.noteListPanel_DisplayCompleted;
					this.noteListPanel.DoubleClick += this.noteListPanel_DoubleClick;
					this.noteListPanel.PreviousPageClick += this.noteListPanel_PreviousPageCommand;
					this.noteListPanel.NextPageClick += this.noteListPanel_NextPageCommand;

					this.noteListPanel.Visibility = Visibility.Hidden;
				})).Wait();// ここまで

				// パネルノートリスト描画処理は非同期(表示の実処理)
				BackgroundWorker bw = new BackgroundWorker();
				// bw_DoWork and bw_RunWorkerCompleted carry out the drawing of the new panel away
				// from this call.
				bw.DoWork += new DoWorkEventHandler(bw_DoWork);
				bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
				bw.RunWorkerAsync();
			}
			else
			{
				this._IsListDisplaying = false;
			}
			// True means a new panel was created and its drawing has been started asynchronously,
			// and false means the existing panel was kept.
			return needChanged;
		}
		#endregion
	}
}
