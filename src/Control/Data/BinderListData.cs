using System;
using System.Runtime.Serialization;

using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;


namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
	/// <summary>
	/// BinderList の 1 要素.
	/// </summary>
	[DataContract]
	public class BinderListData : AbstractData
	{
		/// <summary>
		/// バインダーID.
		/// </summary>
		[DataMember]
		private String s1 = "0";								// : バインダーID
		/// <summary>
		/// This is the text form of the numeric binder ID, and "0" when it is absent or not a
		/// number.
		/// </summary>
		public String DDC_blist_binderId
		{
			get { return s1; }
			set { s1 = value; }
		}


		/// <summary>
		/// バインダー名.
		/// </summary>
		[DataMember]
		private String s2 = "";									// : バインダー名
		public String DDC_blist_binderTitle
		{
			get { return s2; }
			set { s2 = value; }
		}


		/// <summary>
		/// 作成日.
		/// </summary>
		[DataMember]
		private String s3 = "";									// : 作成日
		/// <summary>
		/// The dates are kept as the server's text and are never parsed, so comparing them compares
		/// strings.
		/// </summary>
		public String DDC_blist_createDate
		{
			get { return s3; }
			set { s3 = value; }
		}


		/// <summary>
		/// 更新日.
		/// </summary>
		[DataMember]
		private String s4 = "";									// : 更新日
		public String DDC_blist_updateDate
		{
			get { return s4; }
			set { s4 = value; }
		}


		/// <summary>
		/// ノートブック数.
		/// </summary>
		[DataMember]
		private Int32 s5 = 0;									// : ノートブック数
		/// <summary>
		/// The counts default to 0 when missing or not numeric, so 0 may also mean unknown.
		/// </summary>
		public Int32 DDC_blist_notebookCount
		{
			get { return s5; }
			set { s5 = value; }
		}


		/// <summary>
		/// 総ページ数.
		/// </summary>
		[DataMember]
		private Int32 s6 = 0;									// : 総ページ数
		public Int32 DDC_blist_totalPageNum
		{
			get { return s6; }
			set { s6 = value; }
		}




		/// <summary>
		///  BinderListData のディープコピーを生成する
		/// </summary>
		/// <remarks>
		/// Notify <br />
		/// </remarks>
		/// <returns>
		/// ディープコピーで生成された生成された BinderListData のインスタンス
		/// </returns>
		public BinderListData DeepCopy ()
		{
			// This returns null if the base copy yields another type.
			return DeepCopy ( typeof ( BinderListData ) ) as BinderListData;
		}


		/// <summary>
		/// データをバインダーリスト要素に取得
		/// </summary>
		/// <param name="jsonData"> JSON 形式のデータを指定 </param>
		/// <returns></returns>
		public static BinderListData ValueOf ( JsonObject jsonData )
		{
			// A null jsonData gives ID "0", empty strings and zero counts, not an exception.
			BinderListData dle = new BinderListData ();

			// バインダーID
			dle.DDC_blist_binderId = Common.JsonUtility.GetNamedLong ( jsonData, "binderId", 0 ).ToString ();

			// バインダー名
			dle.DDC_blist_binderTitle = Common.JsonUtility.GetNamedString ( jsonData, "binderTitle" );
			// Null strings become "", so the title and dates never hold null after ValueOf.
			if ( null == dle.DDC_blist_binderTitle )
			{
				dle.DDC_blist_binderTitle = "";
			}

			// 作成日
			dle.DDC_blist_createDate = Common.JsonUtility.GetNamedString ( jsonData, "createDate" );
			if ( null == dle.DDC_blist_createDate )
			{
				dle.DDC_blist_createDate = "";
			}

			// 更新日
			dle.DDC_blist_updateDate = Common.JsonUtility.GetNamedString ( jsonData, "updateDate" );
			if ( null == dle.DDC_blist_updateDate )
			{
				dle.DDC_blist_updateDate = "";
			}

			// ノートブック数
			dle.DDC_blist_notebookCount = Common.JsonUtility.GetNamedInt32 ( jsonData, "notebookCount", 0 );

			// 総ページ数
			dle.DDC_blist_totalPageNum = Common.JsonUtility.GetNamedInt32 ( jsonData, "totalPageNum", 0 );


			// This item becomes a dictionary key by its ID in BinderList, so ID "0" items
			// overwrite each other.
			return dle;
		}




		#region クラスメソッド


		/// <summary>
		/// オブジェクトをファイルに書き込む
		/// </summary>
		public static void SerializeAsync ( StorageFile outFile, BinderListData data )
		{
			AbstractData.SerializeAsync ( outFile, typeof ( BinderListData ), data );
		}


		/// <summary>
		/// ファイルからオブジェクトを読み出す
		/// </summary>
		public static BinderListData DeserializeAsync ( StorageFile inFile )
		{
			return AbstractData.DeserializeAsync ( inFile, typeof ( BinderListData ) ) as BinderListData;
		}

		#endregion
	}
}
