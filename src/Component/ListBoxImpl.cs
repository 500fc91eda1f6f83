using System.Windows.Controls;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Component
{
    /// <summary>
    /// ノート一覧用リストボックス（ListBoxの振る舞いをそのまま使う）
    /// </summary>
    public class ListBoxImpl : ListBox
    {
    }
}
