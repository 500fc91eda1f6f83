/*
 * Holds the filters for a notebook list search: drawer and binder IDs, a title, and from/to text
 * for creation, update and reference dates. Every getter except DrawerId and BinderId returns null
 * when the stored value is null or empty, so callers can treat "" and null alike as no filter.
 * GetParameter and SetParameter turn the nine fields into and out of one tab-separated string
 * headed by the class's full type name, and the two must use the same field order. Date values are
 * kept as plain strings and never parsed or checked.
 */
using System;
using System.Text;
using Pelvitia.MyCloudBoard.Device.Desktop.Control;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
    /// <summary>
    /// 電子野帳一覧検索指定情報
    /// </summary>
    public class SearchNotebookCondition : AbstractSearchCondition
    {
        /// <summary>
        /// id情報（ドロアー）
        /// </summary>
        private string _DrawerId;
        /// <summary>
        /// id情報（バインダー）
        /// </summary>
        private string _BinderId;
        /// <summary>
        /// 電子野帳名
        /// </summary>
        private string _NotebookTitle;
        /// <summary>
        /// 作成日（開始）
        /// </summary>
        private string _CreateDateFrom;
        /// <summary>
        /// 作成日（終了）
        /// </summary>
        private string _CreateDateTo;
        /// <summary>
        /// 更新日（開始）
        /// </summary>
        private string _UpdateDateFrom;
        /// <summary>
        /// 更新日（終了）
        /// </summary>
        private string _UpdateDateTo;
        /// <summary>
        /// 参照日（開始）
        /// <summary>
        private string _ReferenceDateFrom;
        /// <summary>
        /// 参照日（終了）
        /// <summary>
        private string _ReferenceDateTo;

        /// <summary>
        /// id情報（ドロアー）取得、設定
        /// </summary>
        public string DrawerId
        {
            // Unlike the other filters, DrawerId and BinderId return an empty string as it is,
            // without turning it into null.
            get { return _DrawerId; }
            set { _DrawerId = value; }
        }
        /// <summary>
        /// id情報（バインダー）取得、設定
        /// </summary>
        public string BinderId
        {
            get { return _BinderId; }
            set { _BinderId = value; }
        }
        /// <summary>
        /// 電子野帳名取得、設定
        /// </summary>
        public string NotebookTitle
        {
            get
            {
                // Empty text is reported as null. For example, after SetParameter reads an empty
                // title field, the stored value is "" and this getter returns null.
                if (_NotebookTitle == null || _NotebookTitle.Length == 0)
                    return null;
                return _NotebookTitle;
            }
            set { _NotebookTitle = value; }
        }
        /// <summary>
        /// 作成日（開始）取得、設定
        /// </summary>
        public string CreateDateFrom
        {
            get
            {
                // Same empty-to-null rule as NotebookTitle; no date format is checked here or in
                // the other date getters.
                if (_CreateDateFrom == null || _CreateDateFrom.Length == 0)
                    return null;
                return _CreateDateFrom;
            }
            set { _CreateDateFrom = value; }
        }
        /// <summary>
        /// 作成日（終了）取得、設定
        /// </summary>
        public string CreateDateTo
        {
            get
            {
                if (_CreateDateTo == null || _CreateDateTo.Length == 0)
                    return null;
                return _CreateDateTo;
            }
            set { _CreateDateTo = value; }
        }
        /// <summary>
        /// 更新日（開始）取得、設定
        /// </summary>
        public string UpdateDateFrom
        {
            get
            {
                if (_UpdateDateFrom == null || _UpdateDateFrom.Length == 0)
                    return null;
                return _UpdateDateFrom;
            }
            set { _UpdateDateFrom = value; }
        }
        /// <summary>
        /// 更新日（終了）取得、設定
        /// </summary>
        public string UpdateDateTo
        {
            get
            {
                if (_UpdateDateTo == null || _UpdateDateTo.Length == 0)
                    return null;
                return _UpdateDateTo;
            }
            set { _UpdateDateTo = value; }
        }
        /// <summary>
        /// 参照日（開始）取得、設定
        /// <summary>
        public string ReferenceDateFrom
        {
            get
            {
                if (_ReferenceDateFrom == null || _ReferenceDateFrom.Length == 0)
                    return null;
                return _ReferenceDateFrom;
            }
            set { _ReferenceDateFrom = value; }
        }
        /// <summary>
        /// 参照日（終了）取得、設定
        /// <summary>
        public string ReferenceDateTo
        {
            get
            {
                if (_ReferenceDateTo == null || _ReferenceDateTo.Length == 0)
                    return null;
                return _ReferenceDateTo;
            }
            set { _ReferenceDateTo = value; }
        }

        /// <summary>
        /// パラメータ情報取得
        /// </summary>
        /// <returns></returns>
        public override string GetParameter()
        {
            // Builds ten tab-separated fields: the full type name followed by the nine raw fields,
            // with null written as an empty field. For example, a condition with only BinderId "5"
            // set gives the type name, an empty field, "5", and seven more empty fields, joined by
            // nine tabs.
            StringBuilder result = new StringBuilder();
            result.Append(this.GetType().FullName);
            result.Append('\t');
            // The raw fields are read here rather than the properties, so empty and null both come
            // out as an empty field.
            result.Append((_DrawerId == null) ? "" : _DrawerId);
            result.Append('\t');
            result.Append((_BinderId == null) ? "" : _BinderId);
            result.Append('\t');
            result.Append((_NotebookTitle == null) ? "" : _NotebookTitle);
            result.Append('\t');
            result.Append((_CreateDateFrom == null) ? "" : _CreateDateFrom);
            result.Append('\t');
            result.Append((_CreateDateTo == null) ? "" : _CreateDateTo);
            result.Append('\t');
            result.Append((_UpdateDateFrom == null) ? "" : _UpdateDateFrom);
            result.Append('\t');
            result.Append((_UpdateDateTo == null) ? "" : _UpdateDateTo);
            result.Append('\t');
            result.Append((_ReferenceDateFrom == null) ? "" : _ReferenceDateFrom);
            result.Append('\t');
            result.Append((_ReferenceDateTo == null) ? "" : _ReferenceDateTo);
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
            // The count of 10 caps the split, so any extra tabs stay inside the last field,
            // ReferenceDateTo, instead of producing more elements. If the first element is not
            // this instance's full type name, false is returned before any field is touched.
            // Otherwise fields are assigned by position in the order GetParameter writes them.
            string[] _param = param.Split(new char[] { '\t' }, 10, StringSplitOptions.None);
            //要素が無い場合設定失敗
            if (_param == null || _param.Length == 0)
                return false;
            //パラメータの設定
            //クラス名
            //0番目は、型
            if (_param[0] != this.GetType().FullName)
                return false;
            //id情報（ドロアー）
            //1番目は、drawerId
            _DrawerId = _param[1];
            //id情報（バインダー）
            //2番目は、binderId
            _BinderId = _param[2];
            //電子野帳名
            //3番目は、notebookTitle
            _NotebookTitle = _param[3];
            //作成日（開始）
            //4番目は、createDateFrom
            _CreateDateFrom = _param[4];
            //作成日（終了）
            //5番目は、createDateTo
            _CreateDateTo = _param[5];
            //更新日（開始）
            //6番目は、updateDateFrom
            _UpdateDateFrom = _param[6];
            //更新日（終了）
            //7番目は、updateDateTo
            _UpdateDateTo = _param[7];
            //参照日（開始）
            //8番目は、referenceDateFrom
            _ReferenceDateFrom = _param[8];
            //参照日（終了）
            //9番目は、referenceDateTo
            _ReferenceDateTo = _param[9];

            return true;
        }
    }
}
