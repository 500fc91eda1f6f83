/*
 * Shared constants and small lookups: the server base URL from configuration, the result, status,
 * sort, display and kind enums, localized system and favorite tag names, the characters banned in
 * titles, tag names and file names, an extension-to-MIME mapping with membership-based type and
 * size rules, and limits for linked services. Everything is static. Enum numbers matter where a
 * comment says they are stored as numbers. The servicer helpers all branch on
 * String2ServicerIdType, and the file rules branch on CFJMemberClassType.
 */
using System;
using System.Configuration;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Common
{
    /// <summary>
    /// DDC定義コード
    /// </summary>
    public static class DDCCode
    {
        #region サーバー

        /// <summary>
        /// DDCサーバーのベースURL(末尾の"/"なし)。App.configのappSettingsで変更できる。
        /// </summary>
        public static string URI_DDC_SERVER
        {
            // Configuration is read on every access; when the appSettings key is missing, a
            // localhost address on port 18080 is used, which Utility.InternetGetConnectedState
            // treats as loopback.
            get { return ConfigurationManager.AppSettings["URI_DDC_SERVER"] ?? "http://localhost:18080"; }
        }

        #endregion

        #region 列挙型

        /// <summary>
        /// データ制御処理結果
        /// </summary>
        public enum DataControlResultType
        {
            /// <summary>
            /// No explicit values are given, so each member's number is its position from Normal =
            /// 0, and inserting a member renumbers every later one.
            /// </summary>
            Normal,
            Offline,
            OfflineAndUnknownUserId,
            AuthError,
            UnknownUserId,
            AnotherUserLogin,
            AnotherUserLoginError,
            AlreadyRegistered,
            CreateNumLimitError,
            SearchResultNumLimitError,
            StorageAmountUsedError,
            NoneAttachmentFile,
            NoneBinderCache,
            NoneDrawerCache,
            NoneNoteDataCache,
            NoneNotebookCache,
            NonePrerequisite,
            NoneRegistServiceError,
            NoneTagCache,
            NoneTarget,
            NoneTemporaryIdNote,
            NoneUseTag,
            NoneWritingFile,
            NotebookConflict,
            NotebookConflictAndNoneDownload,
            TagConflict,
            NowEdit,
            SystemTagCanNotDeleted,
            UpdateThreadConflict,
            SystemError,
        }

        /// <summary>
        /// ノートブック同期状況(キャッシュには数値で保存。初期値8はDefault)
        /// </summary>
        public enum NotebookSyncStatus
        {
            /// <summary>
            /// These numbers are persisted, so a new status belongs after WaitTagUpdate = 11 to
            /// keep cached values meaning the same; Default = 8 sits between Unsynchronized and
            /// WaitDownload.
            /// </summary>
            Synchronized = 0,
            WaitRegist = 1,
            UnderRegist = 2,
            WaitUpdate = 3,
            UnderUpdate = 4,
            WaitDelete = 5,
            UnderDelete = 6,
            Unsynchronized = 7,
            Default = 8,
            WaitDownload = 9,
            UnderDownload = 10,
            WaitTagUpdate = 11,
        }

        /// <summary>
        /// タグ同期状況(キャッシュには数値で保存。初期値7はUnsynchronized)
        /// </summary>
        public enum TagSyncStatus
        {
            Synchronized = 0,
            WaitRegist = 1,
            UnderRegist = 2,
            WaitUpdate = 3,
            UnderUpdate = 4,
            WaitDelete = 5,
            UnderDelete = 6,
            Unsynchronized = 7,
            /// <summary>
            /// Values 0 to 7 match NotebookSyncStatus, and DataError and WaitArrange carry on from
            /// 8.
            /// </summary>
            DataError = 8,
            WaitArrange = 9,
        }

        /// <summary>
        /// 並べ替えキー(設定には数値で保存。既定値3はUPDATEDATE_DESCENDING)
        /// </summary>
        public enum SortingKey
        {
            /// <summary>
            /// Unknown = -1 lies outside the stored 0 to 12 range.
            /// </summary>
            Unknown = -1,
            CREATEDATE_ASCENDING = 0,
            CREATEDATE_DESCENDING = 1,
            UPDATEDATE_ASCENDING = 2,
            UPDATEDATE_DESCENDING = 3,
            LASTVIEWDATE_ASCENDING = 4,
            LASTVIEWDATE_DESCENDING = 5,
            SHOOTDATE_ASCENDING = 6,
            SHOOTDATE_DESCENDING = 7,
            TITLE_ASCENDING = 8,
            TITLE_DESCENDING = 9,
            SIZE_ASCENDING = 10,
            SIZE_DESCENDING = 11,
            SEARCH_SCORE_DESCENDING = 12,
            /// <summary>
            /// DEFAULT and LASTUPDATE_DESCENDING are aliases of 3, so either name stores and parses
            /// as 3, but converting 3 to text may give any of the three names.
            /// </summary>
            DEFAULT = UPDATEDATE_DESCENDING,
            LASTUPDATE_DESCENDING = UPDATEDATE_DESCENDING,
        }

        /// <summary>
        /// 一覧表示モード(設定には数値で保存。既定値0はSummarize)
        /// </summary>
        public enum ListDisplayMode
        {
            Summarize = 0,
            Summarize2Thumbnail = 1,
            Summarize2List = 2,
            Thumbnail = 3,
            ThumbnailGroup = 4,
            List = 5,
            ThumbnailPhotobook = 6,
        }

        /// <summary>
        /// MIMEタイプ(キャッシュには名前で保存)
        /// </summary>
        public enum MimeType
        {
            /// <summary>
            /// Saved by name, so renaming a member stops earlier cached names from mapping back;
            /// Unknown = 0 is also the default of an unset field.
            /// </summary>
            Unknown,
            JPEG,
            PNG,
            GIF,
            BMP,
            TIFF,
            JPEG2K,
        }

        /// <summary>
        /// ノートブック種別(SystemTagListと同じ順。初期値4はUnknown)
        /// </summary>
        public enum NotebookKind
        {
            /// <summary>
            /// Photo to File (0 to 3) double as indexes into SystemTagList; Unknown = 4 is one past
            /// its last index.
            /// </summary>
            Photo = 0,
            Memo = 1,
            Webclip = 2,
            File = 3,
            Unknown = 4,
        }

        /// <summary>
        /// 会員種別(設定には数値で保存。既定値0はBasic)
        /// </summary>
        public enum CFJMemberClassType
        {
            Basic = 0,
            Premium = 1,
        }

        /// <summary>
        /// タグ検索条件の結合(サーバーへ数値で送る)
        /// </summary>
        public enum TagSearchCondBranchType
        {
            AndCondition = 0,
            OrCondition = 1,
        }

        /// <summary>
        /// 引出しの書込み許可フラグ
        /// </summary>
        public enum DrawerWritingPermFlag
        {
            NonWritable,
            Writable,
        }

        /// <summary>
        /// 引出しの共有フラグ
        /// </summary>
        public enum DrawerSharedFlag
        {
            NonShared,
            Shared,
        }

        /// <summary>
        /// 連携先サービス
        /// </summary>
        public enum ServicerIdType
        {
            /// <summary>
            /// Unknown is what String2ServicerIdType returns for any ID other than the Digibook
            /// one.
            /// </summary>
            Unknown,
            Digibook,
        }

        /// <summary>
        /// 詳細画面の表示モード
        /// </summary>
        public enum MainPageModeType
        {
            MainPage,
            ViewMode,
            EditMode,
            Memo,
        }

        /// <summary>
        /// おすすめ操作の種別
        /// </summary>
        public enum AdvantageKindType
        {
            Download,
            Copy,
        }

        /// <summary>
        /// 添付ファイル編集の種別
        /// </summary>
        public enum AttachmentEditKindType
        {
            SelectFile,
            DeleteFile,
        }

        /// <summary>
        /// ノート作成の種別
        /// </summary>
        public enum CreateNoteKindType
        {
            NewNote,
            SelectFile,
            SelectFolder,
        }

        /// <summary>
        /// フォトブック用ノート作成の種別
        /// </summary>
        public enum CreatePhotobookKindType
        {
            Unknwon,
            CreateLocal,
            CreateLibrary,
        }

        /// <summary>
        /// アカウントメニューの種別
        /// </summary>
        public enum AccountKindType
        {
            Account,
            Logout,
        }

        /// <summary>
        /// ノートブック状態(NotebookSyncStatusの別名)
        /// </summary>
        public static class NotebookStatus
        {
            // 未登録(新規登録のアップロード待ち)
            public const NotebookSyncStatus UpLoad = NotebookSyncStatus.WaitRegist;
        }

        #endregion

        #region タグ

        /// <summary>
        /// システムタグ名の一覧 [0]写真 [1]メモ [2]Webクリップ [3]ファイル(NotebookKindと同じ順)
        /// </summary>
        public static string[] SystemTagList
        {
            // Every read builds a new array with four resource lookups, so changing the returned
            // array affects no other caller.
            get
            {
                return new string[] {
                    ResourceManager.GetMessage("SystemTagPhoto"),
                    ResourceManager.GetMessage("SystemTagMemo"),
                    ResourceManager.GetMessage("SystemTagWEBClip"),
                    ResourceManager.GetMessage("SystemTagFile") };
            }
        }

        /// <summary>
        /// お気に入りタグ名を取得
        /// </summary>
        public static string GetFavoriteTagText()
        {
            return ResourceManager.GetMessage("FavoriteTagText");
        }

        /// <summary>
        /// タイトル・タグ名・ファイル名に使えない文字
        /// </summary>
        private static readonly char[] ILLEGAL_CHARS = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// 禁止文字の表示用文字列を取得
        /// </summary>
        public static string GetIllegarCharStr()
        {
            // The generic Join over the char array gives the nine characters separated by single
            // spaces.
            return string.Join(" ", ILLEGAL_CHARS);
        }

        /// <summary>
        /// 禁止文字を含まなければtrue
        /// </summary>
        public static bool CheckIllegalChar(string text)
        {
            // IndexOfAny returns -1 when none of the nine characters occurs, so an empty string
            // passes; text must not be null.
            return text.IndexOfAny(ILLEGAL_CHARS) < 0;
        }

        /// <summary>
        /// 禁止文字を"_"に置き換える
        /// </summary>
        public static string ReplaceIllegalChar(string text)
        {
            // Each banned character becomes an underscore, so a/b:c becomes a_b_c, and the output
            // always has the input's length.
            foreach (char c in ILLEGAL_CHARS)
            {
                text = text.Replace(c, '_');
            }
            return text;
        }

        #endregion

        #region ファイル

        /// <summary>
        /// 画像ファイルのファイルダイアログ用パターン
        /// </summary>
        private const string IMAGE_FILE_PATTERN = "*.jpg;*.jpeg;*.jpe;*.png;*.gif;*.bmp;*.tif;*.tiff";

        /// <summary>
        /// ファイル名(拡張子)からMIMEタイプを求める
        /// </summary>
        public static MimeType FileName2MimeType(string fileName)
        {
            // Only the text after the last dot counts, in lowercase, so Photo.JPG maps to JPEG and
            // a.b.png maps to PNG; a null name, a name with no dot or one ending in a dot gives an
            // empty extension and Unknown.
            int dot = (fileName == null) ? -1 : fileName.LastIndexOf('.');
            string ext = (dot < 0) ? "" : fileName.Substring(dot + 1).ToLowerInvariant();
            switch (ext)
            {
                case "jpg":
                case "jpeg":
                case "jpe":
                    return MimeType.JPEG;
                case "png":
                    return MimeType.PNG;
                case "gif":
                    return MimeType.GIF;
                case "bmp":
                    return MimeType.BMP;
                case "tif":
                case "tiff":
                    return MimeType.TIFF;
                case "jp2":
                case "j2k":
                    return MimeType.JPEG2K;
                default:
                    return MimeType.Unknown;
            }
        }

        /// <summary>
        /// 写真として扱う画像か(JPEG2Kは含まない)
        /// </summary>
        public static bool IsImage(MimeType mimeType)
        {
            // JPEG2K is left out, in line with IMAGE_FILE_PATTERN, which lists no JPEG 2000
            // extensions.
            switch (mimeType)
            {
                case MimeType.JPEG:
                case MimeType.PNG:
                case MimeType.BMP:
                case MimeType.GIF:
                case MimeType.TIFF:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// コースIDから会員種別を求める。基本コース("1")と不明はBasic。
        /// </summary>
        public static CFJMemberClassType CourseId2MemberClass(string courseId)
        {
            // Only null, empty or exactly 1 counts as Basic; any other course ID, such as 2, is
            // Premium.
            if (string.IsNullOrEmpty(courseId) || courseId == "1")
            {
                return CFJMemberClassType.Basic;
            }
            return CFJMemberClassType.Premium;
        }

        /// <summary>
        /// 登録できるファイルか。Basicは画像のみ、Premiumはすべてのファイル。
        /// </summary>
        public static bool IsSupportFile(CFJMemberClassType memberClass, string fileName)
        {
            if (memberClass == CFJMemberClassType.Basic)
            {
                // Basic accepts a file only when its extension maps to one of the five IsImage
                // types; Premium accepts any name, even one with no extension.
                return IsImage(FileName2MimeType(fileName));
            }
            return true;
        }

        /// <summary>
        /// 登録できるファイルの最大サイズ(バイト)
        /// </summary>
        public static ulong GetSupportFileSize(CFJMemberClassType memberClass, MimeType mimeType)
        {
            if (memberClass == CFJMemberClassType.Basic)
            {
                // Basicは画像10MBまで、画像以外は登録不可
                return IsImage(mimeType) ? 10UL * 1024 * 1024 : 0UL;
            }
            // Premium allows 30 MB (31,457,280 bytes) for images and 100 MB (104,857,600 bytes)
            // for everything else; Basic's 0 for non-images leaves no size allowed.
            return IsImage(mimeType) ? 30UL * 1024 * 1024 : 100UL * 1024 * 1024;
        }

        /// <summary>
        /// 会員種別に応じたファイル選択ダイアログのフィルタ
        /// </summary>
        public static string GetSupportFileFilter(CFJMemberClassType memberClass)
        {
            // Filters are label|pattern pairs joined by |. Basic gets only the image pair; Premium
            // gets three entries, in the order all files, images, then other files, and the first
            // and last both use *.*.
            string imageFilter = string.Format("{0}|{1}", ResourceManager.GetMessage("FILTER_IMAGE"), IMAGE_FILE_PATTERN);
            if (memberClass == CFJMemberClassType.Basic)
            {
                return imageFilter;
            }
            return string.Format("{0}|*.*|{1}|{2}|*.*", ResourceManager.GetMessage("FILTER_ALL"), imageFilter, ResourceManager.GetMessage("FILTER_OTHER"));
        }

        #endregion

        #region 連携先サービス

        /// <summary>
        /// Digibookの連携先ID
        /// </summary>
        private const string SERVICER_ID_DIGIBOOK = "1";

        /// <summary>
        /// 連携先IDから連携先種別を求める
        /// </summary>
        public static ServicerIdType String2ServicerIdType(string servicerId)
        {
            // String == compares ordinally, so only exactly 1 matches; null or any other string,
            // including 01, maps to Unknown.
            return (servicerId == SERVICER_ID_DIGIBOOK) ? ServicerIdType.Digibook : ServicerIdType.Unknown;
        }

        /// <summary>
        /// 対応している連携先か
        /// </summary>
        public static bool IsSupportServicer(string servicerId)
        {
            return String2ServicerIdType(servicerId) != ServicerIdType.Unknown;
        }

        /// <summary>
        /// 連携先の表示名
        /// </summary>
        public static string GetServicerName(string servicerId)
        {
            // An unknown service gets an empty name here but null from GetServicerAppKind.
            return (String2ServicerIdType(servicerId) == ServicerIdType.Digibook) ? ResourceManager.GetMessage("SERVICER_NAME_DIGIBOOK") : "";
        }

        /// <summary>
        /// 連携先ログインで送るアプリ種別
        /// </summary>
        public static string GetServicerAppKind(string servicerId)
        {
            return (String2ServicerIdType(servicerId) == ServicerIdType.Digibook) ? "MCN_Digibook" : null;
        }

        /// <summary>
        /// 連携先へ渡せるノート数の最小・最大
        /// </summary>
        public static void GetServicerNotebookNum(string servicerId, out int minNum, out int maxNum)
        {
            // The defaults of 0 and Int32.MaxValue set no practical limit; Digibook narrows the
            // range to 5 through 40 notes.
            minNum = 0;
            maxNum = Int32.MaxValue;
            if (String2ServicerIdType(servicerId) == ServicerIdType.Digibook)
            {
                minNum = 5;
                maxNum = 40;
            }
        }

        /// <summary>
        /// 連携先が取り込めるノートか(Digibookは画像のノートのみ)
        /// </summary>
        public static bool IsServicerSupportNote(string servicerId, MimeType mimeType)
        {
            // Needs both a Digibook ID and one of the IsImage types, so every other service
            // returns false for all notes.
            return (String2ServicerIdType(servicerId) == ServicerIdType.Digibook) && IsImage(mimeType);
        }

        #endregion
    }
}
