/*
 * Keeps two header flags, EnableAnalysisAll and IsAnalysisAll, and raises PropertyChanged with the
 * property's name only when an assignment actually changes a flag's value.
 */
using System.ComponentModel;

namespace Order
{
    /// <summary>The position grid's DataContext: the header box that adds every row to the analysis.</summary>
    public class SOData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            // Nothing is raised while no one is subscribed.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private bool _EnableAnalysisAll;
        public bool EnableAnalysisAll
        {
            get { return _EnableAnalysisAll; }
            set
            {
                // Assigning the current value raises no notification.
                if (_EnableAnalysisAll != value)
                {
                    _EnableAnalysisAll = value;
                    // The name passed must match the property exactly, or bindings to it are not
                    // refreshed.
                    Notify("EnableAnalysisAll");
                }
            }
        }

        private bool _IsAnalysisAll;
        public bool IsAnalysisAll
        {
            get { return _IsAnalysisAll; }
            set
            {
                if (_IsAnalysisAll != value)
                {
                    _IsAnalysisAll = value;
                    Notify("IsAnalysisAll");
                }
            }
        }
    }
}
