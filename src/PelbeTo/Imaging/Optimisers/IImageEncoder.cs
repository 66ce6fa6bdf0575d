using System.Drawing;

namespace PelbeTo.Imaging.Optimisers
{
    /// <summary>
    /// Encodes a bitmap into a file format: Load takes the bitmap, Calculate encodes it and gives
    /// the size in bytes, Save gives the bytes and Image the picture as encoded.
    /// </summary>
    public interface IImageEncoder
    {
        void Load(Bitmap bitmap);

        int Calculate();

        byte[] Save();

        Bitmap Image { get; }
    }
}
