/*
 * App-bar click handlers and dialog callbacks for the home page's note list. They toggle the memo
 * summary, select or clear all notes, switch between thumbnail, list and grouped (Summarize)
 * views, change the sort key, filter by tag, mark favorites, edit tags and leave photobook mode.
 * Most view changes follow one sequence: start the progress display, update SessionEntity, reset
 * _StartItemCount, call SortList(true) and set _IsViewReflesh. When SortList returns false, the
 * handler stops the progress or refreshes the app bar itself. Picking a tag either rebuilds
 * _StoreData from the local cache (id "-1") or runs a server tag search on a background task, then
 * applies the result on the dispatcher.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages {
	public partial class HomePage : UserControl, IDisposable {

		#region appbar
		/// <summary>
		/// Shows the memo summary in the note list.
		/// </summary>
		private void Click_CommentOffAppBarButton(object sender, RoutedEventArgs args) {
			// The handler goes on only while the summary is off, so the toggle below always turns
			// it on.
			if (SessionEntity.IsHomePageViewMemoSummary) { return; }
			if (noteListPanel == null) { return; }
			SessionEntity.IsHomePageViewMemoSummary = !SessionEntity.IsHomePageViewMemoSummary;
			noteListPanel.ControlComment();
			UpdateAppbarButton();
			// Focus moves to the paired "comment on" button.
			CommentOnAppBarButton.Focus();
		}
		public void Click_AllSelectAppBarButton(object sender, RoutedEventArgs args) {
			// Selecting all does nothing when the list is missing or has no notes.
			if (noteListPanel == null || noteListPanel.NoteList.Count == 0) { return; }
			noteListPanel.AllNoteSelect();
			UpdateAppbarButton();
		}
		public void Click_AllResetAppBarButton(object sender, RoutedEventArgs args) {
			if (noteListPanel == null) { return; }
			noteListPanel.AllNoteDeselect();
			UpdateAppbarButton();
		}
		/// <summary>
		/// おすすめボタンをクリックした時の動作
		/// </summary>
		private void Click_AdvantageAppBarButton(object sender, RoutedEventArgs args) {
			// Ignored while a tag operation is in progress. The dialog is anchored to the button,
			// and its result comes back through OnAdvantageSelectFinish.
			if (_IsProcessing) { return; }
			AdvantageDialog adv = new AdvantageDialog(AdvantageAppBarButton);
			adv.OnAdvantageSelectFinish += this.OnAdvantageSelectFinish;
			adv.Show();
		}
		/// <summary>
		/// 一覧画面のトップボタンをクリックした時
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void Click_BackButton(object sender, RoutedEventArgs args) {
			//トップ画面に戻る場合は常にサーバの再取得が発生するので
			//強制的にプログレスを出力する
			StartProgress(ResourceManager.GetMessage("WDVI0009"), false);

			//カテゴリ表示に戻す
			SessionEntity.HomePageDisplayMode = DDCCode.ListDisplayMode.Summarize;
			// The redrawn list starts again from its first item.
			_StartItemCount = 0;
			//見出し画面用のソートが完了したら一覧画面を更新するようにステータス更新
			bool isSorted = this.SortList(true);
			// Set after SortList, so the next refresh redraws the whole list.
			_IsViewReflesh = true;

			// SortList returning false means no sort is pending to finish the work, so the app bar
			// is refreshed here.
			if (isSorted == false) {
				//プログレスの表示がなければアプリバーだけ先に更新する
				UpdateAppbarButton();
			}

			// "-1" is the id of the all-notes tag. OnTagSelectFinish and
			// Click_NormalViewAppBarButton use the same id.
			SessionEntity.HomePageBrowseTagId = "-1";
			_CurrentBrowseTag = _AllBrowseTag;
		}

		/// <summary>
		/// 並び替え条件選択メニューから選択した条件を
		/// 一覧の順番に反映する
		/// </summary>
		/// <param name="selectCondition"></param>
		private void OnSelectSortCondFinish(SortConditionData selectCondition) {
			// A dismissed menu (null) or the key already in use changes nothing. Both checks come
			// before StartProgress, so no progress display is left showing.
			if (selectCondition == null) { return; }
			if (SessionEntity.SortingKey == selectCondition.SortKind) { return; }

			//時間がかかる場合があるので、待っている間プログレスを表示する
			//時間がかからない場合は並び替え中プログレスが表示されないで終わっている
			StartProgress(ResourceManager.GetMessage("WDVI0009"), false);

			// The key is stored before sorting because SortList runs after it and uses the new
			// order.
			SessionEntity.SortingKey = selectCondition.SortKind;
			// The button shows the label of the chosen condition.
			SortAppBarButton.Content = selectCondition.DisplayPageLabel;
			//チェックした項目から表示するようにする
			_StartItemCount = 0;
			//見出し画面用のソートが完了したら一覧画面を更新するようにステータス更新
			bool isSorted = this.SortList(true);
			// No sort is pending to close the progress display, so it is closed here.
			if (!isSorted) {
				StopProgress(false);
			}
		}

		/// <summary>
		/// 並び替え条件選択メニューを出しているボタンを
		/// クリックした時の動作
		/// </summary>
		private void Click_SortAppBarButton(object sender, RoutedEventArgs args) {
			// Maps a system tag to a note kind by its position in SystemTagList: 0 Photo, 1 Memo,
			// 2 Webclip, 3 File. User tags and unmatched text stay Unknown. OnTagSelectFinish
			// repeats the same mapping, so keep the two in step.
			DDCCode.NotebookKind noteKind = DDCCode.NotebookKind.Unknown;
			string imageName;
			if (_CurrentBrowseTag.IsSystemTag) {
				imageName = _CurrentBrowseTag.TagText;
				if (DDCCode.SystemTagList[0] == imageName) {
					noteKind = DDCCode.NotebookKind.Photo;
				} else if (DDCCode.SystemTagList[2] == imageName) {
					noteKind = DDCCode.NotebookKind.Webclip;
				} else if (DDCCode.SystemTagList[1] == imageName) {
					noteKind = DDCCode.NotebookKind.Memo;
				} else if (DDCCode.SystemTagList[3] == imageName) {
					noteKind = DDCCode.NotebookKind.File;
				}
			}
			//ソート条件が設定されていないはずないので、そのまま渡す
			SortDialog sortDialog = new SortDialog(SessionEntity.SortingKey, SortAppBarButton, noteKind);
			sortDialog.OnSelectSortCondFinish += this.OnSelectSortCondFinish;
			sortDialog.Show();
		}
		/// <summary>
		/// サムネイル表示モードに切り替える
		/// </summary>
		private void Click_ThumbnailViewAppBarButton(object sender, RoutedEventArgs args) {
			//時間がかかる場合があるので、並び替え中のプログレスを表示する
			StartProgress(ResourceManager.GetMessage("WDVI0009"), false);
			// Starts false, so every early return in the switch still reaches the finally block
			// and stops the progress display.
			bool isSorted = false;
			try {
				// Only two transitions happen: List to Thumbnail, and Summarize2List to
				// Summarize2Thumbnail. Every other mode returns at once.
				switch (SessionEntity.HomePageDisplayMode) {
					case DDCCode.ListDisplayMode.Thumbnail:
						//すでにサムネイル表示モードの場合は何もしない
						return;
					case DDCCode.ListDisplayMode.List:
						SessionEntity.HomePageDisplayMode = DDCCode.ListDisplayMode.Thumbnail;
						break;
					case DDCCode.ListDisplayMode.Summarize:
						//このモードの場合はボタンが活性化しないので、ここには来ない
						return;
					case DDCCode.ListDisplayMode.Summarize2Thumbnail:
						//すでにサムネイル表示モードの場合は何もしない
						return;
					case DDCCode.ListDisplayMode.Summarize2List:
						SessionEntity.HomePageDisplayMode = DDCCode.ListDisplayMode.Summarize2Thumbnail;
						break;
					default:
						//ここには来ない
						return;
				}
				//見出し画面用のソートが完了したら一覧画面を更新するようにステータス更新
				isSorted = this.SortList(true);
				_IsViewReflesh = true;
				if (isSorted == false) {
					//プログレスの表示がなければアプリバーだけ先に更新する
					UpdateAppbarButton();
				}
				// After switching, focus goes to the List button.
				ListViewAppBarButton.Focus();
			} finally {
				if (isSorted == false) {
					StopProgress(false);
				}
			}
		}
		/// <summary>
		/// リスト表示モードに切り替える
		/// </summary>
		private void Click_ListViewAppBarButton(object sender, RoutedEventArgs args) {
			//時間がかかる場合があるので、並び替え中のプログレスを表示する
			StartProgress(ResourceManager.GetMessage("WDVI0009"), false);
			bool isSorted = false;
			try {
				// The mirror of the thumbnail handler. Thumbnail becomes List, and
				// Summarize2Thumbnail becomes Summarize2List. Everything else returns.
				switch (SessionEntity.HomePageDisplayMode) {
					case DDCCode.ListDisplayMode.Thumbnail:
						SessionEntity.HomePageDisplayMode = DDCCode.ListDisplayMode.List;
						break;
					case DDCCode.ListDisplayMode.List:
						//すでにリスト表示モードの場合は何もしない
						return;
					case DDCCode.ListDisplayMode.Summarize:
						//このモードの場合はボタンが活性化しないので、ここには来ない
						return;
					case DDCCode.ListDisplayMode.Summarize2Thumbnail:
						SessionEntity.HomePageDisplayMode = DDCCode.ListDisplayMode.Summarize2List;
						break;
					case DDCCode.ListDisplayMode.Summarize2List:
						//すでにリスト表示モードの場合は何もしない
						return;
					default:
						//ここには来ない
						return;
				}
				//見出し画面用のソートが完了したら一覧画面を更新するようにステータス更新
				isSorted = this.SortList(true);
				_IsViewReflesh = true;
				if (isSorted == false) {
					//プログレスの表示がなければアプリバーだけ先に更新する
					UpdateAppbarButton();
				}
				// After switching, focus goes to the Thumbnail button.
				ThumbnailViewAppBarButton.Focus();
			} finally {
				if (isSorted == false) {
					StopProgress(false);
				}
			}
		}
		/// <summary>
		/// グループ表示モードに切り替えて、一覧の開始位置を
		/// 再描画する
		/// </summary>
		private void Click_GroupViewAppBarButton(object sender, RoutedEventArgs args) {
			//時間がかかる場合があるので、並び替え中のプログレスを表示する
			StartProgress(ResourceManager.GetMessage("WDVI0009"), false);
			// The finally block stops the progress display whenever SortList did not take over.
			bool isSorted = false;
			try {
				//戻すモード
				_BeforeNormalDisplayMode = SessionEntity.HomePageDisplayMode;
				//見出し表示に切り替わるのでSummarizeにしておく
				SessionEntity.HomePageDisplayMode = DDCCode.ListDisplayMode.Summarize;
				//チェックした項目から表示するようにする
				_StartItemCount = 0;
				//見出し画面用のソートが完了したら一覧画面を更新するようにステータス更新
				isSorted = this.SortList(true);
				_IsViewReflesh = true;

				GroupViewAppBarButton.Focus();
			} finally {
				if (isSorted == false) {
					StopProgress(false);
				}
			}
		}

		/// <summary>
		/// 標準表示モードに切り替えて、一覧の開始位置を
		/// 再描画する
		/// </summary>
		private void Click_NormalViewAppBarButton(object sender, RoutedEventArgs args) {
			//時間がかかる場合があるので、並び替え中のプログレスを表示する
			StartProgress(ResourceManager.GetMessage("WDVI0009"), false);
			bool isSorted = false;
			try {
				//見出し表示から、標準に切り替わる時と見出し表示から、見出し表示の時は
				//何もしない
				switch (SessionEntity.HomePageDisplayMode) {
					case DDCCode.ListDisplayMode.Thumbnail:
					case DDCCode.ListDisplayMode.List:
					case DDCCode.ListDisplayMode.Summarize2Thumbnail:
					case DDCCode.ListDisplayMode.Summarize2List:
						//何もしない
						return;
					default:
						//すべて表示タグに
						SessionEntity.HomePageBrowseTagId = "-1";

						// Rebuilds the full list from the local cache and skips notes whose sync
						// status is WaitDelete or UnderDelete.
						_StoreData = new List<NotebookListData>();
						foreach (string noteId in LocalCacheManager.GetNotebookIdList()) {
							NotebookListData noteData = LocalCacheManager.GetNoteListData(noteId);
							if (noteData.DDC_nlist_status == DDCCode.NotebookSyncStatus.WaitDelete
							|| noteData.DDC_nlist_status == DDCCode.NotebookSyncStatus.UnderDelete)
								continue;

							_StoreData.Add(noteData);
						}
						//サーバーから取ってきたデータソースを渡してタグ情報を生成
						this.InitTagInfo();

						// Wait() holds this handler until the tag button's text, its Tag
						// (NumLabel) and its tooltip show _CurrentBrowseTag.
						this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => {
							MainWindow.GetInstance().SelectTagCustomButton.Content = _CurrentBrowseTag.TagText;
							MainWindow.GetInstance().SelectTagCustomButton.Tag = _CurrentBrowseTag.NumLabel;
							MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new System.Windows.Controls.ToolTip() {
								Content = _CurrentBrowseTag.TagText
							};
						})).Wait();
						//戻すモード
						switch (_BeforeNormalDisplayMode) {
							case DDCCode.ListDisplayMode.Thumbnail:
							case DDCCode.ListDisplayMode.List:
								SessionEntity.HomePageDisplayMode = _BeforeNormalDisplayMode;
								break;
							case DDCCode.ListDisplayMode.ThumbnailGroup:	//表示方法の変更でこの値を登録しないのでDefaultには来ないと思うが来た時は・・・
							default:
								//サムネイル表示モードに切り替える
								SessionEntity.HomePageDisplayMode = DDCCode.ListDisplayMode.Thumbnail;
								break;
						}
						//チェックした項目から表示するようにする
						_StartItemCount = 0;
						//見出し画面用のソートが完了したら一覧画面を更新するようにステータス更新
						isSorted = this.SortList(true);
						//ここでのグループ表示は表示方法の変更なので「Summarize2Thumbnail、Summarize2List」へは更新しない
						_IsViewReflesh = true;
						if (isSorted == false) {
							//プログレスの表示がなければアプリバーだけ先に更新する
							UpdateAppbarButton();
						}
						// Focus moves to the Normal View button once the mode is restored.
						NormalViewAppBarButton.Focus();
						break;
				}
			} finally {
				if (isSorted == false) {
					StopProgress(false);
				}
			}
		}

		/// <summary>
		/// タグを抽出
		/// </summary>
		public void Click_SelectTagButton(object sender, RoutedEventArgs args) {
			// Blocked while a tag operation is in progress, so a second menu cannot open over one
			// in flight.
			if (_IsProcessing) { return; }

			//抽出対象：ホーム画面ボタン
			MainWindow win = MainWindow.GetInstance();
			// The menu is anchored to the main window's tag button and given the full tag list,
			// the current tag and a width built from _TextDots.
			TagSelectDialog tagSelectMenu = new TagSelectDialog(
												win.SelectTagCustomButton
												, _BrowseTagList
												, _CurrentBrowseTag
												, _TextDots + TAG_SELECT_MAX_WIDTH_PARTS);
			tagSelectMenu.OnTagSelectFinish += this.OnTagSelectFinish;
			tagSelectMenu.Show();
		}


		/// <summary>
		/// お気に入りに登録のボタンが押下された時、
		/// 選択されたノートをお気に入りに登録する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void Click_FavoriteAppBarButton(object sender, RoutedEventArgs args) {
			//ついでにノート情報も取っておく
			List<NotebookListData> selectNoteList = SessionEntity.SelectedNotebookListData;
			// The list is read once at click time. An empty selection does nothing.
			if (selectNoteList.Count == 0) { return; }

			//現在アップデート中はお気に入りからの遷移を許さない
			if (!AppUpdateControl.IsUpdateComplete) {
				// While an app update is still running, a warning is shown and nothing is
				// registered.
				MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVW0031"),
								ResourceManager.GetMessage("APP_NAME"),
								MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// DoFavorite runs off the UI thread, on the list read at click time.
			Task.Factory.StartNew(() => {
				// The click handler returns at once; it does not wait for DoFavorite to finish.
				this.DoFavorite(selectNoteList);
			});
		}

		/// <summary>
		/// タグ編集ボタンが押下された時の動作
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void Click_TagEditAppBarButton(object sender, RoutedEventArgs args) {
			// Blocked while a tag operation is in progress.
			if (_IsProcessing) { return; }

			List<NotebookListData> noteList = SessionEntity.SelectedNotebookListData;
			if (noteList.Count == 0) { return; }

			// ShowDialog is modal, so ViewListData is read only after the dialog has closed.
			TagEditDialog editTag = new TagEditDialog(noteList);
			editTag.ShowDialog();
			this.OnTagEditFinish(editTag.ViewListData);
		}

		/// <summary>
		/// フォトブックサービスを終了するボタンがクリックされた時の動作
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void Click_FinishPBButton(object sender, RoutedEventArgs args) {
			// With no servicer cache there is nothing to navigate to, so the page just leaves
			// photobook creation mode.
			if (LocalCacheManager.ServicerListCache == null) {
				//キャッシュがなければ普通に一覧に戻す
				SessionEntity.PBCreateMode = false;
				return;
			}
			// Checked after the cache test, so an empty cache still clears PBCreateMode during
			// processing.
			if (_IsProcessing) { return; }

			//ここまで来ている時は必ずフォトブックが取得できているはず
			ServicerListData servicer = null;
			// Takes the first supported servicer whose id maps to Digibook. Unsupported ids are
			// skipped before conversion.
			foreach (ServicerListData data in LocalCacheManager.ServicerListCache.Servicers) {
				if (!DDCCode.IsSupportServicer(data.ServicerId)) { continue; }

				DDCCode.ServicerIdType kind = DDCCode.String2ServicerIdType(data.ServicerId);
				if (DDCCode.ServicerIdType.Digibook == kind) {
					servicer = data;
					break;
				}
			}
			// No Digibook servicer found, so photobook mode is cleared instead of navigating.
			if (servicer == null) {
				SessionEntity.PBCreateMode = false;
				return;
			}

			// The servicer id is the only parameter the photobook page receives.
			List<object> optPram = new List<object>();
			optPram.Add(servicer.ServicerId);

			//ページINDEXは不要
			MainWindow.GetInstance().NavigatePage(typeof(PhotobookPage), optPram, GetPageState(), false, RecoveryCache);
		}
		#endregion appbar

		/// <summary>
		/// Runs the creation path that matches the chosen note type. Any other value is ignored.
		/// </summary>
		public void OnNoteTypeSelectFinish(DDCCode.CreateNoteKindType result) {
			switch (result) {
				case DDCCode.CreateNoteKindType.SelectFile:
					this.CreateNoteFromSelectFiles();
					break;
				case DDCCode.CreateNoteKindType.NewNote:
					this.CreateSimpleNote();
					break;
				case DDCCode.CreateNoteKindType.SelectFolder:
					this.CreateNoteFromSelectFolder();
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// タグ抽出メニューから選択したとき、
		/// 一覧表示に反映する
		/// </summary>
		/// <param name="browseItem">選択したタグ</param>
		/// <param name="isEditRequest">編集操作の場合Trueを指定する</param>
		private void OnTagSelectFinish(BrowseTagData browseItem, bool isEditRequest) {
			//MenuなどcloseタイミングでGCも走っている
			//ポップアップは画像をいくつかいれているのでGCを走らせる
			GC.Collect();

			// Every path that stops here resets _IsProcessing, so the tag button is usable again.
			if (browseItem == null) {
				//ポップアップメニューを閉じた場合は何もしない
				//(もともと見ていたノートをもう一度表示すれば同じ)
				_IsProcessing = false;
				return;
			}

			// An edit request opens the modal rename dialog instead of filtering by the tag.
			if (isEditRequest) {
				//編集画面を呼び出す
				TagRenameDialog renameDialog =
					new TagRenameDialog(MainWindow.GetInstance().SelectTagCustomButton, browseItem);

				renameDialog.ShowDialog();

				// IsDefinition means the dialog was confirmed. The new name, the delete request
				// and the redisplay flag go to OnTagNameChangeFinish.
				if (renameDialog.IsDefinition) {
					//再表示設定はマルチスレッドの中で行うので、ここでは変数を保存しておく
					//ダイアログの結果を再利用しているために方法が出せない
					OnTagNameChangeFinish(renameDialog.TagData
										, renameDialog.NewTagName
										, renameDialog.IsRequestDelete
										, renameDialog.IsRequireShowTagBrowse);
				} else {
					//変更を行わずにダイアログを終了したら、何もしない
					_IsProcessing = false;
				}
				renameDialog = null;
				return;
			}

			//現在選択中のタグは何もしない
			if (SessionEntity.HomePageBrowseTagId == browseItem.TagId) {
				_IsProcessing = false;
				return;
			}
			// Calls the one-argument overload, which does the filtering.
			this.OnTagSelectFinish(browseItem);
		}

		private void OnTagSelectFinish(BrowseTagData selectTag) {
			if (selectTag == null) { return; }

			//選択されたタグ情報が現在一覧に表示している
			//タグ情報と同一なら何もしない
			if (_CurrentBrowseTag.TagText == selectTag.TagText) {
				return;
			}
			//今表示しているタグと違うタグが選択されたので更新フラグを初期化
			String selectTagId = selectTag.TagId;
			// Stored before any work, so the session keeps the new tag even when the search below
			// fails.
			SessionEntity.HomePageBrowseTagId = selectTagId;

			//ソート処理開始
			_IsProcessing = true;

			// The finally block clears _IsProcessing as soon as the background search has been
			// started, not when it completes.
			bool isSorted = false;
			try {
				//写真とテキスト、有料とそれ以外では日付順のキーが違う
				switch (SessionEntity.SortingKey) {
					case DDCCode.SortingKey.SHOOTDATE_ASCENDING:
					case DDCCode.SortingKey.SHOOTDATE_DESCENDING:
						//写真以外の場合、今見ている条件のままだと表示ルールから外れてしまうのでソート順を
						//替えておく(日時の条件は外さない)
						//選択しているタグが写真以外なら日付ソートを戻す
						DDCCode.NotebookKind noteKind = DDCCode.NotebookKind.Unknown;
						string imageName;
						if (selectTag.IsSystemTag) {
							imageName = selectTag.TagText;
							if (DDCCode.SystemTagList[0] == imageName) {
								noteKind = DDCCode.NotebookKind.Photo;
							} else if (DDCCode.SystemTagList[2] == imageName) {
								noteKind = DDCCode.NotebookKind.Webclip;
							} else if (DDCCode.SystemTagList[1] == imageName) {
								noteKind = DDCCode.NotebookKind.Memo;
							} else if (DDCCode.SystemTagList[3] == imageName) {
								noteKind = DDCCode.NotebookKind.File;
							}
						}
						switch (noteKind) {
							case DDCCode.NotebookKind.Photo:
							case DDCCode.NotebookKind.Unknown:
								break;
							default:
								//作成日に戻す
								SessionEntity.SortingKey = DDCCode.SortingKey.CREATEDATE_DESCENDING;
								SortConditionData tempSortCond = new SortConditionData() {
									SortKind = SessionEntity.SortingKey
								};
								// Wait() makes sure the sort button label shows the new key before
								// filtering goes on.
								this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate() {
									SortAppBarButton.Content = tempSortCond.DisplayPageLabel;
								}).Wait();
								break;
						}
						break;
				}

				// The all-notes tag is rebuilt from the local cache like normal view, with no
				// server search.
				if ("-1" == selectTagId) {
					//全部表示するように切り替え
					StartProgress(ResourceManager.GetMessage("WDVI0009"), true);
					//今取得しているデータをクリアして画面更新と描画スレッド
					//の意識を止める
					_StoreData = new List<NotebookListData>();
					foreach (string noteId in LocalCacheManager.GetNotebookIdList()) {
						NotebookListData noteData = LocalCacheManager.GetNoteListData(noteId);
						if (noteData.DDC_nlist_status == DDCCode.NotebookSyncStatus.WaitDelete
							|| noteData.DDC_nlist_status == DDCCode.NotebookSyncStatus.UnderDelete)
							continue;

						_StoreData.Add(noteData);
					}
					_IsViewReflesh = true;

					StartProgress(ResourceManager.GetMessage("WDVI0009"), true);
					_StartItemCount = 0;
					isSorted = this.SortList(true);

					// The tag's note count becomes the number of notes kept after deleted ones are
					// skipped.
					selectTag.NotebookNum = _StoreData.Count;
					_CurrentBrowseTag = selectTag;
					MainWindow.GetInstance().SelectTagCustomButton.Content = _CurrentBrowseTag.TagText;
					MainWindow.GetInstance().SelectTagCustomButton.Tag = _CurrentBrowseTag.NumLabel;
					MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new System.Windows.Controls.ToolTip() {
						Content = _CurrentBrowseTag.TagText
					};

					// A sort that did not start leaves nothing to close the progress display, so
					// it is closed here.
					if (!isSorted) {
						StopProgress(false);
					}
					return;
				}

				//選択されたタグを複合して何かを抽出する
				StartProgress(ResourceManager.GetMessage("WDVI0011"), true);

				//現在見ている情報を消す意味はそんなにないが
				//念のため
				//ここはORで検索
				SearchTagCondition condition = new SearchTagCondition() {
					ConditionBranch = DDCCode.TagSearchCondBranchType.OrCondition
				};
				// One tag is searched under an OR condition, so the result is every note with that
				// tag.
				condition.AddTagList(selectTagId, true);

				SearchResultEntity searchResult = null;
				string errorMsg = null;

				bool taskResult = false;
				// The search runs off the UI thread. Any exception becomes errorMsg. The message
				// is shown modally through the dispatcher, and the progress display is stopped.
				Task.Factory.StartNew(() => {
					App.InitThread();
					try {
						searchResult = SearchControl.SearchTagAsync(condition, false);
					} catch (DDCServerException dse) {
						errorMsg = ResourceManager.GetMessage("WDVE0083", dse.ReturnMessage, dse.ErrorDetailCode);
					} catch (DDCControlException dce) {
						errorMsg = ResourceManager.GetMessage("WDVE0143", dce.Message);
					} catch (Exception exc) {
						errorMsg = ResourceManager.GetMessage("WDVE0082", exc.Message);
					}
					if (errorMsg != null) {
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => {
							MessageBox.Show(MainWindow.GetInstance(),
											errorMsg,
											ResourceManager.GetMessage("APP_NAME"),
											MessageBoxButton.OK,
											MessageBoxImage.Hand);
						})).Wait();
						//ここでは既に処理対象タグを切り替えているので
						//全ノート一覧に戻さない
						StopProgress(false);
						return;
					}
					// Set only when no error was caught. The continuation reads it to decide
					// whether to show results.
					taskResult = true;
				}).ContinueWith((tt) => {
					App.InitThread();
					//処理スレッドが正常終了した時は抽出結果を表示
					//該当ノートがない場合も同様の流れで表示
					if (taskResult) {
						//受信が終わったらソートを念のためかける
						StartProgress(ResourceManager.GetMessage("WDVI0009"), true);
						// _StoreData, the sort and the tag button are updated on the dispatcher
						// thread, and Wait() holds the continuation until that is done.
						this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => {
							_StartItemCount = 0;
							int noteNum = 0;
							// A non-Normal result, a null list or an empty list leaves an empty
							// _StoreData and a count of 0. Otherwise the result list is copied.
							if (searchResult.Result == DDCCode.DataControlResultType.Normal
								&& searchResult.resultNotebookList != null
								&& 0 < searchResult.resultNotebookList.Count) {

								noteNum = searchResult.resultNotebookList.Count;
								_StoreData = new List<NotebookListData>(searchResult.resultNotebookList);

								_IsViewReflesh = true;
								isSorted = this.SortList(true);
							} else {
								//該当なしの場合は空の一覧を表示する
								_StoreData = new List<NotebookListData>();
								_IsViewReflesh = true;
								isSorted = this.SortList(true);
							}
							searchResult = null;

							selectTag.NotebookNum = noteNum;
							_CurrentBrowseTag = selectTag;
							MainWindow.GetInstance().SelectTagCustomButton.Content = _CurrentBrowseTag.TagText;
							MainWindow.GetInstance().SelectTagCustomButton.Tag = _CurrentBrowseTag.NumLabel;
							MainWindow.GetInstance().SelectTagCustomButton.ToolTip = new System.Windows.Controls.ToolTip() {
								Content = _CurrentBrowseTag.TagText
							};
						})).Wait();
						// isSorted was set inside the dispatcher action, and the Wait above makes
						// it readable here.
						if (!isSorted) {
							StopProgress(false);
						}
					}
				});
			} finally {
				//ソート処理終了
				_IsProcessing = false;
			}
		}
	}
}
