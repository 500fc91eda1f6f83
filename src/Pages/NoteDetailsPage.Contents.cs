/*
 * Shows a note's attachment, title, body and dates on the details page, and loads note data and
 * tracks edits for it. An attachment that is an image is decoded with its EXIF orientation and
 * sized to fit the left pane, and other file types show a file-type icon. DisplayAttachmentFile
 * stores the decoded pixel size in imageW/imageH, and SetLeftImageSize later reads it together
 * with the zoom slider, the last pane size and the last scroll ratios, so a resize keeps the zoom
 * and the scroll position. Title and body go through the DetailDisplay or DetailEdit control in
 * gridDetailText, chosen by procClass. CheckModifiedNotebook compares those texts and other fields
 * against their initial values to decide whether the note must be saved or registered.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Collections.Generic;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;
using Pelvitia.MyCloudBoard.Device.Desktop.Component;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using System.Windows.Threading;
using System.Windows.Input.Manipulations;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Dialogs;
using Microsoft.Win32;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Pages.Controls;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using MimeType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.MimeType;
using MainPageModeType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.MainPageModeType;
using NotebookKind = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.NotebookKind;
using DataControlResultType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.DataControlResultType;
using NotebookStatus = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.NotebookStatus;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Pages
{
    public partial class NoteDetailsPage : UserControl, IDisposable
    {
        /// <summary>
        /// 指定したストレージファイルを表示する。
        /// </summary>
        /// <param name="attachFile">ストレージファイル</param>
        private bool DisplayAttachmentFile(StorageFile attachFile)
        {
            // Stays true for a null file and for types that are not images; only a failed image
            // load sets it to false.
            bool result = true;

            // 初期化
            imageH = 0;
            imageW = 0;

            // Both image sizes are zeroed first, so SetLeftImageSize does nothing until an image
            // decodes here, for example when a later call passes a null file.
            if (attachFile == null)
            {
                // エクスプローラーボタンの表示
                LeftScrollViewer.Visibility = Visibility.Collapsed;
                UnsupportedIconGrid.Visibility = Visibility.Collapsed;
                SelectAttachmentData.Visibility = Visibility.Visible;
                EditAttachmentButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                // 初期設定
                Brush backBrush = LeftView.Background;
                // These values are saved before anything changes so that a failed image load can
                // put the pane back exactly as it was.
                Visibility selectVisibility = SelectAttachmentData.Visibility;
                Visibility editVisibility = EditAttachmentButton.Visibility;
                // 白地を消す
                LeftView.Background = null;
                SelectAttachmentData.Visibility = Visibility.Collapsed;
                // The switch has no default, so any procClass other than View, Create or Update
                // leaves the edit button as it was.
                switch (procClass)
                {
                    case ProcClass.View:
                        EditAttachmentButton.Visibility = Visibility.Collapsed;
                        break;
                    case ProcClass.Create:
                    case ProcClass.Update:
                        EditAttachmentButton.Visibility = Visibility.Visible;
                        break;
                }

                // The type comes from the file name only, not from the file content: "a.png" takes
                // the image branch, while "a.pdf" takes the default branch and shows an icon.
                MimeType mime = DDCCode.FileName2MimeType(attachFile.Name);
                switch (mime)
                {
                    case MimeType.JPEG:
                    case MimeType.PNG:
                    case MimeType.BMP:
                    case MimeType.GIF:
                    case MimeType.TIFF:
                        // Visibility is saved inside the case so that the restore step below can
                        // undo the changes made just after this.
                        Visibility lscVisibility = LeftScrollViewer.Visibility;
                        Visibility uigVisibility = UnsupportedIconGrid.Visibility;

                        LeftScrollViewer.Visibility = Visibility.Visible;
                        UnsupportedIconGrid.Visibility = Visibility.Collapsed;

                        // An exception from the EXIF read, the open or the decode is caught here
                        // and turns into the same false result.
                        try
                        {
                            // Exif情報の取得
                            ImageControl.PhotoOrientation exifOri = ImageControl.GetExifOrientation(attachFile);

                            // ファイルからストリームの作成
                            using (IRandomAccessStream stream = attachFile.OpenReadAsync())
                            {
                                // A null stream is handled like a failed decode: the pane is
                                // restored and the error box is shown.
                                if (stream == null)
                                {
                                    result = false;
                                }
                                else
                                {
                                    // BitmapImageを生成
                                    var image = new BitmapImage();
                                    image.BeginInit();
                                    // With OnLoad, WPF reads the whole stream into memory during
                                    // EndInit, so the bitmap stays usable after the using block
                                    // disposes the stream.
                                    image.CacheOption = BitmapCacheOption.OnLoad;
                                    image.StreamSource = stream.InternalStream;
                                    // 画像回転
                                    ImageControl.Rotate(LeftImage, image, exifOri);
                                    image.EndInit();
                                    // The decoded size is stored before SetLeftImageSize runs
                                    // because that method returns at once while either value is 0.
                                    imageW = image.Width;
                                    imageH = image.Height;
                                    // repaintFlag true makes SetLeftImageSize record fresh base
                                    // sizes and centre the scroll position for the new image.
                                    SetLeftImageSize(attachFile, true);

                                    // 画面を表示
                                    LeftImage.Source = image;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            result = false;
                        }

                        // The restore step undoes the background and all four visibilities before
                        // the modal error box is shown.
                        if (!result)
                        {
                            LeftView.Background = backBrush;
                            LeftScrollViewer.Visibility = lscVisibility;
                            UnsupportedIconGrid.Visibility = uigVisibility;
                            SelectAttachmentData.Visibility = selectVisibility;
                            EditAttachmentButton.Visibility = editVisibility;
                            MessageBox.Show(MainWindow.GetInstance(), ResourceManager.GetMessage("WDVE0048"), ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        break;

                    // Files that are not images show their associated icon at 90×90 and leave
                    // result true.
                    default:
                        LeftScrollViewer.Visibility = Visibility.Collapsed;
                        UnsupportedIconGrid.Visibility = Visibility.Visible;

                        // アイコン取得
                        UnSupportImage.Source = Utility.GetApplicationIconFromPath(attachFile.Path, 90, 90);
                        break;
                }
            }
            // Returns false only when the image branch failed; callers can use this to keep the
            // previous attachment state.
            return result;
        }

        /// <summary>
        /// 添付ファイル情報を表示
        /// </summary>
        /// <param name="attachmentFile">ファイル情報</param>
        private void DisplayAttachmentInfo(StorageFile attachmentFile)
        {
            // ファイルの有無確認
            if (attachmentFile == null)
            {
                // ノートIDから情報を取得する
                NotebookListData rec = LocalCacheManager.GetNoteListData(_notebookId);

                // When the note has no cache entry, the method returns early and DisplayEditPanel
                // is not called.
                if (rec == null)
                {
                    SeeUriButton.Visibility = Visibility.Collapsed;
                    EditPanel.Visibility = Visibility.Collapsed;
                    return;
                }

                // ノートの文椎確認
                if (NotebookKind.Webclip == rec.DDC_nlist_notebookKind)
                {
                    // ファイルのUrlを使用
                    if (_writingPage.UrlInfo != null && 0 < _writingPage.UrlInfo.Length)
                    {
                        // The URL button is shown only for a webclip note that has no attachment
                        // and whose writing page has a non-empty UrlInfo.
                        SeeUriButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // 表示しない
                        SeeUriButton.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // 表示しない
                    SeeUriButton.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // When there is an attachment, the URL button is always hidden.
                SeeUriButton.Visibility = Visibility.Collapsed;
            }

            // Outside ViewMode, DisplayEditPanel collapses SeeUriButton again, so a Visible value
            // set above lasts only in ViewMode.
            DisplayEditPanel();
        }

        /// <summary>
        /// 撮影日時を取得する。
        /// </summary>
        /// <param name="attachmentFile">添付ファイル</param>
        /// <returns>撮影日時文字列</returns>
        private static string GetShotDateString(StorageFile attachmentFile)
        {
            // Stays null when the file cannot be opened, has no date tag, or the tag does not
            // parse.
            string shotDateString = null;
            System.Drawing.Bitmap bitmap = null;
            try
            {
                // GDI+ loads the image from its file path, so a missing or unreadable file throws,
                // and the empty catch turns that into a null result.
                bitmap = new System.Drawing.Bitmap(attachmentFile.Path);
                if (bitmap == null)
                {
                    return null;
                }
                //bitmapにExif情報があるかどうかの確認
                int[] PropertyIdList = bitmap.PropertyIdList;
                // IndexOf returns -1 when the date tag is absent, and the result then stays null.
                int TagIndex = Array.IndexOf(PropertyIdList, 0x9003);
                if (TagIndex != -1)
                {
                    //ExifのID(0x9003)で日付が入っているプロパティを取得
                    //(Exifの日付のプロパティは0x9003を使用しているため)
                    System.Drawing.Imaging.PropertyItem PropItem = bitmap.PropertyItems[TagIndex];
                    // Only the first DATETIMESEC_LENGTH bytes are read as ASCII, and ParseExact
                    // needs them to match the colon-separated date and time form exactly, or it
                    // throws and the catch returns null.
                    string DateString = Encoding.ASCII.GetString(PropItem.Value, 0, DATETIMESEC_LENGTH);
                    // The date separators change from ':' to '/' and the time part is unchanged; a
                    // '/' in a .NET format string is replaced by the current culture's date
                    // separator.
                    string ParsedDate = System.DateTime.ParseExact(DateString,
                                                      "yyyy:MM:dd HH:mm:ss",
                                                      null).ToString("yyyy/MM/dd HH:mm:ss");
                    shotDateString = ParsedDate;
                }
            }
            catch
            {
            }
            finally
            {
                // The Bitmap is disposed in finally on every path, because GDI+ keeps the source
                // file open while the Bitmap lives.
                if (bitmap != null)
                {
                    try
                    {
                        bitmap.Dispose();
                    }
                    catch
                    {
                    }
                }
            }

            return shotDateString;
        }

        /// <summary>
        /// ノート作成日時をセット
        /// </summary>
        private void UpdateCreateDateText()
        {
            string ShotDateString = null;
            // Only JPEG attachments try the EXIF shot date; other types, or a null or nameless
            // file, go straight to the cached creation date.
            if (_attachStorageFile != null && _attachStorageFile.Name.Length > 0)
            {
                MimeType mime = DDCCode.FileName2MimeType(_attachStorageFile.Name);

                switch (mime)
                {
                    case MimeType.JPEG:
                        //Exif情報から、JPEGファイルの撮影日時を取得する。
                        ShotDateString = GetShotDateString(_attachStorageFile);
                        if (ShotDateString != null)
                        {
                            // The label uses only the first DATETIME_LENGTH characters of the shot
                            // date string.
                            CreateDate.Text = ResourceManager.GetMessage("MainPageShotDateLabel_Text", ShotDateString.Substring(0, DATETIME_LENGTH));
                        }
                        break;
                }
            }
            // The fallback runs whenever no shot date was found, including a JPEG without a date
            // tag.
            if (ShotDateString == null)
            {
                NotebookListData noteList = LocalCacheManager.GetNoteListData(_notebookId);
                // The length check keeps Substring from throwing on a creation date shorter than
                // DATETIME_LENGTH; in that case the unknown-date label is used.
                if (noteList != null && noteList.DDC_nlist_createDate.Length >= DATETIME_LENGTH)
                {
                    ShotDateString = noteList.DDC_nlist_createDate;
                    CreateDate.Text = ResourceManager.GetMessage("MainPageCreatedDateLabel_Text", ShotDateString.Substring(0, DATETIME_LENGTH));
                }
            }

            // The unknown-date label appears only when neither the EXIF date nor a long-enough
            // cached date exists.
            if (ShotDateString == null)
            {
                CreateDate.Text = ResourceManager.GetMessage("MainPageCreatedDateLabel_Text", ResourceManager.GetMessage("UNKNOWN_DATE"));
            }
        }

        /// <summary>
        /// 添付ファイル情報を取得取得
        /// </summary>
        /// <returns>添付ファイル情報、作成日時。</returns>
        private AttachmentPropertyData GetAttachmentPropertyData()
        {
            // Returns null when the note has no pages or its first page has no attachments.
            AttachmentPropertyData result = null;

            List<string> indexes = _noteData.DDC_note_get_all_pageNo();
            // Only the first page number, in the order DDC_note_get_all_pageNo returns, is
            // checked, and only its first attachment is returned.
            if (indexes.Count != 0)
            {
                NotePageData notePage = _noteData.DDC_note_get_page(indexes[0]);
                if (0 < notePage.DDC_page_attachmentCount)
                {
                    // The enumeration is copied into a List so that its first element can be taken
                    // by index.
                    result = new List<AttachmentPropertyData>(notePage.DDC_page_get_all_attachs())[0];
                }
            }

            return result;
        }

        /// <summary>
        /// 編集パネルを表示制御する
        /// </summary>
        private void DisplayEditPanel()
        {
            // In ViewMode nothing here changes; in any other mode, all six editing controls are
            // collapsed.
            if (_Mode == MainPageModeType.ViewMode)
            {
                return;
            }
            RotateAttachmentButton.Visibility = Visibility.Collapsed;
            ReplaceAttachmentButton.Visibility = Visibility.Collapsed;
            DeleteAttachmentButton.Visibility = Visibility.Collapsed;
            SeeUriButton.Visibility = Visibility.Collapsed;
            EditPanel.Visibility = Visibility.Collapsed;
            ImageScallPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// ファイルから表示
        /// </summary>
        /// <param name="attachFile">表示するファイルストレージ</param>
        /// <param name="repaintFlag">リペイント</param>
        private void SetLeftImageSize(StorageFile attachFile, bool repaintFlag)
        {
            // Without a decoded image there is nothing to size; this also stops the ratio division
            // below from dividing by zero.
            if (imageH == 0 || imageW == 0)
            {
                return;
            }

            // 今回の領域サイズを取得
            double displaySH = 0;
            double displaySW = 0;
            // The height comes from LeftViewArea and the width from LeftView, and both are
            // truncated to whole units.
            displaySH = (int)LeftViewArea.ActualHeight;
            displaySW = (int)LeftView.ActualWidth;
            // A zero width means the view has not been laid out yet, so sizing waits for a later
            // call; height is not checked.
            if (0 == displaySW)
            {
                return;
            }
            // 再表示フラグがOFF
            if (!repaintFlag)
            {
                // 前回の表示サイズから変更がなければ戻る
                if ((int)displaySH == (int)beforeDisplayScreenH && (int)displaySW == (int)beforeDisplayScreenW)
                {
                    return;
                }
            }
            // 今回サイズを前回の表示サイズに設定
            beforeDisplayScreenH = displaySH;
            beforeDisplayScreenW = displaySW;

            // 領域/イメージの縮率を求める
            double ratioH = 0;
            double ratioW = 0;
            double displayImageH = 0;
            double displayImageW = 0;
            double scrollViewH = 0;
            double scrollViewW = 0;
            double offsetH = 0;
            double offsetW = 0;
            ScrollBarVisibility vsbV = ScrollBarVisibility.Disabled;
            ScrollBarVisibility vsbH = ScrollBarVisibility.Disabled;

            // The smaller ratio decides which side fits. Example: area 600 (H) × 800 (W) and image
            // 1200 × 1000 give ratioH 0.5 and ratioW 0.8, so the image is shown at 600 × 500.
            ratioH = displaySH / imageH;
            ratioW = displaySW / imageW;
            if (ratioH < ratioW)
            {
                if (ratioH > 0)
                {
                    // 高さ:ジャストフィット
                    displayImageH = displaySH;
                    displayImageW = imageW * ratioH;
                }
                else
                {
                    // 高さ:縮小 縮率
                    displayImageH = displaySH * ratioH;
                    displayImageW = imageW * ratioH;
                }
            }
            else
            {
                if (ratioW > 0)
                {
                    // 横:拡張 縮率
                    displayImageH = imageH * ratioW;
                    displayImageW = displaySW;
                }
                else
                {
                    // 横:拡張 縮率
                    displayImageH = imageH * ratioW;
                    displayImageW = displaySW * ratioW;
                }
            }

            // The truncated slider value indexes SPAN_ZOOM_FACTOR, and the same factor scales both
            // sides, so zoom keeps the fitted aspect ratio.
            double scaleFactorW = SPAN_ZOOM_FACTOR[(int)ImageScaleSlider.Value];
            double scaleFactorH = SPAN_ZOOM_FACTOR[(int)ImageScaleSlider.Value];
            displayImageH = displayImageH * scaleFactorW;
            displayImageW = displayImageW * scaleFactorH;

            // 再表示の場合は
            if (repaintFlag)
            {
                // A repaint truncates the zoomed size to whole units and stores it, with the area
                // size, as the new base sizes.
                displayImageH = (int)displayImageH;
                displayImageW = (int)displayImageW;

                // 表示サイズの保存
                displayScreenH = displaySH;
                displayScreenW = displaySW;

                // 拡張表示サイズの保存
                imageScaleH = displayImageH;
                imageScaleW = displayImageW;
            }

            // スクロールバーの表示値を求める
            if (displaySH < displayImageH)
            {
                scrollViewH = displaySH;
                vsbV = ScrollBarVisibility.Visible;
            }
            else
            {
                scrollViewH = displayImageH;
                vsbV = ScrollBarVisibility.Disabled;
            }
            if (displaySW < displayImageW)
            {
                scrollViewW = displaySW;
                vsbH = ScrollBarVisibility.Visible;
            }
            else
            {
                scrollViewW = displayImageW;
                vsbH = ScrollBarVisibility.Disabled;
            }

            // スクロールバーの表示状態から移動座標を算出する
            if (vsbV == ScrollBarVisibility.Visible || vsbH == ScrollBarVisibility.Visible)
            {
                // 再表示する場合
                if (repaintFlag)
                {
                    // 比率を初期化
                    scrollViewRatioW = 0.5;
                    scrollViewRatioH = 0.5;

                    offsetH = (int)(((displayImageH - scrollViewH)) * scrollViewRatioH);
                    offsetW = (int)(((displayImageW - scrollViewW)) * scrollViewRatioW);
                }
                else
                {
                    // 比率を算出
                    if (LeftScrollViewer.ScrollableHeight > 0)
                    {
                        if (scrollViewOffsetH != LeftScrollViewer.VerticalOffset)
                        {
                            if (LeftScrollViewer.VerticalOffset < LeftScrollViewer.ScrollableHeight)
                            {
                                scrollViewRatioH = LeftScrollViewer.VerticalOffset / LeftScrollViewer.ScrollableHeight;
                            }
                        }
                    }
                    if (LeftScrollViewer.ScrollableWidth > 0)
                    {
                        if (scrollViewOffsetW != LeftScrollViewer.HorizontalOffset)
                        {
                            if (LeftScrollViewer.HorizontalOffset < LeftScrollViewer.ScrollableWidth)
                            {
                                scrollViewRatioW = LeftScrollViewer.HorizontalOffset / LeftScrollViewer.ScrollableWidth;
                            }
                        }
                    }
                    // The new offset uses the viewer's scrollable extent as it is before the new
                    // sizes below are applied.
                    offsetH = (int)(LeftScrollViewer.ScrollableHeight * scrollViewRatioH);
                    offsetW = (int)(LeftScrollViewer.ScrollableWidth * scrollViewRatioW);
                }
                // The offsets are stored so that the next call can tell whether the user scrolled
                // by comparing them with the viewer's current offsets.
                scrollViewOffsetH = offsetH;
                scrollViewOffsetW = offsetW;
            }

            // 算出値をイメージコンポーネントに設定
            //  自動縮小するために設定が必要
            // この時点で画面再表示される
            LeftScrollViewer.Height = scrollViewH;
            LeftScrollViewer.Width = scrollViewW;
            LeftScrollViewer.VerticalScrollBarVisibility = vsbV;
            LeftScrollViewer.HorizontalScrollBarVisibility = vsbH;
            LeftScrollViewer.ScrollToVerticalOffset(offsetH);
            LeftScrollViewer.ScrollToHorizontalOffset(offsetW);

            // 拡大率を設定する
            //  この設定により反映されるため変換効率が悪い
            //  拡張設定値を設定する
            LeftImage.Height = displayImageH;
            LeftImage.Width = displayImageW;
        }

        #region "ノート情報の取得・設定"

        /// <summary>
        /// callCount allows one re-login. On the first AuthError a login dialog appears, and a
        /// successful login retries with callCount 1; a second AuthError reports an error.
        /// </summary>
        private InternalResultCode GetNoteData(string notebookId, int callCount = 0)
        {
            // ノートデータの取得
            NotebookResultEntity result;
            try
            {
                // The call's result is used directly; every result other than Normal sets a
                // message below and returns Error.
                result = NotebookControl.GetNoteBookAsync(notebookId);

                string message = null;
                switch (result.Result)
                {
                    case DataControlResultType.Normal:
                        break;

                    case DataControlResultType.AuthError:
                        if (callCount == 0)
                        {
                            LoginControl.LoginResultType resultLogin = LoginControl.LoginResultType.None;
                            // BeginInvoke(...).Wait() shows the dialog on the dispatcher thread
                            // and blocks the caller until that action finishes, so resultLogin is
                            // set before it is read.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                LoginDialog dlg = new LoginDialog(false);
                                dlg.ShowDialog();
                                resultLogin = dlg.LoginResult;
                            })).Wait();
                            switch (resultLogin)
                            {
                                case LoginControl.LoginResultType.Logined:
                                    // The retry passes the _notebookId field, not the notebookId
                                    // parameter.
                                    return GetNoteData(_notebookId, ++callCount);
                            }
                            // Any login result other than Logined, such as a cancelled dialog,
                            // falls through to the authentication error message.
                            message = ResourceManager.GetMessage("WDVE0017");
                        }
                        else
                        {
                            message = ResourceManager.GetMessage("WDVE0017");
                        }
                        break;

                    case DataControlResultType.Offline:
                        message = ResourceManager.GetMessage("WDVE0006");
                        break;

                    case DataControlResultType.NoneNotebookCache:
                    case DataControlResultType.NoneTagCache:
                        message = ResourceManager.GetMessage("WDVE0174");
                        break;

                    case DataControlResultType.NoneTarget:
                        message = ResourceManager.GetMessage("WDVE0179");
                        break;

                    case DataControlResultType.NoneAttachmentFile:
                    case DataControlResultType.NoneWritingFile:
                        message = ResourceManager.GetMessage("WDVE0130");
                        break;

                    case DataControlResultType.NoneNoteDataCache:
                    case DataControlResultType.UpdateThreadConflict:
                    case DataControlResultType.NowEdit:
                        message = ResourceManager.GetMessage("WDVE0019");
                        break;

                    default:
                        // ERROR
                        message = ResourceManager.GetMessage("WDVE0020");
                        break;
                }

                // Each error path shows one modal message and returns Error, leaving _noteData
                // unchanged.
                if (message != null)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show(MainWindow.GetInstance(), message, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                    })).Wait();
                    return InternalResultCode.Error;
                }
            }
            catch (DDCServerException sex)
            {
                // Server exceptions put their return message and detail code into the text; the
                // two catches below pass only the exception message.
                string message = ResourceManager.GetMessage("WDVE0118", sex.ReturnMessage, sex.ErrorDetailCode);
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MessageBox.Show(MainWindow.GetInstance(), message, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                })).Wait();
                return InternalResultCode.Error;
            }
            catch (DDCControlException cex)
            {
                string message = ResourceManager.GetMessage("WDVE0145", cex.Message);
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MessageBox.Show(MainWindow.GetInstance(), message, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                })).Wait();
                return InternalResultCode.Error;
            }
            catch (Exception e)
            {
                string message = ResourceManager.GetMessage("WDVE0117", e.Message);
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MessageBox.Show(MainWindow.GetInstance(), message, ResourceManager.GetMessage("APP_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                })).Wait();
                return InternalResultCode.Error;
            }

            // ノートデータの取得
            _noteData = result.resultNoteData;
            // _noteData is replaced only on a Normal result; GetAttachmentPropertyData reads it
            // later.
            return InternalResultCode.Normal;
        }

        #endregion   

        #region "プログレスバー操作"

        private void StartProgress(string message, bool isHiddenAppbar = true)
        {
            try
            {
                // The splitter visibility is saved for StopProgress to restore, so calls must
                // pair; a second StartProgress before StopProgress would save Collapsed.
                _SplitterBarVisibilitySaving = SplitterBar.Visibility;
                SplitterBar.Visibility = System.Windows.Visibility.Collapsed;
                // Any exception while hiding the splitter or starting the window's progress
                // display is swallowed.
                MainWindow.GetInstance().StartProgress(message, isHiddenAppbar);
            }
            catch
            {
            }
        }

        private void StopProgress(bool isError = false)
        {
            try
            {
                // The restore runs on the dispatcher and is waited on, so the splitter is back
                // before the window's progress display is stopped.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    SplitterBar.Visibility = _SplitterBarVisibilitySaving;
                })).Wait();
                MainWindow.GetInstance().StopProgress(false);
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// タイトルのセット
        /// </summary>
        /// <param name="text">タイトル</param>
        private void SetTitleText(string text)
        {
            // The first child of gridDetailText must be a DetailDisplay in View and a DetailEdit
            // otherwise; a different child type makes the cast throw.
            if (procClass == ProcClass.View)
            {
                ((DetailDisplay)gridDetailText.Children[0]).TitleEditor.Text = text;
            }
            else
            {
                TextBoxImpl tb = ((DetailEdit)gridDetailText.Children[0]).TitleEditor;
                tb.Text = text;
                // In edit mode, the editor is also made fully opaque and its InitializeArea is
                // called after the text is set.
                tb.Opacity = 1;
                tb.InitializeArea();
            }
        }

        /// <summary>
        /// タイトルのゲット
        /// </summary>
        private string GetTitleText()
        {
            string Text;
            if (procClass == ProcClass.View)
            {
                Text = ((DetailDisplay)gridDetailText.Children[0]).TitleEditor.Text;
            }
            else
            {
                TextBoxImpl tb = ((DetailEdit)gridDetailText.Children[0]).TitleEditor;
                // When the editor reports IsNoneInput, its Text is not used and the title counts
                // as empty.
                if (tb.IsNoneInput)
                {
                    Text = string.Empty;
                }
                else
                {
                    Text = tb.Text;
                }
            }
            // Only trailing spaces and tabs are removed; leading ones and line breaks stay.
            // Example: "Memo \t" becomes "Memo".
            return Text.TrimEnd(new char[] { ' ', '\t' });
        }

        #region ボディ部テキストアクセッサ

        /// <summary>
        /// ボディ部テキストのセット
        /// </summary>
        /// <param name="text">ボディ部テキスト</param>
        private void SetBodyText(string text)
        {
            if (procClass == ProcClass.View)
            {
                ((DetailDisplay)gridDetailText.Children[0]).txtComment.Text = text;
                ((DetailDisplay)gridDetailText.Children[0]).txtComment.Opacity = 1;
            }
            else
            {
                TextBoxImpl tb = ((DetailEdit)gridDetailText.Children[0]).BodyEditor;
                tb.Text = text;
                tb.Opacity = 1;
                tb.InitializeArea();
            }
        }

        /// <summary>
        /// ボディ部テキストのゲット
        /// </summary>
        /// <param name="isOptimizeLineSep">改行コードを最適化するかどうか</param>
        private string GetBodyText(bool isOptimizeLineSep = true)
        {
            string Text;
            if (procClass == ProcClass.View)
            {
                Text = ((DetailDisplay)gridDetailText.Children[0]).txtComment.Text;
            }
            else
            {
                TextBoxImpl tb = ((DetailEdit)gridDetailText.Children[0]).BodyEditor;
                if (tb.IsNoneInput)
                {
                    Text = string.Empty;
                }
                else
                {
                    Text = tb.Text;
                    // In edit mode, a body that is all whitespace becomes empty; other text is
                    // returned untrimmed, and View mode does no such check.
                    if (Text.Trim().Length == 0)
                    {
                        Text = string.Empty;
                    }
                }
            }

            if (isOptimizeLineSep)
            {
                // CRLF becomes LF. Example: "a\r\nb" becomes "a\nb". CheckModifiedNotebook asks
                // for this form.
                Text = Text.Replace("\r\n", "\n");
            }
            return Text;
        }
        #endregion

        /// <summary>
        /// Returns Save when anything tracked has changed. Otherwise it returns Regist only when
        /// the note's cached status is UpLoad, and None in every other case.
        /// </summary>
        public CheckModifiedNotebookResultCode CheckModifiedNotebook()
        {
            // テキストボックスの取得
            string bodyText = GetBodyText(true);
            string titleText = GetTitleText();

            #region 処理が必要なケースかどうか判断

            // 編集中があるか確認する
            // 添付ファイルの変更があるか
            // データの変更が為されているか
            if (_initImageAngle != _imageAngle
                || _IsSelectAttachment
                || _updateTagInfo
                || _initWritingPageBody != bodyText
                || _initWritingPageTitle != titleText
                || _initIsFavorite != _isFavorite
            )
            {
                return (CheckModifiedNotebookResultCode.Save);
            }
            else
            {
                // A note with no id, or with no cache entry, cannot be registered, so None is
                // returned.
                if (string.IsNullOrEmpty(_notebookId))
                {
                    return (CheckModifiedNotebookResultCode.None);
                }
                NotebookListData rec = LocalCacheManager.GetNoteListData(_notebookId);

                if (rec == null)
                {
                    return (CheckModifiedNotebookResultCode.None);
                }

                // With no local changes, only an UpLoad status in the cache makes the note need
                // registering.
                if (NotebookStatus.UpLoad != rec.DDC_nlist_status)
                {
                    return (CheckModifiedNotebookResultCode.None);
                }

                return (CheckModifiedNotebookResultCode.Regist);
            }

            #endregion
        }


    }
}
