/*
 * Holds one download ratio and raises PropertyChanged for "Ratio" on every set, even when the
 * value is unchanged, so a bound progress bar redraws.
 */
using System.ComponentModel;

namespace APPManager.SystemManager
{
    /// <summary>The Help page's download progress (0-100), bound by its progress bar.</summary>
    public class MyData : INotifyPropertyChanged
    {
        private double _Ratio;

        public event PropertyChangedEventHandler PropertyChanged;

        public double Ratio
        {
            get { return _Ratio; }
            set
            {
                _Ratio = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Ratio"));
            }
        }
    }
}
