/*
 * Keeps per-user settings written to a data-contract file: login and account fields, sync and save
 * intervals, resize options, home page display state, guide flags and a cache version. The user
 * name is stored only in encrypted form, in lD. Members added with Order = 1 get their defaults
 * from OnDeserializing, and ExtensionData carries unknown elements through a load and save.
 * UserSettingManager caches the settings of one user at a time in a static field under a lock.
 * LoadAsync serves that cache when the UserId matches and otherwise reads setting.xml from that
 * user's cache directory; SaveAsync writes the given instance there and caches it, and
 * ClearSetting empties the cache.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using System;
using System.Runtime.Serialization;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting
{
	#region using

    #endregion using

    /// <summary>
    /// ユーザ設定項目
    /// </summary>
    [DataContract]
    public class UserSettingEntity : Data.AbstractData, IExtensibleDataObject
    {
        #region DataMember
        /// <summary>
        /// Used for both encrypting and decrypting lD, so an lD value can be read by the getter
        /// only while this constant stays the same.
        /// </summary>
        private const string ENCRYPT_PASS = "<encryption-key>";   // 暗号化鍵(固定値)

        /// <summary>
        /// l1 to lC and lE have no Order, so the data contract places them before the Order = 1
        /// members below; their initializers supply the defaults for new instances.
        /// </summary>
        [DataMember]
        private string l1 = string.Empty;

        [DataMember]
        private string l2;

        [DataMember]
        private string l3 = string.Empty;

        [DataMember]
        private bool l4 = true;

        /// <summary>
        /// l5 backs AutoSyncInterval in minutes and l7 backs AutoSaveInterval in seconds, per their
        /// property comments; neither value is range-checked here.
        /// </summary>
        [DataMember]
        private int l5 = 30;

        [DataMember]
        private bool l6 = true;

        [DataMember]
        private int l7 = 30;

        [DataMember]
        private bool l8;

        [DataMember]
        private int l9 = 2;

        [DataMember]
        private int lA = 1280;

        [DataMember]
        private bool lB = true;

        [DataMember]
        private bool lC = false;

        /// <summary>
        /// アカウント情報(暗号化済み)
        /// </summary>
        [DataMember]
        private string lD = null;
        /// <summary>
        /// The decrypted UserName, not stored in the file. The getter treats null as not yet
        /// decrypted, and a new instance starts empty, so it returns empty without touching lD.
        /// </summary>
        private string _UserName = string.Empty;

        /// <summary>所属区分</summary>
        [DataMember]
        private int lE;

        /// <summary>
        /// キャッシュバージョン(フォルダ情報を保持するDBファイルのバージョンを保持する)
        /// </summary>
        [DataMember(Order = 1)]
        private int lF = 1;

        /// <summary>
        /// 最終同期日
        /// </summary>
        [DataMember(Order = 1)]
        private string lG = "";

        /// <summary>
        /// ガイド画面の表示・非表示設定(true:表示しない ※初期値：false)
        /// </summary>
        [DataMember(Order = 1)]
        private bool lH = false;

        /// <summary>
        /// ホームページのリスト表示モード
        /// </summary>
        [DataMember(Order = 1)]
        private int lI = 0;

        /// <summary>
        /// ホームページの並び順
        /// </summary>
        [DataMember(Order = 1)]
        private int lJ = 3;

        /// <summary>
        /// 直近クリックしたタグID
        /// </summary>
        [DataMember(Order = 1)]
        private string lK = "-1";

        /// <summary>
        /// フォトブックガイド画面の表示・非表示設定(true:表示しない ※初期値：false)
        /// </summary>
        [DataMember(Order = 1)]
        private bool lL = false;
        #endregion DataMember

        #region Properties
        /// <summary>CFJログインID</summary>
        public string CFJLoginId
        {
            get { return l1; }
            set { SetProperty(ref l1, value); }
        }

        /// <summary>ログインパスワード</summary>
        public string Password
        {
            get { return l2; }
            set { SetProperty(ref l2, value); }
        }

        /// <summary>ユーザID</summary>
        public string UserId
        {
            get => l3;
            set => SetProperty(ref l3, value);
        }

        /// <summary>自動同期実行 (true:実行する ※初期値：true)</summary>
        public bool IsAutoSync
        {
            get => l4;
            set => SetProperty(ref l4, value);
        }

        /// <summary>自動同期実行間隔(単位：分 ※初期値：30)</summary>
        public int AutoSyncInterval
        {
            get => l5;
            set => SetProperty(ref l5, value);
        }

        /// <summary>自動保存実行 (true:実行する ※初期値：true)</summary>
        public bool IsAutoSave
        {
            get => l6;
            set => SetProperty(ref l6, value);
        }

        /// <summary>自動保存実行間隔(単位：秒 ※初期値：30)</summary>
        public int AutoSaveInterval
        {
            get => l7;
            set => SetProperty(ref l7, value);
        }

        /// <summary>自動リサイズ (true:実行する ※初期値：false)</summary>
        public bool IsAutoResize
        {
            get { return l8; }
            set { SetProperty(ref l8, value); }
        }

        /// <summary>リサイズ判定しきい値(※初期値：2)</summary>
        public int ResizeThreshold
        {
            get { return l9; }
            set { SetProperty(ref l9, value); }
        }

        /// <summary>リサイズ後のピクセルサイズ(※初期値：1280)</summary>
        public int ResizePixelSize
        {
            get { return lA; }
            set { SetProperty(ref lA, value); }
        }

        /// <summary>自動ログイン (true:実行する ※初期値：true)</summary>
        public bool IsAutoLogin
        {
            get { return lB; }
            set { SetProperty(ref lB, value); }
        }

        /// <summary>初期タグを作成済みかどうか</summary>
        public bool IsInitializedDefaultTag
        {
            get { return lC; }
            set { SetProperty(ref lC, value); }
        }

        /// <summary>ユーザ名</summary>
        public string UserName
        {
            // Uses the same scheme as the common setting's login IDs: it returns the cached plain
            // text if present, or else decrypts lD once. If lD is null or decryption throws, it
            // returns empty and leaves the cache null, so a later read retries.
            get
            {
                string userName = string.Empty;
                
                // 復号済みの場合
                if (_UserName != null)
                {
                    userName = _UserName;
                    return userName;
                }

                if (lD != null)
                {
                    try
                    {
                        // 初回取得時に復号化する
                        _UserName = Encryption.DecryptionAesEcb(lD, ENCRYPT_PASS);
                        userName = _UserName;
                    }
                    catch { }
                }

                return userName;
            }
            set
            {
                if (_UserName == value)
                    return;

                // Assigned directly rather than through SetProperty, which most of the other
                // stored properties use.
                _UserName = value;
                // Null or empty clears lD; a later read then returns an empty string, not null.
                if (value == null || value.Length == 0)
                {
                    lD = null;
                    return;
                }

                try
                {
                    // 暗号化して保存する
                    lD = Encryption.EncryptionAesEcb(value, ENCRYPT_PASS, 128);

                }
                catch { }
            }
        }

        /// <summary>所属区分</summary>
        public DDCCode.CFJMemberClassType MemberClass
        {
            // The stored int is cast straight to the enum, and the setter stores the numeric
            // value, so the file keeps the number rather than a name.
            get => (DDCCode.CFJMemberClassType)lE;
            set => SetProperty(ref lE, (int)value);
        }

        /// <summary>キャッシュバージョン</summary>
        public int CacheVersion
        {
            // CacheVersion, LastSyncDate, HomePageDisplayMode, HomePageSortingKey and
            // HomePageBrowseTagId write their fields directly and skip SetProperty.
            get => lF;
            set => lF = value;
        }

        /// <summary>最終同期日</summary>
        public string LastSyncDate
        {
            get => lG;
            set => lG = value;
        }

        /// <summary>ガイド画面の表示・非表示設定</summary>
        public bool IsViewGuide
        {
            get { return lH; }
            set { SetProperty(ref lH, value); }
        }

        /// <summary>ホームページのリスト表示モード</summary>
        public DDCCode.ListDisplayMode HomePageDisplayMode
        {
            get => (DDCCode.ListDisplayMode)lI;
            set => lI = (int)value;
        }

        /// <summary>ホームページの並び順</summary>
        public DDCCode.SortingKey HomePageSortingKey
        {
            get => (DDCCode.SortingKey)lJ;
            set => lJ = (int)value;
        }

        /// <summary>直近クリックしたタグID</summary>
        public string HomePageBrowseTagId
        {
            // A string defaulting to "-1", both for new instances and in OnDeserializing.
            get => lK;
            set => lK = value;
        }

        /// <summary>フォトブックガイド画面の表示・非表示設定</summary>
        public bool IsPhotobookGuide
        {
            get { return lL; }
            set { SetProperty(ref lL, value); }
        }
        #endregion Properties

        #region IdataMemberメソッド
        /// <summary>
        /// 起動時に初期化するフィールドの初期化
        /// </summary>
        /// <param name="context"></param>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // The serializer calls this before it reads members, and the data contract serializer
            // does not run field initializers, so this is what gives the Order = 1 members their
            // defaults when a file lacks them. lF becomes 0 here, while a new instance gets 1.
            this.lF    = 0;
            this.lG    = "";
            this.lH    = false;
            this.lI    = 0;
            this.lJ    = 3;
            this.lK    = "-1";
            this.lL    = false;
        }

        /// <summary>
        /// 旧ユーザー設定参照用
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get
            {
                // Holds elements the file contained that this class does not define, so they are
                // written back on the next save instead of being dropped.
                return _ExtensionData;
            }
            set
            {
                _ExtensionData = value;
            }
        }
        private ExtensionDataObject _ExtensionData;
        #endregion IdataMemberメソッド

        #region メソッド
        /// <summary>
        /// 同じ内容のインスタンスを生成して返します。
        /// </summary>
        /// <returns></returns>
        public UserSettingEntity DeepCopy()
        {
            // Passes the concrete type to the base copy routine; the cast gives null if the base
            // returns anything else.
            return DeepCopy(typeof(UserSettingEntity)) as UserSettingEntity;
        }


        /// <summary>
        /// データを出力する
        /// </summary>
        /// <param name="outFile">出力先ファイル</param>
        /// <param name="data">データ</param>
        public static void SerializeAsync(StorageFile outFile, UserSettingEntity data)
        {
            Data.AbstractData.SerializeAsync(outFile, typeof(UserSettingEntity), data);
        }

        /// <summary>
        /// データを読み込む
        /// </summary>
        /// <param name="inFile"></param>
        /// <returns></returns>
        public static UserSettingEntity DeserializeAsync(StorageFile inFile)
        {
            // Returns null when the base yields nothing or another type;
            // UserSettingManager.LoadAsync caches that null and returns it to its caller.
            return Data.AbstractData.DeserializeAsync(inFile, typeof(UserSettingEntity)) as UserSettingEntity;
        }
        #endregion メソッド
    }

    /// <summary>
    /// ユーザ設定を管理するクラスです。
    /// </summary>
    public static class UserSettingManager
    {
        #region アクセサ
        /// <summary>
        /// ユーザ設定ファイル名
        /// </summary>
        private const String SETTING_FILE_NAME = "setting.xml";
        #endregion アクセサ

        #region static変数
        /// <summary>
        /// ユーザ設定情報(キャッシュ)
        /// </summary>
        private static UserSettingEntity _UserSetting        = null;

        /// <summary>
        /// ユーザ設定情報へのアクセスを調停するロック
        /// </summary>
        private readonly static AsyncLock _UserSettingLock   = new AsyncLock();
        #endregion static変数

        #region 公開メソッド
        /// <summary>
        /// ログイン中のユーザの設定を返します。
        /// </summary>
        /// <returns>ログイン中ユーザの設定オブジェクト。ログイン中のユーザがいない場合は null。</returns>
        public static UserSettingEntity GetCurrentUser()
        {
            // Reads only the cache, never the file, so it returns null until LoadAsync finds a
            // file or SaveAsync runs, and again after ClearSetting.
            lock (_UserSettingLock)
            {
                if (_UserSetting == null)
                {
                    return null;
                }

                return _UserSetting.DeepCopy();
            }
        }

        /// <summary>
        /// キャッシュしているユーザ設定情報を初期化します。
        /// </summary>
        public static void ClearSetting()
        {
            lock (_UserSettingLock)
            {
                // After this, the next LoadAsync reads the file even for the same user.
                _UserSetting = null;
			}
        }

        /// <summary>
        /// ユーザ設定情報を読み込みます。
        /// </summary>
        /// <returns>ユーザ設定情報オブジェクトのディープコピー。ユーザファイルが無い場合はnull。</returns>
        /// <exception cref="DDCControlException">ユーザ設定情報の読み込みに失敗した場合</exception>
        public static UserSettingEntity LoadAsync(string userId)
        {
            lock (_UserSettingLock)
            {
                // The cache is used only when string.Compare of the cached UserId and userId
                // returns 0; a different user forces a file read, which then replaces the cache.
                if (_UserSetting != null && string.Compare(_UserSetting.UserId, userId) == 0)
                {
                    // キャッシュにある場合はキャッシュから返す。
                    return _UserSetting.DeepCopy();
                }
            }

            StorageFile settingFile;
            try
            {
                // キャッシュにない場合は、読み込みを行う。
                StorageFolder userCacheDir = Cache.CacheDirectoryAccesor.GetUserCacheDirAsync(userId, false);
                // Any failure to reach the user's directory or file returns null without touching
                // the cache, so a previously cached user's settings stay cached.
                settingFile = userCacheDir.GetFileAsync(UserSettingManager.SETTING_FILE_NAME);
            }
            catch
            {
                // ユーザ設定ディレクトリがアクセスできない場合は、ユーザ設定ファイル無しとする
                return null;
            }

            // Errors while reading are wrapped in DDCControlException with code WDCE0003.
            try
            {
                using (_UserSettingLock.LockAsync())
                {
                    // The result goes straight into the cache, so a null result also clears any
                    // previously cached user; if deserialization throws, the assignment never
                    // happens and the cache keeps its old value.
                    _UserSetting = UserSettingEntity.DeserializeAsync(settingFile);
                    if (_UserSetting == null)
                    {
                        // ユーザ設定ファイルが無い場合はnullを返す
                        return null;
                    }

                    return _UserSetting.DeepCopy();
                }
            }
            catch (System.Exception ex)
            {
                // ファイルから情報を取得に失敗した場合
                throw new DDCControlException("WDCE0003", ex);
            }
        }

        /// <summary>
        /// ユーザ設定情報を保存します。
        /// </summary>
        /// <param name="setting">保存する設定情報オブジェクト</param>
        /// <exception cref="DDCControlException">ユーザ設定情報の保存に失敗した場合</exception>
        public static void SaveAsync(UserSettingEntity setting)
        {
            try
            {
                // The directory comes from setting.UserId, so the file lands under whichever user
                // that property names. A null setting throws here and is wrapped like any other
                // failure.
                StorageFolder userCacheDir = Cache.CacheDirectoryAccesor.GetUserCacheDirAsync(setting.UserId, false);
                StorageFile settingFile;

                using (_UserSettingLock.LockAsync())
                {
                    // ReplaceExisting overwrites the previous file with the full setting.
                    settingFile = userCacheDir.CreateFileAsync(UserSettingManager.SETTING_FILE_NAME, CreationCollisionOption.ReplaceExisting);

                    // ファイルに書き込む
                    UserSettingEntity.SerializeAsync(settingFile, setting);

                    // Caches the caller's instance itself, not a copy, so later changes to that
                    // object show up in copies from GetCurrentUser and LoadAsync; it also replaces
                    // whichever user was cached before.
                    _UserSetting = setting;
                }
            }
            catch (System.Exception ex)
            {
                // Any failure surfaces as DDCControlException with code WDCE0004; the cache
                // changes only when no exception was thrown before the assignment above.
                throw new DDCControlException("WDCE0004", ex);
            }
        }
        #endregion 公開メソッド
    }
}
