using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PelbeTo.Imaging.Quantisers
{
    /// <summary>
    /// Turns a bitmap into an 8bpp indexed one: a first pass sees every pixel (unless single
    /// pass), then the palette is made and each pixel gets its index.
    /// </summary>
    public abstract class Quantiser
    {
        private readonly bool _singlePass;

        protected Quantiser(bool singlePass)
        {
            _singlePass = singlePass;
        }

        public Bitmap Quantise(Bitmap source)
        {
            int width = source.Width;
            int height = source.Height;
            var pixels = new int[width * height];

            var sourceData = source.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int row = 0; row < height; row++)
                {
                    Marshal.Copy(sourceData.Scan0 + row * sourceData.Stride, pixels, row * width, width);
                }
            }
            finally
            {
                source.UnlockBits(sourceData);
            }

            if (!_singlePass)
            {
                foreach (int pixel in pixels)
                {
                    OnInitialQuantisePixel(Color.FromArgb(pixel));
                }
            }

            var output = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            output.Palette = OnGetPalette(output.Palette);

            var indices = new byte[width];
            var outputData = output.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            try
            {
                for (int row = 0; row < height; row++)
                {
                    for (int col = 0; col < width; col++)
                    {
                        indices[col] = OnQuantisePixel(Color.FromArgb(pixels[row * width + col]));
                    }
                    Marshal.Copy(indices, 0, outputData.Scan0 + row * outputData.Stride, width);
                }
            }
            finally
            {
                output.UnlockBits(outputData);
            }

            return output;
        }

        protected virtual void OnInitialQuantisePixel(Color pixel)
        {
        }

        protected abstract byte OnQuantisePixel(Color pixel);

        protected abstract ColorPalette OnGetPalette(ColorPalette original);
    }
}
