/*
 * Plain holder for a servicer's ID and name, both empty by default; setting them raises no change
 * notification.
 */
namespace Pelvitia.MyCloudBoard.Device.Desktop.Data {
    public class ServicerDataSource {

        private string _ServicerId = "";
        public string ServicerId {
            get {
                return this._ServicerId;
            }
            set {
                this._ServicerId = value;
            }
        }

        private string _ServicerName = "";
        public string ServicerName {
            get {
                return this._ServicerName;
            }
            set {
                this._ServicerName = value;
            }
        }
    }
}
