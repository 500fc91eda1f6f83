using Pelvitia.MyCloudBoard.Device.Desktop.Control.Common;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{

	/// <summary>
	/// 検索条件基底クラス.
	/// </summary>
	abstract public class AbstractSearchCondition
	{
		//-----------------------------------------------
		// メンバ
		//-----------------------------------------------

		/// <summary>
		/// パラメータ分割文字
		/// </summary>
		protected const char PARAM_SEPARATOR = '\t';

		/// <summary>
		/// パラメータ文字列取得
		/// </summary>
		/// <returns></returns>
		public abstract string GetParameter ();

		/// <summary>
		/// パラメータ文字列設定
		/// </summary>
		/// <param name="param"></param>
		/// <returns></returns>
		public abstract bool SetParameter ( string param );
	}
}
