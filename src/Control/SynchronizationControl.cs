/*
 * Keeps the locally cached tags and notebooks in step with the server. A pass can be started by a
 * periodic timer, a manual request, a save request or an initialize request, and each of these can
 * lead to the single worker RunSyncDataAsync on a thread-pool thread. Static flags, each with its
 * own lock object, keep the state shared across threads. _IsRuntime lets only one pass run at a
 * time, _IsStopInstruction asks a running pass to quit at its next check, and the save and
 * initialize flags serialize those requests. A caller that needs the worker idle calls
 * SuspendAllSyncAndWait and then ResumeSync before starting a new pass, because a stop flag left
 * set makes every later pass return at once. Results reach the rest of the program only through
 * the SyncStarted, SyncStopped and SyncCompleted events, carrying messages looked up by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;
using DataControlResultType = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.DataControlResultType;
using TagSyncStatus = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.TagSyncStatus;
using NotebookSyncStatus = Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode.NotebookSyncStatus;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    /// <summary>
    /// 同期コントロール
    /// </summary>
    public static class SynchronizationControl
    {
        /// <summary>
        /// 自動同期をタイマーで実行するための変数
        /// </summary>
        private static ThreadPoolTimer _AutoSyncThread = null;

        /// <summary>
        /// 自動同期をタイマーで実行するための変数のロック用オブジェクト
        /// </summary>
        private static readonly object _AutoSyncThreadLock = new object();

        /// <summary>
        /// 中止指示
        /// </summary>
        private static bool _IsStopInstruction = false;
        /// <summary>
        /// 中止指示のロック用オブジェクト
        /// </summary>
        private static readonly object _IsStopInstructionLock = new object();

        /// <summary>
        /// 同期実行中フラグ
        /// </summary>
        private static bool _IsRuntime = false;
        /// <summary>
        /// 同期実行中フラグのロック用オブジェクト
        /// </summary>
        private static readonly object _IsRuntimeLock = new object();

        /// <summary>
        /// 初期化同期実行中フラグ
        /// </summary>
        private static bool _IsInitializeSyncRuntime = false;
        /// <summary>
        /// 初期化同期実行中フラグのロック用オブジェクト
        /// </summary>
        private static readonly object _IsInitializeSyncRuntimeLock = new object();

        /// <summary>
        /// 退避操作実行中フラグ
        /// </summary>
        public static bool _IsSaveRuntime = false;
        /// <summary>
        /// 退避操作実行中フラグのロック用オブジェクト
        /// </summary>
        private static readonly object _IsSaveRuntimeLock = new object();

        /// <summary>
        /// 同期実行終了待機フラグ
        /// </summary>
        public static bool _IsWaitRuntime = false;
        /// <summary>
        /// 同期実行終了待機フラグのロック用オブジェクト
        /// </summary>
        private static readonly object _IsWaitRuntimeLock = new object();

        #region 内部参照用プロパティ定義

        /// <summary>
        /// 中止指示プロパティ(排他実行)
        /// </summary>
        public static bool IsStopInstruction
        {
            // Reads under the same lock that SuspendAllSync and ResumeSync use when writing, so a
            // caller on another thread sees the latest stop request.
            get
            {
                lock (_IsStopInstructionLock)
                {
                    return _IsStopInstruction;
                }
            }
        }

        /// <summary>
        /// 実行中プロパティ(排他実行)
        /// </summary>
        public static bool IsRuntime
        {
            // True only while RunSyncDataAsync holds the run slot; its finally block clears the
            // flag even when a pass throws, so this cannot stay stuck true after an exception.
            get
            {
                lock (_IsRuntimeLock)
                {
                    return _IsRuntime;
                }
            }
        }

        /// <summary>
        /// 退避操作中プロパティ(排他実行)
        /// </summary>
        public static bool IsSaveRuntime
        {
            // True from the moment a queued save request wins the save slot until its pass returns
            // or throws, because StartSaveSyncAsync clears it in a finally block.
            get
            {
                lock (_IsSaveRuntimeLock)
                {
                    return _IsSaveRuntime;
                }
            }
        }

        /// <summary>
        /// 同期実行待ちプロパティ(排他実行)
        /// </summary>
        public static bool IsWaitRuntime
        {
            // True while a save request is queued but has not yet taken the save slot;
            // StartSaveSyncAsync drops any further save request that arrives during that window.
            get
            {
                lock (_IsWaitRuntimeLock)
                {
                    return _IsWaitRuntime;
                }
            }
        }

        #endregion 内部参照用プロパティ定義

        #region 開始処理クラスメソッド
        
        /// <summary>
        /// 自動同期（定時同期）の開始
        /// </summary>
        public static DataControlResultType StartAutoSyncAsync()
        {

            // An existing timer means auto sync is already scheduled, so the call returns Normal
            // without making a second one; ChangeAutoSyncTimerAsync relies on this by clearing the
            // timer first when the interval changes.
            lock (_AutoSyncThreadLock)
            {
                if (_AutoSyncThread != null)
                {
                    return DataControlResultType.Normal;
                }
            }

            // With no current user there is no interval setting to read, so no timer is created
            // and the caller gets UnknownUserId.
            UserSettingEntity loginUser = UserSettingManager.GetCurrentUser();
            if (loginUser == null)
            {
                return DataControlResultType.UnknownUserId;
            }
            // Auto sync switched off in the user settings is not an error: the call reports Normal
            // and leaves no timer.
            if (!loginUser.IsAutoSync)
            {
                return DataControlResultType.Normal;
            }

            // スレッドプールタイマーで 定期的に実行
            int autoSyncInterval = loginUser.AutoSyncInterval;
            // The setting is in minutes: a value of 30 gives a 30-minute period, and a periodic
            // thread-pool timer fires only after the first full period, not at creation.
            var timeSpan = TimeSpan.FromMinutes(autoSyncInterval);
            // The timer is stored under the lock, so SuspendAutoSync and ChangeAutoSyncTimerAsync
            // see either no timer or a fully created one.
            lock (_AutoSyncThreadLock)
            {
                // Each tick runs a full pass; if a pass is still running when the timer fires,
                // RunSyncDataAsync returns at once, so ticks never stack up behind each other.
                _AutoSyncThread = ThreadPoolTimer.CreatePeriodicTimer((timer) =>
                {
                    // Every worker lambda in this class calls this first on its pool thread,
                    // before any sync work.
                    App.InitThread();
                    // True asks for the success notice to be flagged for the user; false for
                    // isInitializeSync makes the pass load the tag list as well as the notebook
                    // list.
                    RunSyncDataAsync(true, false);
                }, timeSpan);
            }
            return DataControlResultType.Normal;
        }

        /// <summary>
        /// 手動同期（手動更新）の開始
        /// </summary>
        public static DataControlResultType StartManualSyncAsync()
        {
            // 同期実行中
            lock (_IsRuntimeLock)
            {
                // A pass already running counts as satisfying the manual request: the caller gets
                // Normal and no second pass is queued.
                if (_IsRuntime)
                {
                    return DataControlResultType.Normal;
                }
            }

            // Checked before the login check so that a missing user is reported as UnknownUserId
            // without contacting the server.
            UserSettingEntity loginUser = UserSettingManager.GetCurrentUser();
            if (loginUser == null)
            {
                return DataControlResultType.UnknownUserId;
            }

            // 認証確認を行い、認証エラー時は停止
            DataControlResultType loginCheckResult = CertificationControl.LoginCheckAsync();

            // Only a Normal login check queues a pass. AuthError and Offline are returned
            // directly, and any other code is passed through unchanged, so the caller learns of
            // the problem before any sync work starts.
            switch (loginCheckResult)
            {
                case DataControlResultType.AuthError:
                    return DataControlResultType.AuthError;
                case DataControlResultType.Offline:
                    return DataControlResultType.Offline;
                case DataControlResultType.Normal:
                    // The pass runs on a pool thread and this method returns Normal without
                    // waiting, so the pass's outcome arrives later through the sync events, never
                    // through this return value.
                    ThreadPool.RunAsync((source) =>
                    {
                        App.InitThread();
                        Utility.GetCurrentThreadId();
                        // Same arguments as the timer path: completion notice flagged, tag list
                        // loaded.
                        RunSyncDataAsync(true, false);
                    }, WorkItemPriority.Normal);
                    break;
                default:
                    return loginCheckResult;
            }

            return DataControlResultType.Normal;
        }

        /// <summary>
        /// 退避操作用同期の開始
        /// </summary>
        public static void StartSaveSyncAsync()
        {
            // ユーザー設定が未登録
            UserSettingEntity loginUser = UserSettingManager.GetCurrentUser();
            // With no user the request is dropped quietly; nothing is queued and no event is
            // raised.
            if (loginUser == null)
            {
                return;
            }

            // 待機開始
            lock (_IsWaitRuntimeLock)
            {
                // A save request that is already waiting makes this one redundant. The flag is
                // checked and set inside one lock, so of two callers racing here only one queues
                // work.
                if (_IsWaitRuntime)
                {
                    return;
                }
                _IsWaitRuntime = true;
            }

            // 外部要求処理用スレッド開始
            ThreadPool.RunAsync((source) =>
            {
                // Everything below runs on the pool thread; the caller has already returned by
                // this point.
                App.InitThread();

                // 全同期を中断して実行終了まで待機
                SuspendAllSyncAndWait();

                // 排他制御開始
                while (true)
                {
                    // Polls once a second until no other save pass holds the save slot, then takes
                    // it and clears the waiting flag in one step, so a new save request is
                    // accepted only after this one has begun. The wait lock is taken inside the
                    // save lock; keep that order anywhere both are held.
                    lock (_IsSaveRuntimeLock)
                    {
                        if (!_IsSaveRuntime)
                        {
                            _IsSaveRuntime = true;

                            lock (_IsWaitRuntimeLock)
                            {
                                _IsWaitRuntime = false;
                            }
                            break;
                        }
                    }
                    // There is no limit on this loop: a save pass that stays busy keeps this
                    // thread sleeping in one-second steps.
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }

                Utility.GetCurrentThreadId();

                // The try starts only after the save slot is taken, so the finally below releases
                // a slot this thread really holds.
                try
                {
                    // 同期再開始
                    ResumeSync();
                    // ResumeSync must run first, since the suspend above may have set the stop
                    // flag and a set flag makes RunSyncDataAsync return at once. False for
                    // isNotifyComplete means a successful save pass still raises SyncCompleted but
                    // flags it as not to be announced.
                    RunSyncDataAsync(false, false);
                }
                finally
                {
                    // 退避操作通知の受付停止
                    lock (_IsSaveRuntimeLock)
                    {
                        // Released in finally so that a pass that throws cannot keep the save slot
                        // and block every later save request.
                        _IsSaveRuntime = false;
                    }
                }
            }, WorkItemPriority.Normal);
        }

        /// <summary>
        /// 初期化同期開始
        /// </summary>
        /// <returns>処理結果</returns>
        public static DataControlResultType StartInitializeSyncAsync()
        {
            // 初期化同期実行中
            ThreadPool.RunAsync((source) =>
            {
                // The whole initialize request runs on the pool thread; the caller receives Normal
                // below without waiting.
                App.InitThread();
                Utility.GetCurrentThreadId();

                try
                {
                    // 排他制御開始
                    lock (_IsInitializeSyncRuntimeLock)
                    {
                        // A second initialize request arriving while one is running returns here
                        // without starting the app update or a sync.
                        if (_IsInitializeSyncRuntime)
                        {
                            return;
                        }
                        // Set before the suspend below, which is why that call passes true:
                        // without forcing, SuspendAllSyncAndWait would see this very flag and
                        // return without stopping anything.
                        _IsInitializeSyncRuntime = true;
                    }

                    // アプリ更新開始
                    AppUpdateControl.StartUpdate();

                    // オンライン状態で認証成功した場合
                    if (Utility.IsOnline() && SessionEntity.AuthKey != null && 0 < SessionEntity.AuthKey.Length)
                    {
                        // 全同期を停止、待機
                        SuspendAllSyncAndWait(true);

                        // 停止している同期を再開始
                        ResumeSync();

                        // 同期実行
                        RunSyncDataAsync(false, true);
                    }
                }
                finally
                {
                    // 排他制御解除
                    lock (_IsInitializeSyncRuntimeLock)
                    {
                        // Cleared in finally so that an exception from the update or the sync does
                        // not leave initialize requests blocked.
                        _IsInitializeSyncRuntime = false;
                    }
                }
            }, WorkItemPriority.Normal);

            // Always Normal: the work has only been queued, and its result is reported later
            // through the sync events.
            return DataControlResultType.Normal;
        }

        #endregion 開始処理クラスメソッド

        #region 中断処理クラスメソッド

        /// <summary>
        /// 自動同期（定時同期）の中断
        /// </summary>
        public static void SuspendAutoSync()
        {
            // Cancel and clear happen under the lock, so a later StartAutoSyncAsync sees null and
            // can create a fresh timer. With no timer present the call does nothing.
            lock (_AutoSyncThreadLock)
            {
                if (_AutoSyncThread != null)
                {
                    _AutoSyncThread.Cancel();
                    _AutoSyncThread = null;
                }
            }
        }

        /// <summary>
        /// 全同期の中断
        /// </summary>
        public static void SuspendAllSync()
        {
            // 自動同期（定時同期）の停止
            SuspendAutoSync();

            // ※ 自動同期（定時同期）を停止しただけでは同期が開始されているとき同期は停止しない。
            //    実行中の同期を停止するため 中断指示のフラグを設定し、同期の動作中に確認し停止させる。
            lock (_IsStopInstructionLock)
            {
                // The flag stays true until ResumeSync clears it, so every pass that starts in
                // between also returns at once, not only the one running now.
                _IsStopInstruction = true;
            }
        }

        /// <summary>
        /// 同期終了を待機して、全同期を中断
        /// </summary>
        /// <param name="isForceSuspend">強制停止(true:する, false:しない)</param>
        public static void SuspendAllSyncAndWait(bool isForceSuspend = false)
        {
            // Unless forced, a running initialize sync makes this return at once, without setting
            // the stop flag or waiting. StartInitializeSyncAsync passes true because its own flag
            // is already set by then.
            if (!isForceSuspend)
            {
                // 初期化同期中は待機しない。(※ アプリ更新の影響を受けない同期APIの為何もしない)
                lock (_IsInitializeSyncRuntimeLock)
                {
                    if (_IsInitializeSyncRuntime)
                    {
                        return;
                    }
                }
            }

            // ロック中に中断する場合は 中断指示のみ通知
            lock (_IsRuntimeLock)
            {
                // 同期停止指示
                if (_IsRuntime)
                {
                    // The stop flag is raised and the timer cancelled only when a pass is actually
                    // running; the check and the request happen under the run lock so the pass
                    // cannot finish unseen in between.
                    SuspendAllSync();
                }
                else
                {
                    // Nothing is running, so there is nothing to wait for; in this case the
                    // auto-sync timer and the stop flag are left exactly as they were.
                    return;
                }
            }

            // 終了待機
            while (true)
            {
                // Polls every second until the worker's finally clears _IsRuntime. The running
                // pass notices the stop flag only at its next check, between server calls, so the
                // wait lasts at least as long as any call already in progress.
                lock (_IsRuntimeLock)
                {
                    if (!_IsRuntime)
                    {
                        break;
                    }
                }
                // No timeout: a server call that never returns keeps the caller here.
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// 同期処理再開
        /// </summary>
        public static void ResumeSync()
        {
            lock (_IsStopInstructionLock)
            {
                // Has to be called after a suspend before any new pass can run. It does not
                // restart the auto-sync timer; that needs StartAutoSyncAsync or
                // ChangeAutoSyncTimerAsync.
                _IsStopInstruction = false;
            }
        }

        #endregion 中断処理クラスメソッド

        /// <summary>
        /// 自動同期タイマー変更処理
        /// </summary>
        /// <returns>処理結果</returns>
        public static DataControlResultType ChangeAutoSyncTimerAsync()
        {
            UserSettingEntity loginUser = UserSettingManager.GetCurrentUser();
            if (loginUser == null)
            {
                // With no current user the timer is stopped too, so auto sync does not keep firing
                // without a user's settings.
                SuspendAutoSync();
                return DataControlResultType.UnknownUserId;
            }
            if (!loginUser.IsAutoSync)
            {
                // Switching auto sync off in the settings cancels any running timer and reports
                // Normal.
                SuspendAutoSync();
                return DataControlResultType.Normal;
            }
            int autoSyncInterval = loginUser.AutoSyncInterval;
            // Example: a setting of 15 gives a 15-minute span, which is compared below with the
            // Period of the running timer.
            TimeSpan interval = TimeSpan.FromMinutes(autoSyncInterval);

            // 周期変更要求の判定
            bool isStartAutoSync = false;
            bool isChangePeriod = false;
            lock (_AutoSyncThreadLock)
            {
                // Three cases: no timer means start one; a timer with a different period means
                // stop it and start a new one; a timer with the same period is left alone and the
                // method returns Normal.
                if (_AutoSyncThread == null)
                {
                    isStartAutoSync = true;
                }
                else if (!interval.Equals(_AutoSyncThread.Period))
                {
                    isChangePeriod = true;
                    isStartAutoSync = true;
                }
            }

            // 周期変更
            if (isChangePeriod)
            {
                // The old timer must be cleared first, because StartAutoSyncAsync returns early
                // whenever any timer exists.
                SuspendAutoSync();
            }

            // 同期開始
            DataControlResultType result = DataControlResultType.Normal;
            if (isStartAutoSync)
            {
                // StartAutoSyncAsync reads the user settings again, so its result can still be
                // UnknownUserId if the user disappears in between.
                result = StartAutoSyncAsync();
            }

            return result;
        }

        /// <summary>
        /// Entry point for every pass. It refuses the call if a stop is pending or another pass
        /// holds the run slot. Otherwise it runs the steps and reports success through
        /// NotifyFinishPage, and any other outcome through SyncStopped, after the error event
        /// already raised by the failing step.
        /// </summary>
        private static void RunSyncDataAsync(bool isNotifyComplete, bool isInitializeSync)
        {
            // Rejections here and on the run check below raise no event at all, so a listener is
            // not told that a request was turned away.
            lock (_IsStopInstructionLock)
            {
                // 中止している場合
                if (_IsStopInstruction)
                {
                    return;
                }
            }

            // 同期開始
            lock (_IsRuntimeLock)
            {
                // Check and set happen in one lock, so only one of several racing callers gets to
                // run a pass.
                if (_IsRuntime)
                {
                    return;
                }
                _IsRuntime = true;
            }
            // Stays null if the implementation throws; the check below treats null exactly like
            // false.
            bool? isSuccess = null;
            try
            {
                // 同期実行
                OnSyncStarted(null);

                // Runs synchronously on this thread; every Async-named call inside returns its
                // result directly and is not awaited.
                isSuccess = RunSyncDataAsyncImpl(isNotifyComplete, isInitializeSync);
            }
            catch (Exception ex)
            {
                // Any exception escaping the steps is reported with its message text as the
                // replacement argument, then falls through to the stop notice below.
                NotifyError("WDCE0091", ex.Message);
            }
            finally
            {
                lock (_IsRuntimeLock)
                {
                    // Cleared before the completion events are raised, so a handler that starts a
                    // new sync from them is not rejected as already running.
                    _IsRuntime = false;
                }
            }

            if (isSuccess == true)
            {
                NotifyFinishPage(isNotifyComplete);
            }
            else
            {
                // Also reached when the pass quit because of a stop request, in which case no
                // error event came first.
                OnSyncStopped(new SyncEventArgs(false, null, isNotifyComplete));
            }
        }

        /// <summary>
        /// 同期の実装
        /// </summary>
        /// <returns>処理結果</returns>
        private static bool RunSyncDataAsyncImpl(bool isNotifyComplete, bool isInitializeSync)
        {
            // The stop flag is checked here, after each list load and before each item in the tag
            // and notebook loops. A suspend takes effect at the next such check, and the remaining
            // steps are skipped without an error event.
            lock (_IsStopInstructionLock)
            {
                // 中止している場合
                if (_IsStopInstruction)
                {
                    return false;
                }
            }

            // ユーザIDの取得
            UserSettingEntity userSetting = UserSettingManager.GetCurrentUser();
            // The user is read again, since it may have changed since the request was queued.
            if (userSetting == null)
            {
                NotifyError("WDCE0084");
                return false;
            }
            // Kept for building the cache folder path when a notebook's local data turns out to be
            // missing.
            string userId = userSetting.UserId;

            // オフラインの場合 エラー通知
            if (!Utility.IsOnline())
            {
                // Offline is tested before any server call, so no step below runs without a
                // network.
                NotifyError("WDCE0078");
                return false;
            }

            SessionEntity.IsChangeNoteData = true; //同期前にキャッシュが変わっている可能性があるためfalseにしない

            string favoriteTagText;

            // 各データ取得が通信可能か判定しながら処理する。
            if (!isInitializeSync)
            {
                // タグリスト取得
                DataControlResultType tagResultType;
                // Initialize passes skip this block; every other pass loads the tag list before
                // the notebook list.
                try
                {
                    tagResultType = ListControl.GetTagListAsync();
                }
                catch (DDCServerException ex)
                {
                    // A server exception carries a detail code that is placed into the message;
                    // any other exception uses a step-specific message ID without details.
                    NotifyError("WDCE0086", ex.ErrorDetailCode);
                    return false;
                }
                catch (System.Exception)
                {
                    NotifyError("WDCE0080");
                    return false;
                }
                lock (_IsStopInstructionLock)
                {
                    // 中止している場合
                    if (_IsStopInstruction)
                    {
                        return false;
                    }
                }
                // Only Normal continues; NoneUseTag and any result not listed share the default
                // message.
                switch (tagResultType)
                {
                    case DataControlResultType.Normal:
                        break;
                    case DataControlResultType.AuthError:
                        NotifyError("WDCE0076");
                        return false;
                    case DataControlResultType.UnknownUserId:
                        NotifyError("WDCE0084");
                        return false;
                    case DataControlResultType.NoneTagCache:
                        NotifyError("WDCE0078");
                        return false;
                    case DataControlResultType.NoneUseTag:
                    default:
                        NotifyError("WDCE0079");
                        return false;
                }
            }

            // ノートブックリスト取得
            DataControlResultType notebookResultType;
            // Both the initialize and the regular pass pass true here.
            try
            {
                if (isInitializeSync)
                {
                    // 画面更新時用のためキャッシュの取得は必要なし 初期表示を画面が取得する。
                    notebookResultType = ListControl.GetNotebookListAsync(true);
                }
                else
                {
                    // キャッシュの取得は必要なし
                    notebookResultType = ListControl.GetNotebookListAsync(true);
                }
            }
            catch (DDCServerException ex)
            {
                NotifyError("WDCE0086", ex.ErrorDetailCode);
                return false;
            }
            catch (System.Exception)
            {
                NotifyError("WDCE0081");
                return false;
            }
            lock (_IsStopInstructionLock)
            {
                // 中止している場合
                if (_IsStopInstruction)
                {
                    return false;
                }
            }
            // Only Normal continues; a missing notebook cache and an authentication failure each
            // get their own message.
            switch (notebookResultType)
            {
                case DataControlResultType.Normal:
                    break;
                case DataControlResultType.AuthError:
                    NotifyError("WDCE0076");
                    return false;
                case DataControlResultType.UnknownUserId:
                    NotifyError("WDCE0084");
                    return false;
                case DataControlResultType.NoneNotebookCache:
                    NotifyError("WDCE0078");
                    return false;
                default:
                    NotifyError("WDCE0079");
                    return false;
            }

            // オンライン同期処理実行

            //---------------------------------------------
            // タグ同期

            // 1.同期情報が削除待ちのタグをサーバから削除する
            IEnumerable<string> deleteTagIdList = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => item.DDC_tlist_status == TagSyncStatus.WaitDelete).Select(item => item.DDC_tlist_tagId);
            // ToArray snapshots the matching IDs before the loop, so cache changes made by the
            // delete calls cannot disturb the enumeration.
            foreach (string tagId in deleteTagIdList.ToArray())
            {
                lock (_IsStopInstructionLock)
                {
                    // 中止している場合
                    if (_IsStopInstruction)
                    {
                        return false;
                    }
                }

                TagListData editTag = null;
                // A false result skips this tag; this pass leaves it as it is.
                if (!LocalCacheManager.GetUpdateTagListData(tagId, ref editTag))
                {
                    continue;
                }
                // The update hold is released at once, before the server call, and the status is
                // tested again on the fetched copy, so a tag whose status changed after the
                // snapshot is skipped.
                LocalCacheManager.ReleaseTagListUpdate(tagId);

                if (editTag != null && TagSyncStatus.WaitDelete == editTag.DDC_tlist_status)
                {
                    DataControlResultType deleteResultType;
                    try
                    {
                        // Every sync-step call to the tag and notebook controls in this method
                        // passes false as its last argument.
                        deleteResultType = TagControl.DeleteTagAsync(tagId, false);
                    }
                    catch (DDCServerException ex)
                    {
                        NotifyError("WDCE0086", ex.ErrorDetailCode);
                        return false;
                    }
                    catch (System.Exception)
                    {
                        NotifyError("WDCE0082");
                        return false;
                    }
                    // UpdateThreadConflict is skipped like success, so the loop moves to the next
                    // tag; NoneTagCache has its own message.
                    switch (deleteResultType)
                    {
                        case DataControlResultType.Normal:
                            continue;
                        case DataControlResultType.AuthError:
                            NotifyError("WDCE0076");
                            return false;
                        case DataControlResultType.UnknownUserId:
                            NotifyError("WDCE0084");
                            return false;
                        case DataControlResultType.UpdateThreadConflict:
                            continue;
                        case DataControlResultType.NoneTagCache:
                            NotifyError("WDCE0093");
                            return false;
                        case DataControlResultType.NoneUseTag:
                        default:
                            NotifyError("WDCE0079");
                            return false;
                    }
                }
            }

            // 2.同期情報が更新のタグを更新する
            IEnumerable<string> updateTagIdList = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => item.DDC_tlist_status == TagSyncStatus.WaitUpdate).Select(item => item.DDC_tlist_tagId);
            // Same snapshot, fetch, release and recheck pattern as the delete loop, for tags in
            // WaitUpdate.
            foreach (string tagId in updateTagIdList.ToArray())
            {
                lock (_IsStopInstructionLock)
                {
                    // 中止している場合
                    if (_IsStopInstruction)
                    {
                        return false;
                    }
                }

                TagListData editTag = null;
                if (!LocalCacheManager.GetUpdateTagListData(tagId, ref editTag))
                {
                    continue;
                }
                LocalCacheManager.ReleaseTagListUpdate(tagId);

                if (editTag != null && TagSyncStatus.WaitUpdate == editTag.DDC_tlist_status)
                {
                    DataControlResultType updateResultType;
                    try
                    {
                        // Sends the tag text as held in the fetched cache copy.
                        updateResultType = TagControl.UpdateTagAsync(tagId, editTag.DDC_tlist_tagText, false);
                    }
                    catch (DDCServerException ex)
                    {
                        NotifyError("WDCE0086", ex.ErrorDetailCode);
                        return false;
                    }
                    catch (System.Exception)
                    {
                        NotifyError("WDCE0085");
                        return false;
                    }
                    switch (updateResultType)
                    {
                        case DataControlResultType.Normal:
                            continue;
                        case DataControlResultType.AuthError:
                            NotifyError("WDCE0076");
                            return false;
                        case DataControlResultType.UnknownUserId:
                            NotifyError("WDCE0084");
                            return false;
                        case DataControlResultType.UpdateThreadConflict:
                            continue;
                        case DataControlResultType.NoneTagCache:
                            NotifyError("WDCE0093");
                            return false;
                        case DataControlResultType.NoneUseTag:
                        default:
                            NotifyError("WDCE0079");
                            return false;
                    }
                }
            }

            // 3.タグを新規登録
            IEnumerable<string> registTagIdList = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(item => item.DDC_tlist_status == TagSyncStatus.WaitRegist).Select(item => item.DDC_tlist_tagId);
            // Registrations run last among the tag steps, after the pending deletes and updates
            // have been sent.
            foreach (string tagId in registTagIdList.ToArray())
            {
                lock (_IsStopInstructionLock)
                {
                    // 中止している場合
                    if (_IsStopInstruction)
                    {
                        return false;
                    }
                }

                TagListData editTag = null;
                if (!LocalCacheManager.GetUpdateTagListData(tagId, ref editTag))
                {
                    continue;
                }
                LocalCacheManager.ReleaseTagListUpdate(tagId);

                if (editTag != null && TagSyncStatus.WaitRegist == editTag.DDC_tlist_status)
                {
                    DataControlResultType createResultType;
                    try
                    {
                        createResultType = TagControl.CreateTagAsync(editTag, false);
                    }
                    catch (DDCServerException ex)
                    {
                        NotifyError("WDCE0086", ex.ErrorDetailCode);
                        return false;
                    }
                    catch (System.Exception)
                    {
                        NotifyError("WDCE0083");
                        return false;
                    }
                    // Unlike the delete and update loops, CreateNumLimitError is tolerated here
                    // too, so reaching a creation limit skips the tag and the pass carries on.
                    switch (createResultType)
                    {
                        case DataControlResultType.Normal:
                        case DataControlResultType.UpdateThreadConflict:
                        case DataControlResultType.CreateNumLimitError:
                            break;
                        case DataControlResultType.AuthError:
                            NotifyError("WDCE0076");
                            return false;
                        case DataControlResultType.UnknownUserId:
                            NotifyError("WDCE0084");
                            return false;
                        case DataControlResultType.NoneTagCache:
                            NotifyError("WDCE0093");
                            return false;
                        default:
                            NotifyError("WDCE0079");
                            return false;
                    }
                }
            }
            //---------------------------------------------
            // ノートブック同期

            // 4.同期情報が削除待ちのノート情報をサーバから削除し、ノート情報をキャッシュから削除する
            IEnumerable<string> deleteNotebookIdList = LocalCacheManager.GetNotebookIdList();
            // This loop and the upload loop each take a fresh ID list from the cache and pick work
            // by each entry's status inside the loop, instead of filtering first.
            foreach (string notebookId in deleteNotebookIdList)
            {
                lock (_IsStopInstructionLock)
                {
                    // 中止している場合
                    if (_IsStopInstruction)
                    {
                        return false;
                    }
                }

                NotebookListData editNotebook = null;
                if (!LocalCacheManager.GetUpdateNoteListData(notebookId, ref editNotebook))
                {
                    continue;
                }
                LocalCacheManager.ReleaseNotebookListUpdate(notebookId);

                // Notebooks flagged as being edited are skipped in both notebook loops and remain
                // for a later pass.
                if (editNotebook != null && !editNotebook.DDC_nlist_isEditing)
                {
                    // Only WaitDelete acts in this loop; every other status is left for the upload
                    // loop below.
                    switch (editNotebook.DDC_nlist_status)
                    {
                        case NotebookSyncStatus.WaitDelete:
                            DataControlResultType deleteResultType;
                            try
                            {
                                deleteResultType = NotebookControl.DeleteNoteBookAsync(editNotebook.DDC_nlist_notebookId, false);
                            }
                            catch (DDCServerException ex)
                            {
                                NotifyError("WDCE0086", ex.ErrorDetailCode);
                                return false;
                            }
                            catch (System.Exception)
                            {
                                NotifyError("WDCE0087");
                                return false;
                            }
                            // NoneTemporaryIdNote is accepted along with success and conflict, so
                            // the loop moves on to the next notebook.
                            switch (deleteResultType)
                            {
                                case DataControlResultType.Normal:
                                case DataControlResultType.UpdateThreadConflict:
                                case DataControlResultType.NoneTemporaryIdNote:
                                    break;
                                case DataControlResultType.AuthError:
                                    NotifyError("WDCE0076");
                                    return false;
                                case DataControlResultType.UnknownUserId:
                                    NotifyError("WDCE0084");
                                    return false;
                                case DataControlResultType.NoneNotebookCache:
                                    NotifyError("WDCE0093");
                                    return false;
                                default:
                                    NotifyError("WDCE0079");
                                    return false;
                            }
                            break;
                    }
                }
            }

            // 5.同期情報が新規登録待ち、更新のノートを保存する
            IEnumerable<string> uploadNotebookIdList = LocalCacheManager.GetNotebookIdList();
            foreach (string notebookId in uploadNotebookIdList)
            {
                lock (_IsStopInstructionLock)
                {
                    // 中止している場合
                    if (_IsStopInstruction)
                    {
                        return false;
                    }
                }

                NotebookListData editNotebook = null;
                if (!LocalCacheManager.GetUpdateNoteListData(notebookId, ref editNotebook))
                {
                    continue;
                }
                LocalCacheManager.ReleaseNotebookListUpdate(notebookId);

                if (editNotebook != null && !editNotebook.DDC_nlist_isEditing)
                {
                    // WaitRegist creates the notebook on the server; WaitUpdate and WaitTagUpdate
                    // update it; other statuses need no upload.
                    switch (editNotebook.DDC_nlist_status)
                    {
                        case NotebookSyncStatus.WaitRegist:
                            NoteData editNoteData = null;
                            try
                            {
                                // A load exception breaks out of the switch, skipping this
                                // notebook with no error event and its status unchanged.
                                editNoteData = LocalCacheManager.LoadNotebookDataAsync(editNotebook.DDC_nlist_notebookId);
                            }
                            catch (System.Exception)
                            {
                                break;
                            }
                            if (editNoteData == null)
                            {
                                // Missing note data: the entry is marked Unsynchronized and
                                // removal of its cache folder is attempted with failures ignored,
                                // so it no longer matches WaitRegist on later passes.
                                editNotebook.SetStatus(NotebookSyncStatus.Unsynchronized);

                                try
                                {
                                    StorageFolder drawerFolder = CacheDirectoryAccesor.GetDrawersDirAsync(userId, LocalCacheManager.DrawerId);
                                    CacheDirectoryAccesor.DeleteNoteCacheAsync(drawerFolder, editNotebook.DDC_nlist_notebookId);
                                }
                                catch
                                {
                                }
                                break;
                            }

                            // 新規登録 (通信して成功してもレスポンスの値がエラーだったら保存した値は差分ではないがそのままにする)
                            NotebookResultEntity registResult = null;
                            try
                            {
                                registResult = NotebookControl.CreateNotebookAsync(editNoteData, false);
                            }
                            catch (DDCServerException ex)
                            {
                                NotifyError("WDCE0086", ex.ErrorDetailCode);
                                return false;
                            }
                            catch (System.Exception)
                            {
                                NotifyError("WDCE0089");
                                return false;
                            }
                            // registResult is read without a null check, so CreateNotebookAsync
                            // has to return an entity whenever it does not throw.
                            switch (registResult.Result)
                            {
                                case DataControlResultType.Normal:
                                case DataControlResultType.UpdateThreadConflict:
                                case DataControlResultType.CreateNumLimitError:
                                    // 何もしない キャッシュ取得の前に画面を遷移させるので保存した値のままにしておく
                                    break;
                                case DataControlResultType.AuthError:
                                    NotifyError("WDCE0076");
                                    return false;
                                case DataControlResultType.UnknownUserId:
                                    NotifyError("WDCE0084");
                                    return false;
                                case DataControlResultType.StorageAmountUsedError:
                                    NotifyError("WDCE0111");
                                    return false;
                                case DataControlResultType.NoneNotebookCache:
                                    NotifyError("WDCE0093");
                                    return false;
                                case DataControlResultType.NoneTagCache:
                                    NotifyError("WDCE0093");
                                    return false;
                                case DataControlResultType.NoneUseTag:
                                    // On NoneUseTag each tag that IsTemporaryId rejects and that
                                    // is absent from the local tag list is removed from the note.
                                    // Example: tags T1, T9 and a temporary ID, with T9 missing
                                    // from the cache, leave T1 and the temporary ID. The pass then
                                    // continues.
                                    bool isRemoveTag = false;
                                    foreach (string tagId in editNoteData.DDC_note_noteTags)
                                    {
                                        if (!Numbering.IsTemporaryId(tagId) && !LocalCacheManager.ContainsTagListData(tagId))
                                        {
                                            editNoteData.DDC_note_remove_tagid(tagId);
                                            isRemoveTag = true;
                                        }
                                    }
                                    if (isRemoveTag)
                                    {
                                        try
                                        {
                                            // A failed save is ignored and does not stop the pass.
                                            LocalCacheManager.SaveNotebookDataAsync(editNoteData);
                                        }
                                        catch (System.Exception)
                                        {
                                        }
                                    }
                                    break;
                                default:
                                    NotifyError("WDCE0079");
                                    return false;
                            }
                            break;
                        // Both update statuses go through the same update call; load, missing-data
                        // and tag-cleanup handling mirror the registration case.
                        case NotebookSyncStatus.WaitUpdate:
                        case NotebookSyncStatus.WaitTagUpdate:
                            NoteData editNoteData2 = null;
                            try
                            {
                                editNoteData2 = LocalCacheManager.LoadNotebookDataAsync(editNotebook.DDC_nlist_notebookId);
                            }
                            catch (System.Exception)
                            {
                                break;
                            }
                            if (editNoteData2 == null)
                            {
                                editNotebook.SetStatus(NotebookSyncStatus.Unsynchronized);

                                try
                                {
                                    StorageFolder drawerFolder = CacheDirectoryAccesor.GetDrawersDirAsync(userId, LocalCacheManager.DrawerId);
                                    CacheDirectoryAccesor.DeleteNoteCacheAsync(drawerFolder, editNotebook.DDC_nlist_notebookId);
                                }
                                catch
                                {
                                }
                                break;
                            }
                            // 更新 (通信して成功してもレスポンスの値がエラーだったら保存した値は差分ではないがそのままにする)
                            NotebookResultEntity updateResult = null;
                            try
                            {
                                // Same precondition as registration: updateResult is read below
                                // without a null check.
                                updateResult = NotebookControl.UpdateNoteBookAsync(editNoteData2, false);
                            }
                            catch (DDCServerException ex)
                            {
                                NotifyError("WDCE0086", ex.ErrorDetailCode);
                                return false;
                            }
                            catch (System.Exception)
                            {
                                NotifyError("WDCE0090");
                                return false;
                            }
                            // Besides the results tolerated for registration, both notebook
                            // conflict results are accepted, leaving the saved local data as it
                            // is.
                            switch (updateResult.Result)
                            {
                                case DataControlResultType.Normal:
                                case DataControlResultType.UpdateThreadConflict:
                                case DataControlResultType.CreateNumLimitError:
                                case DataControlResultType.NotebookConflict:
                                case DataControlResultType.NotebookConflictAndNoneDownload:
                                    // 何もしない キャッシュ取得の前に画面を遷移させるので保存した値のままにしておく
                                    break;
                                case DataControlResultType.AuthError:
                                    NotifyError("WDCE0076");
                                    return false;
                                case DataControlResultType.UnknownUserId:
                                    NotifyError("WDCE0084");
                                    return false;
                                case DataControlResultType.StorageAmountUsedError:
                                    NotifyError("WDCE0111");
                                    return false;
                                case DataControlResultType.NoneNotebookCache:
                                    NotifyError("WDCE0093");
                                    return false;
                                case DataControlResultType.NoneTagCache:
                                    NotifyError("WDCE0093");
                                    return false;
                                case DataControlResultType.NoneUseTag:
                                    bool isRemoveTag = false;
                                    foreach (string tagId in editNoteData2.DDC_note_noteTags)
                                    {
                                        if (!Numbering.IsTemporaryId(tagId) && !LocalCacheManager.ContainsTagListData(tagId))
                                        {
                                            editNoteData2.DDC_note_remove_tagid(tagId);
                                            isRemoveTag = true;
                                        }
                                    }
                                    if (isRemoveTag)
                                    {
                                        try
                                        {
                                            LocalCacheManager.SaveNotebookDataAsync(editNoteData2);
                                        }
                                        catch (System.Exception)
                                        {
                                        }
                                    }
                                    break;
                                default:
                                    NotifyError("WDCE0079");
                                    return false;
                            }
                            break;
                    }
                }
            }

            // 6.お気に入りの情報を常に最新の状態にする。
            favoriteTagText = DDCCode.GetFavoriteTagText();
            // The favorite tag is the first tag, not pending or under deletion, whose text equals
            // the favorite tag text; a notebook counts as favorite when that tag is used by it in
            // the current drawer and binder.
            IEnumerable<TagListData> favoriteTags = LocalCacheManager.GetTagList().GetInternalTagData().Values.Where(
                                    item => item.DDC_tlist_status != TagSyncStatus.WaitDelete
                                            && item.DDC_tlist_status != TagSyncStatus.UnderDelete
                                            && item.DDC_tlist_tagText == favoriteTagText);
            // isFavorite sets the direction: with the tag present, unmarked notebooks that use it
            // are marked; with it absent, every marked notebook is unmarked. Notebooks pending or
            // under deletion are left out either way.
            bool isFavorite = 0 < favoriteTags.Count();
            bool isChangeFavorite = false;
            if (isFavorite)
            {
                TagListData searchFavoriteTag = favoriteTags.ToArray()[0];
                foreach (string notebookId in LocalCacheManager.GetNotebookList().GetInternalNotebookData().Values.Where(
                                                   item => item.DDC_nlist_status != NotebookSyncStatus.WaitDelete
                                                           && item.DDC_nlist_status != NotebookSyncStatus.UnderDelete
                                                           && !item.DDC_nlist_isFavorite
                                                           && null != searchFavoriteTag.DDC_tlist_get_TagUseNoteData(LocalCacheManager.DrawerId, LocalCacheManager.BinderId, item.DDC_nlist_notebookId)).Select(item => item.DDC_nlist_notebookId))
                {
                    NotebookListData notebookData = null;
                    // Only notebooks that can be fetched for update are changed, and the finally
                    // releases each one, including on the null continue.
                    if (LocalCacheManager.GetUpdateNoteListData(notebookId, ref notebookData))
                    {
                        try
                        {
                            if (notebookData == null)
                            {
                                continue;
                            }
                            // Always assigns true, since this branch runs only when isFavorite is
                            // true.
                            notebookData.DDC_nlist_isFavorite = isFavorite;
                            isChangeFavorite = true;
                        }
                        finally
                        {
                            LocalCacheManager.ReleaseNotebookListUpdate(notebookId);
                        }
                    }
                }
            }
            else
            {
                foreach (string notebookId in LocalCacheManager.GetNotebookList().GetInternalNotebookData().Values.Where(
                                                   item => item.DDC_nlist_status != NotebookSyncStatus.WaitDelete
                                                           && item.DDC_nlist_status != NotebookSyncStatus.UnderDelete
                                                           && item.DDC_nlist_isFavorite).Select(item => item.DDC_nlist_notebookId))
                {
                    NotebookListData notebookData = null;
                    if (LocalCacheManager.GetUpdateNoteListData(notebookId, ref notebookData))
                    {
                        try
                        {
                            if (notebookData == null)
                            {
                                continue;
                            }
                            // Always assigns false, since this branch runs only when isFavorite is
                            // false.
                            notebookData.DDC_nlist_isFavorite = isFavorite;
                            isChangeFavorite = true;
                        }
                        finally
                        {
                            LocalCacheManager.ReleaseNotebookListUpdate(notebookId);
                        }
                    }
                }
            }
            // The notebook list is written once, after both loops, and only if at least one flag
            // changed; a failed write is ignored.
            if (isChangeFavorite)
            {
                try
                {
                    LocalCacheManager.SaveNotebookListAsync();
                }
                catch
                {
                }
            }

            // 最終同期日時更新
            try
            {
                UserSettingEntity setting = UserSettingManager.GetCurrentUser();
                // Local time as year/month/day hour:minute on a 24-hour clock; any failure here is
                // ignored and the pass still reports success.
                setting.LastSyncDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
                UserSettingManager.SaveAsync(setting);
            }
            catch
            {

            }
            // Reaching this point means every step either succeeded or was skipped as tolerated; a
            // stop request arriving after the last check does not turn this into false.
            return true;
        }

        #region 内部メッセージ通知用メソッド

        /// <summary>
        /// エラー通知
        /// </summary>
        /// <param name="messageId">メッセージ ID </param>
        /// <param name="args">置換文字列(不定)</param>
        private static void NotifyError(string messageId, params string[] args)
        {
            // args fill placeholders in the message for the given ID. Errors always pass true as
            // the third argument, while success follows the caller's choice.
            string message = ResourceManager.GetMessage(messageId, args);
            OnSyncCompleted(new SyncEventArgs(false, message, true));
        }

        /// <summary>
        /// 処理完了通知
        /// </summary>
        /// <param name="isNotifyComplete">処理成功通知有無(true:処理成功通知あり, false:処理成功通知なし)</param>
        private static void NotifyFinishPage(bool isNotifyComplete)
        {
            // 同期成功メッセージ取得
            string message = ResourceManager.GetMessage("WDCI0001");
            // The third argument carries the caller's choice, so listeners can tell a silent pass
            // from one whose success should be announced.
            OnSyncCompleted(new SyncEventArgs(true, message, isNotifyComplete));
        }

        #endregion 内部メッセージ通知用メソッド

        #region イベント通知処理

        /// <summary>
        /// 同期開始通知
        /// </summary>
        public static event EventHandler<SyncEventArgs> SyncStarted;

        /// <summary>
        /// 同期開始処理
        /// </summary>
        /// <param name="e">送信データ。</param>
        public static void OnSyncStarted(SyncEventArgs e)
        {
            // Raised on the sync worker thread, so handlers run there; the event delegate itself
            // is passed as sender, and RunSyncDataAsync passes null for the args.
            if (SyncStarted != null)
            {
                SyncStarted(SyncStarted, e);
            }
        }

        /// <summary>
        /// 同期中断通知
        /// </summary>
        public static event EventHandler<SyncEventArgs> SyncStopped;

        /// <summary>
        /// 同期中断処理
        /// </summary>
        /// <param name="e">送信データ。</param>
        public static void OnSyncStopped(SyncEventArgs e)
        {
            if (SyncStopped != null)
            {
                // Raised on the worker thread after the run flag is cleared; the args always carry
                // false as the result.
                SyncStopped(SyncStopped, e);
            }
        }

        /// <summary>
        /// 同期完了通知
        /// </summary>
        public static event EventHandler<SyncEventArgs> SyncCompleted;

        /// <summary>
        /// 同期完了処理
        /// </summary>
        /// <param name="e">送信データ。</param>
        public static void OnSyncCompleted(SyncEventArgs e)
        {
            if (SyncCompleted != null)
            {
                // Raised by both NotifyError and NotifyFinishPage, so a failed pass produces this
                // event before SyncStopped.
                SyncCompleted(SyncCompleted, e);
            }
        }

        #endregion イベント通知処理
    }
}
