/*
 * Holds process-wide session and display state in one hidden instance, reached only through static
 * properties and methods, so every caller reads and writes the same values. The static constructor
 * runs Clear to set defaults. Clear runs again to wipe the session on logout with login info
 * cleared, or when another user logs in. Some fields are marked as data members for serialization.
 * The login user id is kept both in plain form and in an encrypted form, and only the encrypted
 * form is marked for serialization. Selected notebooks and system tags sit in a list and a
 * dictionary, each with its own add, remove and lookup helpers.
 */
using System;
using System.Collections.Generic;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache
{
    public class SessionEntity
    {
        #region 定数

        private const string SESSION_FILE_NAME = "session_app.xml";

        #endregion

        /// <summary>
        /// The single shared instance. Its field initializer runs before the static constructor
        /// body, so Clear can already write into it.
        /// </summary>
        private static SessionEntity _Instance = new SessionEntity();

        private string _AuthKey = null;
        private string _LoginId = null;
        private string _Password = null;
        private bool _IsAutoLogin;

        private bool _IsInitCache = false;
        private string _UserCacheDirPath = null;
        private string _RestoreViewNotebookId = null;
        /// <summary>
        /// Clear does not reset this flag, so its value carries over a logout or a user switch
        /// until something assigns it.
        /// </summary>
        private bool _IsChangeNoteData = false;

        private Uri _PBComfirmSaveDataUri = null;
        private Data.PhotobookConfirmSaveData _PBConfirmSaveData = null;
        private string _PBConfirmSaveDataErrMsg = null;

        /// <summary>
        /// Applies the same defaults as a reset, so a fresh process starts with IsAutoLogin true, a
        /// display ratio of 0.60 and empty collections.
        /// </summary>
        static SessionEntity()
        {
            Clear();
        }

        public static string AuthKey
        {
            get { return _Instance._AuthKey; }
            set { _Instance._AuthKey = value; }
        }

        public static string LoginId
        {
            get { return _Instance._LoginId; }
            set { _Instance._LoginId = value; }
        }

        public static string Password
        {
            get { return _Instance._Password; }
            set { _Instance._Password = value; }
        }

        public static bool IsAutoLogin
        {
            get { return _Instance._IsAutoLogin; }
            set { _Instance._IsAutoLogin = value; }
        }

        public static bool IsInitCache
        {
            get { return _Instance._IsInitCache; }
            set { _Instance._IsInitCache = value; }
        }

        public static string UserCacheDirPath
        {
            get { return _Instance._UserCacheDirPath; }
            set { _Instance._UserCacheDirPath = value; }
        }

        public static string RestoreViewNotebookId
        {
            get { return _Instance._RestoreViewNotebookId; }
            set { _Instance._RestoreViewNotebookId = value; }
        }

        /// <summary>
        /// Clear replaces this list with a new one rather than emptying it, so a reference obtained
        /// from SelectedNotebookListData before a Clear still holds the old items.
        /// </summary>
        private List<Data.NotebookListData> _SelectedNotebookListData = new List<Data.NotebookListData>();

        public static List<Data.NotebookListData> SelectedNotebookListData
        {
            get
            {
                return _Instance._SelectedNotebookListData;
            }
        }

        /// <summary>
        /// If the list has become null, this recreates it and reports 0, so callers get a count
        /// instead of an exception.
        /// </summary>
        public static int GetSelectedNotebookListNum
        {
            get
            {
                
                if (_Instance._SelectedNotebookListData == null)
                {
                    _Instance._SelectedNotebookListData = new List<Data.NotebookListData>();
                    return 0;
                }
                else
                {
                    return _Instance._SelectedNotebookListData.Count;
                }
            }

        }

        /// <summary>
        /// Skips the add when the same object, or any entry with an equal DDC_nlist_notebookId, is
        /// already present, so each notebook id appears at most once. For example, adding a second
        /// object with the id of an existing entry leaves the count unchanged.
        /// </summary>
        public static void AddSelectedNotebookListData(Data.NotebookListData listData)
        {
            bool exist = _Instance._SelectedNotebookListData.Exists(
                delegate(Data.NotebookListData target)
                {
                    if ((object)target == (object)listData)
                    {
                        return true;
                    }
                    if (target.DDC_nlist_notebookId == listData.DDC_nlist_notebookId)
                    {
                        return true;
                    }
                    return false;
                }
                 );
            if (!exist)
                _Instance._SelectedNotebookListData.Add(listData);
        }
        /// <summary>
        /// Removes every entry that is the same object or shares its notebook id, so a different
        /// object that describes the same notebook is removed too.
        /// </summary>
        public static void RemoveSelectedNotebookListData(Data.NotebookListData listData)
        {
            _Instance._SelectedNotebookListData.RemoveAll(
                    delegate(Data.NotebookListData target)
                    {
                        if ((object)target == (object)listData)
                        {
                            return true;
                        }
                        if (target.DDC_nlist_notebookId == listData.DDC_nlist_notebookId)
                        {
                            return true;
                        }
                        return false;
                    }
                );
        }
        public static void RemoveAllSelectedNotebookListData()
        {
            _Instance._SelectedNotebookListData.Clear();
        }

        /// <summary>
        /// Uses List.Contains, which compares with Equals rather than by notebook id. Unless
        /// NotebookListData overrides Equals, this can return false for a notebook that
        /// AddSelectedNotebookListData would treat as a duplicate.
        /// </summary>
        public static bool ContainsSelectedNotebookListData(Data.NotebookListData listData)
        {
            return _Instance._SelectedNotebookListData.Contains(listData);
        }

        public static bool IsChangeNoteData
        {
            get { return _Instance._IsChangeNoteData; }
            set { _Instance._IsChangeNoteData = value; }
        }

        public static Uri PBConfirmSaveDataUri
        {
            get { return _Instance._PBComfirmSaveDataUri; }
            set { _Instance._PBComfirmSaveDataUri = value; }
        }

        public static Data.PhotobookConfirmSaveData PBConfirmSaveData
        {
            get { return _Instance._PBConfirmSaveData; }
            set { _Instance._PBConfirmSaveData = value; }
        }

        public static string PBConfirmSaveDataErrMsg
        {
            get { return _Instance._PBConfirmSaveDataErrMsg; }
            set { _Instance._PBConfirmSaveDataErrMsg = value; }
        }

        public static string LoginUserId
        {
            // Returns the cached plain id if there is one, otherwise decrypts the stored encrypted
            // id and caches the result. When neither exists, or decryption throws, it returns an
            // empty string, never null, which lets callers test Length directly.
            get
            {
                string retVal = string.Empty;
                if (_Instance._LoginUserId != null)
                {
                    retVal = _Instance._LoginUserId;
                }
                else
                {
                    if (_Instance.EncryptionLoginUserId != null)
                    {
                        try
                        {
                            _Instance._LoginUserId = Common.Encryption.DecryptionAesEcb(
                                        _Instance.EncryptionLoginUserId,
                                        "<ENCRYPTION_KEY_PLACEHOLDER_32B>");

                            retVal = _Instance._LoginUserId;
                        }
                        catch
                        {
                        }
                    }
                }

                return retVal;
            }
            set
            {
                // Assigning the current value again returns early, so an unchanged id is not
                // encrypted again.
                if (_Instance._LoginUserId == value)
                {
                    return;
                }

                _Instance._LoginUserId = value;

                // A null or empty id also clears the encrypted copy, so the getter then returns an
                // empty string.
                if (value == null || value.Length == 0)
                {
                    _Instance.EncryptionLoginUserId = null;
                    return;
                }

                // If encryption throws, the exception is swallowed: the plain field already holds
                // the new id while the encrypted copy keeps its previous value.
                try
                {
                    _Instance.EncryptionLoginUserId = Common.Encryption.EncryptionAesEcb(
                                value,
                                "<ENCRYPTION_KEY_PLACEHOLDER_32B>",
                                128);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The encrypted form of the user id. Unlike _LoginUserId it carries DataMember, so it is
        /// the only form of the id among the serialized members.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        private string EncryptionLoginUserId = null;
        private string _LoginUserId = null;

        [System.Runtime.Serialization.DataMemberAttribute()]
        private double DDC_DisplayRatio;


        public static double DisplayRatio
        {
            get { return _Instance.DDC_DisplayRatio; }
            set { _Instance.DDC_DisplayRatio = value; }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int DDC_HomePageDisplayMode;

        /// <summary>
        /// Stored as an int in the serialized field and cast to and from the enum on each access.
        /// </summary>
        public static Common.DDCCode.ListDisplayMode HomePageDisplayMode
        {
            get { return (Common.DDCCode.ListDisplayMode)_Instance.DDC_HomePageDisplayMode; }
            set { _Instance.DDC_HomePageDisplayMode = (int)value; }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        private int DDC_SortingKey;

        public static Common.DDCCode.SortingKey SortingKey
        {
            get { return (Common.DDCCode.SortingKey)_Instance.DDC_SortingKey; }
            set { _Instance.DDC_SortingKey = (int)value; }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        private bool DDC_IsHomePageViewMemoSummary = false;

        public static bool IsHomePageViewMemoSummary
        {
            get { return _Instance.DDC_IsHomePageViewMemoSummary; }
            set { _Instance.DDC_IsHomePageViewMemoSummary = value; }
        }

        /// <summary>
        /// Maps a system tag's text, as the key, to its id. Lookups by id therefore have to scan
        /// the values.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        private Dictionary<string, string> DDC_SystemTagIdList;

        /// <summary>
        /// Inserts or overwrites: if the text already exists, its entry keeps the key and takes the
        /// new id.
        /// </summary>
        public static void AddSystemTag(string tagText, string tagId)
        {
            if (_Instance.DDC_SystemTagIdList.ContainsKey(tagText))
            {
                _Instance.DDC_SystemTagIdList[tagText] = tagId;
                return;
            }
            _Instance.DDC_SystemTagIdList.Add(tagText, tagId);
        }
        public static bool IsExistSystemTag(string tagText)
        {
            return _Instance.DDC_SystemTagIdList.ContainsKey(tagText);
        }
        public static string GetSystemTagId(string tagText)
        {
            if (_Instance.DDC_SystemTagIdList.ContainsKey(tagText))
            {
                return _Instance.DDC_SystemTagIdList[tagText];
            }
            return null;
        }
        /// <summary>
        /// Searches the values, so the time it takes grows with the number of tags.
        /// </summary>
        public static bool IsSystemTag(string tagId)
        {
            return _Instance.DDC_SystemTagIdList.ContainsValue(tagId);
        }
        public static int GetSystemTagCount()
        {
            return _Instance.DDC_SystemTagIdList.Count;
        }
        /// <summary>
        /// Copies the ids into a new array, so the caller can change the returned collection
        /// without touching the dictionary. The order follows the dictionary's value enumeration.
        /// </summary>
        public static ICollection<string> GetSystemTagIdList()
        {
            String[] systemTagIds = new String[_Instance.DDC_SystemTagIdList.Count];
            _Instance.DDC_SystemTagIdList.Values.CopyTo(systemTagIds, 0);
            return systemTagIds;
        }
        public static void ClearSystemTagIdList()
        {
            _Instance.DDC_SystemTagIdList.Clear();
        }

        /// <summary>
        /// Order = 1 places this member after the members that have no explicit order when it is
        /// serialized.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 1)]
        private string DDC_HomePageBrowseTagId;
        public static string HomePageBrowseTagId
        {
            get { return _Instance.DDC_HomePageBrowseTagId; }
            set { _Instance.DDC_HomePageBrowseTagId = value; }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 1)]
        private bool isPBCreateMode = false;

        public static bool PBCreateMode
        {
            get { return _Instance.isPBCreateMode; }
            set { _Instance.isPBCreateMode = value; }
        }

        private string _FolderPath = null;

        public static string FolderPath
        {
            get { return _Instance._FolderPath; }
            set { _Instance._FolderPath = value; }
        }

        /// <summary>
        /// Writes the backing fields directly and bypasses the LoginUserId setter, so both the
        /// plain and the encrypted user ids end up null and LoginUserId then returns an empty
        /// string. The tag dictionary and the selected list are replaced with new instances.
        /// </summary>
        public static void Clear()
        {
            _Instance._AuthKey = null;
            _Instance._LoginId = null;
            _Instance._Password = null;
            // After a reset, auto-login defaults to true, not false.
            _Instance._IsAutoLogin = true;

            _Instance._IsInitCache = false;
            _Instance._UserCacheDirPath = null;
            _Instance._RestoreViewNotebookId = null;
            _Instance._LoginUserId = null;
            _Instance._FolderPath = null;

            _Instance._SelectedNotebookListData = new List<Data.NotebookListData>();
            _Instance._PBComfirmSaveDataUri = null;
            _Instance._PBConfirmSaveData = null;
            _Instance._PBConfirmSaveDataErrMsg = null;

            _Instance.EncryptionLoginUserId = null;
            _Instance.DDC_DisplayRatio = 0.60;
            _Instance.DDC_HomePageDisplayMode = 0;
            _Instance.DDC_SortingKey = 3;
            _Instance.DDC_IsHomePageViewMemoSummary = true;
            _Instance.DDC_SystemTagIdList = new Dictionary<string, string>();
            _Instance.DDC_HomePageBrowseTagId = "-1";

            _Instance.isPBCreateMode = false;
        }
    }
}
