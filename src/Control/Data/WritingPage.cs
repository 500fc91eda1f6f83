/*
 * Holds one page's body text and web-clip URL as a data contract, read from and written to the
 * page's writing file through AbstractData's serializer helpers. SaveAsync writes straight under
 * the page's writing file name. SaveAsyncKeep first writes a ".new" sibling in the note folder and
 * then copies it over the given old file. Members in the file that this class does not know are
 * kept in ExtensionData, so they are written back on the next save.
 */
using System;
using System.Runtime.Serialization;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
	/// <summary>
	/// 描き込みページ(ページ本文のテキストとWebクリップのURL)。writingPage_{n}.xml に保存する。
	/// </summary>
	[DataContract]
	public class WritingPage : AbstractData, IExtensibleDataObject
	{
		/// <summary>
		/// 本文テキスト
		/// </summary>
		[DataMember] private string s1 = "";
		/// <summary>
		/// WebクリップのURL
		/// </summary>
		[DataMember] private string s2 = "";

		#region プロパティ

		/// <summary>
		/// 本文テキスト(空のページは"")
		/// </summary>
		public string TextInfo
		{
			get { return s1; }
			set { s1 = value; }
		}

		/// <summary>
		/// WebクリップのURL
		/// </summary>
		public string UrlInfo
		{
			get { return s2; }
		}

		#endregion

		/// <summary>
		/// URLを持つ(Webクリップの)ページか
		/// </summary>
		public bool IsExistUrl ()
		{
			// A null URL and an empty URL both count as no web clip.
			return ( s2 != null && 0 < s2.Length );
		}

		/// <summary>
		/// ファイルから読み込み
		/// </summary>
		/// <param name="inFile">描き込みページファイル</param>
		/// <returns>描き込みページ - 正常、null - エラー</returns>
		public static WritingPage LoadAsync ( StorageFile inFile )
		{
			return AbstractData.DeserializeAsync ( inFile, typeof ( WritingPage ) ) as WritingPage;
		}

		/// <summary>
		/// ページの描き込みファイル名で新規に保存
		/// </summary>
		public static void SaveAsync ( NotePageData pageData, WritingPage data, StorageFolder noteDir )
		{
			// ReplaceExisting overwrites any earlier file of the same name in noteDir.
			StorageFile outFile = noteDir.CreateFileAsync ( pageData.DDC_page_writingFileName, CreationCollisionOption.ReplaceExisting );
			AbstractData.SerializeAsync ( outFile, typeof ( WritingPage ), data );
		}

		/// <summary>
		/// 既存ファイルへ保存。新しいファイルに書き終えるまで既存ファイルは残す。
		/// </summary>
		public static void SaveAsyncKeep ( NotePageData pageData, WritingPage data, StorageFolder noteDir, StorageFile oldFile )
		{
			StorageFile newFile = noteDir.CreateFileAsync ( pageData.DDC_page_writingFileName + ".new", CreationCollisionOption.ReplaceExisting );
			AbstractData.SerializeAsync ( newFile, typeof ( WritingPage ), data );
			// The copy goes to oldFile's own path, which need not be the page's current file name
			// in noteDir.
			System.IO.File.Copy ( newFile.Path, oldFile.Path, true );
			newFile.DeleteAsync ();
		}

		// 初期化(古いファイルに無いメンバーも""にする)
		[OnDeserializing]
		private void OnDeserializing ( StreamingContext context )
		{
			s1 = "";
			s2 = "";
		}

		/// <summary>
		/// The data contract serializer fills this with unknown members on load and writes them out
		/// again on save.
		/// </summary>
		public ExtensionDataObject ExtensionData
		{
			get { return _ExtensionData; }
			set { _ExtensionData = value; }
		}

		private ExtensionDataObject _ExtensionData;
	}
}
