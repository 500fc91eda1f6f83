using System;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Cache;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Common
{
	/// <summary>
	/// ID 構築機能.
	/// </summary>
	/// <remarks>
	/// 仮設定用データ/仮設定用 ID に関する機能を定義します.<br />
	/// </remarks>
	public static class Numbering
	{
		//-----------------------------------------------
		// フィールド
		//-----------------------------------------------


		/// <summary>
		/// TAG ID 生成処理の排他制御オブジェクト.
		/// </summary>
		static readonly Object _TagIdLock = new Object ();


		/// <summary>
		/// NOTEBOOK ID 生成処理の排他制御オブジェクト.
		/// </summary>
		static readonly Object _NotebookIdLock = new Object ();


		/// <summary>
		/// CONTENTS ID 生成処理の排他制御オブジェクト.
		/// </summary>
		static readonly Object _ContentsIdLock = new Object ();







		//-----------------------------------------------
		// パブリック・メソッド
		//-----------------------------------------------


		/// <summary>
		/// TAG の仮配置 ID を取得.
		/// </summary>
		public static String GetTemporaryTagID()
		{
			TagList tagList = LocalCacheManager.GetTagList ();
			if ( null == tagList ) return null;

			// With no cached tag list, or 1000 or more tags, no temporary ID is issued and callers
			// receive null.
			if ( 1000 <= tagList.DDC_tlist_all_get_tagIds ().Count )
			{
				return null;
			}

			// The ID is the local time to the millisecond. The 1 ms pause, taken under the lock,
			// keeps calls one after another or at once from reading the same millisecond.
			lock ( _TagIdLock )
			{
				System.Threading.Thread.Sleep ( System.TimeSpan.FromMilliseconds ( 1 ) );
				// The leading '-' is what IsTemporaryId tests, and it keeps these apart from
				// server IDs, which are built from non-negative numbers.
				return System.DateTime.Now.ToString ( "-yyyyMMddHHmmssfff" );
			}
		}


		/// <summary>
		/// NOTEBOOK の仮配置 ID を取得
		/// </summary>
		public static String GetTemporaryNotebookID ()
		{
			NotebookList notebookList = LocalCacheManager.GetNotebookList ();
			if ( null == notebookList ) return null;

			// The cap is 20000 notebooks, and over it the result is null.
			if ( 20000 <= notebookList.DDC_nlist_get_all_notebookIds ().Count )
			{
				return null;
			}

			lock ( _NotebookIdLock )
			{
				System.Threading.Thread.Sleep ( System.TimeSpan.FromMilliseconds ( 1 ) );
				return System.DateTime.Now.ToString ( "-yyyyMMddHHmmssfff" );
			}
		}


		/// <summary>
		/// CONTENTS の仮配置 ID を取得
		/// </summary>
		public static String GetTemporaryContentsID ()
		{
			lock ( _ContentsIdLock )
			{
				System.Threading.Thread.Sleep ( System.TimeSpan.FromMilliseconds ( 1 ) );
				return System.DateTime.Now.ToString ( "-yyyyMMddHHmmssfff" );
			}
		}


		/// <summary>
		/// 「-」始まりなら仮配置とする.
		/// </summary>
		public static Boolean IsTemporaryId ( String id )
		{
			// null or 「」なら true を返す	（他関数で管理するケースが多い）
			if ( (null == id) || (0 == id.Length) ) return true;

			// A null or empty ID also counts as temporary.
			if ( 0 < id.Length && '-' == id[0] ) return true;

			return false;
		}
	}
}
