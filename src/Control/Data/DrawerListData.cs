using System.Runtime.Serialization;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;
using static Pelvitia.MyCloudBoard.Device.Desktop.Control.Common.DDCCode;

#if SIL
#elif (NETFX_CORE)
using Windows.Data.Json;
using Windows.Storage;
#endif
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
	/// <summary>
	/// 引出しリストデータ
	/// </summary>
	[DataContract]
	public class DrawerListData : AbstractData
	{
		/// <summary>
		/// デバイス制御用DDCキー:引出しID
		/// </summary>
		[DataMember] private string s1 = "0";
		/// <summary>
		/// デバイス制御用DDCキー:書込み許可フラグ
		/// </summary>
		[DataMember] private DrawerWritingPermFlag s2;
		/// <summary>
		/// デバイス制御用DDCキー:引出し名
		/// </summary>
		[DataMember] private string s3 = "";
		/// <summary>
		/// デバイス制御用DDCキー:作成日時
		/// </summary>
		[DataMember] private string s4 = "";
		/// <summary>
		/// デバイス制御用DDCキー:更新日時
		/// </summary>
		[DataMember] private string s5 = "";
		/// <summary>
		/// デバイス制御用DDCキー:バインダー数
		/// </summary>
		[DataMember] private int s6;
		/// <summary>
		/// デバイス制御用DDCキー:共有許可フラグ
		/// </summary>
		[DataMember] private DrawerSharedFlag s7;

		#region プロパティ

		/// <summary>
		/// 引出しID
		/// </summary>
		public string DDC_dlist_drawerId
		{
			get { return s1; }
			set { s1 = value; }
		}

		/// <summary>
		/// 書込み許可フラグ
		/// </summary>
		public DrawerWritingPermFlag DDC_dlist_permission
		{
			get { return s2; }
			set { s2 = value; }
		}

		/// <summary>
		/// 引出し名
		/// </summary>
		public string DDC_dlist_drawerTitle
		{
			get { return s3; }
			set { s3 = value; }
		}

		/// <summary>
		/// 作成日時
		/// </summary>
		public string DDC_dlist_createDate
		{
			get { return s4; }
			set { s4 = value; }
		}

		/// <summary>
		/// 更新日時
		/// </summary>
		public string DDC_dlist_updateDate
		{
			get { return s5; }
			set { s5 = value; }
		}

		/// <summary>
		/// バインダー数
		/// </summary>
		public int DDC_dlist_binderCount
		{
			get { return s6; }
			set { s6 = value; }
		}

		/// <summary>
		/// 共有許可フラグ
		/// </summary>
		public DrawerSharedFlag DDC_dlist_sharedFlg
		{
			get { return s7; }
			set { s7 = value; }
		}
		#endregion

		/**
			 * @brief Deep copy
			 * @return Deep copied image
			 */
		public DrawerListData DeepCopy()
		{
			return DeepCopy(typeof(DrawerListData)) as DrawerListData;
		}

		public static DrawerListData ValueOf(JsonObject jsonData)
		{
			DrawerListData data = new DrawerListData();
			data.DDC_dlist_drawerId = JsonUtility.GetNamedLong(jsonData, "drawerId", 0).ToString();
			int writablePermission = JsonUtility.GetNamedInt32(jsonData, "permission", 0);
			if (writablePermission == 0)
			{
				data.DDC_dlist_permission = DrawerWritingPermFlag.NonWritable;
			}
			else
			{
				data.DDC_dlist_permission = DrawerWritingPermFlag.Writable;
			}
			data.DDC_dlist_drawerTitle = JsonUtility.GetNamedString(jsonData, "drawerTitle");
			if (data.DDC_dlist_drawerTitle == null)
			{
				data.DDC_dlist_drawerTitle = "";
			}
			data.DDC_dlist_createDate = JsonUtility.GetNamedString(jsonData, "createDate");
			if (data.DDC_dlist_createDate == null)
			{
				data.DDC_dlist_createDate = "";
			}
			data.DDC_dlist_updateDate = JsonUtility.GetNamedString(jsonData, "updateDate");
			if (data.DDC_dlist_updateDate == null)
			{
				data.DDC_dlist_updateDate = "";
			}
			data.DDC_dlist_binderCount = JsonUtility.GetNamedInt32(jsonData, "binderCount", 0);
			int sharableFlag = JsonUtility.GetNamedInt32(jsonData, "sharedFlg", 0);
			if (sharableFlag == 0)
			{
				data.DDC_dlist_sharedFlg = DrawerSharedFlag.NonShared;
			}
			else
			{
				data.DDC_dlist_sharedFlg = DrawerSharedFlag.Shared;
			}
			return data;
		}

		/**
			 * @brief Save data with Json format
			 * @param outFile The output file
			 * @param data The data to be saved
			 */
		public static void SerializeAsync(StorageFile outFile, DrawerListData data)
		{
			SerializeAsync(outFile, typeof(DrawerListData), data);
		}

		/**
			 * @brief Load data with Json format
			 * @param inFile The input file
			 * @return Loaded data
			 */
		public static DrawerListData DeserializeAsync(StorageFile inFile)
		{
			return DeserializeAsync(inFile, typeof(DrawerListData)) as DrawerListData;
		}

	}
}
