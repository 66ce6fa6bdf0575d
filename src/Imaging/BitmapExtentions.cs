using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ControlSoftware.WPF.Imaging
{
    public static class BitmapExtentions
    {
        /// <summary>
        /// Converts a GDI+ Bitmap into a WPF BitmapSource for display. The HBITMAP from GetHbitmap
        /// is not released here, so each call leaves a GDI handle open.
        /// </summary>
        public static BitmapSource ToBitmapSource(this Bitmap bitmap)
        {
            var bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    bitmap.GetHbitmap(),
                    System.IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());

            return bitmapSource;
        }
    }
}
