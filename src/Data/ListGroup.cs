/*
 * Observable collection of list items that carries a Key string to identify the group.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Data {
    public class ListGroup<T> : ObservableCollection<AbstractListData> {
        public string Key { get; set; }

        /// <summary>
        /// Hides the inherited enumerator; only calls made through the ListGroup type reach this
        /// one, which enumerates Items directly.
        /// </summary>
        public new IEnumerator<AbstractListData> GetEnumerator() {
            return base.Items.GetEnumerator();
        }
    }
}
