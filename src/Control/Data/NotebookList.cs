using System.Collections.Generic;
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
	/// ノートブック一覧
	/// </summary>
	[DataContract]
	public class NotebookList : AbstractData , IExtensibleDataObject
	{
		/// <summary>
		/// ロック
		/// </summary>
		private static AsyncLock _Lock = new AsyncLock();
		/// <summary>
		/// デバイス制御用DDCキー:デバイス起動後に取得しているフラグ
		/// </summary>
		[DataMember] private bool l1 = false;
		/// <summary>
		/// キャッシュデータバージョン
		/// </summary>
		[DataMember(Order = 1)] private int l2 = 1;
		/// <summary>
		/// デバイス制御用DDCキー:引出しID
		/// </summary>
		[DataMember] private string s1 = "0";
		/// <summary>
		/// デバイス制御用DDCキー:バインダーID
		/// </summary>
		[DataMember] private string s2 = "0";
		/// <summary>
		/// ノートブック情報
		/// </summary>
		[DataMember] private Dictionary<string, NotebookListData> s3 = new Dictionary<string, NotebookListData>();

		#region プロパティ

		/// <summary>
		/// デバイス起動後に取得しているフラグ
		/// </summary>
		public bool DDC_nlist_isInitialized
		{
			get { return l1; }
			set { l1 = value; }
		}

		/// <summary>
		/// キャッシュデータバージョン
		/// </summary>
		public int DDC_nlist_CacheVersion
		{
			get { return l2; }
			set { l2 = value; }
		}

		/// <summary>
		/// ノートブック情報数
		/// </summary>
		public int DDC_nlist_notebookCount
		{
			get { return s3.Count; }
		}

		/// <summary>
		/// 引出しID
		/// </summary>
		public string DDC_nlist_drawerId
		{
			get { return s1; }
			set { s1 = value; }
		}

		/// <summary>
		/// バインダーID
		/// </summary>
		public string DDC_nlist_binderId
		{
			get { return s2; }
			set { s2 = value; }
		}
		#endregion

		public Dictionary<string, NotebookListData> GetInternalNotebookData()
		{
			return s3;
		}

		public NotebookListData DDC_nlist_get_notebook(string notebookId)
		{
			if (s3.ContainsKey(notebookId))
			{
				return s3[notebookId];
			}
			else
			{
				return null;
			}
		}

		public ICollection<string> DDC_nlist_get_all_notebookIds()
		{
			if (s3.Count == 0)
			{
				return new string[] {};
			}
			else
			{
				string[] keys = new string[s3.Count];
				s3.Keys.CopyTo(keys, 0);
				return keys;
			}
		}

		public void DDC_nlist_add_notebook(NotebookListData new_data)
		{
			using (var _ = _Lock.LockAsync())
			{
				string id = new_data.DDC_nlist_notebookId;
				if (s3.ContainsKey(id))
				{
					s3[id] = new_data;
				}
				else
				{
					s3.Add(id, new_data);
				}
			}
		}
		
		public NotebookList DeepCopy()
		{
			return DeepCopy(typeof(NotebookList)) as NotebookList;
		}

		public static NotebookList ValueOf(JsonObject jsonData)
		{
			NotebookList data = new NotebookList();
			data.DDC_nlist_drawerId = JsonUtility.GetNamedLong(jsonData, "drawerId", 0).ToString();
			data.DDC_nlist_binderId = JsonUtility.GetNamedLong(jsonData, "binderId", 0).ToString();
			// notebook
			JsonArray notebook = JsonUtility.GetNamedArray(jsonData, "notebook");
			if (notebook != null)
			{
				int count = notebook.Count;
				for (int i = 0; i < count; i++)
				{
					JsonObject notebookJson = notebook.GetObjectAt((uint) i);
					NotebookListData notebookData = NotebookListData.ValueOf(notebookJson);
					data.DDC_nlist_add_notebook(notebookData);
				}
			}
			return data;
		}

		/**
			 * @brief Save data with Json format
			 * @param outFile The output file
			 * @param data The data to be saved
			 */
		public static void SerializeAsync(StorageFile outFile , NotebookList data)
		{
			using (var _ = _Lock.LockAsync())
			{
				SerializeAsync(outFile, typeof(NotebookList), data);
			}
		}

		/**
			 * @brief Load data with Json format
			 * @param inFile The input file
			 * @return Loaded data
			 */
		public static NotebookList DeserializeAsync(StorageFile inFile)
		{
		    return DeserializeAsync(inFile , typeof(NotebookList)) as NotebookList;
		}

		[OnDeserializing]
		private void OnDeserializing(StreamingContext context)
		{
			l2 = 0;
		}

		private ExtensionDataObject _ExtensionData;

		public ExtensionDataObject ExtensionData
		{
			get { return _ExtensionData; }
			set { _ExtensionData = value; }
		}
	}
}
