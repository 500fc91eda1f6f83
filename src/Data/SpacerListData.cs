/*
 * List item that only reports the spacer kind and carries no data of its own.
 */
using Pelvitia.MyCloudBoard.Device.Desktop.Control.Data;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data
{
    //スペーサクラス
    public class SpacerListData : AbstractListData
    {
        public override ListDataKind GetListKind()
        {
            return ListDataKind.SPACER;
        }

    }
}
