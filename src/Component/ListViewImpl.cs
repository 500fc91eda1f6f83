using System.Windows.Controls;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Component
{
    /// <summary>
    /// タグ選択用リストビュー（ListViewの振る舞いをそのまま使う）
    /// </summary>
    public class ListViewImpl : ListView
    {
    }
}
