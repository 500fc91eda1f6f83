using System;
using System.Text;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Common
{
	/// <summary>
	/// [機能名] リソースマネージャー.
	/// </summary>
	public static class ResourceManager
	{
		/// <summary>
		/// リソースローダ
		/// </summary>
		private static ResourceLoader loader = new ResourceLoader ();

		/// <summary>
		/// リソースファイルからメッセージを取得する
		/// </summary>
		/// <param name="key">リソースのキー</param>
		/// <param name="args">プレースホルダを置き換える引数</param>
		/// <returns>リソースファイルから取得したメッセージ</returns>
		public static String GetMessage ( String key, params String[] args )
		{
			// Any failure, such as a missing key or a format mismatch with args, gives "" rather
			// than an exception or null.
			try
			{
				var rawMessage = loader.GetString ( key );

				// With no args the text is returned unformatted, so braces in it stay literal.
				if ( 0 < args.Length )
				{
					return String.Format ( rawMessage, args );
				}
				return rawMessage;
			}
			catch
			{
				return "";
			}
		}
	}
}
