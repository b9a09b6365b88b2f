using System.ComponentModel;

namespace PopupOrder
{
    /// <summary>
    /// One line of Window1's quote list ("label price"); the list shows ListItem and is updated in place.
    /// </summary>
    public class ListBox1Data : INotifyPropertyChanged
    {
        private string _ListItem = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public string ListItem
        {
            get { return _ListItem; }
            set { _ListItem = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ListItem")); }
        }
    }

    /// <summary>
    /// One line of Window2's quote list ("label value").
    /// </summary>
    public class W2_ListBoxData : ListBox1Data
    {
    }
}
