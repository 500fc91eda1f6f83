/*
 * Keeps application-wide settings that are written to a file as a data contract: logging options,
 * a registration flag, the last window state and size, and two login identifiers. The identifiers
 * are stored only in encrypted form and are decrypted on first read into fields that are not
 * stored. CommonSettingManager holds one shared instance in a static cache guarded by a lock.
 * LoadAsync fills that cache from common_setting.xml in the root cache directory, or with defaults
 * when the directory or file can't be reached or yields nothing, and returns a copy from DeepCopy.
 * SaveAsync replaces the file with the given instance and then makes that instance the cache.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using System;
using System.Runtime.Serialization;
using System.Windows;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting
{
	#region using

    #endregion using

    /// <summary>
    /// 共通設定項目
    /// </summary>
    [DataContract]
    public class CommonSettingEntity : Data.AbstractData
    {
        #region DataMember
        /// <summary>
        /// Shared by the encrypt and decrypt calls for l5 and l6, so text written to either field
        /// can be read back only while both directions use this same constant.
        /// </summary>
        private const string PASSWORD = "<encryption-key>";   // 汎用鍵(固定値)

        /// <summary>
        /// l1 to l4 are stored as they are and exposed through IsRegistCFJ, IsFileLogging, LogDir
        /// and LogFileName, each of which routes writes through SetProperty.
        /// </summary>
        [DataMember]
        private bool l1 = false;

        /// <summary>ファイルへのログ出力</summary>
        [DataMember]
        private bool l2 = false;

        [DataMember]
        private string l3 = "log";

        [DataMember]
        private string l4 = "log.txt";

        /// <summary>前回ログインユーザID(暗号化済み)</summary>
        [DataMember]
        private string l5 = null;
        /// <summary>
        /// Not a DataMember, so it is never written to the file; it caches the plain text of l5.
        /// The getter treats null as not yet decrypted, but a new instance starts with an empty
        /// string, so reading before any set or load returns empty without decrypting.
        /// </summary>
        private string _BeforeLoginUserId = string.Empty;

        /// <summary>前回ログインID(暗号化済み)</summary>
        [DataMember]
        private string l6 = null;
        /// <summary>
        /// Same role for l6, but starting at null, so the first read of BeforeLoginId decrypts l6
        /// whenever l6 has content.
        /// </summary>
        private string _BeforeLoginId = null;

        /// <summary>前回ログイン時のウィンドウ状態</summary>
        [DataMember]
        private WindowState l7 = WindowState.Maximized;

        /// <summary>前回ログイン時のウィンドウサイズ</summary>
        [DataMember]
        private string l8 = null;
        #endregion DataMember

        #region Properties
        /// <summary>CFJ登録済みかどうか(※初期値：false)</summary>
        public bool IsRegistCFJ
        {
            get => l1;
            set => SetProperty(ref l1, value);
        }

        /// <summary>ファイルへのログ出力(true:出力する ※初期値：false)</summary>
        public bool IsFileLogging
        {
            get { return l2; }
            set { SetProperty(ref l2, value); }
        }

        /// <summary>ログ出力先ディレクトリ(※初期値："log")</summary>
        public string LogDir
        {
            get { return l3; }
            set { SetProperty(ref l3, value); }
        }

        /// <summary>ログファイル名(※初期値："log.txt")</summary>
        public string LogFileName
        {
            get { return l4; }
            set { SetProperty(ref l4, value); }
        }

        /// <summary>前回ログインユーザID</summary>
        public string BeforeLoginUserId
        {
            // Returns the cached plain text if there is one; otherwise it decrypts l5 once and
            // keeps the result. If l5 is null or decryption throws, an empty string is returned
            // and the cache stays null, so a later read tries again.
            get
            {
                string beforeLoginId = string.Empty;
                
                // 復号済みの場合
                if (_BeforeLoginUserId != null)
                {
                    beforeLoginId = _BeforeLoginUserId;
                    return beforeLoginId;
				}

                // 未取得の場合
                if (l5 != null)
                {
                    try
                    {
                        // 初回取得時に復号化する
                        _BeforeLoginUserId = Encryption.DecryptionAesEcb(l5, PASSWORD);
                        beforeLoginId = _BeforeLoginUserId;
                    }
                    catch { }
                }

                return beforeLoginId;
            }
            set
            {
                if (_BeforeLoginUserId == value)
                    return;

                // The cache is updated before l5, so from here on the getter returns the new value
                // whatever happens to l5 below.
                SetProperty(ref _BeforeLoginUserId, value);
                // Null or empty clears the stored ciphertext. After setting null, both the cache
                // and l5 are null, so the getter then returns an empty string rather than null.
                if (value == null || value.Length == 0)
                {
                    l5 = null;
                    return;
                }

                try
                {
                    // 暗号化して保存する
                    l5 = Encryption.EncryptionAesEcb(value, PASSWORD, 128);
                }
                catch { }
            }
        }

        /// <summary>前回ログインID</summary>
        public string BeforeLoginId
        {
            // Mirrors BeforeLoginUserId using l6 and _BeforeLoginId: it decrypts on first read and
            // returns an empty string when there is nothing to decrypt or decryption throws.
            get
            {
                string beforeLoginId = string.Empty;

                // 復号済みの場合
                if (_BeforeLoginId != null)
                {
                    beforeLoginId = _BeforeLoginId;
                    return beforeLoginId;
                }

                // 未取得の場合
                if (l6 != null)
                {
                    try
                    {
                        // 初回取得時に復号化する
                        _BeforeLoginId = Encryption.DecryptionAesEcb(l6, PASSWORD);
                        beforeLoginId = _BeforeLoginId;
                    }
                    catch { }
                }

                return beforeLoginId;
            }
            set
            {
                if (_BeforeLoginId == value)
                    return;

                // As above, null or empty clears l6, so the next save writes no identifier.
                SetProperty(ref _BeforeLoginId, value);
                if (value == null || value.Length == 0)
                {
                    l6 = null;
                    return;
                }

                try
                {
                    // 暗号化して保存する
                    l6 = Encryption.EncryptionAesEcb(value, PASSWORD, 128);
                }
                catch { }
            }
        }

        /// <summary>前回ログイン時のウィンドウ状態を返却・設定します</summary>
        public WindowState BeforeWindowState
        {
            get
            {
                return l7;
            }
            set
            {
                // Assigned directly, not through SetProperty as the other stored members are; the
                // same holds for BeforeWindowSize.
                l7 = value;
            }
        }

        /// <summary>前回ログイン時のウィンドウサイズを返却・設定します</summary>
        public string BeforeWindowSize
        {
            get
            {
                // Kept as a plain string with no parsing or checking here; it is null until
                // something sets it.
                return l8;
            }
            set
            {
                l8 = value;
            }
        }
        #endregion Properties

        #region メソッド
        /// <summary>
        /// 同じ内容のインスタンスを生成して返します。
        /// </summary>
        /// <returns></returns>
        public CommonSettingEntity DeepCopy()
        {
            // Passes the concrete type to the base copy routine so the result can be cast back;
            // the cast yields null if the base returns anything else.
            return DeepCopy(typeof(CommonSettingEntity)) as CommonSettingEntity;
        }

        /// <summary>
        /// データを出力する
        /// </summary>
        /// <param name="outFile">出力先ファイル</param>
        /// <param name="data">データ</param>
        public static void SerializeAsync(StorageFile outFile, CommonSettingEntity data)
        {
            // Passes the concrete type so the base routine writes this class's data contract;
            // CommonSettingManager.SaveAsync calls it while holding its lock.
            Data.AbstractData.SerializeAsync(outFile, typeof(CommonSettingEntity), data);
        }

        /// <summary>
        /// データを読み込む
        /// </summary>
        /// <param name="inFile"></param>
        /// <returns></returns>
        public static CommonSettingEntity DeserializeAsync(StorageFile inFile)
        {
            // Returns null if the base yields nothing or another type;
            // CommonSettingManager.LoadAsync turns that null into a default instance.
            return Data.AbstractData.DeserializeAsync(inFile, typeof(CommonSettingEntity)) as CommonSettingEntity;
        }
        #endregion メソッド
    }

    /// <summary>
    /// 共通設定を管理するクラスです。
    /// </summary>
    public static class CommonSettingManager
    {
        #region アクセサ
        /// <summary>
        /// 共通設定ファイル名
        /// </summary>
        private const String SETTING_FILE_NAME = "common_setting.xml";
        #endregion アクセサ

        #region static変数
        /// <summary>
        /// 共通設定情報(キャッシュ)
        /// </summary>
        private static CommonSettingEntity _CommonSetting    = null;

        /// <summary>
        /// 共通設定情報へのアクセスを調停するロック
        /// </summary>
        private readonly static AsyncLock _CommonSettingLock = new AsyncLock();
        #endregion static変数

        #region 公開メソッド
        /// <summary>
        /// 共通設定情報を読み込みます。
        /// </summary>
        /// <returns>共通設定情報オブジェクトのディープコピー</returns>
        /// <exception cref="DDCControlException">共通設定情報の読み込みに失敗した場合</exception>
        public static CommonSettingEntity LoadAsync()
        {

            // Once any load or save has filled the cache, callers get a separate instance from
            // DeepCopy and the file is not read again.
            lock (_CommonSettingLock)
            {
                if (_CommonSetting != null)
                {
                    return _CommonSetting.DeepCopy();
                }
            }

            StorageFile settingFile;
            try
            {
                // キャッシュにない場合は、読み込みを行う。
                StorageFolder cacheDir = Cache.CacheDirectoryAccesor.GetRootDir();
                // A failure to reach the root directory or the file is handled by the catch below
                // and is not treated as a read error.
                settingFile = cacheDir.GetFileAsync(CommonSettingManager.SETTING_FILE_NAME);
            }
            catch
            {
                // キャッシュディレクトリがアクセスできない場合は、デフォルト設定を返却する
                CommonSettingEntity setting = new CommonSettingEntity();
                // The default instance is cached, so later loads return defaults without retrying
                // the directory until SaveAsync replaces the cache.
                lock (_CommonSettingLock)
                {
                    _CommonSetting = setting;
                    return setting.DeepCopy();
                }
            }

            // Any exception from here on, including deserialization errors, is wrapped in
            // DDCControlException with code WDCE0001, and the cache keeps its previous value.
            try
            {
                // Reading, defaulting and caching are grouped under the same lock that SaveAsync
                // takes for writing.
                using (_CommonSettingLock.LockAsync())
                {
                    CommonSettingEntity setting = CommonSettingEntity.DeserializeAsync(settingFile);
                    // A null result is treated as a missing file and replaced by defaults rather
                    // than being returned.
                    if (setting == null)
                    {
                        // ファイルが存在しない場合
                        setting = new CommonSettingEntity();
                    }

                    _CommonSetting = setting;
                    return setting.DeepCopy();
                }
            }
            catch (System.Exception ex)
            {
                // ファイルから情報を取得に失敗した場合
                throw new DDCControlException("WDCE0001", ex);
            }
        }

        /// <summary>
        /// 共通設定情報を保存します。
        /// </summary>
        /// <param name="setting">保存する設定情報オブジェクト</param>
        /// <exception cref="DDCControlException">共通設定情報の保存に失敗した場合</exception>
        public static void SaveAsync(CommonSettingEntity setting)
        {
            try
            {
                StorageFolder cacheDir = Cache.CacheDirectoryAccesor.GetRootDir();
                StorageFile settingFile;

                using (_CommonSettingLock.LockAsync())
                {
                    // ReplaceExisting overwrites any earlier file, so each save writes the whole
                    // setting rather than merging with what was there.
                    settingFile = cacheDir.CreateFileAsync(CommonSettingManager.SETTING_FILE_NAME, CreationCollisionOption.ReplaceExisting);

                    // ファイルに書き込む
                    CommonSettingEntity.SerializeAsync(settingFile, setting);

                    // The cache keeps the caller's own instance, not a copy, so any later changes
                    // the caller makes to it appear in the copies that LoadAsync returns. If
                    // creating or writing the file throws, this line is skipped and the cache is
                    // untouched.
                    _CommonSetting = setting;
				}
            }
            catch (System.Exception ex)
            {
                // Every failure above surfaces as DDCControlException with code WDCE0002, carrying
                // the caught exception.
                throw new DDCControlException("WDCE0002", ex);
            }
        }
        #endregion 公開メソッド
    }
}
