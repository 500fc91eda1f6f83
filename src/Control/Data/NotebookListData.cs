/*
 * Holds one notebook's entry in the device-side notebook list: ids, title, page count and date
 * strings, filled from server JSON by ValueOf or from a NoteData by SetNoteData. Beside these it
 * keeps screen state such as sync status, kind, thumbnail name, favorite and download flags.
 * Read-only properties derive what the list shows from that state: the tile icon path, a frozen
 * thumbnail bitmap loaded from the user cache, yyyyMM month keys and visibility flags per notebook
 * kind. Setters that affect derived values call OnPropertyChanged for them, and
 * NotifyViewDataChange announces most of them at once. The object round-trips through a data
 * contract with an extension data bag.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;
using Pelvitia.MyCloudBoard.Device.Desktop.Data;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
    /// <summary>
    /// 端末内保持用ノートブック一覧情報
    /// </summary>
    [DataContract]
    public class NotebookListData : AbstractListData, IExtensibleDataObject
    {
        /// <summary>
        /// Not a DataMember, so the editing flag is never serialized; a deserialized instance
        /// starts with false, the bool default.
        /// </summary>
        private bool isEditing = false;
         #region 画面保持用

        // ノートブック同期状況
        [DataMember]
        private int l1 = 8;

        // サムネイルパス
        [DataMember]
        private string l2 = "";

        //写真撮影日時
        [DataMember(Order=1)]
        private string l9 = "";

        // お気に入り有無フラグ
        [DataMember(Order = 1)]
        private bool l8 = false;

        // タグ状況変化表示用フラグ
        [DataMember(Order = 1)]
        private bool lA = false;

        // マイメモサマリー表示用
        [DataMember]
        private string l5 = "";

        // ノートブック種別
        [DataMember]
        private int l6 = 4;

        // キャッシュ物理版数
        [DataMember(Order = 1)]
        private int l7 = 1;

        // mimeType
        [DataMember(Order = 1)]
        private MimeType lB = MimeType.Unknown;

        // 詳細情報取取得済みフラグ
        [DataMember(Order = 1)]
        public bool lC = false;

        //添付ファイルDL取得するフラグ
        [DataMember(Order = 1)]
        private bool lD = false;

        // ノートブック同期状況
        public NotebookSyncStatus DDC_nlist_status
        {
            // Read-only here; the status changes only through SetStatus, which stores the enum as
            // its int value.
            get { return (NotebookSyncStatus)this.l1; }
        }

        public void SetStatus(NotebookSyncStatus status)
        {
            // The field is assigned directly, and the icon is announced because DDC_nlist_icon_Uri
            // picks its image from the status.
            this.l1 = (int)status;
            this.OnPropertyChanged("DDC_nlist_icon_Uri");
        }

        // サムネイルパス
        public string DDC_nlist_thumbnailName
        {
            get
            {
                return l2;
            }
            set
            {

                // DDC_nlist_thumbnail_Uri and DDC_nlist_isViewThumbnail are computed from this
                // name, and NotifyViewDataChange announces both.
                SetProperty(ref l2, value);
            }
        }

        // 編集フラグ
        public bool DDC_nlist_isEditing
        {
            get
            {
                return isEditing;
            }
            set
            {
                // Plain assignment without change notification; the value lives only in memory
                // because the backing field is not a data member.
                this.isEditing = value;
            }
        }

        // 添付サイズ
        [DataMember]
        private long l4 = 0;
        public long DDC_nlist_attachFileSize
        {
            get
            {
                return l4;
            }
            set
            {

                // New objects start at 0, and so does data lacking this member, since
                // OnDeserializing does not reset it.
                SetProperty(ref l4, value);
            }
        }

        // 廃止
        [Obsolete("Deprecated", false)]
        [DataMember]
        protected bool l3;


        // マイメモサマリー表示用
        public string DDC_nlist_memoSummary
        {
            get
            {
                return l5;
            }
            set
            {
                SetProperty(ref l5, value);
            }
        }

        // ノートブック種別
        public NotebookKind DDC_nlist_notebookKind
        {
            get
            {
                // Stored as an int in the data contract and cast on every read, so the serialized
                // form keeps the numeric value of the kind.
                return (NotebookKind)this.l6;
            }
            set
            {
                SetProperty(ref l6, (int)value);
                // DDC_nlist_icon_Uri depends on the kind as well as the status, so it is announced
                // after the field changes.
                this.OnPropertyChanged("DDC_nlist_icon_Uri");
            }
        }

        // キャッシュ物理版数
        public int DDC_nlist_CacheVersion
        {
            get
            {
                return l7;
            }
            set
            {
                // Assigned without SetProperty. New objects start at 1 while OnDeserializing sets
                // 0 before reading, so data lacking this member loads as version 0.
                l7 = value;
            }
        }

        // お気に入り有無フラグ
        public bool DDC_nlist_isFavorite
        {
            get
            {
                return l8;
            }
            set
            {
                SetProperty(ref l8, value);
            }
        }

        //写真撮影日時
        public string DDC_nlist_shoteDate
        {
            get
            {
                return l9;
            }
            set
            {
                // Plain assignment with no notification; shootYearMonth and
                // DDC_nlist_existShotDate read this value.
                l9 = value;
            }
        }

        // タグ状況変化表示用フラグ
        public bool DDC_nlist_isUseTag
        {
            get
            {
                return lA;
            }
            set
            {
                SetProperty(ref lA, value);
            }
        }

        // mimeType
        public MimeType DDC_nlist_mimeType
        {
            get
            {
                return lB;
            }
            set
            {

                // Unknown is the value for new objects and is also set by OnDeserializing for data
                // without this member.
                SetProperty(ref lB, value);
            }
        }

        // 詳細情報取取得済みフラグ
        public bool DDC_nlist_isCompleteDownloadDetail
        {
            get
            {
                return lC;
            }
            set
            {

                // DDC_nlist_thumbnail_Uri returns null until this flag is true, so no cached image
                // is loaded before the details are marked complete.
                SetProperty(ref lC, value);
            }
        }

        //添付ファイルDL取得するフラグ
        public bool DDC_nlist_isNeedAttDownload
        {
            get
            {
                return lD;
            }
            set
            {
                SetProperty(ref lD, value);
            }
        }

        // window化 サムネイルUri取得 2013/8/2 Add Start
        public BitmapImage DDC_nlist_thumbnail_Uri
        {
            get
            {

                // Checked first, so no path is built and no file is touched while the notebook's
                // details are not marked complete.
                if (!this.DDC_nlist_isCompleteDownloadDetail)
                {
                    return null;
                }

                // サムネイル保存パス作成
                String strThumbFilePath = null;

                // ユーザキャッシュフォルダパス取得
                String strUserCacheDirPath = SessionEntity.UserCacheDirPath;

                // サムネイルファイル名格納
                String userCacheThumbnailName = this.DDC_nlist_thumbnailName;

                // ファイル名がnullの場合はパスも生成しない
                if (userCacheThumbnailName != null && 0 < userCacheThumbnailName.Length
                    && strUserCacheDirPath != null && 0 < strUserCacheDirPath.Length)
                {
                    // The path is the user cache folder, then LocalCacheManager.BinderId, then the
                    // notebook id, then the thumbnail name; an empty or null name or cache folder
                    // returns null instead.
                    strThumbFilePath = Path.Combine(
                            strUserCacheDirPath,
                            LocalCacheManager.BinderId,
                            this.DDC_nlist_notebookId,
                            userCacheThumbnailName);
                }
                else
                {
                    return null;
                }

                // Any failure, such as a bad path or a missing or unreadable file, is swallowed
                // and falls through to the null return at the end.
                try
                {
                    BitmapImage bmpSource = new BitmapImage();

                    // BeginInit and EndInit bracket the settings so they take effect together when
                    // the image is created.
                    bmpSource.BeginInit();

                    bmpSource.UriSource = new Uri(strThumbFilePath);
                    // OnLoad decodes the whole file during EndInit, so the bitmap does not keep
                    // the cache file open afterwards.
                    bmpSource.CacheOption = BitmapCacheOption.OnLoad;
                    bmpSource.CreateOptions = BitmapCreateOptions.None;

                    bmpSource.EndInit();

                    // Freezing makes the bitmap read-only and usable from threads other than the
                    // one that created it.
                    bmpSource.Freeze();

                    return bmpSource;

                }
                catch
                {
                }

                // エラー終了
                return null;

            }
           
        }
        // window化 サムネイルUri取得 2013/8/2 Add End

        #endregion

        #region 画面保持情報閲覧

        /*********************************
         * ノートブック情報の日付（年月）
         *********************************/
        // 作成日
        public string createYearMonth
        {
            get
            {
                // Stays empty when the date string is empty or unparsable, because the exception
                // from DateTime.Parse is caught below.
                string _yearMonth = "";

                // The date is parsed with the current culture, cut to year and month, rebuilt as
                // year/month/1, parsed again and formatted as yyyyMM, so any date in month 3
                // yields its year followed by 03.
                try
                {
                    // 年度
                    int _year = DateTime.Parse(this.DDC_nlist_createDate).Year;

                    // 月
                    int _month = DateTime.Parse(this.DDC_nlist_createDate).Month;
                    // yyyyMM型で取得
                    _yearMonth = DateTime.Parse(String.Format("{0}/{1}/{2}" , _year , _month , 1)).ToString("yyyyMM");
                }
                catch
                {

                }

                return _yearMonth;
            }
        }

        // 閲覧日
        public string readYearMonth
        {
            get
            {
                string _yearMonth = "";

                // Same reduction to yyyyMM as createYearMonth, applied to the read date.
                try
                {
                    // 年度
                    int _year = DateTime.Parse(this.DDC_nlist_readDate).Year;

                    // 月
                    int _month = DateTime.Parse(this.DDC_nlist_readDate).Month;
                    // yyyyMM型で取得
                    _yearMonth = DateTime.Parse(String.Format("{0}/{1}/{2}" , _year , _month , 1)).ToString("yyyyMM");
                }
                catch
                {

                }

                return _yearMonth;
            }
        }

        // 写真ノートブックの撮影日
        public string shootYearMonth
        {
            get
            {
                string _yearMonth = "";

                // Same reduction to yyyyMM, applied to the shot date, which stays empty unless set
                // through DDC_nlist_shoteDate.
                try
                {
                    // 年度
                    int _year = DateTime.Parse(this.DDC_nlist_shoteDate).Year;

                    // 月
                    int _month = DateTime.Parse(this.DDC_nlist_shoteDate).Month;
                    // yyyyMM型で取得
                    _yearMonth = DateTime.Parse(String.Format("{0}/{1}/{2}" , _year , _month , 1)).ToString("yyyyMM");
                }
                catch
                {

                }

                return _yearMonth;
            }
        }

        // 更新日
        public string updateYearMonth
        {
            get
            {
                string _yearMonth = "";

                // Same reduction to yyyyMM, applied to the update date.
                try
                {
                    // 年度
                    int _year = DateTime.Parse(this.DDC_nlist_updateDate).Year;

                    // 月
                    int _month = DateTime.Parse(this.DDC_nlist_updateDate).Month;
                    // yyyyMM型で取得
                    _yearMonth = DateTime.Parse(String.Format("{0}/{1}/{2}" , _year , _month , 1)).ToString("yyyyMM");
                }
                catch
                {

                }

                return _yearMonth;
            }
        }


        // ノートブックタイトル頭1文字
        public string titleInitial
        {
            get
            {
                // A null or empty title gives an empty string; otherwise the first char of the
                // title is returned.
                if (DDC_nlist_notebookTitle != null && DDC_nlist_notebookTitle.Length > 0)
                {
                    return DDC_nlist_notebookTitle.Substring(0, 1);
                }

                return "";
            }
        }


        // サムネイル表示
        public Boolean DDC_nlist_isViewThumbnail
        {
            get
            {
                string strThumbFileName = this.DDC_nlist_thumbnailName;

                NotebookKind _notebookKind = this.DDC_nlist_notebookKind;

                // True only for Photo and Webclip notebooks that have a thumbnail name; other
                // kinds never show a thumbnail even when a name is set.
                if (strThumbFileName != null && 0 < strThumbFileName.Length
                    && (NotebookKind.Photo == _notebookKind || NotebookKind.Webclip == _notebookKind))
                {
                    return true;
                }

                return false;
            }
        }
        //インクメモ領域の表示判定フラグ
        public Boolean DDC_nlist_isViewMemoArea
        {
            // Photo, File and any notebook showing a thumbnail hide the memo area, which adds
            // Webclip notebooks with a thumbnail name; Memo notebooks and Webclip notebooks
            // without one show it.
            get
            {

                // 写真、添付ファイルノートブック
                NotebookKind _notebookKind = this.DDC_nlist_notebookKind;
                // DDC_nlist_isViewThumbnail 内で判定していたが、外に修正 2013/08/05 Start
                if ((NotebookKind.Photo == _notebookKind || NotebookKind.File == _notebookKind || this.DDC_nlist_isViewThumbnail))
                {
                    return false;
                }
                // DDC_nlist_isViewThumbnail 内で判定していたが、外に修正 2013/08/05 End

                return true;
            }
        }

        //サマリー表示判定フラグ
        public Boolean DDC_nlist_isViewSummary
        {
            get
            {
                NotebookKind _notebookKind = this.DDC_nlist_notebookKind;

                // Photo shows the summary only when a memo summary exists, Webclip when it has a
                // title or a summary, and Memo, File and any other kind never do.
                switch (_notebookKind)
                {
                    case NotebookKind.Photo:
                        return DDC_nlist_isExistMemoSummary;
                    case NotebookKind.Memo:
                        return false;
                    case NotebookKind.Webclip:
                        return DDC_nlist_isExistTitle || DDC_nlist_isExistMemoSummary;
                    case NotebookKind.File:

                        return false;
                    default:
                        return false;
                }
            }
            set
            {
                // The assigned value is discarded; setting the property only announces it so
                // bindings re-read the computed getter.
                this.OnPropertyChanged("DDC_nlist_isViewSummary");
            }
        }

        // タイトル存在フラグ
        public Boolean DDC_nlist_isExistTitle
        {
            get
            {
                // Null and empty titles both count as missing.
                string notebookTitle = this.DDC_nlist_notebookTitle;

                if (notebookTitle == null)
                {
                    return false;
                }

                if (notebookTitle.Length == 0)
                {
                    return false;
                }

                return true;
            }
        }

        // マイメモサマリー存在判定
        public Boolean DDC_nlist_isExistMemoSummary
        {
            get
            {

                string _summary = DDC_nlist_memoSummary;

                if (_summary != null && 0 < _summary.Length)
                {
                    return true;
                }

                return false;
            }
        }

        // 「写真ノートブック撮影日」存在判定
        public Boolean DDC_nlist_existShotDate
        {
            get
            {
                // Null and empty shot dates both count as missing.
                if (this.DDC_nlist_shoteDate == null || this.DDC_nlist_shoteDate.Length == 0)
                {
                    return false;
                }

                return true;
            }
        }

        // 各ノートブック種別
        public Boolean DDC_nlist_isPhoto
        {
            get
            {
                // These four kind checks compare the stored kind directly, and all four are false
                // for a kind outside Photo, Webclip, Memo and File.
                return this.DDC_nlist_notebookKind == NotebookKind.Photo ? true : false;
            }
        }

        public Boolean DDC_nlist_isWebclip
        {
            get
            {
                return this.DDC_nlist_notebookKind == NotebookKind.Webclip ? true : false;
            }
        }

        public Boolean DDC_nlist_isMemo
        {
            get
            {
                return this.DDC_nlist_notebookKind == NotebookKind.Memo ? true : false;
            }
        }

        public Boolean DDC_nlist_isFile
        {
            get
            {
                return this.DDC_nlist_notebookKind == NotebookKind.File ? true : false;
            }
        }

        #endregion

        #region 抽象メソッド実装

        //********************************
        //
        //  抽象メソッド実装部
        //
        //********************************
        public override ListDataKind GetListKind()
        {
            // Identifies this entry as a notebook to code that handles list entries through the
            // base class.
            return ListDataKind.NOTEBOOK;

        }

        // アイコンUri取得
        public string DDC_nlist_icon_Uri
        {
            get
            {
                Uri _iconUri = null;
                // For each of the four kinds, Synchronized, Unsynchronized, WaitDownload and
                // UnderDownload pick the kind's own tile, and any other status picks an unsync
                // tile: Photo and Webclip share one unsync image, Memo and File another.
                switch (this.DDC_nlist_notebookKind)
                {
                    case NotebookKind.Photo:
                        switch (this.DDC_nlist_status)
                        {
                            case NotebookSyncStatus.Synchronized:
                            case NotebookSyncStatus.Unsynchronized:
                            case NotebookSyncStatus.WaitDownload:
                            case NotebookSyncStatus.UnderDownload:
                                _iconUri = new Uri("ms-appx:///Image/Icon/Tile_Photo.png");
                                break;
                            default:
                                _iconUri = new Uri("ms-appx:///Image/Icon/Tile_Unsync.png");
                                break;
                        }

                        break;
                    case NotebookKind.Memo:
                        switch (this.DDC_nlist_status)
                        {
                            case NotebookSyncStatus.Synchronized:
                            case NotebookSyncStatus.Unsynchronized:
                            case NotebookSyncStatus.WaitDownload:
                            case NotebookSyncStatus.UnderDownload:
                                _iconUri = new Uri("ms-appx:///Image/Icon/Tile_Memo.png");
                                break;
                            default:
                                _iconUri = new Uri("ms-appx:///Image/Icon/Tile_Unsync2.png");
                                break;
                        }
                        break;
                    case NotebookKind.Webclip:

                        switch (this.DDC_nlist_status)
                        {
                            case NotebookSyncStatus.Synchronized:
                            case NotebookSyncStatus.Unsynchronized:
                            case NotebookSyncStatus.WaitDownload:
                            case NotebookSyncStatus.UnderDownload:
                                _iconUri = new Uri("ms-appx:///Image/Icon/Tile_Webclip.png");
                                break;
                            default:
                                _iconUri = new Uri("ms-appx:///Image/Icon/Tile_Unsync.png");
                                break;
                        } 

                        break;
                    case NotebookKind.File:
                        switch (this.DDC_nlist_status)
                        {
                            case NotebookSyncStatus.Synchronized:
                            case NotebookSyncStatus.Unsynchronized:
                            case NotebookSyncStatus.WaitDownload:
                            case NotebookSyncStatus.UnderDownload:
                                _iconUri = new Uri("ms-appx:///Image/Icon/Tile_File.png");
                                break;
                            default:
                                _iconUri = new Uri("ms-appx:///Image/Icon/Tile_Unsync2.png");
                                break;
                        }
                        break;
                }
                // A kind outside the four cases leaves the Uri null, which comes back as an empty
                // string.
                if (null == _iconUri)
                {
                    return "";
                }

                // Only the path part of the ms-appx Uri is returned, so the result starts with
                // /Image/Icon/ rather than the scheme.
                return _iconUri.AbsolutePath;
            }
        }

        #endregion

        #region 表示用情報更新

        // 表示用情報更新
        public void NotifyViewDataChange()
        {
            // Announces twenty display properties at once, covering the title and dates, whose
            // setters assign their fields without notifying. The read date, page count, sync date,
            // status, the yyyyMM keys and titleInitial are not announced here.
            this.OnPropertyChanged("DDC_nlist_isPhoto");
            this.OnPropertyChanged("DDC_nlist_isMemo");
            this.OnPropertyChanged("DDC_nlist_isWebclip");
            this.OnPropertyChanged("DDC_nlist_isFile");
            this.OnPropertyChanged("DDC_nlist_thumbnail_Uri");
            this.OnPropertyChanged("DDC_nlist_isViewThumbnail");
            this.OnPropertyChanged("DDC_nlist_memoSummary");
            this.OnPropertyChanged("DDC_nlist_isViewMemoArea");
            this.OnPropertyChanged("DDC_nlist_attachFileSize");
            this.OnPropertyChanged("DDC_nlist_isExistTitle");
            this.OnPropertyChanged("DDC_nlist_notebookTitle");
            this.OnPropertyChanged("DDC_nlist_createDate");
            this.OnPropertyChanged("DDC_nlist_updateDate");
            this.OnPropertyChanged("DDC_nlist_shoteDate");
            this.OnPropertyChanged("DDC_nlist_icon_Uri");
            this.OnPropertyChanged("DDC_nlist_isFavorite");
            this.OnPropertyChanged("DDC_nlist_isUseTag");
            this.OnPropertyChanged("DDC_nlist_isViewSummary");
            this.OnPropertyChanged("DDC_nlist_notebookKind");
            this.OnPropertyChanged("DDC_nlist_isCompleteDownloadDetail");
        }

        #endregion

        #region 各種セッター、&ゲッター

        // ノートブックホルダーID
        [DataMember]
        private string s1 = "0";

        // ノートブックホルダーID取得用
        public string DDC_nlist_notebookId
        {
            get
            {
                return s1;
            }
            set
            {
                // The id, title, page count and date setters in this region all assign directly,
                // without change notification.
                s1 = value;
            }
        }

        // ノートブックタイトル
        [DataMember]
        private string s2 = "";

        // ノートブックタイトルセッター
        public string DDC_nlist_notebookTitle
        {
            get
            {
                return s2;
            }
            set
            {
                s2 = value;
            }
        }

        // ページ数
        [DataMember]
        private int s3 = 0;

        // ページ数セット用
        public int DDC_nlist_pageCount
        {
            get
            {
                return s3;
            }
            set
            {
                // Comes from the server pageCount in ValueOf, or from the size of a NoteData's
                // page dictionary in SetNoteData.
                s3 = value;
            }
        }

        // 作成日
        [DataMember]
        private string s4 = "";

        // 作成日セット用
        public string DDC_nlist_createDate
        {
            get
            {
                return s4;
            }
            set
            {
                s4 = value;
            }
        }

        // 更新日
        [DataMember]
        private string s5 = "";

        // 更新日セット用
        public string DDC_nlist_updateDate
        {
            get
            {
                return s5;
            }
            set
            {
                s5 = value;
            }
        }

        // 閲覧日
        [DataMember]
        private string s6 = "";

        // 閲覧日セット用
        public string DDC_nlist_readDate
        {
            get
            {
                return s6;
            }
            set
            {
                s6 = value;
            }
        }

        // ノートメタ情報同期日
        [DataMember]
        private string s7 = "";

        // ノートメタ情報同期日セット用
        public string DDC_nlist_syncDate
        {
            get
            {
                return s7;
            }
            set
            {
                s7 = value;
            }
        }

        // ノートブックデータバックアップ
        // 写真メモ編集不可対応 NotebookListData移動 Start
        public void SetNoteData(NoteData noteData)
        {
            // Copies only the id, title, sync date and page count; drawer and binder ids, tags and
            // page contents stay in the NoteData, and nothing is announced.
            DDC_nlist_notebookId = noteData.DDC_note_notebookId;
            DDC_nlist_notebookTitle = noteData.DDC_note_notebookTitle;
            DDC_nlist_syncDate = noteData.DDC_note_syncDate;

            DDC_nlist_pageCount = noteData.DDC_note_pageCount;
        }
        // 写真メモ編集不可対応 NotebookListData移動 End
 
        #endregion


        #region 独自処理

        public NotebookListData DeepCopy()
        {
            // Copies through the base DeepCopy with this concrete type; the as cast yields null if
            // the result is of another type.
            return DeepCopy(typeof(NotebookListData)) as NotebookListData;
        }

        // 静的生成メソッド
        public static NotebookListData ValueOf(JsonObject jsonData)
        {
            // Builds only the server-side fields; the screen fields keep their field initializer
            // values, such as cache version 1 and an unknown mime type.
            NotebookListData returnData = new NotebookListData();
            // ノートブックID

            returnData.DDC_nlist_notebookId = (JsonUtility.GetNamedLong(jsonData,
                "notebookId", 0L)).ToString();
            // ノートブックタイトル
            returnData.DDC_nlist_notebookTitle = JsonUtility.GetNamedString(jsonData,
                "notebookTitle");

            // Each string read from JSON is null when absent and is replaced by an empty string,
            // so the title and dates are never null after this method. A missing id gives "0", and
            // a missing pageCount gives the default 0 passed in.
            if (returnData.DDC_nlist_notebookTitle == null)
            {
                returnData.DDC_nlist_notebookTitle = "";
            }
            // ページ数
            returnData.DDC_nlist_pageCount = JsonUtility.GetNamedInt32(jsonData,
                "pageCount", 0);
            // 作成日
            returnData.DDC_nlist_createDate = JsonUtility.GetNamedString(jsonData,
                "createDate");

            if (returnData.DDC_nlist_createDate == null)
            {
                returnData.DDC_nlist_createDate = "";
            }
            // 更新日
            returnData.DDC_nlist_updateDate = JsonUtility.GetNamedString(jsonData,
                "updateDate");

            if (returnData.DDC_nlist_updateDate == null)
                {
                returnData.DDC_nlist_updateDate = "";
            }
            // 閲覧日
            returnData.DDC_nlist_readDate = JsonUtility.GetNamedString(jsonData,
                "readDate");

            if (returnData.DDC_nlist_readDate == null)
                {
                returnData.DDC_nlist_readDate = "";
            }

            returnData.DDC_nlist_syncDate = JsonUtility.GetNamedString(jsonData,
                "syncDate");

            if (returnData.DDC_nlist_syncDate == null)
                {
                returnData.DDC_nlist_syncDate = "";
            }

            return returnData;
        }

        /// <summary>
        /// ノートブック情報一時ファイル書き出し
        /// </summary>
        /// <param name="outFile">一時ファイルオブジェクト</param>
        /// <param name="data">ノートブック情報</param>
        public static void SerializeAsync(StorageFile outFile, NotebookListData data)
        {
            // Passes the concrete type so the base helper writes with this class's contract.
            AbstractData.SerializeAsync(outFile, typeof(NotebookListData), data);
        }

        /// <summary>
        /// ノートブック情報一時ファイル読み込み
        /// </summary>
        /// <param name="inFile">一時ファイルオブジェクト</param>
        /// <returns>ノートブック情報 - 正常、null - エラー</returns>
        public static NotebookListData DeserializeAsync(StorageFile inFile)
        {
            // Returns null when the base read fails or yields another type, because of the as
            // cast.
            return AbstractData.DeserializeAsync(inFile, typeof(NotebookListData)) as NotebookListData;
        }

        #endregion


        #region 情報クリア用メソッド

        // データコントラクト用ハンドラ
        ExtensionDataObject _ExtensionData;

        /// <summary>
        /// The data contract serializer runs no constructors or field initializers, so this hook,
        /// run before members are read, sets defaults for the Order = 1 members; members present in
        /// the stream then overwrite them. Members not reset here, such as the thumbnail name, come
        /// out null when the data lacks them.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // キャッシュ物理版数
            l7 = 0;

            // お気に入り有無フラグ
            l8 = false;

            //写真撮影日時
            l9 = "";

            // タグ状況変化表示用フラグ
            lA = false;

            // mimeType
            lB = MimeType.Unknown;

            // 詳細情報取取得済みフラグ
            lC = false;

            //添付ファイルDL取得するフラグ
            lD = false;
        }

        // データコントラクト用ハンドラ
        public ExtensionDataObject ExtensionData
        {
            // Holds members from the stream that this class has no field for, so the data contract
            // serializer can write them back out instead of dropping them.
            get
            {
                return _ExtensionData;
            }
            set
            {
                _ExtensionData = value;
            }
        }

        #endregion
    }
}
