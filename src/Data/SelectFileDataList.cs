/*
 * Groups the files picked from one folder: the folder path, its tag ID and an ordered list of
 * entries, each holding a file path and a notebook kind. Callers add entries one at a time or
 * replace the whole list, then read the count or the kinds in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data
{
    public class SelectFileDataList
    {
        //フォルダパス
        private string _FolderPath = "";
        public string FolderPath {
            get{ return this._FolderPath; }
            set{ this._FolderPath = value; }
        }
        //フォルダタグID
        private string _FolderTagId = "";
        public string FolderTagId
        {
            get { return this._FolderTagId; }
            set { this._FolderTagId = value; }
        }
        //配下のファイルデータリスト
        private List<SelectFileData> _FileData = new List<SelectFileData>();
        /// <summary>
        /// The setter replaces the list object itself, so later adds and counts work on the new
        /// list.
        /// </summary>
        public List<SelectFileData> FileData
        {
            get { return this._FileData; }
            set { this._FileData = value; }
        }

        /// <summary>
        /// 配下のファイル数取得
        /// </summary>
        /// <returns>ファイル数</returns>
        public int GetFileCount()
        {
            return this._FileData.Count();
        }

        /// <summary>
        /// FileDataリストへの追加
        /// </summary>
        /// <param name="fileData">追加対象のファイル情報</param>
        public void AddFileData(SelectFileData fileData)
        {
            // Accepts duplicates and null; a null entry would make GetAllKind throw when it reads
            // that entry's kind.
            this._FileData.Add(fileData);
        }

        public List<DDCCode.NotebookKind> GetAllKind()
        {
            // Gives one kind per entry in list order, with duplicates kept; an empty list gives an
            // empty result.
            List<DDCCode.NotebookKind> results = this._FileData.Select(item => item.NotebookKind).ToList<DDCCode.NotebookKind>();
            return results;
        }
    }
    
    /// <summary>
    /// ファイルのパス情報
    /// </summary>
    public class SelectFileData
    {
        private String _SelectFilePath = null;
        public String SelectFilePath {
            get { return this._SelectFilePath; }
            set { this._SelectFilePath = value; }
        }


        /// <summary>
        /// Stays Unknown until a caller sets the kind.
        /// </summary>
        private DDCCode.NotebookKind _NotebookKind = DDCCode.NotebookKind.Unknown;

        public DDCCode.NotebookKind NotebookKind
        {
            get { return this._NotebookKind; }
            set { this._NotebookKind = value; }
        }
    }
}
