using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
	/// <summary>
	/// バインダーリスト.
	/// </summary>
	[DataContract]
	public class BinderList : AbstractData
	{
		/// <summary>
		/// ドロワーID.
		/// </summary>
		[DataMember]
		private String s1 = "0";								// : ドロワーID
		/// <summary>
		/// This is the text form of the numeric drawer ID, and "0" when it is absent.
		/// </summary>
		public String DDC_blist_drawerId
		{
			get { return s1; }
			set { s1 = value; }
		}


		/// <summary>
		/// バインダー.	Key = バインダーID , Value = BinderListData
		/// </summary>
		[DataMember]
		private Dictionary<String, BinderListData> s2 = new Dictionary<String, BinderListData> ();
		public Int32 DDC_blist_binderCount
		{
			// The count comes from the dictionary and is not stored on its own.
			get { return s2.Count; }
		}


		/// <summary>
		/// バインダーの取得
		/// </summary>
		/// <param name="binderId"> バインダーID </param>
		/// <returns></returns>
		public BinderListData DDC_note_get_binder ( String binderId )
		{
			// A null binderId makes the Dictionary throw ArgumentNullException.
			if ( s2.ContainsKey ( binderId ) )
			{
				return s2[binderId];
			}

			return null;
		}


		/// <summary>
		/// 全てのバインダーの取得
		/// </summary>
		/// <returns></returns>
		public ICollection<BinderListData> DDC_note_get_all_binders ()
		{
			// This is a live view of the dictionary. Adding or removing binders while enumerating
			// it throws.
			return s2.Values;
		}


		/// <summary>
		///  バインダーの追加.
		/// </summary>
		/// <param name="new_data"> 追加対象 </param>
		public void DDC_blist_add_binder ( BinderListData new_data )
		{
			// Add and update behave the same way. The key is the binder's ID at call time, so
			// changing the ID later leaves it under the old key.
			String binderId = new_data.DDC_blist_binderId;

			// 同じIDの物がある場合は上書き
			if ( s2.ContainsKey ( binderId ) )
			{
				s2[binderId] = new_data;
			}
			else  // ディクショナリを更新
			{
				s2.Add ( binderId, new_data );
			} 
		}


		/// <summary>
		///  バインダーの削除.
		/// </summary>
		/// <param name="del_data"> 削除対象 </param>
		public void DDC_blist_remove_binder ( BinderListData del_data )
		{
			// An ID that is not present is ignored.
			s2.Remove ( del_data.DDC_blist_binderId );
		}


		/// <summary>
		///  バインダーの更新.
		/// </summary>
		/// <param name="edit_data"> 更新対象 </param>
		public void DDC_blist_update_binder ( BinderListData edit_data )
		{
			String binderId = edit_data.DDC_blist_binderId;

			// 同じIDの物がある場合は上書き
			if ( s2.ContainsKey ( binderId ) )
			{
				s2[binderId] = edit_data;
			}
			else // ディクショナリを更新
			{
				s2.Add ( binderId, edit_data );
			} 
		}


		/// <summary>
		///  BinderList のディープコピーを生成する
		/// </summary>
		/// <returns>
		/// ディープコピーで生成された生成された BinderList のインスタンス
		/// </returns>
		public BinderList DeepCopy ()
		{
			return DeepCopy ( typeof ( BinderList ) ) as BinderList;
		}




		/// <summary>
		/// データをバインダーリストに取得
		/// </summary>
		/// <param name="jsonData"> JSON 形式のデータを指定 </param>
		/// <returns></returns>
		public static BinderList ValueOf ( JsonObject jsonData )
		{
			BinderList result = new BinderList ();

			// ドロワーID
			result.DDC_blist_drawerId = Common.JsonUtility.GetNamedLong ( jsonData, "drawerId", 0 ).ToString ();


			// バインダーリストを取得
			JsonArray binderArray = Common.JsonUtility.GetNamedArray ( jsonData, "binder" );
			// A missing "binder" array gives an empty list. With duplicate IDs the later entry
			// wins, and binders without IDs all fall under "0".
			if ( null != binderArray )
			{
				// バインダーの数を取得
				int length = binderArray.Count;

				// バインダーの数だけ繰り返し
				for ( int i = 0; i < length; ++i )
				{
					// GetObjectAt throws for a non-object element, and nothing here catches it, so
					// the whole parse fails.
					JsonObject binder = binderArray.GetObjectAt ( (UInt32)(i) );

					BinderListData data = BinderListData.ValueOf ( binder );
					result.DDC_blist_add_binder ( data );
				}
			}


			return result;
		}






		#region クラスメソッド


		/// <summary>
		///  オブジェクトをファイルに書き込む
		/// </summary>
		public static void SerializeAsync ( StorageFile outFile, BinderList data )
		{
			AbstractData.SerializeAsync ( outFile, typeof ( BinderList ), data );
		}


		/// <summary>
		///  ファイルからオブジェクトを読み出す
		/// </summary>
		public static BinderList DeserializeAsync ( StorageFile inFile )
		{
			return AbstractData.DeserializeAsync ( inFile, typeof ( BinderList ) ) as BinderList;
		}

		#endregion
	}
}
