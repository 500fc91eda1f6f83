/*
 * Shows a small popup sort menu just below the button that opened it, and reports which sort
 * condition the user picks. The constructor builds one SortConditionData per visible sort button
 * in _ViewSortData, stores each entry's list index in its button's Tag, and marks the current key
 * with a check and an up or down arrow. Click_SortConditionButton looks the entry up through the
 * Tag, raises OnSelectSortCondFinish with it and hides the window. Pressing the already-selected
 * button first flips its direction. Losing activation closes the window, guarded by _IsClose,
 * while Escape only hides it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs
{
    public partial class SortDialog : Window
    {
        /// <summary>
        /// Signature of the callback that receives the chosen entry; handlers are attached through
        /// the OnSelectSortCondFinish event below.
        /// </summary>
        public delegate void OnSelectSortCondFinishDelegate(SortConditionData result);


        /// <summary>
        /// currentSortKey decides which button starts checked and in which direction. browseTagKind
        /// defaults to Unknown, which, like Photo, keeps the shoot-date button; any other kind
        /// removes it.
        /// </summary>
        public SortDialog(DDCCode.SortingKey currentSortKey, Button sender, DDCCode.NotebookKind browseTagKind = DDCCode.NotebookKind.Unknown)   // データ化BoxでPhoto選択時は撮影日時も入れる
        {
            InitializeComponent();
            this._Sender = sender;



            this.ShowInTaskbar = false;

            // Deactivated_MyWindow calls this.Owner.Activate(), so it relies on this Owner being
            // set here.
            this.Owner = MainWindow.GetInstance();
            this.KeyDown += new KeyEventHandler(KeyDown_MyWindow);
            this.Closing += new System.ComponentModel.CancelEventHandler(Closing_MyWindow);


            // 自身が左下に張り付くウィンドウなので、位置関係に関して独自に調整する。
            // 自身のウィンドウを元の位置から開く＋その他制約指定をするとレスポンスの悪化が見られたため、このような修正方法になった
            MainWindow mainWindow = MainWindow.GetInstance();
            // Both points are in screen coordinates, which is the unit Left and Top use for a
            // manually placed window.
            Point mainPos = mainWindow.PointToScreen(new Point(0, 0));
            Point btnPosi = this._Sender.PointToScreen(new Point(0, 0));

            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Left = btnPosi.X;
            // Places the window right under the opening button; a button at screen (300, 500) that
            // is 40 high gives Left 300 and Top 540.
            this.Top = btnPosi.Y + this._Sender.ActualHeight;

            if (this.Left + this.ActualWidth > mainPos.X + mainWindow.ActualWidth)
            {// 右に寄りすぎる時、
                // Pulls the window back so its right edge sits 20 inside the main window; with the
                // main window at X 0 and width 1000 and a dialog width of 300, Left 800 would end
                // at 1100 and becomes 1000 - 300 - 20 = 680.
                this.Left = mainPos.X + mainWindow.ActualWidth - this.ActualWidth - 20;
            }

            //
            // 作成日時
            // 
            SortConditionData createDateData = new SortConditionData();
            createDateData.SortKind = DDCCode.SortingKey.CREATEDATE_DESCENDING;
            this._ViewSortData.Add(createDateData);
            // The Tag is the entry's position in _ViewSortData, read back in
            // Click_SortConditionButton. IndexOf is used because positions depend on whether the
            // shoot-date entry was added: Title is 4 and Size 5 with it, 3 and 4 without it.
            this.CreateDateButton.Tag = this._ViewSortData.IndexOf(createDateData);
            this.CreateDateButton.Content = createDateData.ConditionName;
            // 
            // 更新日時
            // 
            SortConditionData updateDateData = new SortConditionData();
            updateDateData.SortKind = DDCCode.SortingKey.UPDATEDATE_DESCENDING;
            this._ViewSortData.Add(updateDateData);
            this.UpdateDateButton.Tag = this._ViewSortData.IndexOf(updateDateData);
            this.UpdateDateButton.Content = updateDateData.ConditionName;
            // 
            // 最終参照日時
            //             
            SortConditionData lastViewDateData = new SortConditionData();
            lastViewDateData.SortKind = DDCCode.SortingKey.LASTVIEWDATE_DESCENDING;
            this._ViewSortData.Add(lastViewDateData);
            this.ViewDateButton.Tag = this._ViewSortData.IndexOf(lastViewDateData);
            this.ViewDateButton.Content = lastViewDateData.ConditionName;
            // 
            // 撮影日時
            // 
            SortConditionData shootDateData = null;
            // Only Photo and Unknown add the shoot-date entry; every other kind hides its row and
            // leaves shootDateData null.
            switch (browseTagKind)  // データ化BoxでPhoto選択時は撮影日時も入れる
            {
                case DDCCode.NotebookKind.Photo:
                case DDCCode.NotebookKind.Unknown:
                    shootDateData = new SortConditionData();
                    shootDateData.SortKind = DDCCode.SortingKey.SHOOTDATE_DESCENDING;
                    this._ViewSortData.Add(shootDateData);
                    this.ShotDateButton.Tag = this._ViewSortData.IndexOf(shootDateData);
                    this.ShotDateButton.Content = shootDateData.ConditionName;
                    break;
                default:
                    // 撮影日時を使用しないのでウィンドウの縦幅縮める
                    this.Height -= this.ShotButtonGrid.Height + this.ShotButtonBorder.Height;
                    this.ShotButtonGrid.Visibility = Visibility.Collapsed;
                    this.ShotButtonBorder.Visibility = Visibility.Collapsed;

                    // A shoot-date key is replaced with CREATEDATE_DESCENDING here. This puts the
                    // check mark on a visible button and keeps the marking switch below from
                    // reaching the shoot-date cases while shootDateData is null.
                    switch (currentSortKey) // 撮影日時を使用しない場合は選択ソート情報をかぶらないようにする
                    {
                        case DDCCode.SortingKey.SHOOTDATE_ASCENDING:
                        case DDCCode.SortingKey.SHOOTDATE_DESCENDING:
                            currentSortKey = DDCCode.SortingKey.CREATEDATE_DESCENDING;
                            break;
                    }
                    break;
            }
            // 
            // タイトル
            // 
            SortConditionData titleData = new SortConditionData();
            titleData.SortKind = DDCCode.SortingKey.TITLE_ASCENDING;
            this._ViewSortData.Add(titleData);
            this.TitleButton.Tag = this._ViewSortData.IndexOf(titleData);
            this.TitleButton.Content = titleData.ConditionName;
            // 
            // サイズ
            // 
            SortConditionData sizeData = new SortConditionData();
            sizeData.SortKind = DDCCode.SortingKey.SIZE_DESCENDING;
            this._ViewSortData.Add(sizeData);
            this.SizeButton.Tag = this._ViewSortData.IndexOf(sizeData);
            this.SizeButton.Content = sizeData.ConditionName;


            // チェックマーク表示
            switch (currentSortKey)
            {
                // Each case shows the check image and the up arrow for ascending or the down arrow
                // for descending. It records the entry as _BeforeSelectData and overwrites the
                // entry's default SortKind with the current key, so a current CREATEDATE_ASCENDING
                // starts ascending rather than at its descending default. An unmatched key leaves
                // nothing checked and _BeforeSelectData null, so every click then counts as a new
                // selection.
                case DDCCode.SortingKey.CREATEDATE_ASCENDING:
                    this.CreateDateCheckImage.Visibility = Visibility.Visible;
                    this.CreateDateUpImage.Visibility = Visibility.Visible;
                    this._BeforeSelectData = createDateData;
                    createDateData.SortKind = currentSortKey;
                    break;
                case DDCCode.SortingKey.CREATEDATE_DESCENDING:
                    this.CreateDateCheckImage.Visibility = Visibility.Visible;
                    this.CreateDateDownImage.Visibility = Visibility.Visible;
                    this._BeforeSelectData = createDateData;
                    createDateData.SortKind = currentSortKey;
                    break;
                case DDCCode.SortingKey.UPDATEDATE_ASCENDING:
                    this.UpdateDateCheckImage.Visibility = Visibility.Visible;
                    this.UpdateDateUpImage.Visibility = Visibility.Visible;
                    this._BeforeSelectData = updateDateData;
                    updateDateData.SortKind = currentSortKey;
                    break;
                case DDCCode.SortingKey.UPDATEDATE_DESCENDING:
                    this.UpdateDateCheckImage.Visibility = Visibility.Visible;
                    this.UpdateDateDownImage.Visibility = Visibility.Visible;
                    this._BeforeSelectData = updateDateData;
                    updateDateData.SortKind = currentSortKey;
                    break;
                case DDCCode.SortingKey.LASTVIEWDATE_ASCENDING:
                    this.ViewDateCheckImage.Visibility = Visibility.Visible;
                    this.ViewDateUpImage.Visibility = Visibility.Visible;
                    this._BeforeSelectData = lastViewDateData;
                    lastViewDateData.SortKind = currentSortKey;
                    break;
                case DDCCode.SortingKey.LASTVIEWDATE_DESCENDING:
                    this.ViewDateCheckImage.Visibility = Visibility.Visible;
                    this.ViewDateDownImage.Visibility = Visibility.Visible;
                    this._BeforeSelectData = lastViewDateData;
                    lastViewDateData.SortKind = currentSortKey;
                    break;
                case DDCCode.SortingKey.SHOOTDATE_ASCENDING:
                    this.ShotDateCheckImage.Visibility = Visibility.Visible;
                    this.ShotDateUpImage.Visibility = Visibility.Visible;
                    this._BeforeSelectData = shootDateData;
                    shootDateData.SortKind = currentSortKey;
                    break;
                case DDCCode.SortingKey.SHOOTDATE_DESCENDING:
                    this.ShotDateCheckImage.Visibility = Visibility.Visible;
                    this.ShotDateDownImage.Visibility = Visibility.Visible;
                    this._BeforeSelectData = shootDateData;
                    shootDateData.SortKind = currentSortKey;
                    break;
                case DDCCode.SortingKey.TITLE_ASCENDING:
                    this.TitleCheckImage.Visibility = Visibility.Visible;
                    this.TitleUpImage.Visibility = Visibility.Visible;
                    this._BeforeSelectData = titleData;
                    titleData.SortKind = currentSortKey;
                    break;
                case DDCCode.SortingKey.TITLE_DESCENDING:
                    this.TitleCheckImage.Visibility = Visibility.Visible;
                    this.TitleDownImage.Visibility = Visibility.Visible;
                    this._BeforeSelectData = titleData;
                    titleData.SortKind = currentSortKey;
                    break;
                case DDCCode.SortingKey.SIZE_ASCENDING:
                    this.SizeCheckImage.Visibility = Visibility.Visible;
                    this.SizeUpImage.Visibility = Visibility.Visible;
                    this._BeforeSelectData = sizeData;
                    sizeData.SortKind = currentSortKey;
                    break;
                case DDCCode.SortingKey.SIZE_DESCENDING:
                    this.SizeCheckImage.Visibility = Visibility.Visible;
                    this.SizeDownImage.Visibility = Visibility.Visible;
                    this._BeforeSelectData = sizeData;
                    sizeData.SortKind = currentSortKey;
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Gives keyboard focus to the first sort button once the window has loaded.
        /// </summary>
        private void Loaded_MyWindow(object sender, RoutedEventArgs e)
        {
            this.CreateDateButton.Focus();
        }


        /// <summary>
        /// Shared click handler for all sort buttons; the sender's Tag identifies the entry.
        /// </summary>
        private void Click_SortConditionButton(object sender, RoutedEventArgs e)
        {
            Button selectButton = sender as Button;
            if (selectButton == null) { return; }
            // The Tag was set to an int in the constructor, so this is an unboxing cast.
            int indexNumber = (int)selectButton.Tag;
            // Ignores indexes outside the list; indexNumber + 1 > Count is the same test as
            // indexNumber >= Count.
            if (indexNumber < 0 || indexNumber + 1 > this._ViewSortData.Count) { return; }

            SortConditionData sortData = this._ViewSortData[indexNumber];

            // Reference comparison. A button other than the current one reports its entry with the
            // default direction, such as UPDATEDATE_DESCENDING or TITLE_ASCENDING.
            if (this._BeforeSelectData != sortData) // 通常処理
            {
                this._OnSelectSortCondFinish(sortData);
                // The window is only hidden, not closed, so the Window object and its list stay
                // alive.
                this.Hide();
                return;
            }


            // Pressing the current button again swaps the direction of the same kind;
            // TITLE_ASCENDING becomes TITLE_DESCENDING and the reverse. Other values are passed on
            // unchanged.
            switch (sortData.SortKind)  // 選択中のソートが再度押された場合は、昇順・降順を切り替える。
            {
                case DDCCode.SortingKey.CREATEDATE_ASCENDING:
                    sortData.SortKind = DDCCode.SortingKey.CREATEDATE_DESCENDING;
                    break;
                case DDCCode.SortingKey.CREATEDATE_DESCENDING:
                    sortData.SortKind = DDCCode.SortingKey.CREATEDATE_ASCENDING;
                    break;
                case DDCCode.SortingKey.UPDATEDATE_ASCENDING:
                    sortData.SortKind = DDCCode.SortingKey.UPDATEDATE_DESCENDING;
                    break;
                case DDCCode.SortingKey.UPDATEDATE_DESCENDING:
                    sortData.SortKind = DDCCode.SortingKey.UPDATEDATE_ASCENDING;
                    break;
                case DDCCode.SortingKey.LASTVIEWDATE_ASCENDING:
                    sortData.SortKind = DDCCode.SortingKey.LASTVIEWDATE_DESCENDING;
                    break;
                case DDCCode.SortingKey.LASTVIEWDATE_DESCENDING:
                    sortData.SortKind = DDCCode.SortingKey.LASTVIEWDATE_ASCENDING;
                    break;
                case DDCCode.SortingKey.SHOOTDATE_ASCENDING:
                    sortData.SortKind = DDCCode.SortingKey.SHOOTDATE_DESCENDING;
                    break;
                case DDCCode.SortingKey.SHOOTDATE_DESCENDING:
                    sortData.SortKind = DDCCode.SortingKey.SHOOTDATE_ASCENDING;
                    break;
                case DDCCode.SortingKey.TITLE_ASCENDING:
                    sortData.SortKind = DDCCode.SortingKey.TITLE_DESCENDING;
                    break;
                case DDCCode.SortingKey.TITLE_DESCENDING:
                    sortData.SortKind = DDCCode.SortingKey.TITLE_ASCENDING;
                    break;
                case DDCCode.SortingKey.SIZE_ASCENDING:
                    sortData.SortKind = DDCCode.SortingKey.SIZE_DESCENDING;
                    break;
                case DDCCode.SortingKey.SIZE_DESCENDING:
                    sortData.SortKind = DDCCode.SortingKey.SIZE_ASCENDING;
                    break;
                default:
                    break;
            }
            // The same list entry is changed in place and reported, so its new SortKind stays in
            // _ViewSortData. Because _BeforeSelectData still points to it, a later press flips it
            // back.
            this._OnSelectSortCondFinish(sortData);
            this.Hide();
        }


        /// <summary>
        /// Clicking outside the popup deactivates it, which returns focus to the owner and closes
        /// the popup. _IsClose stops a deactivation that happens during closing from calling Close
        /// again.
        /// </summary>
        private void Deactivated_MyWindow(object sender, EventArgs e)
        {
            if (this._IsClose) { return; }
            this.Owner.Activate();
            this.Close();
        }

        /// <summary>
        /// Escape only hides the window; it does not close it or report a selection.
        /// </summary>
        private void KeyDown_MyWindow(object sender, KeyEventArgs e)
        {
            if (Key.Escape == e.Key)
            {
                this.Hide();
            }
        }


        /// <summary>
        /// Set as soon as closing starts, so Deactivated_MyWindow skips its Close call from then
        /// on.
        /// </summary>
        private void Closing_MyWindow(object sender, EventArgs e)
        {
            this._IsClose = true;
        }



        /// <summary>
        /// Public add/remove wrapper around the private delegate field, which the click handler
        /// invokes directly.
        /// </summary>
        public event OnSelectSortCondFinishDelegate OnSelectSortCondFinish
        {
            add { this._OnSelectSortCondFinish += value; }
            remove { this._OnSelectSortCondFinish -= value; }
        }

        private OnSelectSortCondFinishDelegate _OnSelectSortCondFinish;
        /// <summary>
        /// The button that opened the dialog; used only to position the window.
        /// </summary>
        private Button _Sender;
        private bool _IsClose = false;
        /// <summary>
        /// Entries in the order they were added, so each button's Tag index points at its own
        /// entry.
        /// </summary>
        private List<SortConditionData> _ViewSortData = new List<SortConditionData>();
        /// <summary>
        /// Entry matching the sort key passed to the constructor, or null when that key matched no
        /// case; the click handler uses it to tell a re-press from a new choice.
        /// </summary>
        private SortConditionData _BeforeSelectData = null;
    }
}
