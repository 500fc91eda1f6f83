/*
 * A ListBox subclass whose constructor only switches selection to Extended; everything else is the
 * stock ListBox behavior.
 */
using System.Windows.Controls;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Component
{
    /// <summary>
    /// ノート一覧用リストボックス（クリック、Ctrl+クリック、Shift+クリックで複数選択）
    /// </summary>
    public class ListBoxImpl : ListBox
    {
        public ListBoxImpl()
        {
            this.SelectionMode = SelectionMode.Extended;
        }
    }
}
