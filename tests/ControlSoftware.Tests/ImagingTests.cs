using System.Drawing;
using System.IO;
using PelbeTo.Imaging.Encoders;
using Xunit;

namespace ControlSoftware.Tests
{
    public class ImagingTests
    {
        [Fact]
        public void PcxSavedByPcxBitmapReadsBackWithItsSizeAndColours()
        {
            var colours = new[] { Color.Red, Color.Lime, Color.Blue, Color.White };
            var picture = new Bitmap(70, 9);
            for (int y = 0; y < picture.Height; y++)
            {
                for (int x = 0; x < picture.Width; x++)
                {
                    picture.SetPixel(x, y, colours[(x / 10 + y) % colours.Length]);
                }
            }

            var bytes = new PCXBitmap(picture).Save();
            var loaded = PCXBitmap.LoadFromStream(new MemoryStream(bytes)).Image;

            Assert.Equal(picture.Size, loaded.Size);
            for (int y = 0; y < picture.Height; y++)
            {
                for (int x = 0; x < picture.Width; x++)
                {
                    Assert.Equal(picture.GetPixel(x, y).ToArgb(), loaded.GetPixel(x, y).ToArgb());
                }
            }
        }
    }
}
