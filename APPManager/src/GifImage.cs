using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// An Image that plays an animated GIF (the loading indicators): GifSource names the file, as a path or
    /// a pack://siteoforigin URI; its frames are shown in turn while the control is visible.
    /// </summary>
    public class GifImage : Image
    {
        private readonly DispatcherTimer timer;
        private GifBitmapDecoder decoder;
        private string gifSource = "";
        private int frame;

        public GifImage()
        {
            // Shows one frame every 100 ms, whatever delays the GIF stores. The timer ticks on
            // this control's dispatcher at Render priority.
            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Render, (s, e) => NextFrame(), Dispatcher);
            // Hiding the control stops the timer. Showing it again resumes from the current frame.
            IsVisibleChanged += (s, e) => Animate();
        }

        public string GifSource
        {
            get { return gifSource; }
            set
            {
                // null is taken as "" and just clears the image.
                gifSource = value ?? "";
                // Cleared first, so a source that fails to load leaves no image, and Animate then
                // stops the timer.
                decoder = null;
                Source = null;
                try
                {
                    if (gifSource != "")
                    {
                        // OnLoad reads the whole file while the decoder is built, so the file is
                        // not held open afterwards.
                        decoder = new GifBitmapDecoder(new Uri(gifSource, UriKind.RelativeOrAbsolute), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        frame = 0;
                        Source = decoder.Frames[0];
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[GifSource] " + gifSource + " " + ex.Message);
                }
                Animate();
            }
        }

        private void Animate()
        {
            // A single-frame GIF stays still. The timer runs only while the control is visible and
            // the GIF has two or more frames.
            timer.IsEnabled = IsVisible && decoder != null && decoder.Frames.Count > 1;
        }

        private void NextFrame()
        {
            // Wraps back to the first frame: with 4 frames, frame 3 is followed by frame 0.
            frame = (frame + 1) % decoder.Frames.Count;
            Source = decoder.Frames[frame];
        }
    }
}
