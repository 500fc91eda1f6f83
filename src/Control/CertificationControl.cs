/*
 * Drives sign-in and sign-out through the server REST calls and keeps the in-memory session, the
 * per-user settings and the shared settings in step. LoginAsync maps the server result to a result
 * code and detects a switch to a different user, in which case it wipes the session and local
 * caches. It then stores the credentials and resumes synchronization. LogoutAsync suspends
 * synchronization first and can also clear stored credentials and caches. CheckProfile restores
 * the previous user from saved settings and may try an automatic login. Unexpected server results
 * become exceptions carrying a message code, and each method returns its result directly, not as a
 * task.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;

using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    public static class CertificationControl
    {
        /// <summary>
        /// Returns Offline without contacting the server when there is no connection. AuthError,
        /// NoneRegistServiceError and NoneTarget pass straight through. Any other non-Normal result
        /// throws with WDCE0048, as a server exception when a status came back.
        /// </summary>
        public static DDCCode.DataControlResultType LoginAsync(string loginId, string password, 
                                                               bool isSetAutoLogin, bool isAllowAnotherLogin)
        {
            if (!Desktop.Common.Utility.IsOnline())
            {
                return DDCCode.DataControlResultType.Offline;
            }

            RestJsonResultEntity result = RestControle.DDC_REST_login(loginId, password);
            switch (result.Result)
            {
                case RestControle.RestResultType.AuthError:
                    return DDCCode.DataControlResultType.AuthError;
                case RestControle.RestResultType.NoneRegistServiceError:
                    return DDCCode.DataControlResultType.NoneRegistServiceError;
                case RestControle.RestResultType.NoneTarget:
                    return DDCCode.DataControlResultType.NoneTarget;
                default:
                    {
                        if (result.Status != null)
                        {
                            throw new DDCServerException(result.Status, "WDCE0048");
                        }
                        else
                        {
                            throw new DDCControlException("WDCE0048");
                        }
                    }
                case RestControle.RestResultType.Normal:
                    {
                        string authKey = JsonUtility.GetNamedString(result.ProcResultData, "authkey");
                        // long.MinValue is the fallback when userId is missing, so it marks "not
                        // found". A missing auth key or a missing user id both end in WDCE0009.
                        long collaboId = JsonUtility.GetNamedLong(result.ProcResultData, "userId", long.MinValue);
                        if (authKey == null || long.MinValue == collaboId)
                        {
                            throw new DDCControlException("WDCE0009");
                        }
                        string userId = collaboId.ToString();

                        // A switch counts only when some user was already known. With no prior
                        // user the getter returns an empty string, so this is false. With a prior
                        // id "42" and a server id of 57 it is true.
                        bool isAnotherLogin = (0 < SessionEntity.LoginUserId.Length && userId != SessionEntity.LoginUserId);
                        // If switching is not allowed, the new server session is logged out again,
                        // with errors ignored. The method returns before touching the session, so
                        // the previous user's state stays as it was.
                        if (!isAllowAnotherLogin && isAnotherLogin)
                        {
                            try
                            {
                                RestControle.DDC_REST_logout();
                            }
                            catch
                            { 
                                
                            }

                            return DDCCode.DataControlResultType.AnotherUserLoginError;
                        }

                        SessionEntity.AuthKey = authKey;

                        // 別ユーザーログインの場合、セッション情報とキャッシュを削除
                        // セッション情報に認証キーをいれるのは一番最後
                        if (isAnotherLogin)
                        {
                            // Clear also wipes AuthKey, so the key is written again after the
                            // caches are reset.
                            SessionEntity.Clear();
                            LocalCacheManager.DrawerId = "0";
                            LocalCacheManager.BinderId = "0";
                            LocalCacheManager.InitTagListCache(null);
                            LocalCacheManager.InitNotebookListCache(null);

                            SessionEntity.AuthKey = authKey;
                        }

                        SynchronizationControl.ResumeSync();

                        // Only a SHA-256 hex hash of the password goes into the session and the
                        // user settings.
                        string hashPassword = Common.Encryption.ToSHA256HashHexValue(password);

                        SessionEntity.LoginId = loginId;
                        SessionEntity.LoginUserId = userId;
                        SessionEntity.Password = hashPassword;
                        SessionEntity.IsAutoLogin = isSetAutoLogin;

                        // A user seen for the first time has no saved settings, so a new entity is
                        // created for that id.
                        UserSettingEntity userSetting = UserSettingManager.LoadAsync(userId);
                        if (userSetting == null)
                        {
                            userSetting = new UserSettingEntity();
                            userSetting.UserId = userId;
                        }

                        // Without auto-login the stored login id and hash are blanked and
                        // IsAutoLogin is false, so CheckProfile will not try an automatic login
                        // for this user.
                        if (isSetAutoLogin)
                        {
                            userSetting.IsAutoLogin = true;
                            userSetting.CFJLoginId = loginId;
                            userSetting.Password = hashPassword;
                        }
                        else
                        {
                            userSetting.IsAutoLogin = false;

                            userSetting.CFJLoginId = string.Empty;

                            userSetting.Password = string.Empty;
                        }

                        UserSettingManager.SaveAsync(userSetting);

                        // 前回ログイン情報の更新
                        CommonSettingEntity commonSetting = CommonSettingManager.LoadAsync();

                        // These values let CheckProfile find this user on the next start.
                        // IsRegistCFJ must be true, or CheckProfile returns false.
                        commonSetting.BeforeLoginUserId = userId;
                        commonSetting.BeforeLoginId = loginId;
                        commonSetting.IsRegistCFJ = true;

                        CommonSettingManager.SaveAsync(commonSetting);

                        // AnotherUserLogin tells the caller that the previous user's session and
                        // caches were discarded.
                        if (!isAnotherLogin)
                        {
                            return DDCCode.DataControlResultType.Normal;
                        }
                        else
                        {
                            return DDCCode.DataControlResultType.AnotherUserLogin;
                        }
                    }
            }
        }

        /// <summary>
        /// Only Normal and AuthError are returned as codes. Any other result throws with WDCE0052.
        /// </summary>
        public static DDCCode.DataControlResultType LoginCheckAsync()
        {
            if (!Desktop.Common.Utility.IsOnline())
            {
                return DDCCode.DataControlResultType.Offline;
            }

            RestJsonResultEntity result = RestControle.DDC_REST_checkLogin();
            switch (result.Result)
            {
                case RestControle.RestResultType.Normal:
                    return DDCCode.DataControlResultType.Normal;
                case RestControle.RestResultType.AuthError:
                    return DDCCode.DataControlResultType.AuthError;
                default:
                    {
                        if (result.Status != null)
                        {
                            throw new DDCServerException(result.Status, "WDCE0052");
                        }
                        else
                        {
                            throw new DDCControlException("WDCE0052");
                        }
                    }
            }
        }

        public static void LogoutAsync(bool isWaitSyncStop, bool isLoginInfoClear)
        {
            // Suspends synchronization and waits for it before the server logout is sent.
            SynchronizationControl.SuspendAllSync();
            SynchronizationControl.SuspendAllSyncAndWait(true);

            if (Desktop.Common.Utility.IsOnline())
            {
                // エラーの場合でも、ここでは無視してログアウト処理を進める
                try
                {
                    RestResultEntity result = RestControle.DDC_REST_logout();
                }
                catch
                {

                }
            }

            // Without isLoginInfoClear only the server session is ended. The session entity keeps
            // its auth key and user, and the stored credentials stay.
            if (isLoginInfoClear)
            {
                UserSettingEntity userSetting = UserSettingManager.GetCurrentUser();
                if (userSetting != null)
                {
                    // Blanks the stored login id and hash, saves them, then clears the current
                    // user from the settings manager.
                    userSetting.CFJLoginId = string.Empty;
                    userSetting.Password = string.Empty;

                    UserSettingManager.SaveAsync(userSetting);
                    UserSettingManager.ClearSetting();
                }

                // The same reset LoginAsync does on a user switch: session defaults restored,
                // drawer and binder ids set to "0", and the tag and notebook caches reinitialised.
                SessionEntity.Clear();
                LocalCacheManager.DrawerId = "0";
                LocalCacheManager.BinderId = "0";
                LocalCacheManager.InitTagListCache(null);
                LocalCacheManager.InitNotebookListCache(null);
            }
        }

        /// <summary>
        /// Offline and AuthError give a result with no account info. Normal parses the payload with
        /// AccountInfo.ValueOf. Anything else throws with WDCE0057.
        /// </summary>
        public static AccountResultEntity GetAccountInfoAsync()
        {
            if (!Desktop.Common.Utility.IsOnline())
            {
                return new AccountResultEntity(DDCCode.DataControlResultType.Offline, null);
            }

            RestJsonResultEntity result = RestControle.DDC_REST_getUserInfo();
            switch (result.Result)
            {
                case RestControle.RestResultType.AuthError:
                    return new AccountResultEntity(DDCCode.DataControlResultType.AuthError, null);
                default:
                    {
                        if (result.Status != null)
                        {
                            throw new DDCServerException(result.Status, "WDCE0057");
                        }
                        else
                        {
                            throw new DDCControlException("WDCE0057");
                        }
                    }
                case RestControle.RestResultType.Normal:
                    {
                        AccountInfo accountInfo = AccountInfo.ValueOf(result.ProcResultData);
                        return new AccountResultEntity(DDCCode.DataControlResultType.Normal, accountInfo);
                    }
            }
        }

        /// <summary>
        /// Returns true when saved settings identify a previous user, not when a login succeeded. A
        /// failed or skipped automatic login still ends with true and a session filled from the
        /// shared settings.
        /// </summary>
        public static bool CheckProfile(bool isAutoLogin)
        {
            CommonSettingEntity comonSetting = null;

            // If the shared settings fail to load, this is treated as no profile.
            try
            {
                comonSetting = CommonSettingManager.LoadAsync();
            }
            catch
            {
                return false;
            }

            if (!comonSetting.IsRegistCFJ)
            {
                return false;
            }

            UserSettingEntity userSetting = UserSettingManager.GetCurrentUser();
            // When no current user is loaded, falls back to the settings saved under the last
            // logged-in user id.
            if (userSetting == null && comonSetting.BeforeLoginUserId != null && 0 < comonSetting.BeforeLoginUserId.Length)
            {
                userSetting = UserSettingManager.LoadAsync(comonSetting.BeforeLoginUserId);
            }

            if (userSetting == null)
            {
                return false;
            }

            // Automatic login runs only when requested, online and enabled in the user settings.
            // On success it sets only AuthKey. Any failure or exception is left for the user to
            // resolve by logging in by hand.
            if (isAutoLogin)
            {
                if (Desktop.Common.Utility.IsOnline() && userSetting.IsAutoLogin)
                {
                    try
                    {
                        // 認証エラーでなければ、プロファイルは存在していると進める
                        RestJsonResultEntity result = RestControle.DDC_REST_auto_login(userSetting);
                        if (result.Result == RestControle.RestResultType.Normal)
                        {
                            string authKey = JsonUtility.GetNamedString(result.ProcResultData, "authkey");
                            if (authKey != null)
                            {
                                SessionEntity.AuthKey = authKey;
                            }
                        }
                        else
                        {
                            // CFJ連携ができない場合は自動ログインはCFJ連携無しで進む
                            // ユーザー操作でUserIDとパスワードを入力させるため、ここでは何もしない
                        }
                    }
                    catch
                    {
                        // ユーザー操作でUserIDとパスワードを入力させるため、ここでは何もしない
                    }
                }
            }

            // The session's user and login id come from the shared settings, not from the loaded
            // user settings.
            SessionEntity.LoginUserId = comonSetting.BeforeLoginUserId;
            SessionEntity.LoginId = comonSetting.BeforeLoginId;
            SessionEntity.IsAutoLogin = userSetting.IsAutoLogin;

            return true;
        }

    }

}
