/*
 * Keeps a local tag cache and the server's tag list in step, and records which notebooks use each
 * tag. Every tag record carries a sync status. CreateTagAsync, UpdateTagAsync and DeleteTagAsync
 * set an "Under" status and request a cache save before their REST call. Afterwards they set
 * Synchronized or remove the record, or fall back to the matching "Wait" status and save again.
 * When offline, or when isOfflineMode is true, they only set the "Wait" status so a later online
 * call can send it, and CreateTagAsync and UpdateTagAsync first push pending updates or deletes.
 * Most methods claim a tag with LocalCacheManager.GetUpdateTagListData and must pair that with
 * ReleaseTagListUpdate. The index methods edit each tag's TagUseNoteData entries, which are
 * drawer, binder and notebook ID triples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Pelvitia.MyCloudBoard.Device.Desktop;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Rest;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Setting;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
    #region 管理セル(タグ制御)

    /// <summary>管理セル(タグ制御)
    /// </summary>
    public static class TagControl
    {
        #region 公開メソッド(新規作成)

        /// <summary>新規作成
        /// </summary>
        ///
        /// <param name="tagText">
        /// 作成するタグのテキスト
        /// null:テキスト無し
        /// </param>
        /// <param name="currentId">
        /// 作成するタグのID
        /// 指定しない場合はIDを自動生成する
        /// </param>
        ///
        /// <returns>
        /// タグ情報
        /// null:生成した情報を保持する領域の確保ができない
        /// </returns>
        public static TagListData CreateNewTagAsync(string tagText = null, string currentId = null)
        {
            // 新規IDの取得(現IDからの変更)
            string newID;
            // With no currentId, Numbering issues a temporary ID. A given currentId is reused
            // unchanged, so the caller can re-create a tag under an ID it already holds.
            if ( null == currentId )            // 現IDがnullの場合新規IDを自動生成する
            {
                // Nothing has been added to the cache yet, so a failed numbering leaves no
                // half-built record behind.
                newID = Numbering.GetTemporaryTagID();
                if ( null == newID )            // 新規IDの取得に失敗
                {
                    // Callers must check for null here; this is the only failure this method
                    // reports.
                    return null;
                }
            }
            else                                // 現IDを引継
            {
                newID = currentId;
            }

            // 作成するデータの作成
            TagListData TagListData_ = new TagListData();

            // The ID is stored both as the tag ID and in the temporary-ID list. CreateTagAsync
            // later copies that list into the server-backed record, so every ID the tag once used
            // stays recorded.
            TagListData_.DDC_tlist_tagId           = newID;                // IDの保存
            // Text starts as an empty string, so a null or empty tagText yields "" and never null.
            TagListData_.DDC_tlist_tagText         = "";                   // タグ名を空で保存
            TagListData_.DDC_tlist_add_temporaryTagId(newID);              // 臨時IDの保存
            // WaitRegist means the tag has not been sent yet; passing the record to CreateTagAsync
            // moves it on to UnderRegist and then Synchronized.
            TagListData_.DDC_tlist_status          = DDCCode.TagSyncStatus.WaitRegist;

            // Only non-empty text requests a save here. A tag created with no text is still added
            // to the cache below, but it is not saved at this point.
            if ( null != tagText && 0 < tagText.Length )                   // 引数のタグ名がnullか空文字か判定
            {
                // For example, tagText "work" with no currentId gives a record holding a new
                // temporary ID, text "work" and status WaitRegist.
                TagListData_.DDC_tlist_tagText = tagText; 

                // タグ情報キャッシュ更新(非同期)
                LocalCacheManager.SaveTaglistAsync();
            }

            // ローカルキャッシュの更新
            LocalCacheManager.AddTagListData(TagListData_);
            
            // The record is still WaitRegist; nothing has been sent to the server.
            return TagListData_;
        }
        #endregion

        #region 公開メソッド(タグ情報作成)

        /// <summary>タグ情報作成
        /// </summary>
        ///
        /// <param name="tagListData">
        /// 作成するタグの情報
        /// </param>
        /// <param name="isOfflineMode">
        /// 作成中状態のデータを作成するか
        /// false:作成中にする場合falseを指定する
        /// true:作成中にしない場合trueを指定する
        /// </param>
        ///
        /// <returns>
        /// 処理結果
        /// </returns>
        public static DDCCode.DataControlResultType CreateTagAsync(TagListData tagListData, bool isOfflineMode = false)
        {
            // キャッシュの状態確認
            if ( false == LocalCacheManager.IsExistTagListCache() )
            {
                // The cache is checked before the login, so NoneTagCache wins when both are
                // missing. DeleteTagAsync and UpdateTagAsync check in the opposite order.
                return DDCCode.DataControlResultType.NoneTagCache;          // キャッシュが無い
            }

            // ログインステータスの確認
            UserSettingEntity UserSettingEntity_ = UserSettingManager.GetCurrentUser();
            if ( null == UserSettingEntity_ )
            {
                // CreateTagAsync takes no per-tag claim, unlike Update and Delete. UpdateTagAsync
                // can call it while still holding its own claim.
                return DDCCode.DataControlResultType.UnknownUserId;         // ユーザが未ログイン
            }

            // ローカルキャッシュ取得
            TagList TagList_ = LocalCacheManager.GetTagList();

            // タグ有無確認
            foreach ( string tagId in TagList_.DDC_tlist_all_get_tagIds() )
            {
                // リストから1つ取り出す
                TagListData data = TagList_.DDC_tlist_get_tag(tagId);

                // 指定タグ存在確認(削除待ちを確認)
                if ( ( data.DDC_tlist_tagText                                    == tagListData.DDC_tlist_tagText                ) &&
                     ( data.DDC_tlist_tagId                                      != tagListData.DDC_tlist_tagId                  ) &&
                     ( data.DDC_tlist_status                                     == DDCCode.TagSyncStatus.WaitDelete             ) )
                {
                    // タグ使用配下ノートリスト取得
                    List<TagUseNoteData> tagUseNoteDataList = tagListData.DDC_tlist_get_TagUseNoteDataList();

                    // タグ情報の更新
                    data.DDC_tlist_status = DDCCode.TagSyncStatus.Synchronized;
                    // The revived tag drops the links it had before deletion and takes only the
                    // new tag's links. For example, tag "123" named "work" in WaitDelete plus a
                    // new temporary tag "T1" named "work" leaves "123" Synchronized with T1's
                    // links.
                    data.DDC_tlist_removeAll_TagUseNoteData();
                    // The list was fetched from tagListData before any change, so the loop copies
                    // the new tag's links into the revived record.
                    foreach (TagUseNoteData tagData in tagUseNoteDataList)
                    {
                        // No REST call happens on this path; the revived tag simply stays on the
                        // server.
                        data.DDC_tlist_add_TagUseNoteData(tagData);
                    }
                    // The new record is removed under its own ID before that ID is overwritten.
                    // Swapping this and the next line would remove the revived tag instead.
                    LocalCacheManager.RemoveTagListData(tagListData.DDC_tlist_tagId);
                    // The caller's object now reports the surviving ID, for example "123" instead
                    // of "T1".
                    tagListData.DDC_tlist_tagId = tagId;
                    // The loop returns at the first same-text match in WaitDelete or UnderDelete.
                    // Any other status does not block creation here.
                    LocalCacheManager.SaveTaglistAsync();

                    // 処理完了
                    return DDCCode.DataControlResultType.Normal;            // 処理結果(正常終了)
                }
                // 指定タグ存在確認(削除中を確認)
                else if ( ( data.DDC_tlist_tagText                           == tagListData.DDC_tlist_tagText            ) &&
                          ( data.DDC_tlist_tagId                             != tagListData.DDC_tlist_tagId              ) &&
                          ( data.DDC_tlist_status                            == DDCCode.TagSyncStatus.UnderDelete        ) )
                {
                    // 削除中の同じタグが確認されたら作成を拒否しエラーを戻す
                    // (削除中のタグに同じタグ名が確認されたら作成を拒否する)
                    return DDCCode.DataControlResultType.AlreadyRegistered; // 処理結果(作成を拒否)
                }
            }

            // オフライン
            if ( ( false == Utility.IsOnline() ) ||
                 ( true == isOfflineMode )        )
            {
                // 作成リスト状態の変更
                tagListData.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;

                // キャッシュ保存
                LocalCacheManager.SaveTaglistAsync();

                // 処理終了
                return DDCCode.DataControlResultType.Normal;
            }

            // 更新待ちのタグ情報を先にサーバへ反映する
            var waitUpdateTags = from item in LocalCacheManager.GetTagList().GetInternalTagData().Values 
                            where DDCCode.TagSyncStatus.WaitUpdate == item.DDC_tlist_status
                            select item;
            // Pending renames are sent before the new tag. Any non-Normal result, including
            // UpdateThreadConflict from a claimed tag, stops creation. The new tag then stays in
            // whatever status it had, because it has not been set to UnderRegist yet.
            if(0 < waitUpdateTags.Count())
            {
                // リストの内容を固定化する
                foreach(TagListData TagListData_ in waitUpdateTags.ToArray())
                {
                    // ToArray above fixes the set first, because each UpdateTagAsync call changes
                    // the statuses that the query filters on.
                    DDCCode.DataControlResultType result;

                    // isOfflineMode is false so each pending update really goes to the server.
                    // UpdateTagAsync can itself hand off to CreateTagAsync, so this path can
                    // re-enter this method.
                    result = UpdateTagAsync(TagListData_.DDC_tlist_tagId,
                                                 TagListData_.DDC_tlist_tagText,
                                                 false);

                    // タグ情報の更新に失敗した場合
                    if(DDCCode.DataControlResultType.Normal != result)
                    {
                        // キャッシュからタグ情報を消さない
                        return result;
                    }
                }
            }

            // 作成中状態の変更
            tagListData.DDC_tlist_status = DDCCode.TagSyncStatus.UnderRegist;

            // キャッシュ保存
            LocalCacheManager.SaveTaglistAsync();

            // new REST結果の格納領域
            RestJsonResultEntity restResultEntity = null;

            // 例外発生情報
            Exception exception = null;

            // REST処理実行(タグ情報作成)
            try
            {
                // タグ情報作成
                restResultEntity = RestControle.DDC_REST_createTag(tagListData.DDC_tlist_tagText);
            }
            catch ( Exception ex )
            {
                // The exception is held so the status can fall back to WaitRegist and be saved
                // before it is rethrown. Without this, the tag would stay UnderRegist in the
                // cache.
                exception = ex;                                             // 発生した例外を記憶
            }

            // タグ情報の作成は失敗した場合は状態を作成待ちに戻す
            if(null != exception)
            {
                // 作成待ち状態に戻す
                tagListData.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;

                // キャッシュ保存
                LocalCacheManager.SaveTaglistAsync();

                // 例外戻し(REST例外)
                throw exception;
            }

            // new REST結果からJSONオブジェクト用変数作成
            JsonObject jsonObject;

            // Normal adopts the server ID. AuthError and CreateNumLimitError return a result code
            // after falling back to WaitRegist. Every other result falls back the same way and
            // then throws.
            switch ( restResultEntity.Result )
            {
                // This case ends with break, so the method returns Normal at the bottom.
                case RestControle.RestResultType.Normal :                   // REST結果 : 正常

                    // REST処理結果からタグIDを取得する
                    jsonObject = restResultEntity.ProcResultData;
                    // The new server-side ID is read from the "tagId" field of the result object.
                    long tagId = JsonUtility.GetNamedLong(jsonObject, "tagId", 0);
                    // Only long.MinValue is treated as a bad ID. The tag goes back to WaitRegist,
                    // and the same error code as the default branch is thrown.
                    if ( long.MinValue == tagId )
                    {
                        // 作成待ち状態に戻す
                        tagListData.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;

                        // キャッシュ保存
                        LocalCacheManager.SaveTaglistAsync();

                        // 例外戻し(制御コード例外)
                        throw new DDCControlException("WDCE0064");
                    }

                    // 作成したタグにIDと同名タグがローカルキャッシュに存在することを確認
                    var sameIdTags = from item in LocalCacheManager.GetTagList().GetInternalTagData().Values
                                    where  (item.DDC_tlist_tagId == tagId.ToString())
                                        && !(DDCCode.TagSyncStatus.UnderRegist == item.DDC_tlist_status)
                                    select item;

                    // ローカルキャッシュにタグが格納されているか確認
                    if( 0 < sameIdTags.Count())
                    {
                        // 取得したタグ情報を集計する
                        TagListData tempTagListData = sameIdTags.ToList()[0];

                        // 臨時IDを追加する
                        foreach(string item in tagListData.DDC_tlist_temporaryTagId )
                        {
                            // The existing record gains every temporary ID of the new record, so
                            // lookups by an old temporary ID can still reach it.
                            tempTagListData.DDC_tlist_add_temporaryTagId( item );
                        }

                        // ローカルキャッシュを集約後の状態にする
                        tempTagListData.DDC_tlist_tagText = tagListData.DDC_tlist_tagText;
                        // The existing record wins: it takes the new text and becomes
                        // Synchronized, while its own note links are kept.
                        tempTagListData.DDC_tlist_status  = DDCCode.TagSyncStatus.Synchronized;
                        LocalCacheManager.RemoveTagListData(tagListData.DDC_tlist_tagId);
                        // For example, server ID 456 with a cached "456" folds "T1" into "456",
                        // and tagListData then reports "456".
                        tagListData.DDC_tlist_tagId = tagId.ToString();
                        // This is the only save on this branch; the merged record was changed in
                        // place.
                        LocalCacheManager.SaveTaglistAsync();
                    }
                    else
                    {
                        // 取得したタグ情報を登録する

                        // 臨時IDで登録したタグ情報をローカルキャッシュから消す
                        LocalCacheManager.RemoveTagListData(tagListData.DDC_tlist_tagId);

                        // システムタグ処理の管理情報を登録
                        if (true == tagListData.DDC_tlist_IsSystemTag)
                        {
                            // The system tag is registered under the temporary ID, because the
                            // switch to the server ID only happens on the next step.
                            SessionEntity.AddSystemTag(tagListData.DDC_tlist_tagText, tagListData.DDC_tlist_tagId);
                        }

                        // 作成したタグ情報をローカルキャッシュに登録
                        tagListData.DDC_tlist_tagId = tagId.ToString();
                        // The record comes back into the cache under the server ID. Its status is
                        // set to Synchronized only after it has been re-added.
                        LocalCacheManager.AddTagListData(tagListData);

                        // ローカルキャッシュを同期取得後の状態にする
                        tagListData.DDC_tlist_status = DDCCode.TagSyncStatus.Synchronized;
                        // After this save the record has the server ID, the Synchronized status
                        // and its original note links.
                        LocalCacheManager.SaveTaglistAsync();
                    }
                    // Only Normal reaches the final return. Every other case returns or throws on
                    // its own.
                    break;
                // Authentication failure is reported as a result code, not an exception, and the
                // tag stays queued as WaitRegist.
                case RestControle.RestResultType.AuthError :                // REST結果 : 認証エラー
                    // 作成待ち状態に戻す
                    tagListData.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;

                    // キャッシュ保存
                    LocalCacheManager.SaveTaglistAsync();

                    // 戻り便(異常終了:認証エラー)
                    return DDCCode.DataControlResultType.AuthError;

                // Hitting the server's creation limit leaves the tag queued locally as WaitRegist,
                // so it stays in the cache.
                case RestControle.RestResultType.CreateNumLimitError :      // REST結果 : ユーザ制限超過
                    // 作成待ち状態に戻す
                    tagListData.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;

                    // キャッシュ保存
                    LocalCacheManager.SaveTaglistAsync();

                    // 戻り便(異常終了:正常作成上限超過)
                    return DDCCode.DataControlResultType.CreateNumLimitError;

                // Any other result falls back to WaitRegist before throwing, so the tag can be
                // retried later.
                default :
                    // 作成待ち状態に戻す
                    tagListData.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;

                    // キャッシュ保存
                    LocalCacheManager.SaveTaglistAsync();

                    // With no status, a control exception is thrown. With a status, a server
                    // exception carries it. Both use code WDCE0064.
                    if ( null == restResultEntity.Status )                  // ステータスが存在しない場合
                    {
                        // 例外戻し(制御コード例外)
                        throw new DDCControlException("WDCE0064");
                    }

                    // 例外戻し(REST発行由来ステータスコード例外)
                    throw new DDCServerException(restResultEntity.Status, "WDCE0064");
            }

            // 処理終了(正常終了)
            return DDCCode.DataControlResultType.Normal;
        }
        #endregion

        #region 公開メソッド(タグ情報削除)

        /// <summary>タグ情報削除
        /// </summary>
        ///
        /// <param name="tagId">
        /// 対象のタグのID
        /// </param>
        ///
        /// <param name="isOfflineMode">
        /// 削除待ち状態の情報にする
        /// false:プレ削除状態にする
        /// true:指定タグを削除する
        /// </param>
        ///
        /// <returns>
        /// 処理結果
        /// </returns>
        public static DDCCode.DataControlResultType DeleteTagAsync(string tagId, bool isOfflineMode = false)
        {
            // ログインステータスの確認
            UserSettingEntity UserSettingEntity_ = UserSettingManager.GetCurrentUser();
            // DeleteTagAsync checks the login before the cache, which is the opposite order to
            // CreateTagAsync.
            if ( null == UserSettingEntity_ )
            {
                // No claim has been taken yet, so returning here needs no release.
                return DDCCode.DataControlResultType.UnknownUserId;         // ユーザが未ログイン
            }

            // ローカルキャッシュが未作成状態か判定する
            if (false == LocalCacheManager.IsExistTagListCache())
            {
                // Without a tag cache there is nothing to delete or mark, so the method stops
                // before claiming the tag.
                return DDCCode.DataControlResultType.NoneTagCache;          // キャッシュが存在していない
            }

            // 指定したタグのローカルキャッシュが取得できるか判定する
            TagListData TagListData_ = null;
            // False means the tag could not be claimed for update. True with a null record means
            // the tag is not cached. Only the false case skips the finally block, because the try
            // starts after this check.
            if (false == LocalCacheManager.GetUpdateTagListData(tagId, ref TagListData_))
            {
                // The claim is not held here, so ReleaseTagListUpdate must not run on this path.
                return DDCCode.DataControlResultType.UpdateThreadConflict;  // 処理を同時に処理できるスレッドが存在しない
            }

            // ローカルキャッシュのタグ情報管理でタグ情報を自動開放する
            try
            {
                // ローカルキャッシュの存在確認
                if (null == TagListData_)
                {
                    // A missing tag counts as already deleted; the finally block still releases
                    // the claim.
                    return DDCCode.DataControlResultType.Normal;            // タグが存在しないので正常終了
                }

                // システムタグの削除拒否
                if (true == TagListData_.DDC_tlist_IsSystemTag)             // システムタグ判別
                {
                    // System tags are refused before any status change, so their record stays
                    // untouched.
                    return DDCCode.DataControlResultType.SystemTagCanNotDeleted;
                }

                // 同期前か判定する（同期前の場合のみ通る）
                if (true == Numbering.IsTemporaryId(tagId))
                {
                    // ローカルキャッシュからタグIDの情報を削除する
                    LocalCacheManager.RemoveTagListData(tagId);

                    // ローカルキャッシュ内のTAGリスト情報を更新する
                    LocalCacheManager.SaveTaglistAsync();

                    // 処理終了
                    return DDCCode.DataControlResultType.Normal;
                }

                // オフライン
                if ((false == Utility.IsOnline()) ||
                     (true == isOfflineMode))
                {
                    // 削除待ち状態の変更
                    TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.WaitDelete;

                    // キャッシュ保存
                    LocalCacheManager.SaveTaglistAsync();

                    // 処理終了
                    return DDCCode.DataControlResultType.Normal;
                }

                // 削除中状態の変更
                TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.UnderDelete;

                // キャッシュ保存
                LocalCacheManager.SaveTaglistAsync();

                // new REST結果の格納領域
                RestResultEntity restResultEntity = null;

                // 例外発生情報
                Exception exception = null;

                // REST処理実行(タグ情報削除)
                try
                {
                    // タグ情報の削除依頼
                    restResultEntity = RestControle.DDC_REST_deleteTag(TagListData_.DDC_tlist_tagId);
                }
                catch (Exception ex)
                {
                    // As in CreateTagAsync, the exception is kept so the status can fall back to
                    // WaitDelete and be saved before the rethrow.
                    exception = ex;                                         // 発生した例外を記憶
                }

                // REST制御からの発生した例外を発生させるか判別する
                if (null != exception)
                {
                    // 状態を戻す
                    TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.WaitDelete;

                    // キャッシュ保存
                    LocalCacheManager.SaveTaglistAsync();

                    // 例外戻し(REST例外)
                    throw exception;
                }

                // Normal and NoneTarget both end in local removal. Every other result puts the tag
                // back to WaitDelete.
                switch (restResultEntity.Result)
                {
                    // The server accepted the delete, so the record leaves the cache instead of
                    // being marked.
                    case RestControle.RestResultType.Normal :
                    // A tag the server no longer has is treated as deleted, so the local record is
                    // dropped too.
                    case RestControle.RestResultType.NoneTarget :
                        // ローカルキャッシュから該当するタグを削除する

                        LocalCacheManager.RemoveTagListData(tagId);

                        // ローカルキャッシュ内のタグ情報を保存
                        LocalCacheManager.SaveTaglistAsync();
                        // The break leads to the Normal return after the finally block has
                        // released the claim.
                        break;

                    // The tag stays queued as WaitDelete, and UpdateTagAsync retries such tags
                    // before sending a rename.
                    case RestControle.RestResultType.AuthError :            // REST結果 : 認証エラー
                        // タグ削除状態を戻す
                        TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.WaitDelete;

                        // キャッシュ保存
                        LocalCacheManager.SaveTaglistAsync();

                        // 戻り便(異常終了:認証エラー)
                        return DDCCode.DataControlResultType.AuthError;

                    // The tag goes back to WaitDelete before the throw, so it is not left marked
                    // UnderDelete.
                    default:
                        // 状態を戻す
                        TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.WaitDelete;

                        // キャッシュ保存
                        LocalCacheManager.SaveTaglistAsync();

                        // The error code WDCE0065 is shared by both exception kinds on this path.
                        if (null == restResultEntity.Status)
                        {
                            // 例外戻し(制御コード例外)
                            throw new DDCControlException("WDCE0065");
                        }

                        // 例外戻し(REST発行由来ステータスコード例外)
                        throw new DDCServerException(restResultEntity.Status, "WDCE0065");
                }
            }
            finally
            {
                //指定したタグのローカル情報を更新中状態を解除する
                LocalCacheManager.ReleaseTagListUpdate(tagId);
            }

            // 処理終了
            return DDCCode.DataControlResultType.Normal;
        }
        #endregion

        #region 公開メソッド(タグ情報変更)

        /// <summary>タグ情報変更
        /// </summary>
        ///
        /// <param name="tagId">
        /// 対象のタグのID
        /// </param>
        /// <param name="tagText">
        /// 更新するタグ名
        /// </param>
        /// <param name="isOfflineMode">
        /// 更新中状態の情報にする
        /// false:最終更新状態にする
        /// true:指定タグを更新する
        /// </param>
        ///
        /// <returns>
        /// 処理結果
        /// </returns>
        public static DDCCode.DataControlResultType UpdateTagAsync(string tagId, string tagText, bool isOfflineMode = false)
        {
            // ログインステータスの確認
            UserSettingEntity UserSettingEntity_ = UserSettingManager.GetCurrentUser();
            // The login is checked before the claim is taken, so this early return needs no
            // release.
            if ( null == UserSettingEntity_ )
            {
                return DDCCode.DataControlResultType.UnknownUserId;         // ユーザが未ログイン
            }

            // ローカルキャッシュが未作成状態か判定する
            if ( false == LocalCacheManager.IsExistTagListCache() )         // ローカルキャッシュが無い
            {
                // Without a tag cache no claim is taken; the method returns before
                // GetUpdateTagListData.
                return DDCCode.DataControlResultType.NoneTagCache;
            }

            // バイナリからタグキャッシュを取得する
            TagListData TagListData_ = null;

            // 指定したタグのローカル情報が取得できるか判定する
            if(false == LocalCacheManager.GetUpdateTagListData(tagId, ref TagListData_ ))
            {
                // No claim is held when this returns, so the finally block is not entered.
                return DDCCode.DataControlResultType.UpdateThreadConflict;
            }

            // ローカルキャッシュのタグ情報管理でタグ情報を自動開放する
            try
            {
                // キャッシュからバイナリデータを取得する
                TagList TagList_ = LocalCacheManager.GetTagList();

                // 変更テキストが既存と異なるかどうか判別する
                if ( tagText != TagListData_.DDC_tlist_tagText )
                {
                    // ローカルキャッシュ内から判別(削除待ち、削除中を無視して確認)
                    foreach ( string otherTagId in TagList_.DDC_tlist_all_get_tagIds() )
                    {
                        // The duplicate check runs only when the text actually changes. A live tag
                        // with the same text refuses the rename, but tags in WaitDelete or
                        // UnderDelete are ignored. For example, renaming to "B" is refused while
                        // another tag "B" is Synchronized, and allowed while it is WaitDelete.
                        if ( tagText                                    == TagList_.DDC_tlist_get_tag( otherTagId ).DDC_tlist_tagText &&
                             tagId                                      != TagList_.DDC_tlist_get_tag( otherTagId ).DDC_tlist_tagId   &&
                             TagList_.DDC_tlist_get_tag( otherTagId ).DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete             &&
                             TagList_.DDC_tlist_get_tag( otherTagId ).DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete           )
                        {
                            // 指定したテキストが存在したので作成を拒否する
                            return DDCCode.DataControlResultType.AlreadyRegistered;
                        }
                    }

                    // Renaming away from the favorite text clears the flag, and renaming to it
                    // sets the flag. A rename between two other texts leaves the flag unchanged.
                    string favoriteTagText = DDCCode.GetFavoriteTagText();
                    // 変更したテキストか変更前のテキストがお気に入りタグのテキストかで、
                    // お気に入りタグかどうか判断する
                    if (TagListData_.DDC_tlist_tagText == favoriteTagText)
                    {
                        // The old text equalled the favorite text and the new text differs, so the
                        // tag stops being the favorite one.
                        TagListData_.DDC_tlist_isFavoriteTag = false; // テキストが変わるとシステムタグではなくなる
                    }
                    else if (tagText == favoriteTagText)
                    {
                        // The new text matches the favorite text, so this tag becomes the favorite
                        // tag from now on.
                        TagListData_.DDC_tlist_isFavoriteTag = true;  // テキストが変わるとシステムタグとして扱う
                    }
                }

                // 同期前か判定する(同期前の場合は作成に処理を移動する)
                if ( Numbering.IsTemporaryId( tagId ) )
                {
                    // 更新タグ情報の更新
                    TagListData_.DDC_tlist_tagText = tagText;

                    // タグの作成を行う
                    TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;

                    // キャッシュ保存
                    LocalCacheManager.SaveTaglistAsync();

                    // タグの作成に処理を移動
                    return CreateTagAsync(TagListData_, false);
                }

                // オフライン
                if ( ( false == Utility.IsOnline() ) ||
                     ( true == isOfflineMode )        )
                {
                    // 更新タグ情報の更新
                    TagListData_.DDC_tlist_tagText = tagText;
                    // The new text is kept locally as WaitUpdate. The next online CreateTagAsync
                    // call sends it through this method.
                    TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.WaitUpdate;

                    // キャッシュ保存
                    LocalCacheManager.SaveTaglistAsync();

                    // 処理終了
                    return DDCCode.DataControlResultType.Normal;
                }

                // 削除待ちの項目を抜き出す
                var waitDeleteTagIds = from item in LocalCacheManager.GetTagList().GetInternalTagData().Values
                                where DDCCode.TagSyncStatus.WaitDelete == item.DDC_tlist_status
                                select item.DDC_tlist_tagId;
                // Pending deletes go to the server first. Each DeleteTagAsync call claims its own
                // tag, and the first failure returns that result with this tag's text and status
                // unchanged.
                if ( 0 < waitDeleteTagIds.Count() )
                {
                    // リストの内容を固定化する
                    foreach ( string waitDeleteTagId in waitDeleteTagIds.ToArray() )
                    {
                        // 削除処理
                        DDCCode.DataControlResultType result = DeleteTagAsync( waitDeleteTagId, false );

                        // タグ情報の削除に失敗した場合
                        if ( DDCCode.DataControlResultType.Normal != result )
                        {
                            // キャッシュからタグ情報を消さない
                            return result;
                        }
                    }
                }

                // 更新中状態の変更
                TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.UnderUpdate;

                // キャッシュ保存
                LocalCacheManager.SaveTaglistAsync();

                // new REST結果の格納領域
                RestResultEntity restResultEntity = null;

                // 例外発生情報
                Exception exception = null;

                // REST処理実行(タグ情報更新)
                try
                {
                    // タグ情報の更新依頼
                    restResultEntity = RestControle.DDC_REST_updateTag( tagId, tagText );
                }
                catch ( Exception ex )
                {
                    // The exception is kept so the status can go back to WaitUpdate and be saved
                    // before the rethrow.
                    exception = ex;                                         // 発生した例外を記憶
                }

                // タグ情報の更新に失敗した場合は状態を更新待ちに戻す
                if ( null != exception )
                {
                    // 状態を戻す
                    TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.WaitUpdate;

                    // キャッシュ保存
                    LocalCacheManager.SaveTaglistAsync();

                    // 例外戻し(REST例外)
                    throw exception;
                }

                // Only Normal writes the new text at once. NoneTarget writes it and hands off to
                // creation, while RegistedTagText returns without writing it.
                switch ( restResultEntity.Result )
                {
                    // The server accepted the rename, so only now does the cached text change.
                    case RestControle.RestResultType.Normal :               // REST結果 : 正常
                        // ローカルキャッシュを更新する
                        TagListData_.DDC_tlist_tagText = tagText;
                        // The text is applied only after the server accepts it. On the other
                        // failure paths the old text stays in the cache.
                        TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.Synchronized;

                        // キャッシュ保存
                        LocalCacheManager.SaveTaglistAsync();

                        // The break leads to the final Normal return after the finally block
                        // releases the claim.
                        break;

                    // The new text is not stored on this path; the tag goes back to WaitUpdate
                    // with its old text.
                    case RestControle.RestResultType.AuthError :            // REST結果 : 認証エラー
                        // 更新状態に戻す
                        TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.WaitUpdate;

                        // キャッシュ保存
                        LocalCacheManager.SaveTaglistAsync();

                        // 戻り便(異常終了:認証エラー)
                        return DDCCode.DataControlResultType.AuthError;

                    // The server has no such tag, so it is re-created with the new text. On
                    // success, CreateTagAsync removes the old ID's entry and re-adds the record
                    // under the ID the server returns.
                    case RestControle.RestResultType.NoneTarget :

                        // 作成待ち状態にする
                        TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.WaitRegist;

                        // キャッシュ保存
                        LocalCacheManager.SaveTaglistAsync();

                        // 更新中タグ情報の更新
                        TagListData_.DDC_tlist_tagText = tagText;

                        // 更新対象が存在しなかったので、作成処理に委譲する
                        return CreateTagAsync( TagListData_, false );

                    // The server already holds this text, so the tag is marked Synchronized
                    // without taking the new text locally, and TagConflict is returned.
                    case RestControle.RestResultType.RegistedTagText :

                        // サーバと値が同じになってしまっているので同期完了状態で戻す
                        TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.Synchronized;

                        // キャッシュ保存
                        LocalCacheManager.SaveTaglistAsync();

                        // 戻り便(別のデバイスがタグを更新)
                        return DDCCode.DataControlResultType.TagConflict;

                    // Unknown results go back to WaitUpdate, keeping the rename queued for a later
                    // attempt.
                    default:
                        // 状態を戻す
                        TagListData_.DDC_tlist_status = DDCCode.TagSyncStatus.WaitUpdate;

                        // キャッシュ保存
                        LocalCacheManager.SaveTaglistAsync();

                        // The error code WDCE0066 is shared by both exception kinds on this path.
                        if ( null == restResultEntity.Status )
                        {
                            // 例外戻し(制御コード例外)
                            throw new DDCControlException("WDCE0066");
                        }

                        // 例外戻し(REST発行由来ステータスコード例外)
                        throw new DDCServerException(restResultEntity.Status, "WDCE0066");
                }
            }
            finally
            {
                //指定したタグのローカル情報を更新中状態を解除する
                LocalCacheManager.ReleaseTagListUpdate( tagId );
            }

            // Only the Normal case reaches this line.
            return DDCCode.DataControlResultType.Normal;
        }

        #endregion

        #region 公開メソッド(指定ノートブック配下関連タグ設定)

        /// <summary>指定ノートブック配下関連タグ設定
        /// </summary>
        ///
        /// <param name="noteData">
        /// タグを操作するノートの情報
        /// </param>
        /// <param name="temporaryId">
        /// 追加中ノートブックの一時IDが存在する場合に作成する
        /// </param>
        ///
        /// <returns>
        /// 処理続行継続判断
        /// </returns>
        public static bool UpdateTagListIndexMultiAsync(NoteData noteData, string temporaryId = null)
        {
            // ノートブックの一時IDが指定されているか判定する
            string noteBookID = (null == temporaryId) ? noteData.DDC_note_notebookId : temporaryId;

            // 変更データが存在するかどうかの判断欄
            bool isEdit = false;

            // ノートブック配下の各タグをTAGリストに書き込む
            foreach (string tag_id in noteData.DDC_note_noteTags)
            {
                // 指定したタグのローカル情報が取得できるか判定する
                TagListData TagListData_ = null;
                // A claim failure stops at once. Links already changed for earlier tags stay in
                // memory, but no save is requested.
                if (!LocalCacheManager.GetUpdateTagListData(tag_id, ref TagListData_))
                {
                    return false;
                }

                // 指定したタグが存在しない場合は更新中状態を解除して次へ
                if (null == TagListData_)
                {
                    // The loop has no try/finally, so every path through the body releases the
                    // claim by hand.
                    LocalCacheManager.ReleaseTagListUpdate(tag_id);
                    // Tags the cache does not know are skipped; only cached tags get links.
                    continue;
                }

                // ノートが関連付けられているかを探す
                TagUseNoteData TagUseNoteData_ 
                                = TagListData_.DDC_tlist_get_TagUseNoteData(noteData.DDC_note_drawerId, 
                                                                            noteData.DDC_note_binderId, 
                                                                            noteBookID);

                // 関連付けられていた場合
                if (TagUseNoteData_ != null)
                {
                    // ノートブックIDが一時IDだった場合、ノートブックIDを書き換える
                    if (TagUseNoteData_.NotebookId != noteData.DDC_note_notebookId)
                    {
                        // A link stored under the temporary notebook ID is rewritten to the real
                        // one. For example, drawer D, binder B, notebook "T9" becomes D, B, "N42".
                        TagUseNoteData_.NotebookId = noteData.DDC_note_notebookId;
                        // Marking the change makes the single save at the end run.
                        isEdit = true;
                    }
                }
                else
                // 関連付けられていない場合
                {
                    // 新規のTAGUseNoteDataを生成して、ノートの情報を作る
                    TagUseNoteData_ = new TagUseNoteData();
                    {
                        // New links always use the note's real notebook ID, never temporaryId.
                        TagUseNoteData_.DrawerID = noteData.DDC_note_drawerId;
                        TagUseNoteData_.BinderId = noteData.DDC_note_binderId;
                        // The triple is filled in before the link is added to the tag's list.
                        TagUseNoteData_.NotebookId = noteData.DDC_note_notebookId;

                        // 追加する
                        TagListData_.DDC_tlist_add_TagUseNoteData(TagUseNoteData_);
                        // Saving is deferred to the end so that any number of tags cost one save
                        // request.
                        isEdit = true;
                    }
                }

                //指定したタグのローカル情報を更新中状態を解除する
                LocalCacheManager.ReleaseTagListUpdate(tag_id);
            }


            // タグリスト内の削除対象のタグを抽出する
            // 下記項目を条件に「削除対象のノート配下タグIDリスト」作る
            // ・削除待ち・削除中以外のタグ
            // ・ノートが所持しているタグＩＤリストに含まれないタグＩＤ
            // ・「削除対象のノート情報」で保持している「ドロワーID, バインダID, ノートブックＩＤ」と合致するタグＩＤリスト情報
            var removeValue = from item in LocalCacheManager.GetTagList().GetInternalTagData().Values
                              where item.DDC_tlist_status != DDCCode.TagSyncStatus.WaitDelete &&
                                    item.DDC_tlist_status != DDCCode.TagSyncStatus.UnderDelete &&
                                    noteData.DDC_note_noteTags.Contains(item.DDC_tlist_tagId) == false &&
                                    (item.DDC_tlist_get_TagUseNoteData(noteData.DDC_note_drawerId,
                                                                       noteData.DDC_note_binderId,
                                                                       noteData.DDC_note_notebookId) != null ||
                                     null != item.DDC_tlist_get_TagUseNoteData(noteData.DDC_note_drawerId,
                                                                       noteData.DDC_note_binderId,
                                                                       temporaryId))
                              select item.DDC_tlist_tagId;

            // タグの使用ファイル配下削除対象のファイルＩＤ情報を削除する。
            foreach (string tagId in removeValue)
            {

                // 指定したタグのローカル情報が取得できるか判定する
                TagListData TagListData_ = null;
                // A tag is stale when it is live, is not in the note's tag list, and is linked to
                // this note under the real or the temporary notebook ID. A claim failure here
                // returns false without saving.
                if (!LocalCacheManager.GetUpdateTagListData(tagId, ref TagListData_))
                {
                    return false;
                }

                // Both the real-ID and the temporary-ID link are removed, because the query
                // accepts a match on either one.
                TagListData_.DDC_tlist_remove_TagUseNoteData(noteData.DDC_note_drawerId,
                                                             noteData.DDC_note_binderId,
                                                             noteData.DDC_note_notebookId );

                // This covers links made while the notebook still had only its temporary ID.
                TagListData_.DDC_tlist_remove_TagUseNoteData(noteData.DDC_note_drawerId,
                                                             noteData.DDC_note_binderId,
                                                             temporaryId);

                //指定したタグのローカル情報を更新中状態を解除する
                LocalCacheManager.ReleaseTagListUpdate(tagId);

                // Each stale tag counts as an edit, so the save below runs even if only removals
                // happened.
                isEdit = true;
            }

            // The cache is saved only when a link was added, renamed or removed.
            if (isEdit == true)
            {
                // TAGのキャッシュを保存する
                LocalCacheManager.SaveTaglistAsync();
            }

            // True tells the caller to go on; false above means a tag could not be claimed.
            return (true);
        }
        #endregion

        #region 公開メソッド(指定タグ配下関連付けノート配下の追加)

        /// <summary>指定タグ配下関連付けノート配下の追加
        /// </summary>
        ///
        /// <param name="noteData">
        /// タグを操作するノートの情報
        /// </param>
        ///
        /// <param name="tagId">
        /// 関連するタグのID
        /// </param>
        ///
        /// <param name="isEdit">
        /// 編集したかを判定する
        /// </param>
        ///
        public static bool AddTagListIndexSingle(NoteData noteData, string tagId, out bool isEdit)
        {
            // The out parameter must be set before the early return on a claim failure.
            isEdit = false;

            // 指定したタグのローカル情報が取得できるか判定する
            TagListData TagListData_ = null;
            // A false result means the tag is claimed elsewhere. The caller gets false and the
            // link is not added.
            if(false == LocalCacheManager.GetUpdateTagListData(tagId, ref TagListData_))
            {
                // No claim is held, so this return bypasses the finally release.
                return false;
            }

            // ローカルキャッシュのタグ情報管理でタグ情報を自動開放する
            try
            {
                // 指定したタグが存在しない場合はそのまま戻す
                if (null == TagListData_)
                {
                    // An unknown tag is not an error; the caller is told to go on, and isEdit
                    // stays false.
                    return true;
                }

                // ノートが関連付けられているかを探す
                TagUseNoteData TagUseNoteData_ = TagListData_.DDC_tlist_get_TagUseNoteData(noteData.DDC_note_drawerId, 
                                                                                           noteData.DDC_note_binderId, 
                                                                                           noteData.DDC_note_notebookId);

                // 関連付けられていない場合
                if (TagUseNoteData_ == null)
                {
                    // 新規のTAGUseNoteDataを生成して、ノートの情報を作る
                    {
                        // A link is added only when this drawer, binder and notebook triple is
                        // missing, so repeated calls add no duplicates.
                        TagUseNoteData_ = new TagUseNoteData();
                        TagUseNoteData_.DrawerID = noteData.DDC_note_drawerId;
                        TagUseNoteData_.BinderId = noteData.DDC_note_binderId;
                        // The note's current notebook ID is used here; this method has no
                        // temporary-ID handling.
                        TagUseNoteData_.NotebookId = noteData.DDC_note_notebookId;

                        // 追加する
                        TagListData_.DDC_tlist_add_TagUseNoteData(TagUseNoteData_);
                        // No save is requested here. The caller can use isEdit to decide whether
                        // to save the tag list.
                        isEdit = true;
                    }
                }
            }
            finally
            {
                //指定したタグのローカル情報を更新中状態を解除する
                LocalCacheManager.ReleaseTagListUpdate(tagId);
            }

            // 処理を継続
            return true;
        }
        #endregion

        #region 公開メソッド(指定タグ配下関連付けノート配下の初期化)

        /// <summary>指定タグ配下関連付けノート配下の初期化
        /// </summary>
        ///
        /// <param name="noteList">
        /// 表示しているノートブックリスト
        /// </param>
        ///
        /// <param name="tagId">
        /// 関連するタグのID
        /// </param>
        ///
        public static bool ResetTagListIndexAsync(List<NotebookListData> noteList, string tagId)
        {
            // ノート無しか判定する
            if(noteList.Count == 0)
            {
                // An empty notebook list returns before the claim, and the tag's existing links
                // are kept instead of being cleared.
                return true;
            }


            // 関連付け方法の確認
            // 指定したタグのローカル情報が取得できるか判定する
            TagListData TagListData_ = null;
            // When the tag cannot be claimed, nothing is cleared or rebuilt, and false is
            // returned.
            if(false == LocalCacheManager.GetUpdateTagListData(tagId, ref TagListData_))
            {
                // No claim is held here, so the finally block that releases it is never entered.
                return false;
            }

            // ローカルキャッシュのタグ情報管理でタグ情報を自動開放する
            try
            {
                // 指定したタグが存在しない場合はそのまま戻す
                if (null == TagListData_)
                {
                    // Returning inside the try skips the save below, while the finally block still
                    // releases the claim.
                    return true;
                }

                // 関連しているすべてのIDを削除する
                TagListData_.DDC_tlist_removeAll_TagUseNoteData();

                // 関連するノートをすべて追加する
                string drawerId  = LocalCacheManager.DrawerId;
                // The drawer and binder come from the cache's current values and are the same for
                // every rebuilt link. Only the notebook ID varies per entry.
                string binderId  = LocalCacheManager.BinderId;

                // The links are replaced wholesale. For example, three listed notebooks leave
                // exactly three links, however many there were before.
                foreach (NotebookListData noteBookListData in noteList)
                {
                    // Each notebook gets its own new link object, which is added straight to the
                    // tag.
                    var tagUseNoteData = new TagUseNoteData();
                    {
                        tagUseNoteData.DrawerID  = drawerId;
                        tagUseNoteData.BinderId  = binderId;
                        tagUseNoteData.NotebookId = noteBookListData.DDC_nlist_notebookId;
                        // The link list was emptied just before this loop, so no duplicate check
                        // is needed here.
                        TagListData_.DDC_tlist_add_TagUseNoteData(tagUseNoteData);
                    }
                }
            }
            finally
            {
                //指定したタグのローカル情報を更新中状態を解除する
                LocalCacheManager.ReleaseTagListUpdate(tagId);
            }

            // TAGのキャッシュを保存する
            LocalCacheManager.SaveTaglistAsync();

            // The cache save is requested after the claim is released, and only when the tag
            // existed.
            return true;
        }
        #endregion

        #region 補助メソッド

        #region 公開メソッド(指定ノート配下のタグ関連付け情報の解除)

        /// <summary>指定ノート配下のタグ関連付け情報の解除
        /// </summary>
        ///
        /// <param name="noteData">
        /// 処理対象のノート情報
        /// </param>
        ///
        /// <param name="tagId">
        /// 解除するタグのID
        /// </param>
        ///
        public static bool RemoveTagListIndexSingleAsync(NoteData noteData, string tagId)
        {
            // 指定したタグのローカル情報が取得できるか判定する
            TagListData TagListData_ = null;
            // A claim failure returns false without touching the tag's links.
            if(false == LocalCacheManager.GetUpdateTagListData(tagId, ref TagListData_))
            {
                // No claim was taken, so this return skips the finally block.
                return false;
            }

            // ローカルキャッシュのタグ情報管理でタグ情報を自動開放する
            try
            {
                // 指定したタグが存在しない場合はそのまま戻す
                if (null == TagListData_)
                {
                    // A missing tag counts as done. This method never requests a save itself; the
                    // caller must do that after removing links.
                    return true;
                }

                // TagListData_ から該当ノートの関連付け情報を削除する。
                TagListData_.DDC_tlist_remove_TagUseNoteData(noteData.DDC_note_drawerId, 
                                                             noteData.DDC_note_binderId, 
                                                             noteData.DDC_note_notebookId );
            }
            finally
            {
                //指定したタグのローカル情報を更新中状態を解除する
                LocalCacheManager.ReleaseTagListUpdate(tagId);
            }

            // 問題がなければ処理を継続
            return true;
        }
        #endregion


        #region 公開メソッド(指定ノート配下のタグ関連付け情報全体の解除)

        /// <summary>指定ノート配下のタグ関連付け情報全体の解除
        /// </summary>
        ///
        /// <param name="notebookId">
        /// 処理対象のノートブックのID
        /// </param>
        ///
        /// <param name="isIgnoreError">
        /// true：エラー発生しても処理を止めない
        /// false：エラー発生したら処理を止める
        /// </param>
        ///
        /// <returns>
        /// true：成功、false：失敗
        /// </returns>
        public static bool RemoveTagListIndexMultiAsync(string notebookId, bool isIgnoreError)
        {
            // 取得したキャッシュを確認する
            NoteData noteData = LocalCacheManager.LoadNotebookDataAsync(notebookId);
            // A notebook with no cached data has no links to remove, which counts as success.
            if (null == noteData)
            {
                return true;
            }

            // 戻り便の初期化
            bool returnValue = true;                                    // 処理結果(正常)
            // isCommit becomes true only when some tag actually lost a link, so an unchanged list
            // is not saved.
            bool isCommit    = false;

            // ノートブック配下の各タグをTAGリストから削除する
            foreach (string tagId in noteData.DDC_note_noteTags)
            {
                // 指定したタグのローカル情報を取得する
                TagListData TagListData_ = null;
                // With isIgnoreError true, the failure is remembered and the loop moves on to the
                // next tag. With it false, the method returns at once without saving any removals
                // already made.
                if(false == LocalCacheManager.GetUpdateTagListData(tagId, ref TagListData_))
                {
                    // 処理結果を異常に変更
                    returnValue = false;

                    // 異常を許容せず、処理を中断している場合
                    if (isIgnoreError == false)
                    {
                        // This return skips the save below even if isCommit is already true.
                        return false;
                    }

                    // 取得できなかったタグは解除せずに次へ
                    continue;
                }

                // ローカルキャッシュのタグ情報管理でタグ情報を自動開放する
                try
                {
                    // 指定したタグが存在しない場合は行データを更新しない
                    if (null == TagListData_)
                    {
                        // continue inside try still runs the finally block, so the claim is
                        // released for unknown tags too.
                        continue;
                    }

                    // 指定したタグのTAGリスト内の情報を書き換える。
                    if (0 < TagListData_.DDC_tlist_remove_TagUseNoteData(noteData.DDC_note_drawerId, 
                                                                         noteData.DDC_note_binderId, 
                                                                         noteData.DDC_note_notebookId))
                    {
                        // A positive count from the removal means the tag changed. For example,
                        // two tags each losing one link lead to one save.
                        isCommit = true;
                    }
                }
                finally
                {
                    // 指定したタグのローカル情報を更新中状態を解除する
                    LocalCacheManager.ReleaseTagListUpdate(tagId);
                }
            }

            // When isIgnoreError is true, a save still happens after skipped tags, and the method
            // returns false.
            if ( true == isCommit )
            {
                // TAGのキャッシュを保存する
                LocalCacheManager.SaveTaglistAsync();
            }

            // 戻り便
            return returnValue;
        }
        #endregion
        #endregion
    }
    #endregion
}
