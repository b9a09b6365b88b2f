using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TQuote
{
    /// <summary>
    /// Base of the board's row and panel data: a changed property tells its bindings.
    /// </summary>
    public abstract class NotifyData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
