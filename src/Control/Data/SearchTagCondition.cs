/*
 * Holds a tag search: drawer and binder IDs, a branch value that starts as AndCondition, and a
 * list of tag IDs. GetParameter writes the type name, drawer, binder, the branch as its integer
 * value, then one field per tag, all tab-separated. SetParameter reads the same layout and treats
 * every field after the type name as optional.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
    /// <summary>
    /// タグ一覧検索条件クラス
    /// </summary>
    public class SearchTagCondition : AbstractSearchCondition
    {
        /// <summary>
        /// ドロワー ID
        /// </summary>
        private string _DrawerId;
        /// <summary>
        /// バインダー ID
        /// </summary>
        private string _BinderId;
        /// <summary>
        /// タグIDリスト
        /// </summary>
        private List<string> _TagIdList = new List<string>(10);
        /// <summary>
        /// 条件分岐
        /// </summary>
        private DDCCode.TagSearchCondBranchType _ConditionBranch = DDCCode.TagSearchCondBranchType.AndCondition;

        /// <summary>
        /// タグID取得
        /// </summary>
        public List<string> TagIdList
        {
            get {return _TagIdList;}
        }
        /// <summary>
        /// タグIDリストに追加する
        /// </summary>
        /// <param name="tagId"></param>
        /// <returns></returns>
        public bool AddTagList(string tagId,bool isCheckLimit = true)
        {
            // With the limit check on, an eleventh tag is refused with false, even if it is null
            // or already present. Otherwise a null or duplicate tag is skipped but still reports
            // true.
            if (isCheckLimit && 10 == _TagIdList.Count)
                return false;
            if (tagId == null)
                return true;
            if (_TagIdList.Contains(tagId))
                return true;
            _TagIdList.Add(tagId);
            return true;
        }
        /// <summary>
        /// ドロワー ID取得、設定
        /// </summary>
        public string DrawerId
        {
            get
            {
                // Returns the stored ID only when it parses as an Int32: "12" gives "12", while
                // "abc" or "3000000000" give null, as does an empty value.
                if (_DrawerId == null || _DrawerId.Length == 0)
                    return null;
                int i;
                if (Int32.TryParse(_DrawerId, out i))
                    return _DrawerId;
                return null;
            }
            set { _DrawerId = value; }
        }
        /// <summary>
        /// バインダー ID取得、設定
        /// </summary>
        public string BinderId
        {
            get
            {
                if (_BinderId == null || _BinderId.Length == 0)
                    return null;
                int i;
                if (Int32.TryParse(_BinderId, out i))
                    return _BinderId;
                return null;
            }
            set { _BinderId = value; }
        }
        /// <summary>
        /// 条件分岐 取得、設定
        /// </summary>
        public DDCCode.TagSearchCondBranchType ConditionBranch
        {
            get { return _ConditionBranch; }
            set { _ConditionBranch = value; }
        }

        /// <summary>
        /// パラメータ情報取得
        /// </summary>
        /// <returns>パラメータ情報</returns>
        public override string GetParameter()
        {
            // The branch field is written as the enum's integer value, which SetParameter reads
            // back with int.Parse.
            StringBuilder result = new StringBuilder();
            result.Append(this.GetType().FullName);
            result.Append('\t');
            //ドロワー ID
            result.Append((_DrawerId == null) ? "" : _DrawerId);
            result.Append('\t');
            //バインダー ID
            result.Append((_BinderId == null) ? "" : _BinderId);
            result.Append('\t');
            //条件分岐
            result.Append((int)_ConditionBranch);
            //タグID
            foreach(string id in _TagIdList)
            {
                // Each tag adds its own leading tab, so with no tags the string ends right after
                // the branch field.
                result.Append('\t');
                result.Append(id);
            }
            return result.ToString();
        }

        /// <summary>
        /// パラメータの設定
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <returns>パラメータの設定に成功した場合true、失敗した場合false</returns>
        public override bool SetParameter(string param)
        {
            //引数チェック
            if (param == null)
                throw new ArgumentNullException();
            // There is no split limit here, so every field from the fifth onward becomes a tag ID.
            // Missing trailing fields leave the current drawer, binder and branch values as they
            // are.
            String[] _param = param.Split(new char[] { '\t' });
            //要素が無い場合設定失敗
            if (_param == null || _param.Length == 0)
                return false;
            //パラメータの設定
            //クラス名
            //0番目は、型
            if (_param[0] != this.GetType().FullName)
                return false;
            //ドロワー ID
            if(2 <= _param.Length)
                _DrawerId = _param[1];
            //バインダー ID
            if (3 <= _param.Length)
                _BinderId = _param[2];
            //条件分岐
            if (4 <= _param.Length)
                _ConditionBranch = (DDCCode.TagSearchCondBranchType) int.Parse(_param[3]);
            //タグID
            if (5 <= _param.Length)
            {
                // The list is replaced only when at least one tag field exists, so a string
                // written with no tags keeps the tags already held. A replaced list skips the
                // 10-tag limit and the duplicate check.
                _TagIdList = new List<string>();
                for (int i = 4; i < _param.Length; i++)
                {
                    _TagIdList.Add(_param[i]);
                }
            }
            return true;
        }
    }
}
