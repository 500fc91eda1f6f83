using System;
using System.Runtime.Serialization;

using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
	/// <summary>
	/// ユーザー情報.
	/// </summary>
	[DataContract]
	public class AccountInfo : AbstractData
	{
		/// <summary>
		/// ユーザー ID
		/// </summary>
		[DataMember]
		private string s1 = string.Empty;						// : ユーザー ID
		public string UserId
		{
			get { return s1; }
			set { SetProperty ( ref s1, value ); }
		}


		/// <summary>
		/// ユーザー名
		/// </summary>
		[DataMember]
		private string s2 = string.Empty;						// : ユーザー名
		public string UserName
		{
			get { return s2; }
			set { SetProperty ( ref s2, value ); }
		}


		/// <summary>
		/// メールアドレス
		/// </summary>
		[DataMember]
		private string s3 = string.Empty;						// : メールアドレス
		public string MailAddress
		{
			get { return s3; }
			set { SetProperty ( ref s3, value ); }
		}


		/// <summary>
		/// 使用済みストレージ容量[MB]
		/// </summary>
		[DataMember]
		private Int32 s4 = 0;									// : 使用済みストレージ容量[MB]
		public Int32 StorageUsage
		{
			get { return s4; }
			set { SetProperty ( ref s4, value ); }
		}


		/// <summary>
		/// 最終ログイン日
		/// </summary>
		[DataMember]
		private string s5 = string.Empty;						// : 最終ログイン日
		public string LastLoginDate
		{
			get { return s5; }
			set { SetProperty ( ref s5, value ); }
		}


		/// <summary>
		/// ステータス
		/// </summary>
		[DataMember]
		private Int32 s6 = 0;									// : ステータス
		public Int32 Status
		{
			get { return s6; }
			set { SetProperty ( ref s6, value ); }
		}


		/// <summary>
		/// 契約コース ID
		/// </summary>
		[DataMember]
		private string s7 = string.Empty;						// : 契約コース ID
		public string CourseId
		{
			get { return s7; }
			set { SetProperty ( ref s7, value ); }
		}


		/// <summary>
		/// 契約コース名
		/// </summary>
		[DataMember]
		private string s8 = string.Empty;						// : 契約コース名
		public string CourseName
		{
			get { return s8; }
			set { SetProperty ( ref s8, value ); }
		}


		/// <summary>
		/// 契約ストレージ容量[MB]
		/// </summary>
		[DataMember]
		private Int32 s9 = 0;									// : 契約ストレージ容量[MB]
		public Int32 StorageSize
		{
			get { return s9; }
			set { SetProperty ( ref s9, value ); }
		}




		/// <summary>
		/// AccountInfo のディープコピーを生成する
		/// </summary>
		/// <remarks>
		/// Notify <br />
		/// </remarks>
		/// <returns>
		/// ディープコピーで生成された生成された AccountInfo のインスタンス
		/// </returns>
		public AccountInfo DeepCopy ()
		{
			// This returns null if the base copy yields another type.
			return DeepCopy ( typeof ( AccountInfo ) ) as AccountInfo;
		}


		/// <summary>
		/// ユーザー情報取得.
		/// </summary>
		/// <param name="jsonData"> JSON 形式のデータを指定 </param>
		/// <returns></returns>
		public static AccountInfo ValueOf ( JsonObject jsonData )
		{
			// The user ID is read as a number and stored as text. A missing or non-numeric value
			// gives "0", and 12.7 gives "12". A null jsonData gives an object with every default.
			AccountInfo ne = new AccountInfo ();

			// ユーザー ID
			ne.UserId = Common.JsonUtility.GetNamedLong ( jsonData, "userId", 0 ).ToString ();

			// ユーザー名
			ne.UserName = Common.JsonUtility.GetNamedString ( jsonData, "userName" );
			// Null strings become "", so string properties never hold null after ValueOf.
			if ( null == ne.UserName )
			{
				ne.UserName = "";
			}

			// メールアドレス
			ne.MailAddress = Common.JsonUtility.GetNamedString ( jsonData, "mailaddress" );
			if ( null == ne.MailAddress )
			{
				ne.MailAddress = "";
			}

			// 使用済みストレージ容量[MB]
			ne.StorageUsage = Common.JsonUtility.GetNamedInt32 ( jsonData, "storageUsage", 0 );

			// 最終ログイン日
			ne.LastLoginDate = Common.JsonUtility.GetNamedString ( jsonData, "lastLoginDate" );
			if ( null == ne.LastLoginDate )
			{
				ne.LastLoginDate = "";
			}

			// ステータス
			ne.Status = Common.JsonUtility.GetNamedInt32 ( jsonData, "status", 0 );

			// 契約コース ID
			ne.CourseId = Common.JsonUtility.GetNamedString ( jsonData, "courseId" );
			if ( null == ne.CourseId )
			{
				ne.CourseId = "";
			}

			// 契約コース名
			ne.CourseName = Common.JsonUtility.GetNamedString ( jsonData, "courseName" );
			if ( null == ne.CourseName )
			{
				ne.CourseName = "";
			}

			// 契約ストレージ容量[MB]
			ne.StorageSize = Common.JsonUtility.GetNamedInt32 ( jsonData, "storageSize", 0 );


			// Missing keys never fail parsing. Each field falls back to its own default.
			return ne;
		}


		#region クラスメソッド


		/// <summary>
		/// オブジェクトをファイルに書き込む
		/// </summary>
		public static void SerializeAsync ( StorageFile outFile, AccountInfo data )
		{
			// The concrete type is passed so the base serializer writes this class's contract.
			AbstractData.SerializeAsync ( outFile, typeof ( AccountInfo ), data );
		}


		/// <summary>
		/// ファイルからオブジェクトを読み出す
		/// </summary>
		public static AccountInfo DeserializeAsync ( StorageFile inFile )
		{
			return AbstractData.DeserializeAsync ( inFile, typeof ( AccountInfo ) ) as AccountInfo;
		}

		#endregion
	}
}
