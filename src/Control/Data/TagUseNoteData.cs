/*
 * Links a tag to one notebook by drawer, binder and notebook ID, each starting as an empty string,
 * under the short contract name "l" with an empty namespace.
 */
using System.Runtime.Serialization;
namespace Pelvitia.MyCloudBoard.Device.Desktop.Control.Data
{
    /// <summary>
    /// タグを使用している野帳
    /// </summary>
    [DataContract(Namespace = "", Name = "l")]
    public class TagUseNoteData {
        [DataMember()]
        string l1 = string.Empty;
        public string DrawerID { get { return l1; } set { l1 = value; } }
        [DataMember()]
        private string l2 = string.Empty;
        public string BinderId { get { return l2; } set { l2 = value; } }
        [DataMember()]
        private string l3 = string.Empty;
        public string NotebookId { get { return l3; } set { l3 = value; } }
    }
}
