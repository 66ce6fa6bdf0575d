/*
 * Shrinks a bitmap until the encoder's output is at most a target byte count. The bitmap is first
 * scaled to fit the maximum dimensions, and if that already encodes under the target it is
 * returned. Otherwise a binary search over width resamples the source and re-measures the size,
 * and a one-step descent then finishes at or below the target. Each Load replaces what Calculate
 * measures and what Image returns.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using System.Drawing.Imaging;

namespace PelbeTo.Imaging.Optimisers
{
    public class FileSizeOptimiser
    {
        private IImageEncoder _encoder;
        private int _targetFileSize;
        private Bitmap _bitmap;
        /// <summary>
        /// How far below the target a size may fall and still end the binary search early.
        /// </summary>
        private int _fileSizeThreshold;

        public FileSizeOptimiser(IImageEncoder encoder, Bitmap bitmap, int targetFileSize = 270000, int fileSizeThreshold = 3000)
        {
            _encoder = encoder;
            _targetFileSize = targetFileSize;
            _bitmap = bitmap;
            _fileSizeThreshold = fileSizeThreshold;
        }

        public Task<Bitmap> OptimiseAsync(int maxWidth, int maxHeight, CancellationToken ct)
        {
            return Task.Factory.StartNew(async () =>
            {
                //first we just limit the width and height
                var optimised = LimitImageDimensions(_bitmap, maxWidth, maxHeight);

                _encoder.Load(optimised);
                var size = _encoder.Calculate();

                // The comparison is strict, so a first encode exactly at the target still goes
                // through the search.
                if (size < _targetFileSize)
                {
                    return _encoder.Image;
                }

                int left = 0;
                int right = optimised.Width;

                int middle = right;
                while (left < right) //binary search
                {
                    ct.ThrowIfCancellationRequested();

                    var sizeDifference = size - _targetFileSize;

                    // The first pass never stops here, because size is at least the target. With
                    // the defaults, a try of 268500 bytes (difference -1500) ends the search, but
                    // a try of exactly 270000 does not.
                    bool withinRange = (sizeDifference > -_fileSizeThreshold && sizeDifference < 0);
                    if (withinRange)
                    {
                        break;
                    }

                    // Rounds up so that left = middle always moves the bound: left 799 and right
                    // 800 give 800, not 799.
                    middle = (left + right + 1) / 2;

                    // Every try resamples from the source bitmap, not from the previous result.
                    // The previous try is disposed; the encoder keeps its own quantised copy.
                    optimised.Dispose();
                    optimised = ResizeImage(_bitmap, middle);

                    _encoder.Load(optimised);
                    size = _encoder.Calculate();

                    Debug.WriteLine(String.Format("Size = {0}  {1}x{2}  r={3}", size, optimised.Width, optimised.Height, (double)optimised.Height / optimised.Width));

                    if (size <= _targetFileSize)
                    {
                        left = middle;
                    }
                    else
                    {
                        right = middle - 1;
                    }

                }

                // The last binary try may still be too large, so the width steps down from the
                // last middle until the size fits.
                while (size > _targetFileSize) //linear search ensures that the file size is <= to the target file size
                {
                    ct.ThrowIfCancellationRequested();

                    optimised.Dispose();
                    optimised = ResizeImage(_bitmap, --middle);
                    _encoder.Load(optimised);
                    size = _encoder.Calculate();
                }
                return _encoder.Image;

            }, TaskCreationOptions.LongRunning).Unwrap();
        }


        private Bitmap LimitImageDimensions(Bitmap b, int maxWidth, int maxHeight)
        {
            // Both limits are applied in turn at the same height-to-width ratio: 1000x2000 with
            // limits 800x800 becomes 800x1600, then 400x800. Only the width is passed on, and
            // ResizeImage recomputes the height.
            double ratio = b.Height / (double)b.Width;

            int width = b.Width;
            int height = b.Height;

            if (b.Width > maxWidth)
            {
                width = maxWidth;
                height = (int)(width * ratio);
            }

            if (height > maxHeight)
            {
                height = maxHeight;
                width = (int)(height / ratio);
            }

            return ResizeImage(b, width);
        }

        private static Bitmap ResizeImage(Bitmap imageToResize, int destinationWidth)
        {
            // The width and the truncated, ratio-derived height are both rounded down to even, so
            // a 1000x750 source at width 401 gives 400x300.
            destinationWidth = MakeEven(destinationWidth);

            double ratio = imageToResize.Height / (double)imageToResize.Width;
            int destinationHeight = (int)(destinationWidth * ratio);

            destinationHeight = MakeEven(destinationHeight);

            var b = new Bitmap(destinationWidth, destinationHeight);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(imageToResize, 0, 0, destinationWidth, destinationHeight);
            }

            return b;
        }

        private static int MakeEven(int number)
        {
            // Only positive odd values drop, e.g. 7 becomes 6. Negative odd numbers give remainder
            // -1 and pass unchanged.
            if (number % 2 == 1)
            {
                number--;
            }

            return number;
        }

    }
}
