using System;


namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Common
{
	/// <summary>
	/// JSON 共通ユーティリティ.
	/// </summary>
	public static class JsonUtility
	{

		/// <summary>
		/// 値を名前指定で取得.(JsonArray)
		/// </summary>
		/// <param name="parent"> 親 </param>
		/// <param name="name"> 名前 </param>
		/// <returns> 値 </returns>
		public static JsonArray GetNamedArray ( JsonObject parent, String name )
		{
			// A null parent returns null instead of throwing, so lookups can chain through a
			// missing nested object and callers test only the final result.
			if ( null == parent )
			{
				return null;
			}

			JsonArray jArray = null;

			// Any failure, such as a missing name or a value of another JSON type, is swallowed
			// and leaves null, so null means absent or mistyped.
			try
			{
				jArray = parent.GetNamedArray ( name );
			}
			catch
			{
				// 例外発生時はデフォルト値発信
			}

			return jArray;
		}


		/// <summary>
		/// 値を名前指定で取得.(JsonObject)
		/// </summary>
		/// <param name="parent"> 親 </param>
		/// <param name="name"> 名前 </param>
		/// <returns> 値 </returns>
		public static JsonObject GetNamedObject ( JsonObject parent, String name )
		{
			if ( null == parent )
			{
				return null;
			}

			JsonObject jObject = null;

			try
			{
				jObject = parent.GetNamedObject ( name );
			}
			catch
			{
				// 例外発生時はデフォルト値発信
			}

			return jObject;
		}


		/// <summary>
		/// 値を名前指定で取得.(JsonValue)
		/// </summary>
		/// <param name="parent"> 親 </param>
		/// <param name="name"> 名前 </param>
		/// <returns> 値 </returns>
		public static JsonValue GetNamedValue ( JsonObject parent, String name )
		{
			if ( null == parent )
			{
				return null;
			}

			JsonValue jValue = null;

			try
			{
				jValue = parent.GetNamedValue ( name );
			}
			catch
			{
				// 例外発生時はデフォルト値発信
			}

			return jValue;
		}


		/// <summary>
		/// 値を名前指定で取得.(Boolean)
		/// </summary>
		/// <param name="parent"> 親 </param>
		/// <param name="name"> 名前 </param>
		/// <param name="defaultValue"> デフォルト値 </param>
		/// <returns> 値 </returns>
		public static Boolean GetNamedBoolean ( JsonObject parent, String name, Boolean defaultValue )
		{
			if ( null == parent )
			{
				return defaultValue;
			}

			Boolean ret = defaultValue;

			try
			{
				ret = parent.GetNamedBoolean ( name );
			}
			catch
			{
				// 例外発生時はデフォルト値発信
			}

			return ret;
		}


		/// <summary>
		/// 値を名前指定で取得.(Int16)
		/// </summary>
		/// <param name="parent"> 親 </param>
		/// <param name="name"> 名前 </param>
		/// <param name="defaultValue"> デフォルト値 </param>
		/// <returns> 値 </returns>
		public static Int16 GetNamedInt16 ( JsonObject parent, String name, Int16 defaultValue )
		{
			if ( null == parent )
			{
				return defaultValue;
			}

			Int16 ret = defaultValue;

			try
			{
				// GetNamedNumber throws for a non-number value, which returns the default. The
				// value is clamped before the cast, so 40000 gives 32767 and -40000 gives -32768.
				Double val = parent.GetNamedNumber ( name );

				// 値域制限
				if ( (double)(Int16.MinValue) > val )
				{
					val = (double)(Int16.MinValue);
				}
				else if ( (double)(Int16.MaxValue) < val )
				{
					val = (double)(Int16.MaxValue);
				}

				// The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
				ret = (Int16)(val);
			}
			catch
			{
				// 例外発生時はデフォルト値発信
			}

			return ret;
		}


		/// <summary>
		/// 値を名前指定で取得.(Int32)
		/// </summary>
		/// <param name="parent"> 親 </param>
		/// <param name="name"> 名前 </param>
		/// <param name="defaultValue"> デフォルト値 </param>
		/// <returns> 値 </returns>
		public static Int32 GetNamedInt32 ( JsonObject parent, String name, Int32 defaultValue )
		{
			if ( null == parent )
			{
				return defaultValue;
			}

			Int32 ret = defaultValue;

			try
			{
				// The value is clamped to the Int32 range before the cast, so 3e9 gives
				// Int32.MaxValue instead of an unspecified wrapped value.
				Double val = parent.GetNamedNumber ( name );

				// 値域制限
				if ( (double)(Int32.MinValue) > val )
				{
					val = (double)(Int32.MinValue);
				}
				else if ( (double)(Int32.MaxValue) < val )
				{
					val = (double)(Int32.MaxValue);
				}

				ret = (Int32)(val);
			}
			catch
			{
				// 例外発生時はデフォルト値発信
			}

			return ret;
		}


		/// <summary>
		/// 値を名前指定で取得.(Int64)
		/// </summary>
		/// <param name="parent"> 親 </param>
		/// <param name="name"> 名前 </param>
		/// <param name="defaultValue"> デフォルト値 </param>
		/// <returns> 値 </returns>
		public static Int64 GetNamedLong ( JsonObject parent, String name, Int64 defaultValue )
		{
			if ( null == parent )
			{
				return defaultValue;
			}

			Int64 ret = defaultValue;

			try
			{
				Double val = parent.GetNamedNumber ( name );

				// 値域制限
				if ( (double)(Int64.MinValue) > val )
				{
					val = (double)(Int64.MinValue);
				}
				else if ( (double)(Int64.MaxValue) < val )
				{
					val = (double)(Int64.MaxValue);
				}

				ret = (Int64)(val);
			}
			catch
			{
				// 例外発生時はデフォルト値発信
			}

			return ret;
		}


		/// <summary>
		/// 値を名前指定で取得.(Single)
		/// </summary>
		/// <param name="parent"> 親 </param>
		/// <param name="name"> 名前 </param>
		/// <param name="defaultValue"> デフォルト値 </param>
		/// <returns> 値 </returns>
		public static Single GetNamedFloat ( JsonObject parent, String name, Single defaultValue )
		{
			if ( null == parent )
			{
				return defaultValue;
			}

			Single ret = defaultValue;

			try
			{
				// The value is clamped to plus or minus Single.MaxValue, so 1e40 gives
				// Single.MaxValue rather than infinity. Digits beyond single precision are
				// dropped.
				Double val = parent.GetNamedNumber ( name );

				// 値域制限
				if ( (double)(Single.MinValue) > val )
				{
					val = (double)(Single.MinValue);
				}
				else if ( (double)(Single.MaxValue) < val )
				{
					val = (double)(Single.MaxValue);
				}

				ret = (Single)(val);
			}
			catch
			{
				// 例外発生時はデフォルト値発信
			}

			return ret;
		}


		/// <summary>
		/// 値を名前指定で取得.(String)
		/// </summary>
		/// <param name="parent"> 親 </param>
		/// <param name="name"> 名前 </param>
		/// <returns> 値 </returns>
		public static String GetNamedString ( JsonObject parent, String name )
		{
			if ( null == parent )
			{
				return null;
			}

			String ret = null;

			try
			{
				// A numeric or boolean JSON value is not converted to text here. It throws and the
				// result is null.
				ret = parent.GetNamedString ( name );
			}
			catch
			{
				// 例外発生時はデフォルト値発信
			}

			return ret;
		}
	}
}
