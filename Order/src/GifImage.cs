using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Order
{
    /// <summary>An image shown from a file path or URI given as text (the loading picture).</summary>
    public class GifImage : Image
    {
        private string gifSource;

        public string GifSource
        {
            get { return gifSource; }
            set
            {
                gifSource = value;
                Source = new BitmapImage(new Uri(value));
            }
        }
    }
}
