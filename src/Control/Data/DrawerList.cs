using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
	/// <summary>
	/// ドロワーリスト
	/// </summary>
	/// <remarks>
	/// リスト一覧取得API<br />
	/// </remarks>
	[DataContract]
	public class DrawerList : AbstractData
	{
		/// <summary>
		/// ストレージ使用済み容量[MB]
		/// </summary>
		[DataMember]
		private Int32 s1 = 0;									// : STORAGE 使用済み容量[MB]
		/// <summary>
		/// The count comes from the dictionary and is not stored on its own.
		/// </summary>
		public Int32 DDC_dlist_drawerCount
		{
			get { return s2.Count; }
		}
		/// <summary>
		/// Storage usage is in MB and is 0 when missing.
		/// </summary>
		public Int32 DDC_dlist_storageUsage
		{
			get { return s1; }
			set { s1 = value; }
		}


		/// <summary>
		/// ドロワー : Key = ドロワーID , Value = DrawerListData.
		/// </summary>
		[DataMember]
		private Dictionary<String, DrawerListData> s2 = new Dictionary<String, DrawerListData> ();




		/// <summary>
		///  指定のドロワー取得
		/// </summary>
		/// <param name="drawerId"></param>
		/// <returns></returns>
		public DrawerListData DDC_dlist_get_drawer ( String drawerId )
		{
			// A null drawerId makes the Dictionary throw ArgumentNullException.
			if ( s2.ContainsKey ( drawerId ) ) return s2[drawerId];
			return null;
		}


		/// <summary>
		///  全てのドロワー取得
		/// </summary>
		public ICollection<DrawerListData> DDC_dlist_get_all_drawers ()
		{
			// This is a live view of the dictionary. Changing drawers while enumerating it throws.
			return s2.Values;
		}


		/// <summary>
		///  ドロワーの追加.
		/// </summary>
		/// <param name="new_data"> 追加対象 </param>
		public void DDC_dlist_add_drawer ( DrawerListData new_data )
		{
			// Add and update behave the same way. The key is the drawer's ID at call time, so
			// changing the ID later leaves it under the old key.
			String drawerId = new_data.DDC_dlist_drawerId;

			// 同じIDの物がある場合は上書き
			if ( s2.ContainsKey ( drawerId ) )
			{
				s2[drawerId] = new_data;
			}
			else // ディクショナリを更新
			{
				s2.Add ( drawerId, new_data );
			} 
		}


		/// <summary>
		///  ドロワーの削除.
		/// </summary>
		/// <param name="del_data"> 削除対象 </param>
		public void DDC_dlist_remove_drawer ( DrawerListData del_data )
		{
			// An ID that is not present is ignored.
			s2.Remove ( del_data.DDC_dlist_drawerId );
		}


		/// <summary>
		///  ドロワーの更新.
		/// </summary>
		/// <param name="edit_data"> 更新対象 </param>
		public void DDC_dlist_update_drawer ( DrawerListData edit_data )
		{
			String drawerId = edit_data.DDC_dlist_drawerId;

			// 同じIDの物がある場合は上書き
			if ( s2.ContainsKey ( drawerId ) )
			{
				s2[drawerId] = edit_data;
			}
			else // ディクショナリを更新
			{
				s2.Add ( drawerId, edit_data );
			} 
		}


		/// <summary>
		/// DrawerList のディープコピーを生成する
		/// </summary>
		/// <returns>
		/// ディープコピーで生成された生成された DrawerList のインスタンス
		/// </returns>
		public DrawerList DeepCopy ()
		{
			return DeepCopy ( typeof ( DrawerList ) ) as DrawerList;
		}




		/// <summary>
		/// データをドロワーリストに取得
		/// </summary>
		/// <param name="jsonData"> JSON 形式のデータを指定 </param>
		/// <returns></returns>
		public static DrawerList ValueOf ( JsonObject jsonData )
		{
			DrawerList dlist = new DrawerList ();

			// ストレージ使用済み容量[MB]
			dlist.DDC_dlist_storageUsage = Common.JsonUtility.GetNamedInt32 ( jsonData, "storageUsage", 0 );


			// ドロワーリストを取得
			JsonArray drawerArray = Common.JsonUtility.GetNamedArray ( jsonData, "drawer" );
			// A missing "drawer" array gives an empty list. With duplicate drawer IDs the later
			// entry wins, and drawers without IDs collapse under "0".
			if ( null != drawerArray )
			{
				// ドロワーの数を取得
				int length = drawerArray.Count;

				// ドロワーの数だけ繰り返し
				for ( int i = 0; i < length; ++i )
				{
					// GetObjectAt throws for a non-object element, and nothing here catches it, so
					// the whole parse fails.
					JsonObject drawer = drawerArray.GetObjectAt ( (UInt32)(i) );

					DrawerListData data = DrawerListData.ValueOf ( drawer );
					dlist.DDC_dlist_add_drawer ( data );
				}
			}


			return dlist;
		}




		#region クラスメソッド


		/// <summary>
		/// オブジェクトをファイルに書き込む
		/// </summary>
		public static void SerializeAsync ( StorageFile outFile, DrawerList data )
		{
			// The concrete type is passed so the dictionary of drawers is written under this
			// class's contract.
			AbstractData.SerializeAsync ( outFile, typeof ( DrawerList ), data );
		}


		/// <summary>
		/// ファイルからオブジェクトを読み出す
		/// </summary>
		public static DrawerList DeserializeAsync ( StorageFile inFile )
		{
			return AbstractData.DeserializeAsync ( inFile, typeof ( DrawerList ) ) as DrawerList;
		}

		#endregion
	}
}
