using System;
using System.Runtime.Serialization;

#if SIL
#elif (NETFX_CORE)
using Windows.Data.Json;
using Windows.Storage;
#endif

using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
	/// <summary>
	/// 手書きデータタイプのDDC
	/// </summary>
	[DataContract]
	public class HandWritingData : AbstractData, IExtensibleDataObject
	{
		/// <summary>
		/// デバイス制御用DDCキー:ページNo
		/// </summary>
		[DataMember] private string l1 = "0";
		/// <summary>
		/// デバイス制御用DDCキー:手書きファイルの更新フラグ
		/// </summary>
		[DataMember(Order = 1)] private bool l2 = false;
		/// <summary>
		/// デバイス制御用DDCキー:手書きコンテンツID
		/// </summary>
		[DataMember] private string s1 = "0";
		/// <summary>
		/// デバイス制御用DDCキー:階層No
		/// </summary>
		[DataMember] private int s2;
		/// <summary>
		/// デバイス制御用DDCキー:手書きファイル名
		/// </summary>
		[DataMember] private string s3 = "";
		/// <summary>
		/// デバイス制御用DDCキー:手書きファイルタイプ
		/// </summary>
		[DataMember] private string s4 = "";

		private ExtensionDataObject _ExtensionData;

		#region プロパティ

		/// <summary>
		/// ページNo
		/// </summary>
		public string DDC_hand_pageNo
		{
			get { return l1; }
			set { l1 = value; }
		}

		/// <summary>
		/// 手書きファイルの更新フラグ
		/// </summary>
		public bool DDC_hand_isHandWritingFileChange
		{
			get { return l2; }
			set { l2 = value; }
		}

		/// <summary>
		/// 手書きコンテンツID
		/// </summary>
		public string DDC_hand_handWritingContentsId
		{
			get { return s1; }
			set { s1 = value; }
		}

		/// <summary>
		/// 階層No
		/// </summary>
		public int DDC_hand_layerNo
		{
			get { return s2; }
			set { s2 = value; }
		}

		/// <summary>
		/// 手書きファイル名
		/// </summary>
		public string DDC_hand_handWritingFileName
		{
			get { return s3; }
			set { s3 = value; }
		}

		/// <summary>
		/// 手書きファイルタイプ
		/// </summary>
		public string DDC_hand_handWritingFileType
		{
			get { return s4; }
			set { s4 = value; }
		}

		#endregion

		/**
			 * @brief Deep copy
			 * @return Deep copied image
			 */
		public HandWritingData DeepCopy()
		{
			return DeepCopy(typeof(HandWritingData)) as HandWritingData;
		}

		public static HandWritingData ValueOf(JsonObject jsonData)
		{
			HandWritingData data = new HandWritingData();
			data.DDC_hand_handWritingContentsId = JsonUtility.GetNamedLong(jsonData, "handWritingContentsId", 0).ToString();
			data.DDC_hand_layerNo = JsonUtility.GetNamedInt32(jsonData, "layerNo", 0);
			data.DDC_hand_handWritingFileName = JsonUtility.GetNamedString(jsonData, "handWritingFileName");
			if (data.DDC_hand_handWritingFileName == null)
			{
				data.DDC_hand_handWritingFileName = "";
			}
			else
			{
				// web API経由で取得する、文字列化したPNGファイル名をUTF-8でURLエンコードされた状態で
				// デコードする（エンコードされた日本語文字列をデコードする）
				data.DDC_hand_handWritingFileName = Uri.UnescapeDataString(data.DDC_hand_handWritingFileName);
			}
			data.DDC_hand_handWritingFileType = JsonUtility.GetNamedString(jsonData, "handWritingFileType");
			if (data.DDC_hand_handWritingFileType == null)
			{
				data.DDC_hand_handWritingFileType = "";
			}
			return data;
		}

		/**
			 * @brief Save data with Json format
			 * @param outFile The output file
			 * @param data The data to be saved
			 */
		public static void SerializeAsync(StorageFile outFile, HandWritingData data)
		{
			SerializeAsync(outFile, typeof(HandWritingData), data);
		}

		/**
			 * @brief Load data with Json format
			 * @param inFile The input file
			 * @return Loaded data
			 */
		public static HandWritingData DeserializeAsync(StorageFile inFile)
		{
			return DeserializeAsync(inFile, typeof(HandWritingData)) as HandWritingData;
		}

		[OnDeserializing]
		private void OnDeserializing(StreamingContext context)
		{
			l2 = false;
		}

		public ExtensionDataObject ExtensionData
		{
			get { return _ExtensionData; }
			set { _ExtensionData = value; }
		}
	}
}
