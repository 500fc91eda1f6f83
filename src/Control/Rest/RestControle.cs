/*
 * Wraps the desktop client's calls to the note server's REST API. Each public DDC_REST_ method
 * first reads the session auth key and builds a list of RequestParamData entries. It then sends
 * them through PostSimpleAsync, as a URL-encoded form, or through PostFileAsync, as a multipart
 * form with streamed files, and passes the HttpWebResponse to a parser. ParseJsonResponse,
 * ParseJsonResponseNoneData and ParseFileResponseAsync turn the reply into result entities, and
 * the ParseResult overloads map the HTTP status plus the body's status.returnCode onto
 * RestResultType, throwing DDCControlException for statuses they treat as failures. Every call
 * except the login ones and the photobook check needs a non-empty SessionEntity.AuthKey and
 * returns early with no network traffic when it is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using System.Net.Cache;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest
{
    /// <summary>
    /// REST通信を制御するコントローラを表します。
    /// </summary>
    public static class RestControle
    {
        #region リクエスト
        #region 定数
        /// <summary>ログインURIを表します。</summary>
        private const string URI_LOGIN = "/front/api/v1/authentication/auth/";
        /// <summary>認証URIを表します。</summary>
        private const string URI_AUTH_CONFIRM = "/front/api/v1/authentication/confirm/";
        /// <summary>ログアウトURIを表します。</summary>
        private const string URI_LOGOUT = "/front/api/v1/authentication/logout/";
        /// <summary>キャビネットの一覧取得URIを表します。</summary>
        private const string URI_GET_DRAWER_LIST = "/front/api/v1/drawer/list/";
        /// <summary>キャビネットの登録URIを表します。</summary>
        private const string URI_REGIST_DRAWER = "/front/api/v1/drawer/regist/";
        /// <summary>ファイルケースの一覧取得URIを表します。</summary>
        private const string URI_GET_BINDER_LIST = "/front/api/v1/binder/list/";
        /// <summary>ファイルケースの登録URIを表します。</summary>
        private const string URI_REGIST_BINDER = "/front/api/v1/binder/regist/";
        /// <summary>ノートの一覧取得URIを表します。</summary>
        private const string URI_GET_NOTE_LIST = "/front/api/v1/notebook/list/";
        /// <summary>ノートの取得URIを表します。</summary>
        private const string URI_GET_NOTE_DETAIL = "/front/api/v1/notebook/detail/";
        /// <summary>ノートの登録URIを表します。</summary>
        private const string URI_REGIST_NOTE = "/front/api/v1/notebook/regist/";
        /// <summary>ノートの20ページ目以降の取得URIを表します。</summary>
        private const string URI_GET_WRITING_PAGE = "/front/api/v1/notebook/writingPage/";
        /// <summary>ノート更新URIを表します。</summary>
        private const string URI_UPDATE_NOTE = "/front/api/v1/notebook/update/";
        /// <summary>ノート更新（プロパティ）URIを表します。</summary>
        private const string URI_UPDATE_NOTE_PROP = "/front/api/v1/notebook/updateProperty/";
        /// <summary>ノートの削除URIを表します。</summary>
        private const string URI_DELETE_NOTE = "/front/api/v1/notebook/delete/";
        /// <summary>添付ファイル取得URIを表します。</summary>
        private const string URI_GET_ATTACHEMENT = "/front/api/v1/attachement/file/";
        /// <summary>添付ファイル属性取得URIを表します。</summary>
        private const string URI_GET_ATTACHEMENT_PROP = "/front/api/v1/attachement/property/";
        /// <summary>ノート一覧画像登録URIを表します。</summary>
        private const string URI_REGIST_THUNBNAIL = "/front/api/v1/attachement/thumbnailRegist/";
        /// <summary>ノート一覧画像取得URIを表します。</summary>
        private const string URI_GET_THUNBNAIL = "/front/api/v1/attachement/thumbnail/";
        /// <summary>タグの一覧取得URIを表します。</summary>
        private const string URI_GET_TAG_LIST = "/front/api/v1/tag/list/";
        /// <summary>タグの登録URIを表します。</summary>
        private const string URI_REGIST_TAG = "/front/api/v1/tag/regist/";
        /// <summary>タグの更新URIを表します。</summary>
        private const string URI_UPDATE_TAG = "/front/api/v1/tag/update/";
        /// <summary>タグの削除URIを表します。</summary>
        private const string URI_DELETE_TAG = "/front/api/v1/tag/delete/";
        /// <summary>ノートの検索URIを表します。</summary>
        private const string URI_SEARCH_NOTE = "/front/api/v1/search/notebookSearch/";
        /// <summary>タグの検索URIを表します。</summary>
        private const string URI_SEARCH_TAG = "/front/api/v1/search/tagSearch/";
        /// <summary>ユーザ情報の取得URIを表します。</summary>
        private const string URI_GET_USERINFO = "/front/api/v1/accountuser/userInfo/";
        /// <summary>連携サービス一覧の取得URIを表します。</summary>
        private const string URI_GET_SERVICER_LIST = "/front/api/v1/servicer/list/";
        /// <summary>予めフォトブック毎に(、サーバー別に)定義されているURIのサフィックスを表します。フォトブック保存確認用に使用する。</summary>
        private const string URI_SUFFIX_PB_CONFIRM_SAVE = "saveconfirm";
        /// <summary>ファイル読み込みのバッファサイズを表します。</summary>
        private const int READ_FILE_BUFFER_SIZE = 1 * 1024 * 1024;
        /// <summary>改行を表します。</summary>
        private const string ENDDATA = "\r\n";
        #endregion

        #region メンバ
        /// <summary>
        /// Running count of bytes written to the multipart body, fed by WriteStringToRequestStream
        /// and by the file copy loop in PostFileAsync. It is reset to zero at the start of each
        /// PostFileAsync call. Being static, it is one counter shared by every caller of this
        /// class. When the files keep the sizes that CalcMultipartContentLength measured, it ends
        /// equal to the ContentLength set on the request.
        /// </summary>
        private static long postStreamWriteSize;
        #endregion

        #region publicメソッド (ログイン認証関連)

        #region ログイン
        /// <summary>
        /// DDC_REST_login LoginIDとパスワードでログインします
        /// </summary>
        /// <param name="s_loginId">LoginID</param>
        /// <param name="s_pwd">パスワード</param>
        /// <returns>処理結果</returns>
        public static RestJsonResultEntity DDC_REST_login(string s_loginId, string s_pwd)
        {
            // The try/catch here and in the other public methods only rethrows. Any
            // DDCControlException or other error from hashing, sending or parsing therefore
            // reaches the caller unchanged, and nothing is logged or converted on the way.
            try
            {
                // The typed password is turned into a SHA-256 hex string before it reaches Login,
                // so the pwd field carries the hash. DDC_REST_auto_login and
                // DDC_REST_servicer_login skip this step and pass their value unchanged.
                string hashPwd = Encryption.ToSHA256HashHexValue(s_pwd);
                // No third argument is passed, so Login falls back to its fixed default apltype
                // value.
                return Login(s_loginId, hashPwd);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// DDC_REST_auto_login 自動ログインを行います
        /// </summary>
        /// <returns>処理結果</returns>
        public static RestJsonResultEntity DDC_REST_auto_login(UserSettingEntity userSetting)
        {
            // Auto login goes ahead only when the saved login ID and the saved password are both
            // non-null and non-empty. For example, a setting that has an ID but an empty password
            // goes to the else branch and sends nothing.
            if ((userSetting != null) && (userSetting.CFJLoginId != null) && (userSetting.CFJLoginId.Length > 0)
             && (userSetting.Password != null) && (userSetting.Password.Length > 0))
            {
                try
                {
                    // The saved Password is handed to Login as is, with no SHA-256 step, so the
                    // server receives whatever form the setting holds in the pwd field.
                    return Login(userSetting.CFJLoginId, userSetting.Password);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                // A missing credential is reported as AuthError with null result and status
                // objects, the same shape the other methods return when no auth key is stored.
                return new RestJsonResultEntity(RestResultType.AuthError, null, null);
            }
        }
        /// <summary>
        /// DDC_REST_login LoginIDとパスワードでログインします
        /// </summary>
        /// <param name="s_loginId">LoginID</param>
        /// <param name="s_pwd">パスワード</param>
        /// <returns>処理結果</returns>
        public static RestJsonResultEntity DDC_REST_servicer_login(string s_loginId, string s_pwd, string s_appKind)
        {
            try
            {
                // Unlike DDC_REST_login, the password is not hashed here. s_appKind replaces the
                // default apltype value, and a null s_appKind falls back to that default inside
                // Login.
                return Login(s_loginId, s_pwd, s_appKind);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// DDC_REST_login LoginIDとパスワードでログインします
        /// </summary>
        /// <param name="s_loginId">LoginID</param>
        /// <param name="s_pwd">パスワード</param>
        /// <returns>処理結果</returns>
        private static RestJsonResultEntity Login(string s_loginId, string s_hashPwd, string s_appKind = null)
        {
            try
            {
                // The login request carries no authKey. The login ID goes under the mailaddress
                // key and the already prepared password under pwd, both as String parameters.
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("mailaddress", s_loginId, RequestParamType.String));
                paramList.Add(new RequestParamData("pwd", s_hashPwd, RequestParamType.String));
                // apltype is always sent: the caller's app kind when one is given, otherwise a
                // fixed default string.
                if (s_appKind == null)
                {
                    paramList.Add(new RequestParamData("apltype", "MCN_WinApp", RequestParamType.String));
                }
                else
                {
                    paramList.Add(new RequestParamData("apltype", s_appKind, RequestParamType.String));
                }

                // ログイン処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_LOGIN, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region 認証確認
        /// <summary>
        /// 認証確認を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_checkLogin()
        {
            try
            {
                // GetCurrentAuthKey turns an empty key into null, so an empty key and an absent
                // key both lead to the early AuthError return.
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                // The confirm endpoint receives only the key. ParseJsonResponse then insists on a
                // result object whenever the mapped type is Normal.
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));

                // 認証確認処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_AUTH_CONFIRM, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
       
        #region ログアウト
        /// <summary>
        /// ログアウトを行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestResultEntity DDC_REST_logout()
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                // With no stored key there is nothing to end on the server, so logout reports
                // Normal instead of AuthError and sends no request.
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestResultEntity(RestResultType.Normal, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                // Logout uses ParseJsonResponseNoneData, so the caller gets only the mapped result
                // type and the status object, never a result object.
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));

                // ログアウト処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_LOGOUT, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponseNoneData(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #endregion

        #region publicメソッド (キャビネット関連)

        #region キャビネットの一覧取得
        /// <summary>
        /// キャビネットの一覧取得を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_getDrawerList()
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                // Same early exit as every authenticated call: the result carries AuthError and
                // null objects, and PostSimpleAsync is never reached.
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                // The list request sends only the auth key. The parsed result and status objects
                // come back together in a RestJsonResultEntity.
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));

                // キャビネット一覧取得処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_GET_DRAWER_LIST, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region キャビネットの登録
        /// <summary>
        /// キャビネットの登録を行います。
        /// </summary>
        /// <param name="s_drawerTitle">キャビネットタイトル</param>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_createDrawer(string s_drawerTitle)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                // The title is a String parameter, so a null title is sent as an empty value
                // (drawerTitle=) instead of being left out of the form.
                paramList.Add(new RequestParamData("drawerTitle", s_drawerTitle, RequestParamType.String));

                // キャビネット登録処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_REGIST_DRAWER, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #endregion

        #region publicメソッド(ファイルケース関連)

        #region ファイルケースの一覧取得
        /// <summary>
        /// ファイルケースの一覧取得を行います。
        /// </summary>
        /// <param name="s_drawerID">キャビネットID</param>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_getBinderList(string s_drawerID)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                // Number parameters are converted with ToString. A null drawer ID is sent as 0
                // rather than omitted, so the server always receives a drawerId field.
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));

                // ファイルケース一覧取得処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_GET_BINDER_LIST, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ファイルケースの登録
        /// <summary>
        /// ファイルケースの登録を行います。
        /// </summary>
        /// <param name="s_drawerID">キャビネットID</param>
        /// <param name="s_binderTitle">バインダータイトル</param>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_createBinder(string s_drawerID, string s_binderTitle)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));
                // Parameters go out in list order, so this body reads
                // authKey=...&drawerId=...&binderTitle=... with only the values percent-escaped.
                paramList.Add(new RequestParamData("binderTitle", s_binderTitle, RequestParamType.String));

                // ファイルケース登録処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_REGIST_BINDER, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw ;
            }
        }
        #endregion

        #endregion

        #region publicメソッド (ノート関連)

        #region ノートの一覧取得
        /// <summary>
        /// ノートの一覧取得を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_getNotebookList(string s_drawerID, string s_binderID)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));
                // Both parent IDs are required by this request shape. Either one being null
                // results in 0 being sent for it.
                paramList.Add(new RequestParamData("binderId", s_binderID, RequestParamType.Number));

                // ノート一覧取得処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_GET_NOTE_LIST, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ノートの取得
        /// <summary>
        /// ノートの取得を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_getNotebookData(string s_drawerID, string s_binderID, string s_notebookID)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));
                paramList.Add(new RequestParamData("binderId", s_binderID, RequestParamType.Number));
                // The notebook is addressed by its full path of drawer, binder and notebook IDs,
                // each sent as a Number.
                paramList.Add(new RequestParamData("notebookId", s_notebookID, RequestParamType.Number));

                // ノート取得処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_GET_NOTE_DETAIL, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ノートの登録
        /// <summary>
        /// ノートの登録を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_createNotebook(UserSettingEntity userSetting, NotebookListData s_listData, NoteData s_noteData)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // キャビネットIDとノートIDの取得
                string s_drawerID = s_noteData.DDC_note_drawerId;
                // The drawer and notebook IDs come from the note data, while the binder ID is read
                // from the same object further down. The list entry is used only for the thumbnail
                // lookup.
                string s_notebookID = s_noteData.DDC_note_notebookId;

                // ノートIDのフォルダパスを生成・取得
                StorageFolder drawerDir = CacheDirectoryAccesor.GetDrawersDirAsync(userSetting.UserId, s_drawerID);
                // The note's cache folder is resolved from the user ID, drawer ID and notebook ID.
                // Every file parameter below (attachments, handwriting, page text and thumbnail)
                // is fetched from this folder.
                StorageFolder noteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, s_notebookID, false);

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));
                paramList.Add(new RequestParamData("binderId", s_noteData.DDC_note_binderId, RequestParamType.Number));
                paramList.Add(new RequestParamData("notebookTitle", s_noteData.DDC_note_notebookTitle, RequestParamType.String));
                // pageCount is taken from the note's stored value, not from the number of pages
                // the loop below actually adds.
                paramList.Add(new RequestParamData("pageCount", s_noteData.DDC_note_pageCount, RequestParamType.Number));

                // ページごとループ
                uint pg_pageNo = 0;
                // The attachment and handwriting counters are not reset per page, so their indexes
                // run across the whole note. With two attachments on page 0 and one on page 1, the
                // keys are attachementFile[0] and [1], then [2]. The per-page attachementCount[n]
                // and handWritingCount[n] values are what tie these running indexes back to their
                // pages.
                uint pg_attachIndex = 0;
                uint pg_handwritingIndex = 0;
                foreach (NotePageData n_pageData in s_noteData.DDC_note_get_all_pages())
                {
                    String pg_idx = null;

				    // Pages are indexed by their position in the list, starting at [0]. This index
				    // is independent of DDC_page_pageNo, which is sent separately as pageNo[n].
				    pg_idx = string.Format("[{0}]", pg_pageNo);
				    pg_pageNo++;

                    // リクエストパラメータ設定
                    paramList.Add(new RequestParamData("pageNo" + pg_idx, n_pageData.DDC_page_pageNo, RequestParamType.Number));
                    // The count sent is the page's stored DDC_page_attachmentCount, not the number
                    // of items the inner loop adds.
                    paramList.Add(new RequestParamData("attachementCount" + pg_idx, n_pageData.DDC_page_attachmentCount, RequestParamType.Number));

                    // ページの添付ファイルごとループ
                    foreach (AttachmentPropertyData n_attach in n_pageData.DDC_page_get_all_attachs())
                    {
                        String a_idx = null;

					    // Every attachment of a new note is sent with its file. When the cache
					    // lookup yields null, PostFileAsync writes a part holding only the name
					    // header and no body.
					    a_idx = string.Format("[{0}]", pg_attachIndex);
					    pg_attachIndex++;
                        // リクエストパラメータ設定
					    paramList.Add(new RequestParamData("attachementFile" + a_idx, CacheDirectoryAccesor.GetAttachmentFileAsync(noteDir, n_attach, false), RequestParamType.File));
					    // All nine keys for one attachment share the same [n] suffix, from
					    // attachementFile[n] through exifPhotoDate[n]. Only documentPage is a
					    // Number, so a null page total goes out as 0.
					    paramList.Add(new RequestParamData("fileType" + a_idx, n_attach.DDC_attach_fileType, RequestParamType.String));
					    paramList.Add(new RequestParamData("documentPage" + a_idx, n_attach.DDC_attach_totalPage, RequestParamType.Number));
					    paramList.Add(new RequestParamData("documentTitle" + a_idx, n_attach.DDC_attach_documentTitle, RequestParamType.String));
					    paramList.Add(new RequestParamData("documentSubTitle" + a_idx, n_attach.DDC_attach_documentSubTitle, RequestParamType.String));
					    paramList.Add(new RequestParamData("documentKeyword" + a_idx, n_attach.DDC_attach_documentKeyword, RequestParamType.String));
					    paramList.Add(new RequestParamData("createUserName" + a_idx, n_attach.DDC_attach_registUserName, RequestParamType.String));
                        paramList.Add(new RequestParamData("timeStamp" + a_idx, n_attach.DDC_attach_timeStamp, RequestParamType.String));
                        paramList.Add(new RequestParamData("exifPhotoDate" + a_idx, n_attach.DDC_attach_exifPhotoDate, RequestParamType.String));
				    }

                    // リクエストパラメータ設定
				    paramList.Add(new RequestParamData("handWritingCount" + pg_idx, n_pageData.DDC_page_handWritingCount, RequestParamType.Number));

                    // ページの手書きファイルごとループ
                    foreach (HandWritingData n_hand in n_pageData.DDC_page_all_get_handWritings())
                    {
                        String h_idx = null;

					    // Handwriting indexes also run across all pages. The first stroke file on
					    // page 1 after three on page 0 is therefore sent as layerNo[3] and
					    // handWritingFile[3].
					    h_idx = string.Format("[{0}]", pg_handwritingIndex);
					    pg_handwritingIndex++;
                        // リクエストパラメータ設定
					    paramList.Add(new RequestParamData("layerNo" + h_idx, n_hand.DDC_hand_layerNo, RequestParamType.Number));
                        // The handwriting file is always attached on create. The layer number
                        // before it and the file type after it share its index.
                        paramList.Add(new RequestParamData("handWritingFile" + h_idx, CacheDirectoryAccesor.GetHandWritingFileAsync(noteDir, n_hand, false), RequestParamType.File));
                        paramList.Add(new RequestParamData("handWritingFileType" + h_idx, n_hand.DDC_hand_handWritingFileType, RequestParamType.String));
				    }

                    // リクエストパラメータ設定
					paramList.Add(new RequestParamData("writingText" + pg_idx, CacheDirectoryAccesor.GetWritingPageFileAsync(noteDir, n_pageData, false), RequestParamType.File));
					// Each page ends with its writing text file and that file's type under the
					// page index. This follows the handwriting entries, so the part order in the
					// body is fixed per page.
					paramList.Add(new RequestParamData("writingFileType" + pg_idx, n_pageData.DDC_page_writingFileType, RequestParamType.String));
				}
                
                // リクエストパラメータ設定
				paramList.Add(new RequestParamData("tagCount", s_noteData.DDC_note_tagCount, RequestParamType.Number));

                // タグリストごとループ
                uint tagIndex = 0;
                // tagCount comes from DDC_note_tagCount while the tagId[n] entries come from
                // DDC_note_noteTags, indexed from 0. Each tag ID is a Number, so a null entry is
                // sent as 0.
                foreach (string s_tag in s_noteData.DDC_note_noteTags)
                {
                    // リクエストパラメータ設定
					paramList.Add(new RequestParamData(string.Format("tagId[{0}]", tagIndex++), s_tag, RequestParamType.Number));
                }
                
                // リクエストパラメータ設定
                StorageFile thumbnailFile = CacheDirectoryAccesor.GetThumbnailFileAsync(noteDir, s_listData, false);
				// The thumbnail part is optional here. When no cached thumbnail is found, the body
				// simply has no thumbnail key and CalcMultipartContentLength counts nothing for
				// it.
				if (thumbnailFile != null)
				{
					paramList.Add(new RequestParamData("thumbnail", thumbnailFile, RequestParamType.File));
				}

                // ノート登録処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostFileAsync(RestControle.URI_REGIST_NOTE, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ノートの20ページ目以降の取得
        /// <summary>
        /// ノートの20ページ目以降の取得を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestFileResultEntity DDC_REST_getWritingPage(
            string s_drawerID, 
            string s_binderID, 
            string s_notebookID,
            string s_contentsID,
            StorageFolder outDir,
            string fileName)
        {
            // restData stays null only if an exception escapes the try; every normal path either
            // assigns it or returns earlier.
            RestFileResultEntity restData = null;

            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestFileResultEntity(RestResultType.AuthError, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));
                paramList.Add(new RequestParamData("binderId", s_binderID, RequestParamType.Number));
                paramList.Add(new RequestParamData("notebookId", s_notebookID, RequestParamType.Number));
                // contentsId picks which stored page content to download. Like the other IDs it is
                // a Number, so null becomes 0.
                paramList.Add(new RequestParamData("contentsId", s_contentsID, RequestParamType.Number));

                 // ノートの20ページ目以降取得処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_GET_WRITING_PAGE, paramList);

                // JSONデータ解析
                restData = RestControle.ParseFileResponseAsync(httpResponse, outDir, fileName);
            }
            catch (Exception)
            {
                throw;
            }

            // The returned file is null unless the server answered 200. For 400, 403 and 404 only
            // the mapped status is reported, and ParseResult throws for any other status.
            return restData;
        }
        #endregion

        #region ノートの更新
        /// <summary>
        /// ノートの更新を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_updateNotebook(UserSettingEntity userSetting, NotebookListData s_listData, NoteData s_noteData)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // キャビネットIDとノートIDの取得
                string s_drawerID = s_noteData.DDC_note_drawerId;
                string s_notebookID = s_noteData.DDC_note_notebookId;

                // ノートIDのフォルダパスを生成・取得
                StorageFolder drawerDir = CacheDirectoryAccesor.GetDrawersDirAsync(userSetting.UserId, s_drawerID);
                StorageFolder noteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, s_notebookID, false);

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));
                paramList.Add(new RequestParamData("binderId", s_noteData.DDC_note_binderId, RequestParamType.Number));
                paramList.Add(new RequestParamData("notebookId", s_notebookID, RequestParamType.Number));
                paramList.Add(new RequestParamData("notebookTitle", s_noteData.DDC_note_notebookTitle, RequestParamType.String));
                // syncDate is read from the list entry, not from the note data, and goes as a
                // String. Apart from the thumbnail lookup, it is the only value the update takes
                // from s_listData.
                paramList.Add(new RequestParamData("syncDate", s_listData.DDC_nlist_syncDate, RequestParamType.String));
                paramList.Add(new RequestParamData("pageCount", s_noteData.DDC_note_pageCount, RequestParamType.Number));

                // ページごとループ
                uint pg_pageNo = 0;
                // Same running indexes as on create: the attachment and handwriting counters
                // continue across pages instead of restarting at each page.
                uint pg_attachIndex = 0;
                uint pg_handwritingIndex = 0;
                foreach (NotePageData n_pageData in s_noteData.DDC_note_get_all_pages())
                {
                    String pg_idx = null;

				    pg_idx = string.Format("[{0}]", pg_pageNo);
				    pg_pageNo++;

                    // リクエストパラメータ設定
				    paramList.Add(new RequestParamData("pageNo" + pg_idx, n_pageData.DDC_page_pageNo, RequestParamType.Number));
                    paramList.Add(new RequestParamData("attachementCount" + pg_idx, n_pageData.DDC_page_attachmentCount, RequestParamType.Number));

                    // ページの添付ファイルごとループ
                    foreach (AttachmentPropertyData n_attach in n_pageData.DDC_page_get_all_attachs())
                    {
                        String a_idx = null;

					    // The attachment index is assigned before any conditional key, so a
					    // skipped contentsId or file leaves gaps in the keys but never shifts the
					    // index of the next attachment.
					    a_idx = String.Format("[{0}]", pg_attachIndex);
					    pg_attachIndex++;

                        // リクエストパラメータ設定
                        if (!Numbering.IsTemporaryId(n_attach.DDC_attach_contentsId))
					    {
						    // Only attachments whose ID passes Numbering.IsTemporaryId as not
						    // temporary get a contentsId key, and it is sent as a String rather
						    // than a Number. An attachment still holding a temporary ID goes
						    // without one.
						    paramList.Add(new RequestParamData("contentsId" + a_idx, n_attach.DDC_attach_contentsId, RequestParamType.String));
					    }

                        // The file part is attached only when DDC_attach_isAttachFileChange is
                        // set. Unchanged attachments send just their properties, which also keeps
                        // the precomputed multipart length free of their file sizes.
                        if (n_attach.DDC_attach_isAttachFileChange)
                        {
							paramList.Add(new RequestParamData("attachementFile" + a_idx, CacheDirectoryAccesor.GetAttachmentFileAsync(noteDir, n_attach, false), RequestParamType.File));
						}
						// The property keys are sent for every attachment, whether or not its file
						// changed.
						paramList.Add(new RequestParamData("fileType" + a_idx, n_attach.DDC_attach_fileType, RequestParamType.String));
						paramList.Add(new RequestParamData("documentPage" + a_idx, n_attach.DDC_attach_totalPage, RequestParamType.Number));
						paramList.Add(new RequestParamData("documentTitle" + a_idx, n_attach.DDC_attach_documentTitle, RequestParamType.String));
						paramList.Add(new RequestParamData("documentSubTitle" + a_idx, n_attach.DDC_attach_documentSubTitle, RequestParamType.String));
						paramList.Add(new RequestParamData("documentKeyword" + a_idx, n_attach.DDC_attach_documentKeyword, RequestParamType.String));
						paramList.Add(new RequestParamData("createUserName" + a_idx, n_attach.DDC_attach_registUserName, RequestParamType.String));
                        paramList.Add(new RequestParamData("timeStamp" + a_idx, n_attach.DDC_attach_timeStamp, RequestParamType.String));
                        paramList.Add(new RequestParamData("exifPhotoDate" + a_idx, n_attach.DDC_attach_exifPhotoDate, RequestParamType.String));

                    }

                    // リクエストパラメータ設定
					paramList.Add(new RequestParamData("handWritingCount" + pg_idx, n_pageData.DDC_page_handWritingCount, RequestParamType.Number));

                    // ページの手書きファイルごとループ
                    foreach (HandWritingData n_hand in n_pageData.DDC_page_all_get_handWritings())
                    {
                        String h_idx = null;

					    h_idx = String.Format("[{0}]", pg_handwritingIndex);
					    pg_handwritingIndex++;

						// リクエストパラメータ設定
						if (!Numbering.IsTemporaryId(n_hand.DDC_hand_handWritingContentsId))
						{
							// A handwriting entry with a temporary contents ID gets no
							// handWritingContentsId key. A real one is sent as a String under the
							// shared handwriting index.
							paramList.Add(new RequestParamData("handWritingContentsId" + h_idx, n_hand.DDC_hand_handWritingContentsId, RequestParamType.String));
						}
						paramList.Add(new RequestParamData("layerNo" + h_idx, n_hand.DDC_hand_layerNo, RequestParamType.Number));
                        // As with attachments, the stroke file is uploaded only when its change
                        // flag is set; layerNo and the file type are always sent.
                        if (n_hand.DDC_hand_isHandWritingFileChange)
                        {
                            paramList.Add(new RequestParamData("handWritingFile" + h_idx, CacheDirectoryAccesor.GetHandWritingFileAsync(noteDir, n_hand, false), RequestParamType.File));
                        }
                        paramList.Add(new RequestParamData("handWritingFileType" + h_idx, n_hand.DDC_hand_handWritingFileType, RequestParamType.String));

                    }

                    // リクエストパラメータ設定
					if (n_pageData.DDC_page_isWritingPageFileChange)
					{
						// The page's writing text file is uploaded only when
						// DDC_page_isWritingPageFileChange is set.
						paramList.Add(new RequestParamData("writingText" + pg_idx, CacheDirectoryAccesor.GetWritingPageFileAsync(noteDir, n_pageData, false), RequestParamType.File));
					}
					// Inside this branch the ID has already passed the temporary-ID check, so the
					// value sent under writingContentsId[n] is the stored contents ID.
					if (!Numbering.IsTemporaryId(n_pageData.DDC_page_writingContentsId))
					{
						paramList.Add(new RequestParamData("writingContentsId" + pg_idx, Numbering.IsTemporaryId(n_pageData.DDC_page_writingContentsId) ? "" : n_pageData.DDC_page_writingContentsId, RequestParamType.String));
					}
					paramList.Add(new RequestParamData("writingFileType" + pg_idx, n_pageData.DDC_page_writingFileType, RequestParamType.String));
				}
				// The tag block matches the create call: the stored tag count, then one tagId[n]
				// Number entry per listed tag.
				paramList.Add(new RequestParamData("tagCount", s_noteData.DDC_note_tagCount, RequestParamType.Number));

                // タグリストごとループ
                uint tagIndex = 0;
                foreach (string s_tag in s_noteData.DDC_note_noteTags)
                {
                    // リクエストパラメータ設定
					paramList.Add(new RequestParamData(string.Format("tagId[{0}]", tagIndex++), s_tag, RequestParamType.Number));
                }
				

                // リクエストパラメータ設定
                StorageFile thumbnailFile = CacheDirectoryAccesor.GetThumbnailFileAsync(noteDir, s_listData, false);
				// The thumbnail stays optional on update: with no cached file, the body has no
				// thumbnail key.
				if (thumbnailFile != null)
				{
					paramList.Add(new RequestParamData("thumbnail", thumbnailFile, RequestParamType.File));
				}

                // ノート更新処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostFileAsync(RestControle.URI_UPDATE_NOTE, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ノートの更新(プロパティ)
        /// <summary>
        /// ノートの更新(プロパティ)を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestResultEntity DDC_REST_updateNotebookProperty(string s_drawerID, string s_binderID,
            string s_notebookID, string s_notebookTitle)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestResultEntity(RestResultType.AuthError, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));
                paramList.Add(new RequestParamData("binderId", s_binderID, RequestParamType.Number));
                paramList.Add(new RequestParamData("notebookId", s_notebookID, RequestParamType.Number));
                // Only the title changes through this call. It travels as a URL-encoded form with
                // no files, and the reply is parsed without a result object.
                paramList.Add(new RequestParamData("notebookTitle", s_notebookTitle, RequestParamType.String));

                // ノート更新(プロパティ)処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_UPDATE_NOTE_PROP, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponseNoneData(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ノートの削除
        /// <summary>
        /// ノートの削除を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestResultEntity DDC_REST_deleteNotebook(
            string s_drawerID,
            string s_binderID,
            string s_notebookID,
            string s_syncDate)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestResultEntity(RestResultType.AuthError, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));
                paramList.Add(new RequestParamData("binderId", s_binderID, RequestParamType.Number));
                paramList.Add(new RequestParamData("notebookId", s_notebookID, RequestParamType.Number));
                // syncDate goes as a String. A server-side rejection surfaces as a RestResultType
                // value, for example RemoveConflictError when the reply has status 200 with
                // returnCode 2201.
                paramList.Add(new RequestParamData("syncDate", s_syncDate, RequestParamType.String));

                // ノート削除処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_DELETE_NOTE, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponseNoneData(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region 添付ファイルの取得
        /// <summary>
        /// 添付ファイルの取得を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestFileResultEntity DDC_REST_getAttachmentFile(
            string s_drawerID,
            string s_binderID,
            string s_notebookID, 
            string s_contentsID,
            StorageFolder outDir,
            string fileName)
        {
            // Same pattern as the writing-page download: null only if an exception escapes,
            // otherwise set from ParseFileResponseAsync or returned early on a missing key.
            RestFileResultEntity restData = null;

            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestFileResultEntity(RestResultType.AuthError, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));
                paramList.Add(new RequestParamData("binderId", s_binderID, RequestParamType.Number));
                paramList.Add(new RequestParamData("notebookId", s_notebookID, RequestParamType.Number));
                // The four IDs locate one attachment. The downloaded bytes are written to outDir
                // under fileName, replacing any existing file of that name.
                paramList.Add(new RequestParamData("contentsId", s_contentsID, RequestParamType.Number));

                // 添付ファイル一覧取得処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_GET_ATTACHEMENT, paramList);

                // JSONデータ解析
                restData = RestControle.ParseFileResponseAsync(httpResponse, outDir, fileName);
            }
            catch (Exception)
            {
                throw;
            }

            return restData;
        }
        #endregion

        #region 添付ファイル属性の取得
        /// <summary>
        /// 添付ファイル属性の取得を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_getAttachmentProperty(string s_drawerID, string s_binderID,
            string s_notebookID, string s_contentsID)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));
                paramList.Add(new RequestParamData("binderId", s_binderID, RequestParamType.Number));
                paramList.Add(new RequestParamData("notebookId", s_notebookID, RequestParamType.Number));
                // This call shares its parameters with DDC_REST_getAttachmentFile but goes through
                // ParseJsonResponse, so it returns JSON properties instead of file bytes.
                paramList.Add(new RequestParamData("contentsId", s_contentsID, RequestParamType.Number));

                // 添付ファイル属性取得処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_GET_ATTACHEMENT_PROP, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ノート一覧画像の登録の新規
        /// <summary>
        /// ノート一覧画像の登録の新規を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestResultEntity DDC_REST_setThumbnail(UserSettingEntity userSetting, NotebookList s_notebookList, NotebookListData s_notebookListData)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestResultEntity(RestResultType.AuthError, null);
                }
                
                // ノートIDのフォルダパスを生成・取得
                StorageFolder drawerDir = CacheDirectoryAccesor.GetDrawersDirAsync(userSetting.UserId, s_notebookList.DDC_nlist_drawerId);
                // The drawer comes from the notebook list and the notebook ID from the list entry.
                // Together with the user ID they locate the cached thumbnail.
                StorageFolder noteDir = CacheDirectoryAccesor.GetNoteDirAsync(drawerDir, s_notebookListData.DDC_nlist_notebookId, false);

				// リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_notebookList.DDC_nlist_drawerId, RequestParamType.Number));
                paramList.Add(new RequestParamData("binderId", s_notebookList.DDC_nlist_binderId, RequestParamType.Number));
                paramList.Add(new RequestParamData("notebookId", s_notebookListData.DDC_nlist_notebookId, RequestParamType.Number));
                StorageFile thumbnailFile = CacheDirectoryAccesor.GetThumbnailFileAsync(noteDir, s_notebookListData, false);
                // Unlike create and update, this overload adds the thumbnail part even when the
                // lookup returns null. PostFileAsync then writes a part with only the name header,
                // and the length calculation counts the same bytes.
                paramList.Add(new RequestParamData("thumbnail", thumbnailFile, RequestParamType.File));

                // ノート一覧画像登録画像処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostFileAsync(RestControle.URI_REGIST_THUNBNAIL, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponseNoneData(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ノート一覧画像の登録の更新
        /// <summary>
        /// ノート一覧画像の登録の更新を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestResultEntity DDC_REST_setThumbnail(string s_drawerID, string s_binderID,
            string s_notebookID, StorageFile s_thumbnailFile)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestResultEntity(RestResultType.AuthError, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));
                paramList.Add(new RequestParamData("binderId", s_binderID, RequestParamType.Number));
                paramList.Add(new RequestParamData("notebookId", s_notebookID, RequestParamType.Number));
                // The caller passes the file directly, so no cache folder lookup is done. A null
                // file is sent the same header-only way as in the other overload.
                paramList.Add(new RequestParamData("thumbnail", s_thumbnailFile, RequestParamType.File));

                // ノート一覧画像登録画像処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostFileAsync(RestControle.URI_REGIST_THUNBNAIL, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponseNoneData(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region ノート一覧画像の取得
        /// <summary>
        /// ノート一覧画像の取得を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestFileResultEntity DDC_REST_getThumbnail(string s_drawerID, string s_binderID,
            string s_notebookID, StorageFolder outDir, string fileName)
        {
            RestFileResultEntity restData = null;

            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestFileResultEntity(RestResultType.AuthError, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                paramList.Add(new RequestParamData("drawerId", s_drawerID, RequestParamType.Number));
                paramList.Add(new RequestParamData("binderId", s_binderID, RequestParamType.Number));
                // No contents ID is needed: the thumbnail is addressed by drawer, binder and
                // notebook alone. outDir and fileName decide where the bytes land.
                paramList.Add(new RequestParamData("notebookId", s_notebookID, RequestParamType.Number));

                // ノート一覧画像取得処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_GET_THUNBNAIL, paramList);

                // JSONデータ解析
                restData = RestControle.ParseFileResponseAsync(httpResponse, outDir, fileName);
            }
            catch (Exception)
            {
                throw;
            }

            return restData;
        }
        #endregion

        #endregion

        #region publicメソッド (タグ関連)

        #region タグの一覧取得
        /// <summary>
        /// タグの一覧取得を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_getAllTagList()
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                // The tag list, like the user info and service list calls, needs nothing beyond
                // the auth key.
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));

                // タグ一覧取得処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_GET_TAG_LIST, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region タグの登録
        /// <summary>
        /// タグの登録を行います。
        /// </summary>
        /// <param name="s_tagText">タグ文字列</param>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_createTag(string s_tagText)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                // The tag text is a String, so a null text goes out as an empty value. If the text
                // is already registered, a reply of 200 with returnCode 2207 maps to
                // RegistedTagText.
                paramList.Add(new RequestParamData("tagText", s_tagText, RequestParamType.String));

                // タグ登録処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_REGIST_TAG, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region タグの更新
        /// <summary>
        /// タグの更新を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestResultEntity DDC_REST_updateTag(string s_tagID, string s_tagText)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestResultEntity(RestResultType.AuthError, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                // tagId is a Number while tagText is a String. The reply carries only status, so
                // the caller learns the outcome from the mapped RestResultType.
                paramList.Add(new RequestParamData("tagId", s_tagID, RequestParamType.Number));
                paramList.Add(new RequestParamData("tagText", s_tagText, RequestParamType.String));

                // タグ更新処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_UPDATE_TAG, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponseNoneData(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region タグの削除
        /// <summary>
        /// タグの削除を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestResultEntity DDC_REST_deleteTag(string s_tagID)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestResultEntity(RestResultType.AuthError, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                // A delete sends just the key and the tag ID. A 404 reply with returnCode 2108
                // maps to NoneTag.
                paramList.Add(new RequestParamData("tagId", s_tagID, RequestParamType.Number));

                // タグ削除処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_DELETE_TAG, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponseNoneData(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #endregion

        #region publicメソッド (検索関連)
        #region ノートの検索
        /// <summary>
        /// ノートの検索を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_searchNotebook(SearchNotebookCondition condition)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                // drawerId and binderId are always sent, so a null ID goes out as 0. The title and
                // date filters below are added only when they are set.
                paramList.Add(new RequestParamData("drawerId", condition.DrawerId, RequestParamType.Number));
                paramList.Add(new RequestParamData("binderId", condition.BinderId, RequestParamType.Number));
                if (condition.NotebookTitle != null)
                {
                    paramList.Add(new RequestParamData("notebookTitle", condition.NotebookTitle, RequestParamType.String));
                }
                if (condition.CreateDateFrom != null)
                {
                    paramList.Add(new RequestParamData("createDateFrom", condition.CreateDateFrom, RequestParamType.String));
                }
                if (condition.CreateDateTo != null)
                {
                    paramList.Add(new RequestParamData("createDateTo", condition.CreateDateTo, RequestParamType.String));
                }
                if (condition.UpdateDateFrom != null)
                {
                    paramList.Add(new RequestParamData("updateDateFrom", condition.UpdateDateFrom, RequestParamType.String));
                }
                if (condition.UpdateDateTo != null)
                {
                    paramList.Add(new RequestParamData("updateDateTo", condition.UpdateDateTo, RequestParamType.String));
                }
                if (condition.ReferenceDateFrom != null)
                {
                    // The reference dates travel under the readDateFrom and readDateTo keys, not
                    // under names built from the property names.
                    paramList.Add(new RequestParamData("readDateFrom", condition.ReferenceDateFrom, RequestParamType.String));
                }
                if (condition.ReferenceDateTo != null)
                {
                    paramList.Add(new RequestParamData("readDateTo", condition.ReferenceDateTo, RequestParamType.String));
                }

                // ノート検索処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_SEARCH_NOTE, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region タグの検索
        /// <summary>
        /// タグの検索を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_searchTag(SearchTagCondition condition)
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));
                // Each tag ID is added under the same plain key tagId, with no [n] suffix. For two
                // tags the body repeats the key, e.g. authKey=...&tagId=3&tagId=7.
                foreach (String tagId in condition.TagIdList)
                {
                    paramList.Add(new RequestParamData("tagId", tagId, RequestParamType.Number));
                }
                // Unlike the notebook search, drawer and binder are optional here and are left out
                // when null instead of being sent as 0.
                if (condition.DrawerId != null)
                {
                    paramList.Add(new RequestParamData("drawerId", condition.DrawerId, RequestParamType.Number));
                }
                if (condition.BinderId != null)
                {
                    paramList.Add(new RequestParamData("binderId", condition.BinderId, RequestParamType.Number));
                }
                // ConditionBranch is cast to int, so the server receives its numeric value rather
                // than its name.
                paramList.Add(new RequestParamData("conditionBranch", (int)condition.ConditionBranch, RequestParamType.Number));

                // 照合処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_SEARCH_TAG, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #endregion
        
        #region ユーザ情報取得
        /// <summary>
        /// ユーザ情報の取得を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_getUserInfo()
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                // Only the auth key is sent. The user data comes back in the result object, which
                // ParseJsonResponse requires when the type is Normal.
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));

                // ユーザ情報取得処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_GET_USERINFO, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region 連携サービス一覧取得
        /// <summary>
        /// 連携サービス一覧の取得を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonResultEntity DDC_REST_getServicerList()
        {
            try
            {
                string authKey = GetCurrentAuthKey();
                if (authKey == null)
                {
                    // 認証エラー
                    return new RestJsonResultEntity(RestResultType.AuthError, null, null);
                }

                // リクエストパラメータ設定
                List<RequestParamData> paramList = new List<RequestParamData>();
                // Same request shape as the user info call, aimed at the service list endpoint.
                paramList.Add(new RequestParamData("authKey", authKey, RequestParamType.String));

                // 連携サービス一覧取得処理リクエスト
                HttpWebResponse httpResponse = RestControle.PostSimpleAsync(RestControle.URI_GET_SERVICER_LIST, paramList);

                // JSONデータ解析
                return RestControle.ParseJsonResponse(httpResponse);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region フォトブック保存データ確認
        /// <summary>
        /// フォトブック保存データ確認を行います。
        /// </summary>
        /// <returns>JSONデータ解析結果</returns>
        public static RestJsonSimpleResultEntity DDC_REST_confirmPBSaveData(string s_UserId, string s_PhotobookUri)
        {
            try
            {
                // リクエストパラメータ設定
                // (Webの仕様に従い、body部にパラメータを埋め込むためにコンテンツ形式を「マルチパート」で投げること)
                List<RequestParamData> paramList = new List<RequestParamData>();
                // No auth key is read or sent; the request carries only the user ID, still as a
                // multipart form.
                paramList.Add(new RequestParamData("userId", s_UserId, RequestParamType.String));
                // The confirmation URI is built once and cached in
                // SessionEntity.PBConfirmSaveDataUri. Later calls reuse it and ignore
                // s_PhotobookUri, even when a different photobook URI is passed.
                if (null == SessionEntity.PBConfirmSaveDataUri)
                {
                    // Everything up to and including the last slash is kept and the suffix
                    // appended: a/b/page becomes a/b/saveconfirm. With no slash, the suffix is
                    // appended to the whole string. The result must be absolute for new Uri to
                    // accept it.
                    int lastSlashChIndex = s_PhotobookUri.LastIndexOf('/');
                    if (0 <= lastSlashChIndex)
                    {
                        SessionEntity.PBConfirmSaveDataUri = new Uri(string.Format("{0}{1}", s_PhotobookUri.Substring(0, lastSlashChIndex + 1), URI_SUFFIX_PB_CONFIRM_SAVE));
                    }
                    else
                    {
                        SessionEntity.PBConfirmSaveDataUri = new Uri(string.Format("{0}{1}", s_PhotobookUri, URI_SUFFIX_PB_CONFIRM_SAVE));
                    }
                }
                // The Uri overload of PostFileAsync sends to the photobook host rather than the
                // DDC server base. The code passed here replaces the default connection failure
                // code.
                HttpWebResponse httpResposne = RestControle.PostFileAsync(SessionEntity.PBConfirmSaveDataUri, paramList, "WDCE0115");

                // JSON解析
                uint httpStatus = (uint)httpResposne.StatusCode;
                // The reply is not run through ParseResult, so no HTTP status throws here. The raw
                // status code goes back to the caller along with whatever JSON object could be
                // read.
                JsonValue jsonValue = null;

                string value = null;
                try
                {
                    // Streamを取得
                    using(Stream stream = httpResposne.GetResponseStream())
                    {
                        // StreamReaderでEncodeしたデータを取得
                        StreamReader sr = new StreamReader(stream);
                       
                        // The whole body is read as text with the reader's default UTF-8 decoding
                        // before parsing is attempted.
                        value = sr.ReadToEnd();
                    }
                }
                catch(Exception)
                {
                    // A failure while reading the body is reported under its own code, separate
                    // from the one GetJsonResponseData uses for the same step.
                    throw new DDCControlException("WDCE5002");
                }

                // A body that is not valid JSON is ignored: jsonValue stays null and the result
                // carries just the status code.
                try
                {
                    // JsonObjectに格納
                    jsonValue = JsonValue.Parse(value);
                }
                catch (Exception)
                {
                }
                JsonObject jsonObject = null;
                if (jsonValue != null)
                {
                    jsonObject = jsonValue.GetObject();
                }
                // The simple result holds the numeric HTTP status and either the top-level JSON
                // object or null.
                return new RestJsonSimpleResultEntity(httpStatus, jsonObject);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #endregion

        #region privateメソッド
        /// <summary>
        /// 文字列パラメータ形式のPOSTを実行する非同期メソッドです。
        /// </summary>
        /// <param name="relativeUri">リクエストURL</param>
        /// <param name="paramList">パラメータ</param>
        /// <returns>HTTPレスポンス</returns>
        private static HttpWebResponse PostSimpleAsync(string relativeUri, List<RequestParamData> paramList)
        {
            // リクエストURLを生成
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(
                string.Format("{0}{1}", DDCCode.URI_DDC_SERVER, relativeUri));
            // Each request gets a fresh WebProxyImpl, which forwards to the system default proxy
            // and supplies the current user's default credentials.
            request.Proxy = new WebProxyImpl();

            // リクエストメソッドにPOSTを設定
            request.Method = "POST";

            // ContentType超セット
            request.ContentType = "application/x-www-form-urlencoded";

            // POSTデータを作る
            // エンコードにはASCIIを使わず、UTF-8を使う
            // ASCIIを使うと日本語文字列が「????」に変換されてしまう

            // クエリーを作る
            StringBuilder sb = new StringBuilder();
            
            // ループ一回目のみセパレーターを設定しないためのフラグを定義
            bool firstTimeLoop = true;

            // リクエストパラメータ設定内容ループ
            string value = null;
            // Parameters are written in list order as key=value pairs joined by '&', and only the
            // values are escaped. Example: authKey "a b" followed by a null Number drawerId gives
            // authKey=a%20b&drawerId=0.
            foreach (RequestParamData param in paramList)
            {
                // ループ一回目でなければセパレーターを設定する
                if (firstTimeLoop == false)
                {
                    sb.Append('&');
                }
                else
                {
                    firstTimeLoop = false;
                }

                // 型による値取得
                value = "";
                // File parameters match no case here and are sent with an empty value, because
                // this encoding cannot carry file contents. Uploads have to go through
                // PostFileAsync.
                switch (param.RequesType)
                {
                    case RequestParamType.String:
                        if (param.Value != null)
                        {
                            value = param.Value as string;
                        }
                        break;

                    case RequestParamType.Number:
                        // A null Number becomes "0", the same rule PostFileAsync and
                        // CalcMultipartContentLength apply, so a field is never dropped for
                        // lacking a value.
                        if (param.Value == null)
                        {
                            value = "0";
                        }
                        else
                        {
                            value = param.Value.ToString();
                        }
                        break;
                }

                // エンコード付加
                sb.AppendFormat(
                    "{0}={1}",
                    param.Key,
                    Uri.EscapeDataString(value));
            }

            // UTF-8のバイナリデータを生成
            // UTF-8から変換にしないと日本語が「????」になってしまう
            byte[] data = Encoding.UTF8.GetBytes(sb.ToString());

            // リクエスト送信
            HttpWebResponse httpResult = null;
            // The whole body is written before GetResponse is called. GetRequestStream sits
            // outside the try below, so an error it raises reaches the caller unwrapped.
            using (Stream t_reqStream = request.GetRequestStream())
            {
                t_reqStream.Write(data, 0, data.Length);
            }

            // レスポンス解析
            try
            {
                // A WebException that carries a response, such as a 403 or 500 reply, is not
                // treated as an error here. Its response is returned so the parsers can map the
                // status. Only a missing response, as with an unreachable host, becomes a
                // DDCControlException.
                httpResult = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                if (e.Response == null)
                {
                    throw new DDCControlException("WDCE0010", e);
                }
                httpResult = (HttpWebResponse)e.Response;
            }
            catch (Exception e)
            {
                // The exception is unwound to its innermost InnerException before wrapping, so the
                // wrapped cause is the root error rather than an outer wrapper.
                for (; e.InnerException != null; e = e.InnerException) ;
                throw new DDCControlException("WDCE0010", e);
            }

            // The caller owns the returned response. The JSON parsers dispose its stream through
            // using, and ParseFileResponseAsync closes it explicitly.
            return httpResult;
        }
        
        /// <summary>
        /// マルチパート形式のPOSTを実行する非同期メソッドです。
        /// </summary>
        /// <param name="relativeUri">リクエストURL</param>
        /// <param name="paramList">パラメータ</param>
        /// <returns>HTTPレスポンス</returns>
        private static HttpWebResponse PostFileAsync(string relativeUri, List<RequestParamData> paramList, string connectErrMsgCode = "WDCE0010")
        {
            // リクエストURLを生成
            Uri connectUri = new Uri(string.Format("{0}{1}", DDCCode.URI_DDC_SERVER, relativeUri));
            // Builds the absolute URI from the server base and the relative path, then delegates.
            // connectErrMsgCode has a default, so the note and thumbnail calls need not pass one.
            return PostFileAsync(connectUri, paramList, connectErrMsgCode);
        }

        /// <summary>
        /// マルチパート形式のPOSTを実行する非同期メソッドです。
        /// </summary>
        /// <param name="connectUri">リクエストURL</param>
        /// <param name="paramList">パラメータ</param>
        /// <returns>HTTPレスポンス</returns>
        private static HttpWebResponse PostFileAsync(Uri connectUri, List<RequestParamData> paramList, string connectErrMsgCode)
        {
            // リクエストURLで作成
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(connectUri.AbsoluteUri);
            // Same proxy setup as PostSimpleAsync: a new wrapper around the default proxy for each
            // request.
            request.Proxy = new WebProxyImpl();

            // リクエストメソッドにPOSTを設定
            request.Method = "POST";

            // With write buffering off, the body goes to the network as it is written instead of
            // being held in memory. ContentLength must therefore be set in advance and must match
            // the written bytes exactly.
            request.AllowWriteStreamBuffering = false;

            // Every multipart request carries this fixed User-Agent, including the photobook check
            // sent to another host.
            request.UserAgent = "MCN_WinApp";
            // 300000 ms, i.e. 5 minutes, limits each read or write on the streams. This is
            // separate from the overall Timeout chosen from the body size below.
            request.ReadWriteTimeout = 300000;

            // The counter restarts for this request. The boundary built next is a GUID with its
            // hyphens removed, 32 hex characters, and the same string is used both for measuring
            // and for writing.
            postStreamWriteSize = 0;

            // boundaryの設定
            string bundary = System.Guid.NewGuid().ToString().Replace("-", "");

            // ContentType超セット
            request.ContentType = "multipart/form-data; boundary=" + bundary;

            // POSTデータを作る
            request.ContentLength = CalcMultipartContentLength(paramList, bundary);

	        // The overall timeout scales with body size: above 300 MiB it is 20 minutes, above 100
	        // MiB 10 minutes, otherwise 5 minutes. A 150 MiB body is over 104857600 bytes but not
	        // over 314572800, so it gets 600000 ms.
	        if ( request.ContentLength > (300L * 1024L * 1024L) ) {
		        request.Timeout = 1200000;	// 20分
	        }
	        else if ( request.ContentLength > (100L * 1024L * 1024L) ) {
		        request.Timeout = 600000;    // 10分
	        }
	        else {
		        request.Timeout = 300000;	// 5分
	        }

            // リクエスト送信
            using (Stream mpStream = request.GetRequestStream())
            {
                // パラメータ分だけループ
                foreach (RequestParamData param in paramList)
                {
                    // 境界線を送信
                    WriteStringToRequestStream(mpStream, "--");
                    // Each part opens with "--", the boundary and CRLF. CalcMultipartContentLength
                    // adds 2 + 32 + 2 = 36 bytes for this line.
                    WriteStringToRequestStream(mpStream, bundary);
                    WriteStringToRequestStream(mpStream, ENDDATA);

                    switch (param.RequesType)
                    {
                        // Stringの場合
                        case RequestParamType.String:
                            {
                                // A null value, or a value that is not a string, is sent as an
                                // empty string. The length calculation applies the same rule,
                                // which keeps the two in step.
                                string value = param.Value as string;
                                if (value == null)
                                {
                                    value = "";
                                }
                                // A plain part is the header line, a blank line, the value and
                                // CRLF. authKey=abc becomes the disposition header with
                                // name="authKey", CRLF, CRLF, abc, CRLF.
                                WriteStringToRequestStream(mpStream, string.Format("Content-Disposition: form-data; name=\"{0}\"", param.Key));
                                WriteStringToRequestStream(mpStream, ENDDATA);
                                WriteStringToRequestStream(mpStream, ENDDATA);
                                WriteStringToRequestStream(mpStream, value);
                                WriteStringToRequestStream(mpStream, ENDDATA);
                            }
                            break;

                        // Numberの場合
                        case RequestParamType.Number:
                            {
                                // Numbers follow the PostSimpleAsync rule: null is written as 0,
                                // anything else through ToString, and the same text is measured by
                                // the length calculation.
                                string value = null;
                                if (param.Value == null)
                                {
                                    value = "0";
                                }
                                else
                                {
                                    value = param.Value.ToString();
                                }
                                WriteStringToRequestStream(mpStream, string.Format("Content-Disposition: form-data; name=\"{0}\"", param.Key));
                                WriteStringToRequestStream(mpStream, ENDDATA);
                                WriteStringToRequestStream(mpStream, ENDDATA);
                                WriteStringToRequestStream(mpStream, value);
                                WriteStringToRequestStream(mpStream, ENDDATA);
                            }
                            break;

                        // ファイルの場合
                        case RequestParamType.File:
                            {

                                // A part whose value is not a StorageFile gets only the name
                                // header and a blank line, with no Content-Type, filename or body.
                                // CalcMultipartContentLength counts exactly these bytes for that
                                // case.
                                StorageFile file = param.Value as StorageFile;
                                if (file == null)
                                {
                                    WriteStringToRequestStream(mpStream, string.Format("Content-Disposition: form-data; name=\"{0}\"", param.Key));
                                    WriteStringToRequestStream(mpStream, ENDDATA);
                                    WriteStringToRequestStream(mpStream, ENDDATA);
                                    break;
                                }
                                // File parts add a Content-Type line before the disposition. The
                                // file name is percent-escaped with Uri.EscapeDataString, so
                                // non-ASCII names go out as UTF-8 %XX sequences.
                                WriteStringToRequestStream(mpStream, "Content-Type: application/octet-stream");
                                WriteStringToRequestStream(mpStream, ENDDATA);
                                WriteStringToRequestStream(mpStream, string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", param.Key,
                                    Uri.EscapeDataString(file.Name)));
                                WriteStringToRequestStream(mpStream, ENDDATA);
                                WriteStringToRequestStream(mpStream, ENDDATA);

                                try
                                {
                                    // The file is opened from file.Path with File.OpenRead, so the
                                    // StorageFile must map to a path on the local file system.
                                    using (FileStream fileStream = File.OpenRead(file.Path))
                                    {
                                        long fileLength = fileStream.Length;
                                        // The file is sent in chunks of at most 1 MiB. A
                                        // 2621440-byte file takes three passes of 1048576, 1048576
                                        // and 524288 bytes, after which sendLength is negative and
                                        // the loop ends. A zero-length file skips the loop
                                        // entirely.
                                        for (long sendLength = fileLength; sendLength > 0; sendLength -= READ_FILE_BUFFER_SIZE)
                                        {
                                            // The last chunk is cut to the bytes left, so the
                                            // total written equals the stream length that
                                            // CalcMultipartContentLength expected from
                                            // file.Length.
                                            int nreadBuffer = (int)((sendLength < READ_FILE_BUFFER_SIZE) ? sendLength : READ_FILE_BUFFER_SIZE);
                                            byte[] buffer = new byte[nreadBuffer];
                                            fileStream.Read(buffer, 0, nreadBuffer);
                                            mpStream.Write(buffer, 0, nreadBuffer);
                                            // File bytes bypass WriteStringToRequestStream, so
                                            // they are added to the shared counter here.
                                            postStreamWriteSize += nreadBuffer;
                                        }
                                        // The CRLF closing the file part is written once, after
                                        // the last chunk. A zero-length file gets only this CRLF
                                        // after its headers.
                                        WriteStringToRequestStream(mpStream, ENDDATA);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Any failure while opening, reading or writing the file is
                                    // wrapped under a file-specific code, separate from the
                                    // connection failure code.
                                    throw new DDCControlException("WDCE0020", e);
                                }
                            }
                            break;
                    }
                }

                // 最後を送信
                WriteStringToRequestStream(mpStream, "--");
                // The closing delimiter is "--", the boundary and "--", followed by two CRLFs.
                // That makes 40 bytes with a 32-character boundary, matching the final block of
                // CalcMultipartContentLength.
                WriteStringToRequestStream(mpStream, bundary);
                WriteStringToRequestStream(mpStream, "--");
                WriteStringToRequestStream(mpStream, ENDDATA);
                WriteStringToRequestStream(mpStream, ENDDATA);
            }

            // レスポンス解析
            HttpWebResponse httpResult = null;
            try
            {
                // Holds any exception from GetResponse on the worker task so that it can be
                // rethrown on the calling thread.
                Exception subtask = null;
                // GetResponse runs on a separate task, whose thread is first set up by
                // App.InitThread, and the caller blocks on Wait. Because the exception is caught
                // inside the task, Wait does not wrap it in an AggregateException.
                Task.Factory.StartNew(() =>
                {
                    App.InitThread();
                    try
                    {
                        httpResult = (HttpWebResponse)request.GetResponse();
                    }
                    catch (Exception ex)
                    {
                        subtask = ex;
                    }
                }).Wait();
                if (subtask != null)
                {
                    // Rethrowing the captured exception lets the WebException catch below take a
                    // 4xx or 5xx response just as PostSimpleAsync does.
                    throw subtask;
                }
            }
            catch (WebException e)
            {
                // Without a response the connection failed outright. The caller-chosen code is
                // used, so the photobook check reports its own code.
                if (e.Response == null)
                {
                    throw new DDCControlException(connectErrMsgCode, e);
                }
                httpResult = (HttpWebResponse)e.Response;
            }
            catch (Exception e)
            {
                // Same unwinding to the innermost exception as in PostSimpleAsync, but into a
                // separate variable, with the caller's connection failure code.
                Exception be = e;
                for (; be.InnerException != null; be = be.InnerException) ;
                throw new DDCControlException(connectErrMsgCode, be);
            }

            // Returned to the parsers, which dispose or close it as in PostSimpleAsync.
            return httpResult;
        }

        /// <summary>
        /// 指定した文字列をストリームに書き込みます。
        /// </summary>
        /// <param name="st">ストリーム</param>
        /// <param name="writeString">文字列</param>
        private static void WriteStringToRequestStream(Stream st, string writeString)
        {
            // Strings are UTF-8 encoded, just as CalcMultipartContentLength measures them. A
            // typical Japanese title character therefore counts as 3 bytes in both places.
            byte[] bytes = Encoding.UTF8.GetBytes(writeString);
            st.Write(bytes, 0, bytes.Length);

            // Every header, boundary and CRLF passes through here, so together with the file
            // chunks the counter covers the whole body.
            postStreamWriteSize += bytes.Length;
        }

        /// <summary>
        /// マルチパート形式のPOSTデータのContentLengthを計算します
        /// </summary>
        /// <param name="paramList">パラメータ</param>
        /// <param name="boundary">boundary文字列</param>
        /// <returns></returns>
        private static long CalcMultipartContentLength(List<RequestParamData> paramList, string boundary)
        {
            // Mirrors PostFileAsync step by step without writing anything. Example: one String
            // part authKey=abc takes 36 boundary bytes, 46 header bytes, 4 for two CRLFs, 3 for
            // the value and 2 for the final CRLF, i.e. 91 bytes. With the 40-byte closing block
            // the total is 131.
            long result = 0;
            // The CRLF marker is two bytes in UTF-8, so enddaLength is 2.
            int enddaLength = Encoding.UTF8.GetBytes(ENDDATA).Length;

            // パラメータ分だけループ
            foreach (RequestParamData param in paramList)
            {
                // 境界線
                result += Encoding.UTF8.GetBytes("--").Length;
                // The boundary is 32 ASCII hex characters, so this adds 32 bytes for each part.
                result += Encoding.UTF8.GetBytes(boundary).Length;
                result += enddaLength;
                
                switch (param.RequesType)
                {
                    // Stringの場合
                    case RequestParamType.String:
                        {
                            // A null or non-string value is measured as an empty string, the same
                            // substitution PostFileAsync makes when writing.
                            String value = param.Value as string;
                            if (value == null)
                            {
                                value = "";
                            }
                            // The header is measured with the same format string the writer uses.
                            // Any change to the header text must be made in both places, or the
                            // declared length stops matching.
                            result += Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"", param.Key)).Length;
                            result += enddaLength;
                            result += enddaLength;
                            result += Encoding.UTF8.GetBytes(value).Length;
                            result += enddaLength;
                        }
                        break;

                    // Numberの場合
                    case RequestParamType.Number:
                        {
                            String value = null;
                            if (param.Value == null)
                            {
                                value = "0";
                            }
                            else
                            {
                                // The same ToString call as the writer, so a number is measured by
                                // the exact text that will be sent.
                                value = param.Value.ToString();
                            }
                            result += Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"", param.Key)).Length;
                            result += enddaLength;
                            result += enddaLength;
                            result += Encoding.UTF8.GetBytes(value).Length;
                            result += enddaLength;
                        }
                        break;

                    // ファイルの場合
                    case RequestParamType.File:
                        {
                            StorageFile file = param.Value as StorageFile;
                            if (file == null)
                            {
                                // Header plus two CRLFs only, matching the writer's break for a
                                // value that is not a file.
                                result += Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"", param.Key)).Length;
                                result += enddaLength;
                                result += enddaLength;
                                break;
                            }
                            result += Encoding.UTF8.GetBytes("Content-Type: application/octet-stream").Length;
                            result += enddaLength;
                            result += Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", param.Key,
                                Uri.EscapeDataString(file.Name))).Length;
                            result += enddaLength;
                            result += enddaLength;
                            // file.Length is counted here while PostFileAsync streams
                            // fileStream.Length bytes. The two must agree, so the file must not
                            // change size between measuring and sending.
                            result += (long)file.Length;
                            result += enddaLength;
                        }
                        break;
                }
            }

            // 最後の終了分
            result += Encoding.UTF8.GetBytes("--").Length;
            result += Encoding.UTF8.GetBytes(boundary).Length;
            result += Encoding.UTF8.GetBytes("--").Length;
            result += enddaLength;
            result += enddaLength;

            return result;
        }

        /// <summary>
        /// Json形式のレスポンスを解析(データを返却しない用)
        /// </summary>
        /// <param name="httpResponse">HTTPレスポンス</param>
        /// <returns>Json形式のレスポンスを解析結果</returns>
        private static RestResultEntity ParseJsonResponseNoneData(HttpWebResponse httpResponse)
        {
            // Stays null when the body cannot be read or parsed on a non-200 reply.
            JsonValue jsonData = null;
            try
            {
                // Json形式のレスポンスを解析
                jsonData = GetJsonResponseData(httpResponse);
            }
            catch (Exception)
            {
                // A body that cannot be read or parsed is fatal only on HTTP 200. For any other
                // status the error is dropped and jsonData stays null, so the status code alone
                // decides the result.
                if (HttpStatusCode.OK == httpResponse.StatusCode)
                {
                    throw;
                }
            }

            // resultコード取得
            RestResultType restResult = ParseResult(jsonData, (uint)httpResponse.StatusCode);
            // Only the status object is extracted in this variant; no result object is looked for.
            JsonObject statusJsonData = null;

            // status is taken whenever a body was parsed, so the caller also gets server detail
            // for error results.
            if (jsonData != null)
            {
                JsonObject jsonDataObject = jsonData.GetObject();

                // statusObject取得
                statusJsonData = JsonUtility.GetNamedObject(jsonDataObject, "status");
            }

            return new RestResultEntity(restResult, statusJsonData);
        }

        /// <summary>
        /// Json形式のレスポンスを解析
        /// </summary>
        /// <param name="httpResponse">HTTPレスポンス</param>
        /// <returns>Json形式のレスポンスを解析結果</returns>
        private static RestJsonResultEntity ParseJsonResponse(HttpWebResponse httpResponse)
        {
            // Same reading rule as ParseJsonResponseNoneData: body errors are rethrown only on
            // HTTP 200.
            JsonValue jsonData = null;
            try
            {
                // Json形式のレスポンスを解析
                jsonData = GetJsonResponseData(httpResponse);
            }
            catch (Exception)
            {
                // On a non-200 reply a broken body is ignored, and ParseResult then works from the
                // status code with no returnCode.
                if (HttpStatusCode.OK == httpResponse.StatusCode)
                {
                    throw;
                }
            }

            // resultコード取得
            RestResultType restResult = ParseResult(jsonData, (uint)httpResponse.StatusCode);
            // The body object, result and status all start as null and are filled only when the
            // body parsed.
            JsonObject jsonDataObject = null;
            JsonObject jsonResultData = null;
            JsonObject statusJsonData = null;

            if (jsonData != null)
            {
                jsonDataObject = jsonData.GetObject();
            }

            // resultが正常
            if (RestResultType.Normal.Equals(restResult))
            {
                // resultObject取得
                jsonResultData = JsonUtility.GetNamedObject(jsonDataObject, "result");
                // A Normal outcome without a result object is treated as a malformed reply and
                // thrown. Callers can therefore count on a result object whenever the type is
                // Normal.
                if (jsonResultData == null)
                {
                    throw new DDCControlException("WDCE0012");
                }
            }

            // status is extracted for error outcomes as well, as long as a body was parsed.
            if (jsonDataObject != null)
            {
                // statusObject取得
                statusJsonData = JsonUtility.GetNamedObject(jsonDataObject, "status");
            }

            return new RestJsonResultEntity(restResult, jsonResultData, statusJsonData);
        }

        /// <summary>
        /// ファイル形式のレスポンスを解析
        /// </summary>
        /// <param name="httpResponse">HTTPレスポンス</param>
        /// <returns>ファイル形式のレスポンスを解析結果</returns>
        private static RestFileResultEntity ParseFileResponseAsync(HttpWebResponse httpResponse, StorageFolder outDir, string fileName)
        {
            // Stays null for every non-200 reply.
            StorageFile restData = null;

            // 正常終了
            if (System.Net.HttpStatusCode.OK == httpResponse.StatusCode)
            {
                // Only a 200 reply is written to disk. Any other status skips file creation and
                // returns a null file with the mapped status.
                try
                {
                    // ファイルを生成
                    restData = outDir.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                    Exception outFileWriteError = null;
                    // ファイル書き込み
                    try
                    {
                        // The response body is copied straight into the file, replacing any
                        // earlier file of the same name in outDir.
                        using (Stream responseStream = httpResponse.GetResponseStream())
                        using (Stream fileStream = WindowsRuntimeStorageExtensions.OpenStreamForWriteAsync(restData))
                        {
                            responseStream.CopyTo(fileStream);
                        }
                    }
                    catch (Exception ex)
                    {
                        outFileWriteError = ex;
                    }
                    // On a write failure the half-written file is deleted, ignoring any error from
                    // the delete, and then the write error is rethrown. The catches below wrap it
                    // under the download error code.
                    if (null != outFileWriteError)
                    {
                        try
                        {
                            restData.DeleteAsync(StorageDeleteOption.PermanentDelete);
                        }
                        catch { }
                        throw outFileWriteError;
                    }
                }
                catch (FileNotFoundException e)
                {
                    // File-not-found and every other failure are wrapped under the same code; the
                    // separate catch changes nothing in the outcome.
                    throw new DDCControlException("WDCE0013", e);
                }
                catch (Exception e)
                {
                    throw new DDCControlException("WDCE0013", e);
                }
            }

            // The status code is read before Close, and the response is closed on every path that
            // gets this far, non-200 included.
            uint responseStatusCode = (uint)httpResponse.StatusCode;
            httpResponse.Close();

            // レスポンスコードでエラーを解析。正常時は必ず Normal で返ります。
            RestResultType statusResult = ParseResult(int.MaxValue, responseStatusCode);

            // int.MaxValue matches no returnCode case. So 200 maps to Normal, 400 to ParamError,
            // 403 to AuthError and 404 to NoneTarget, while 500 or any other status throws.
            return new RestFileResultEntity(statusResult, restData);
        }

        /// <summary>
        /// Json形式のレスポンスデータを解析
        /// </summary>
        /// <param name="httpResponse">HTTPレスポンス</param>
        /// <returns>Json形式のレスポンス</returns>
        private static JsonValue GetJsonResponseData(HttpWebResponse httpResponse)
        {
            // Returns the whole body parsed as JSON, or throws; it never returns null for a body
            // that was read.
            JsonValue jsonData = null;
            string value = null;
            try
            {
                // Streamを取得
                using (Stream stream = httpResponse.GetResponseStream())
                {
                    // StreamReaderでEncodeしたデータを取得
                    StreamReader sr = new StreamReader(stream);
                    // The full body is read into memory as text before parsing.
                    value = sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                // A failure while reading the body is wrapped under a read-specific code, and an
                // invalid JSON text under a different one below.
                throw new DDCControlException("WDCE5001", e);
            }
            try
            {
                // JsonObjectに格納
                jsonData = JsonValue.Parse(value);
            }
            catch (Exception e)
            {
                // Malformed JSON gets its own code. The callers decide from the HTTP status
                // whether to let it through.
                throw new DDCControlException("WDCE0011", e);
            }
            return jsonData;
        }

        /// <summary>
        /// Jsonデータの解析処理を行います。
        /// </summary>
        /// <param name="responseData">Jsonデータ</param>
        /// <param name="statusCode">HTTPレスポンスコード</param>
        /// <returns>解析結果</returns>
        private static RestResultType ParseResult(JsonValue responseData, uint statusCode)
        {
            // int.MaxValue marks that no returnCode was found. A body without a status object or
            // returnCode throws, while a null body passes the marker on so that the numeric
            // overload decides from the HTTP status alone.
            int returnCode = int.MaxValue;

            if (responseData != null)
            {
                // resultを取得
                JsonObject responseDataObject = responseData.GetObject();
                JsonObject statusNode = null;

                statusNode = JsonUtility.GetNamedObject(responseDataObject, "status");
                if (statusNode != null)
                {
                    // GetNamedInt32 falls back to int.MaxValue when the field is absent, which
                    // triggers the throw below.
                    returnCode = JsonUtility.GetNamedInt32(statusNode, "returnCode", int.MaxValue);
                }
                
                if (int.MaxValue == returnCode)
                {
                    throw new DDCControlException("WDCE0008");
                }
            }
            // Both paths end in the numeric overload: a real returnCode from the body, or the
            // marker when there was none.
            return ParseResult(returnCode, statusCode);
        }

        /// <summary>
        /// Jsonデータの解析処理を行います。
        /// </summary>
        /// <param name="returnCode"></param>
        /// <param name="statusCode">HTTPレスポンスコード</param>
        /// <returns>解析結果</returns>
        private static RestResultType ParseResult(int returnCode, uint statusCode)
        {
            // Starts as Normal, and only the 200, 400, 403 and 404 branches return. Example: 200
            // with returnCode 2204 gives CreateNumLimitError, while 200 with an unlisted code such
            // as 1 stays Normal.
            RestResultType result = RestResultType.Normal;
            // HTTPレスポンスコードを解析
            switch (statusCode)
            {
                // HTTP：正常終了
                case 200:
                    {
                        // デバイスアプリKAPIエラーコードを解析
                        switch (returnCode)
                        {
                            // 正常終了
                            case 0:
                                // returnCode 0 and any code not listed below keep the Normal value
                                // set at the top.
                                break;
                            // 削除失敗（対象が存在しない）
                            case 2201:
                                result = RestResultType.RemoveConflictError;
                                break;
                            // 移動失敗（対象が存在しない）
                            case 2202:
                                result = RestResultType.MoveConflictError;
                                break;
                            // 更新失敗（対象が存在しない）
                            case 2203:
                                result = RestResultType.UpdateConflictError;
                                break;
                            // 登録失敗（登録可能件数オーバー）
                            case 2204:
                                result = RestResultType.CreateNumLimitError;
                                break;
                            // 検索失敗（取得結果件数オーバー）
                            case 2205:
                                result = RestResultType.SearchResultNumLimitError;
                                break;
                            // 使用上限失敗（内訳の合計値が最上限値を超えている）
                            case 2206:
                                result = RestResultType.StorageAmountUsedError;
                                break;
                            // 2207 means the tag text is already registered and maps to
                            // RegistedTagText.
                            case 2207:
                                result = RestResultType.RegistedTagText;
                                break;
                            // 2301 maps to ServiceLinkError; it is the only 23xx code handled
                            // under HTTP 200.
                            case 2301:
                                result = RestResultType.ServiceLinkError;
                                break;
                        }
                        break;
                    }
            
                // HTTP：不正リクエストエラー
                case 400:
                    {
                        switch (returnCode)
                        {
                           // Every 400 reply is a ParamError, whatever its returnCode.
                           default:
                                // 不正リクエストエラー
                                result = RestResultType.ParamError;
                                break;
                        }
                        break;

                    }

                // HTTP：認可エラー（権限不足（認証失敗）
                case 403:
                    {
                        // デバイスアプリKAPIエラーコードを解析
                        switch (returnCode)
                        {
                            // Only 2302 gets a separate type under 403; every other code,
                            // including the no-returnCode marker, counts as AuthError.
                            case 2302:
                                result = RestResultType.NoneRegistServiceError;
                                break;
                            // その他は認証エラーに該当する扱いとする
                            default:
                                // 認証エラー
                                result = RestResultType.AuthError;
                                break;
                        }
                        break;
                    }

                // HTTP：対象なしエラー
                case 404:
                    {
                        // デバイスアプリKAPIエラーコードを解析
                        switch (returnCode)
                        {
                            // 対象一覧なし
                            case 2102:
                                result = RestResultType.NoneTarget;
                                break;
                            // キャビネットなし
                            case 2103:
                                result = RestResultType.NoneDrawer;
                                break;
                            // バインダーなし
                            case 2104:
                                result = RestResultType.NoneBinder;
                                break;
                            // ノートなし
                            case 2105:
                                result = RestResultType.NoneNotebook;
                                break;
                            // 添付なし
                            case 2106:
                                result = RestResultType.NoneAttachment;
                                break;
                            // タグなし
                            case 2108:
                                result = RestResultType.NoneTag;
                                break;
                            // An unlisted returnCode, or no returnCode at all, under 404 still
                            // maps to NoneTarget rather than throwing.
                            default:
                                result = RestResultType.NoneTarget;
                                break;
                        }
                        break;
                    }

                // HTTP：リクエスト失敗
                case 500:
                    {
                        // デバイスアプリKAPIエラーコードを解析
                        switch (returnCode)
                        {
                            // サーバー接続失敗
                            case -1:
                                // A 500 reply never yields a result type. -1 raises its own code
                                // and every other value a second one.
                                throw new DDCControlException("WDCE0014");
                            // その他
                            default:
                                throw new DDCControlException("WDCE0015");
                        }
                    }

                // その他
                default:
                    // Any status not handled above, such as 401 or 503, throws instead of
                    // returning a result type.
                    throw new DDCControlException("WDCE0016");
            }

            return result;
        }

        /// <summary>
        /// 現在の認証キーを返却する。
        /// </summary>
        /// <returns></returns>
        private static String GetCurrentAuthKey()
        {
            // Returns the session key, or null when it is unset.
            String ret = null;

            if (SessionEntity.AuthKey != null)
            {
                ret = SessionEntity.AuthKey;
            }
            // An empty key is turned into null, so callers need only one check to decide on
            // AuthError.
            if ((ret != null) && (ret.Length == 0))
            {
                ret = null;
            }
            return ret;
        }

        #endregion

        #region 内部クラス
        /// <summary>
        /// 送信リクエストタイプを表します。
        /// </summary>
        public enum RequestParamType
        {
            /// <summary>文字列</summary>
            String = 0,
            /// <summary>数値</summary>
            Number,
            /// <summary>ファイル</summary>
            File,
        }

        /// <summary>
        /// 送信パラメータを表します。
        /// </summary>
        internal class RequestParamData
        {
            #region メンバー
            /// <summary>キー</summary>
            private string _Key;
            /// <summary>値</summary>
            private object _Value;
            /// <summary>リクエストのタイプ</summary>
            private RequestParamType _RequesType;
            #endregion

            #region プロパティ
            /// <summary>
            /// キーを取得します。
            /// </summary>
            public string Key
            {
                // The key is used verbatim as the form field name, including any [n] suffix built
                // by the callers.
                get { return _Key; }
            }

            /// <summary>
            /// 値を取得します。
            /// </summary>
            public object Value
            {
                // Holds a string, a number-like object or a StorageFile, depending on RequesType.
                // PostFileAsync reads it with as-casts, so a value of the wrong kind is sent as
                // empty text or as a part with no file.
                get { return _Value; }
            }

            /// <summary>
            /// リクエストのタイプを取得します。
            /// </summary>
            public RequestParamType RequesType
            {
                // Decides how both POST methods and CalcMultipartContentLength turn Value into
                // bytes.
                get { return _RequesType; }
            }
            #endregion

            #region メソッド
            /// <summary>
            /// 送信パラメータを設定します。
            /// </summary>
            /// <param name="key">キー</param>
            /// <param name="value">値</param>
            /// <param name="type">リクエストのタイプ</param>
            public RequestParamData(string key, object value, RequestParamType type)
            {
                // The three values are stored as given and are never changed afterwards.
                _Key = key;
                _Value = value;
                _RequesType = type;
            }
            #endregion
        }

        /// <summary>
        /// Proxy adapter created for each request. It forwards GetProxy and IsBypassed to
        /// WebRequest.DefaultWebProxy and carries CredentialCache.DefaultCredentials as the proxy
        /// credentials.
        /// </summary>
        internal class WebProxyImpl : IWebProxy
        {
            /// <summary>
            /// The default proxy is captured when the adapter is constructed, so replacing
            /// WebRequest.DefaultWebProxy later affects only adapters built afterwards.
            /// </summary>
            private IWebProxy _Proxy = null;
            private ICredentials _Creds = null;

            /// <summary>
            /// Settable because IWebProxy requires it; the constructor starts it at the default
            /// credentials.
            /// </summary>
            public ICredentials Credentials
            {
                get { return _Creds; }
                set { _Creds = value; }
            }

            public WebProxyImpl()
            {
                // Both the proxy and the credentials are taken at construction time.
                _Proxy = WebRequest.DefaultWebProxy;
                _Creds = CredentialCache.DefaultCredentials;
            }

            public Uri GetProxy(Uri destination)
            {
                // Proxy choice and bypass checks are left entirely to the system default proxy.
                return _Proxy.GetProxy(destination);
            }

            public bool IsBypassed(Uri host)
            {
                return _Proxy.IsBypassed(host);
            }
        }


        /// <summary>
        /// REST通信の結果タイプを表します。
        /// </summary>
        public enum RestResultType
        {
            /// <summary>正常</summary>
            Normal = 0,
            /// <summary>認証エラー（認証失敗）</summary>
            AuthError,
            /// <summary>連携なしエラー（連携なし）</summary>
            NoneRegistServiceError,
            /// <summary>不正リクエストエラー</summary>
            ParamError,
            /// <summary>対象なしエラー</summary>
            NoneTarget,
            /// <summary>キャビネットなしエラー</summary>
            NoneDrawer,
            /// <summary>バインダーなしエラー</summary>
            NoneBinder,
            /// <summary>ノートなしエラー</summary>
            NoneNotebook,
            /// <summary>添付なしエラー</summary>
            NoneAttachment,
            /// <summary>タグなしエラー</summary>
            NoneTag,
            /// <summary>タグ登録済みエラー</summary>
            RegistedTagText,
            /// <summary>削除失敗（対象が存在しない）</summary>
            RemoveConflictError,
            /// <summary>移動失敗（対象が存在しない）</summary>
            MoveConflictError,
            /// <summary>更新失敗（対象が存在しない）</summary>
            UpdateConflictError,
            /// <summary>登録失敗（登録可能件数オーバー）</summary>
            CreateNumLimitError,
            /// <summary>検索失敗（取得結果件数オーバー）</summary>
            SearchResultNumLimitError,
            /// <summary>使用上限失敗（内訳の合計値が最上限値を超えている）</summary>
            StorageAmountUsedError,
            /// <summary>連携サービスエラー</summary>
            ServiceLinkError,
        }
        #endregion
    }
}
