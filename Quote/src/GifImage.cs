using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using I4Framework;

namespace Quote
{
    /// <summary>
    /// An image that plays the frames of the GIF at GifSource (a URI) over and over, at 100 ms a frame; an empty
    /// source stops it. A GIF that can't be read is logged and shows nothing.
    /// </summary>
    public class GifImage : Image
    {
        public static readonly DependencyProperty GifSourceProperty = DependencyProperty.Register("GifSource", typeof(string), typeof(GifImage),
            new PropertyMetadata("", (d, e) => ((GifImage)d).Play((string)e.NewValue)));

        public string GifSource
        {
            get { return (string)GetValue(GifSourceProperty); }
            set { SetValue(GifSourceProperty, value); }
        }

        private void Play(string source)
        {
            BeginAnimation(SourceProperty, null);
            Source = null;
            if (string.IsNullOrEmpty(source))
                return;
            try
            {
                GifBitmapDecoder decoder = new GifBitmapDecoder(new Uri(source), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                ObjectAnimationUsingKeyFrames animation = new ObjectAnimationUsingKeyFrames();
                animation.RepeatBehavior = RepeatBehavior.Forever;
                animation.Duration = TimeSpan.FromMilliseconds(100 * decoder.Frames.Count);
                for (int i = 0; i < decoder.Frames.Count; i++)
                    animation.KeyFrames.Add(new DiscreteObjectKeyFrame(decoder.Frames[i], KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(100 * i))));
                BeginAnimation(SourceProperty, animation);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "[GifImage] " + source + " " + ex.Message);
            }
        }
    }
}
