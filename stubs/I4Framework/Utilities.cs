// Stand-in for the maker's application framework I4Framework: Utilities, the WPF helpers for dragging
// (the element under a point, a cursor drawn from an element).
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace I4Framework.Utilities
{
    public static class TreeHelper
    {
        /// <summary>The element of type T at the point of the reference element, or its nearest parent of that type.</summary>
        public static T TryFindFromPoint<T>(UIElement reference, Point point) where T : DependencyObject
        {
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            while (element != null && !(element is T))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as T;
        }
    }

    public static class CursorHelper
    {
        /// <summary>A cursor showing the element as drawn at the dpi, with the hot spot at (x, y).</summary>
        public static Cursor CreateCursor(UIElement element, int xHotSpot, int yHotSpot, int dpiX, int dpiY)
        {
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(element.DesiredSize));
            int width = Math.Max(1, (int)Math.Ceiling(element.RenderSize.Width * dpiX / 96));
            int height = Math.Max(1, (int)Math.Ceiling(element.RenderSize.Height * dpiY / 96));
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, dpiX, dpiY, PixelFormats.Pbgra32);
            bitmap.Render(element);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            MemoryStream png = new MemoryStream();
            encoder.Save(png);

            // A .cur file holding the PNG: the header, one directory entry with the hot spot, the image.
            MemoryStream cur = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(cur);
            writer.Write((short)0);
            writer.Write((short)2);
            writer.Write((short)1);
            writer.Write((byte)(width >= 256 ? 0 : width));
            writer.Write((byte)(height >= 256 ? 0 : height));
            writer.Write((short)0);
            writer.Write((short)xHotSpot);
            writer.Write((short)yHotSpot);
            writer.Write((int)png.Length);
            writer.Write(22);
            writer.Write(png.ToArray());
            cur.Position = 0;
            return new Cursor(cur);
        }
    }
}
