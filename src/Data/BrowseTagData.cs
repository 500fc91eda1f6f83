/*
 * Plain holder for one tag in a browse list, with its ID, name, notebook count and flags, plus
 * read-only labels built from the name and count. It has no change notification, so the labels
 * reflect the fields at the moment they are read.
 */
using System;
using System.Linq;
using System.Text;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using System.Windows;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using Pelvitia.MyCloudBoard.Device.Desktop.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data
{
    public class BrowseTagData
    {
        //タグID
        private String _TagId = String.Empty;
        public String TagId {
            get{ return _TagId; }
            set { _TagId = value; }
        }
        //タグ名
        private String _TagText = String.Empty;
        public String TagText 
        {
            get { return _TagText; }
            set { _TagText = value; }
        }
        //ノート数
        private int _NotebookNum = -1;
        /// <summary>
        /// A negative count, including the default -1, hides the count in ViewLabel and NumLabel;
        /// zero is still shown, as "(0)".
        /// </summary>
        public int NotebookNum 
        {
            get { return _NotebookNum; }
            set { _NotebookNum = value; }
        }
        //編集可否フラグ
        private bool _IsEditable = true;
        public bool IsEditable 
        {
            get { return _IsEditable; }
            set { _IsEditable = value; }
        }
        //システム管理タグ
        private bool _IsSystemTag = false;
        public bool IsSystemTag
        {
            get { return _IsSystemTag; }
            set { _IsSystemTag = value; }
        }
        //選択済を表すフラグ
        private bool _IsSelected = false;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; }
        }

        /// <summary>
        /// For TagText "Work" and NotebookNum 3 this gives "Work (3)"; with -1 it gives just
        /// "Work".
        /// </summary>
        public String ViewLabel
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(_TagText);
                if (0 <= this._NotebookNum) {
                    sb.Append(" (");
                    sb.Append(this._NotebookNum);
                    sb.Append(")");
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Only the count suffix, starting with a space: a count of 3 gives " (3)", and a negative
        /// count gives an empty string.
        /// </summary>
        public String NumLabel
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (0 <= this._NotebookNum) {
                    sb.Append(" (");
                    sb.Append(this._NotebookNum);
                    sb.Append(")");
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Static and shared: every instance's ListWidth returns this one value, so changing it
        /// affects all tags at once.
        /// </summary>
        public static Double Dots = 0;

        public Double ListWidth
        {
            get { return Dots; }
        }
    }
}
