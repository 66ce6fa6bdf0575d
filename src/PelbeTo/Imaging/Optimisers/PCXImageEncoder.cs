/*
 * Adapts PCXBitmap to IImageEncoder so an optimiser can measure sizes: Load quantises a bitmap,
 * Calculate encodes it and caches the bytes, and Save reuses that cache.
 */
using System.Drawing;
using PelbeTo.Imaging.Encoders;

namespace PelbeTo.Imaging.Optimisers
{
    public class PCXImageEncoder : IImageEncoder
    {
        private PCXBitmap _pcx;
        private byte[] _data;

        public void Load(Bitmap bitmap)  
        {
            _pcx = new PCXBitmap(bitmap);
            // Drops the bytes of the previous bitmap so that Save re-encodes.
            _data = null;
        }

        public int Calculate()
        {
            _data = _pcx.Save();
            return _data.Length;
        }

        public byte[] Save()
        {
            if (_data == null)
            {
                Calculate();
            }

            return _data;
        }

        public Bitmap Image
        {
            get
            {
                return _pcx.Image;
            }
        }
    }
}
