using System.ComponentModel;

namespace APPManager
{
    /// <summary>
    /// The bound state of an app list item: Ratio is the download and install progress (0-100) that the
    /// item's progress bar shows.
    /// </summary>
    public class AppListItemData : INotifyPropertyChanged
    {
        private double ratio;

        public event PropertyChangedEventHandler PropertyChanged;

        public double Ratio
        {
            get { return ratio; }
            set
            {
                ratio = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Ratio"));
                }
            }
        }
    }
}
