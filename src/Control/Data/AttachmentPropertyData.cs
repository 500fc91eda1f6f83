/*
 * Holds the properties of one attachment in a form DataContractSerializer can store, and fills
 * them from JSON objects through JsonUtility. ValueOf builds a new instance from just the contents
 * ID, file name and file type. SetAttribute fills the extended attributes on an existing instance
 * and then sets the DDC_attach_get_Property flag, so that flag shows whether the extended set has
 * been read. Missing or unreadable JSON strings become empty strings, and numbers fall back to the
 * given defaults. DeepCopy, SerializeAsync and DeserializeAsync hand this type to AbstractData,
 * while the deserialization hook and ExtensionData decide what survives a round trip through a
 * file.
 */
using System;
using System.Runtime.Serialization;

using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
	/// <summary>
	/// 添付ファイルリスト一要素基底クラス.
	/// </summary>
	[DataContract]
	public class AttachmentPropertyData : AbstractData, IExtensibleDataObject
	{
		/// <summary>
		/// 添付ファイル拡張属性取得済みか
		/// </summary>
		[DataMember]
		private Boolean l1 = false;                 // : 添付ファイルか : false != 添付ファイル拡張属性取得済み
		/// <summary>
		/// Starts false, and SetAttribute sets it true as its last step; ValueOf leaves it false,
		/// so an instance built only by ValueOf reads as not yet carrying the extended attributes.
		/// </summary>
		public Boolean DDC_attach_get_Property
		{
			get { return l1; }
			set { l1 = value; }
		}


		/// <summary>
		/// ｺﾝﾃﾝﾂ.ﾍﾟｰｼﾞ.番号.
		/// </summary>
		[DataMember]
		private string l2 = "0";                    // : ｺﾝﾃﾝﾂ.ﾍﾟｰｼﾞ.番号 : ﾍﾟｰｼﾞ送り し続けると 100億ﾍﾟｰｼﾞ で [int32] を超えるので string
		/// <summary>
		/// Defaults to "0"; nothing in this class parses it or fills it from JSON, so it changes
		/// only through the setter or deserialization.
		/// </summary>
		public string DDC_attach_pageNo
		{
			get { return l2; }
			set { l2 = value; }
		}


		/// <summary>
		/// FileName から求めた MIME タイプ
		/// </summary>
		public Common.DDCCode.MimeType DDC_attach_mimeType
		{
			// Computed on every read from the current file name and not a data member, so it is
			// never written to a file and always follows DDC_attach_fileName, which holds the
			// decoded name after SetAttribute or ValueOf.
			get { return DDCCode.FileName2MimeType ( this.DDC_attach_fileName ); }
		}



		/// <summary>
		/// 添付ファイル書き換え要求があったか
		/// </summary>
		[DataMember ( Order = 1 )]
		private Boolean l3 = false;
		/// <summary>
		/// Order = 1 makes DataContractSerializer write this member after all members that have no
		/// order; the OnDeserializing hook resets it before a stream is read.
		/// </summary>
		public Boolean DDC_attach_isAttachFileChange
		{
			get { return l3; }
			set { l3 = value; }
		}


		/// <summary>
		/// コンテンツ ID
		/// </summary>
		[DataMember]
		private string s1 = "0";                    // : コンテンツ ID
		/// <summary>
		/// Holds the ID as decimal text; ValueOf writes it from a JSON number, so a missing or
		/// non-numeric contentsId yields "0", and SetAttribute never touches it.
		/// </summary>
		public string DDC_attach_contentsId
		{
			get { return s1; }
			set { s1 = value; }
		}


		/// <summary>
		/// Microsoft OneNote の「ファイル：挿入」で保存したファイル名を Percent Encode した値<br />
		/// 拡張子付きのファイル名.
		/// </summary>
		[DataMember]
		private string s2 = "";                     // : Microsoft OneNote の「ファイル：挿入」で保存したファイル名を Percent Encode した値
		/// <summary>
		/// Stores the name after percent-decoding, so JSON "report%202.pdf" is kept as "report
		/// 2.pdf"; the MIME type property is derived from this value.
		/// </summary>
		public string DDC_attach_fileName
		{
			get { return s2; }
			set { s2 = value; }
		}


		/// <summary>
		/// ファイルタイプ.
		/// </summary>
		[DataMember]
		private string s3 = "";                     // : ファイルタイプ
		public string DDC_attach_fileType
		{
			get { return s3; }
			set { s3 = value; }
		}


		/// <summary>
		/// コンテンツタイプ.
		/// </summary>
		[DataMember]
		private Int32 s4 = 0;                       // : コンテンツタイプ
		public Int32 DDC_attach_contentsType
		{
			get { return s4; }
			set { s4 = value; }
		}


		/// <summary>
		/// ファイルサイズ[Byte].
		/// </summary>
		[DataMember]
		private Int64 s5 = 0;                       // : ファイルサイズ[Byte]
		/// <summary>
		/// Filled through GetNamedLong, which truncates toward zero, so a JSON value of 1234.7 is
		/// stored as 1234.
		/// </summary>
		public Int64 DDC_attach_fileSize
		{
			get { return s5; }
			set { s5 = value; }
		}


		/// <summary>
		/// 総ﾍﾟｰｼﾞ数.
		/// </summary>
		[DataMember]
		private Int32 s6 = 1;                           // : 総ﾍﾟｰｼﾞ数	: 1 未満は指定不正だが、null で来た時に 1 にしている
		/// <summary>
		/// Defaults to 1 both here and in SetAttribute, so a JSON object without totalPage still
		/// reports one page.
		/// </summary>
		public Int32 DDC_attach_totalPage
		{
			get { return s6; }
			set { s6 = value; }
		}


		/// <summary>
		/// ﾚｲﾔ番号.
		/// </summary>
		[DataMember]
		private Int32 s7 = 0;                       // : ﾚｲﾔ番号
		public Int32 DDC_attach_layerNo
		{
			get { return s7; }
			set { s7 = value; }
		}


		/// <summary>
		/// ﾀｲﾑﾀｲﾑｽﾀﾝﾌﾟ.
		/// </summary>
		[DataMember]
		private string s8 = "";                     // : ﾀｲﾑﾀｲﾑｽﾀﾝﾌﾟ
		public string DDC_attach_timeStamp
		{
			get { return s8; }
			set { s8 = value; }
		}


		/// <summary>
		/// EXIF 拡張情報.
		/// </summary>
		[DataMember]
		private Single s9 = 0;                      // : EXIF 拡張情報
		/// <summary>
		/// GetNamedFloat clamps to plus or minus Single.MaxValue before narrowing, so a JSON number
		/// beyond that range is stored as the limit instead of becoming infinity.
		/// </summary>
		public Single DDC_attach_exifLatitude
		{
			get { return s9; }
			set { s9 = value; }
		}


		/// <summary>
		/// EXIF 拡張情報.
		/// </summary>
		[DataMember]
		private Single sA = 0;                      // : EXIF 拡張情報
		public Single DDC_attach_exifLongitude
		{
			get { return sA; }
			set { sA = value; }
		}


		/// <summary>
		/// EXIF 拡張情報.
		/// </summary>
		[DataMember]
		private Single sB = 0;                      // : EXIF 拡張情報
		public Single DDC_attach_exifAltitude
		{
			get { return sB; }
			set { sB = value; }
		}


		/// <summary>
		/// EXIF 拡張情報.
		/// </summary>
		[DataMember]
		private Int32 sC = 0;                       // : EXIF 拡張情報
		/// <summary>
		/// Read with GetNamedInt32, so 0.9 truncates to 0, and a number past the Int32 limits is
		/// clamped to the nearer limit.
		/// </summary>
		public Int32 DDC_attach_exifBaseAltitude
		{
			get { return sC; }
			set { sC = value; }
		}


		/// <summary>
		/// EXIF 拡張情報.
		/// </summary>
		[DataMember]
		private string sD = "";                     // : EXIF 拡張情報
		public string DDC_attach_exifGpsTimeStamp
		{
			get { return sD; }
			set { sD = value; }
		}


		/// <summary>
		/// EXIF 拡張情報.
		/// </summary>
		[DataMember]
		private string sE = "";                     // : EXIF 拡張情報
		public string DDC_attach_exifGpsVersion
		{
			get { return sE; }
			set { sE = value; }
		}


		/// <summary>
		/// EXIF 拡張情報.
		/// </summary>
		[DataMember]
		private string sF = "";                     // : EXIF 拡張情報
		public string DDC_attach_exifPhotoDate
		{
			get { return sF; }
			set { sF = value; }
		}


		/// <summary>
		/// ﾄﾞｷｭﾒﾝﾄﾀｲﾄﾙ.
		/// </summary>
		[DataMember]
		private string sG = "";                     // : ﾄﾞｷｭﾒﾝﾄﾀｲﾄﾙ
		public string DDC_attach_documentTitle
		{
			get { return sG; }
			set { sG = value; }
		}

		/// <summary>
		///  ﾄﾞｷｭﾒﾝﾄ._ｻﾌﾞﾀｲﾄﾙ.
		/// </summary>
		[DataMember]
		private string sH = "";                     // : ﾄﾞｷｭﾒﾝﾄ._ｻﾌﾞﾀｲﾄﾙ
		public string DDC_attach_documentSubTitle
		{
			get { return sH; }
			set { sH = value; }
		}



		/// <summary>
		/// ドキュメント._キーワード.
		/// </summary>
		[DataMember]
		private string sI = "";                     // : ドキュメント._キーワード
		public string DDC_attach_documentKeyword
		{
			get { return sI; }
			set { sI = value; }
		}

		/// <summary>
		/// 登録者の名前.
		/// </summary>
		[DataMember]
		private string sJ = "";                     // : 登録者の名前
		public string DDC_attach_registUserName
		{
			get { return sJ; }
			set { sJ = value; }
		}


		/// <summary>
		/// JSON データをオブジェクトへ設定.
		/// </summary>
		/// <param name="jsonData"></param>
		public void SetAttribute ( JsonObject jsonData )
		{
			// コンテンツタイプ
			this.DDC_attach_contentsType = Common.JsonUtility.GetNamedInt32 ( jsonData, "contentsType", 0 );

			// ファイル名
			this.DDC_attach_fileName = Common.JsonUtility.GetNamedString ( jsonData, "fileName" );
			// Each string field follows this pattern: GetNamedString yields null when the parent
			// is null or the lookup throws, and that null is replaced with an empty string, so
			// after this method none of these fields is null.
			if ( null == this.DDC_attach_fileName )
			{
				this.DDC_attach_fileName = "";
			}
			else
			{
				// Decoded only when present; UnescapeDataString turns "%20" into a space, so
				// "a%20b.txt" becomes "a b.txt".
				this.DDC_attach_fileName = System.Uri.UnescapeDataString ( this.DDC_attach_fileName );
			}

			// ファイルサイズ[Byte]
			this.DDC_attach_fileSize = Common.JsonUtility.GetNamedLong ( jsonData, "fileSize", 0x00000000 );

			// ファイルタイプ
			this.DDC_attach_fileType = Common.JsonUtility.GetNamedString ( jsonData, "fileType" );
			if ( null == this.DDC_attach_fileType )
			{
				this.DDC_attach_fileType = "";
			}

			// 総ﾍﾟｰｼﾞ数
			this.DDC_attach_totalPage = Common.JsonUtility.GetNamedInt32 ( jsonData, "totalPage", 1 );

			// ﾚｲﾔ番号
			this.DDC_attach_layerNo = Common.JsonUtility.GetNamedInt32 ( jsonData, "layerNo", 0 );

			// ﾀｲﾑﾀｲﾑｽﾀﾝﾌﾟ
			this.DDC_attach_timeStamp = Common.JsonUtility.GetNamedString ( jsonData, "timeStamp" );
			if ( null == this.DDC_attach_timeStamp )
			{
				this.DDC_attach_timeStamp = "";
			}

			// ExifGpsにおける緯度.
			this.DDC_attach_exifLatitude = Common.JsonUtility.GetNamedFloat ( jsonData, "exifLatitude", (Single) 0.0f );
			// ExifGpsにおける経度.
			this.DDC_attach_exifLongitude = Common.JsonUtility.GetNamedFloat ( jsonData, "exifLongitude", (Single) 0.0f );
			// ExifGpsにおける高度.
			this.DDC_attach_exifAltitude = Common.JsonUtility.GetNamedFloat ( jsonData, "exifAltitude", (Single) 0.0f );
			// ExifGpsにおける高度基準.
			this.DDC_attach_exifBaseAltitude = Common.JsonUtility.GetNamedInt32 ( jsonData, "exifBaseAltitude", 0 );
			// ExifGpsにおけるタイムスタンプ.
			this.DDC_attach_exifGpsTimeStamp = Common.JsonUtility.GetNamedString ( jsonData, "exifGpsTimeStamp" );
			if ( null == this.DDC_attach_exifGpsTimeStamp )
			{
				this.DDC_attach_exifGpsTimeStamp = "";
			}
			// ExifGpsバージョン
			this.DDC_attach_exifGpsVersion = Common.JsonUtility.GetNamedString ( jsonData, "exifGpsVersion" );
			if ( null == this.DDC_attach_exifGpsVersion )
			{
				this.DDC_attach_exifGpsVersion = "";
			}
			// ExifGpsにおける撮影時刻
			this.DDC_attach_exifPhotoDate = Common.JsonUtility.GetNamedString ( jsonData, "exifPhotoDate" );
			if ( null == this.DDC_attach_exifPhotoDate )
			{
				this.DDC_attach_exifPhotoDate = "";
			}
			// ドキュメント.タイトル.
			this.DDC_attach_documentTitle = Common.JsonUtility.GetNamedString ( jsonData, "documentTitle" );
			if( null == this.DDC_attach_documentTitle )
			{
				this.DDC_attach_documentTitle = "";
			}
			// ドキュメント.サブタイトル
			this.DDC_attach_documentSubTitle = Common.JsonUtility.GetNamedString ( jsonData, "documentSubTitle" );
			if ( null == this.DDC_attach_documentSubTitle )
			{
				this.DDC_attach_documentSubTitle = "";
			}
			// ドキュメント.キーワード
			this.DDC_attach_documentKeyword = Common.JsonUtility.GetNamedString ( jsonData, "documentKeyword" );
			if ( null == this.DDC_attach_documentKeyword )
			{
				this.DDC_attach_documentKeyword = "";
			}
			// 登録者名
			this.DDC_attach_registUserName = Common.JsonUtility.GetNamedString ( jsonData, "registUserName" );
			if ( null == this.DDC_attach_registUserName )
			{
				this.DDC_attach_registUserName = "";
			}

			// 添付ファイル拡張属性取得済みか
			DDC_attach_get_Property = true;
		}




		/// <summary>
		/// AttachmentPropertyData のディープコピーを生成する
		/// </summary>
		/// <remarks>
		/// Notify <br />
		/// </remarks>
		/// <returns>
		/// ディープコピーで生成された生成された AttachmentPropertyData のインスタンス
		/// </returns>
		public AttachmentPropertyData DeepCopy ()
		{
			// The base DeepCopy receives the concrete type; the as cast yields null if its result
			// is not an AttachmentPropertyData.
			return DeepCopy ( typeof ( AttachmentPropertyData ) ) as AttachmentPropertyData;
		}




		#region クラスメソッド


		/// <summary>
		/// データを取得し AttachmentPropertyData.
		/// </summary>
		public static AttachmentPropertyData ValueOf ( JsonObject jsonData )
		{
			// Builds a lighter instance than SetAttribute does: only the contents ID, file name
			// and file type are read, every other field keeps its initializer value, and
			// DDC_attach_get_Property stays false.
			AttachmentPropertyData ne = new AttachmentPropertyData ();
			// A missing contentsId falls back to 0 and is stored as the text "0".
			ne.DDC_attach_contentsId = Common.JsonUtility.GetNamedLong ( jsonData, "contentsId", 0x00000000000000000 ).ToString ();
			if ( null == ne.DDC_attach_contentsId )
			{
				ne.DDC_attach_contentsId = "";
			}
			ne.DDC_attach_fileName = Common.JsonUtility.GetNamedString ( jsonData, "fileName" );
			if ( null == ne.DDC_attach_fileName )
			{
				ne.DDC_attach_fileName = "";
			}
			else
			{
				// Uses the same decoding as SetAttribute, so both paths store the same file name
				// for the same JSON.
				ne.DDC_attach_fileName = System.Uri.UnescapeDataString ( ne.DDC_attach_fileName );
			}
			ne.DDC_attach_fileType = Common.JsonUtility.GetNamedString ( jsonData, "fileType" );
			if ( null == ne.DDC_attach_fileType )
			{
				ne.DDC_attach_fileType = "";
			}
			return ne;
		}


		#region クラスメソッド


		/// <summary>
		/// オブジェクトをファイルに書き込む
		/// </summary>
		public static void SerializeAsync ( StorageFile outFile, AttachmentPropertyData data )
		{
			// Passes the concrete type so AbstractData writes the data with this class's data
			// contract.
			AbstractData.SerializeAsync ( outFile, typeof ( AttachmentPropertyData ), data );
		}


		/// <summary>
		/// ファイルからオブジェクトを読み出す
		/// </summary>
		public static AttachmentPropertyData DeserializeAsync ( StorageFile inFile )
		{
			// Through the as cast, this yields null when what AbstractData reads back is not an
			// AttachmentPropertyData.
			return AbstractData.DeserializeAsync ( inFile, typeof ( AttachmentPropertyData ) ) as AttachmentPropertyData;
		}

		#endregion



		/// <summary>
		/// Deserialize
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing ( StreamingContext context )
		{

			// DataContractSerializer runs no constructor or field initializer, so this hook, which
			// runs before any member is read, sets the change request to false; a value stored in
			// the stream still replaces it while reading.
			this.l3 = false;		// : 添付ファイル書き換え要求があったか		// コンテンツ変更データで利用するため暗黙デシリアライズ時にデフォルト値にしている

		}



		/// <summary>
		/// Backing store for IExtensibleDataObject: the serializer puts here the members in a
		/// stream that this contract does not declare, and writes them back out when the object is
		/// serialized again.
		/// </summary>
		private System.Runtime.Serialization.ExtensionDataObject _ExtensionData;
		/// <summary>
		/// データメンバの追加を対応する為の Microsoft 推奨実装.
		/// </summary>
		public System.Runtime.Serialization.ExtensionDataObject ExtensionData
		{
			get
			{
				return this._ExtensionData;
			}
			set
			{
				this._ExtensionData = value;
			}
		}


		#endregion
	}
}
