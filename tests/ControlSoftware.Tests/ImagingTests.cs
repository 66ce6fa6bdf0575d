/*
 * Round-trips pictures drawn pixel by pixel through PCXBitmap and C2LBitmap, checking size,
 * palette and colours after loading, plus a hand-built PCX with padded lines. It also drives
 * FileSizeOptimiser with the PCX encoder to fit a noisy still under size and byte limits. It
 * checks the sizes C2LBitmap refuses, the CRC16 helper, and the FormatException raised for
 * foreign, altered or truncated data.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ControlSoftware.Core.Extensions;
using ControlSoftware.WPF.Imaging.Encoders;
using PelbeTo.Imaging.Encoders;
using PelbeTo.Imaging.Optimisers;
using Xunit;

namespace ControlSoftware.Tests
{
    public class ImagingTests
    {
        private static Color Colour(int i)
        {
            // The red channel equals i, so each i from 0 to 252 gives a distinct colour; Colour(5)
            // is (5, 250, 185), since 5 * 37 = 185.
            return Color.FromArgb(255, i, 255 - i, (i * 37) & 0xFF);
        }

        private static Bitmap Draw(int width, int height, Func<int, int, Color> pixel)
        {
            var picture = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    picture.SetPixel(x, y, pixel(x, y));
                }
            }
            return picture;
        }

        /// <summary>
        /// Row 0 holds 253 colours once each, so indices of 0xC0 and more stand alone, then a run;
        /// row 1 is one run of 300; row 2 puts single transparent pixels between colours. Then a
        /// file 3 pixels wide whose lines are padded to 4 bytes, as the format allows.
        /// </summary>
        [Fact]
        public void PcxSavedByPcxBitmapReadsBackWithItsSizeAndColours()
        {
            // In row 0, x from 252 to 299 all take Colour(252), a closing run of 48 pixels. In row
            // 2, odd x takes Colour(x % 253), a colour row 0 already holds.
            var picture = Draw(300, 3, (x, y) =>
                y == 0 ? Colour(Math.Min(x, 252)) :
                y == 1 ? Colour(5) :
                x % 2 == 0 ? Color.Transparent : Colour(x % 253));

            var bytes = new PCXBitmap(picture).Save();
            var loaded = PCXBitmap.LoadFromStream(new MemoryStream(bytes)).Image;

            Assert.Equal(picture.Size, loaded.Size);
            // Palette entry 255 must read back black, and every transparent source pixel is
            // expected back as black.
            Assert.Equal(Color.Black.ToArgb(), loaded.Palette.Entries[255].ToArgb());
            for (int y = 0; y < picture.Height; y++)
            {
                for (int x = 0; x < picture.Width; x++)
                {
                    var expected = picture.GetPixel(x, y).A == 0 ? Color.Black : picture.GetPixel(x, y);
                    Assert.Equal(expected.ToArgb(), loaded.GetPixel(x, y).ToArgb());
                }
            }

            // A 128-byte header, two scan lines of 4 bytes, then one marker byte and a 768-byte
            // palette.
            var padded = new byte[128 + 8 + 769];
            // Manufacturer 10, version 5, RLE encoding, 8 bits per pixel, window from (0, 0) to
            // (2, 1): a 3 by 2 image.
            new byte[] { 10, 5, 1, 8, 0, 0, 0, 0, 2, 0, 1 }.CopyTo(padded, 0);
            // One plane and 4 bytes per line, one more than the 3-pixel width.
            padded[65] = 1;
            padded[66] = 4;
            // All values are below 0xC0, so each byte is a literal pixel. The fourth byte of each
            // line is padding the reader must skip, and the final 12 is the palette marker.
            new byte[] { 1, 2, 3, 0, 4, 5, 6, 0, 12 }.CopyTo(padded, 128);
            // Palette entry i is (i, 0, 0), so a pixel's red channel equals its index, and row
            // order should give 1 to 6.
            for (int i = 0; i < 256; i++)
            {
                padded[137 + i * 3] = (byte)i;
            }
            var image = PCXBitmap.LoadFromStream(new MemoryStream(padded)).Image;
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, Enumerable.Range(0, 6).Select(i => (int)image.GetPixel(i % 3, i / 3).R));
        }

        [Fact]
        public void LogoBecomesC2LAndReadsBackWithItsSizeNameAndColours()
        {
            var colours = new[] { Color.Red, Color.White, Color.Navy, Color.Transparent };
            // 5 by 5 blocks cycle diagonally through the four colours, so transparent blocks sit
            // beside opaque ones.
            var picture = Draw(20, 10, (x, y) => colours[(x / 5 + y / 5) % colours.Length]);

            var bytes = new C2LBitmap(picture, "logo").Save();
            var loaded = C2LBitmap.LoadFromStream(new MemoryStream(bytes));

            Assert.Equal("logo", loaded.Header.Name);
            Assert.Equal(picture.Size, loaded.Image.Size);
            // The predicted size must match the encoding, and saving the loaded image again must
            // give the same bytes.
            Assert.Equal(bytes.Length, loaded.CalculatedSizeInBytes);
            Assert.Equal(bytes, loaded.Save());
            for (int y = 0; y < picture.Height; y++)
            {
                for (int x = 0; x < picture.Width; x++)
                {
                    Color expected = picture.GetPixel(x, y), actual = loaded.Image.GetPixel(x, y);
                    // 32 levels of Y, U and V and 8 of alpha: no channel moves by more than a step.
                    Assert.InRange(Math.Abs(expected.A - actual.A), 0, 36);
                    // Colour channels are compared only where the source pixel is visible.
                    if (expected.A != 0)
                    {
                        Assert.InRange(Math.Abs(expected.R - actual.R), 0, 24);
                        Assert.InRange(Math.Abs(expected.G - actual.G), 0, 24);
                        Assert.InRange(Math.Abs(expected.B - actual.B), 0, 24);
                    }
                }
            }

            // 1024 wide by 2 high is accepted, while 1026 by 2 is refused in the theory below.
            var wide = new C2LBitmap(new Bitmap(1024, 2), "wide").Save();
            Assert.Equal(1024, C2LBitmap.LoadFromStream(new MemoryStream(wide)).Image.Width);

            // 0x29B1 is the usual check value of CRC-16/CCITT-FALSE over the ASCII digits 1 to 9.
            Assert.Equal(0x29B1, ByteArrayExtensions.CRC16(Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void StillIsFittedUnderItsDimensionsAndByteLimit()
        {
            // A fixed seed gives the same noise each run; noise has few runs to compress, so the
            // picture must be reduced to meet the byte limit.
            var random = new Random(1);
            var picture = Draw(300, 201, (x, y) => Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
            IImageEncoder encoder = new PCXImageEncoder();

            // The assertions below hold the output to 12000 bytes and to at most 160 by 120
            // pixels, with even sides.
            var optimised = new FileSizeOptimiser(encoder, picture, 12000, 1000).OptimiseAsync(160, 120, CancellationToken.None).Result;

            Assert.InRange(optimised.Width, 2, 160);
            Assert.InRange(optimised.Height, 2, 120);
            Assert.Equal(0, optimised.Width % 2);
            Assert.Equal(0, optimised.Height % 2);
            // The encoder is expected to keep the last image the optimiser gave it, so Save
            // returns the fitted bytes.
            var bytes = encoder.Save();
            Assert.InRange(bytes.Length, 1, 12000);
            Assert.Equal(optimised.Size, PCXBitmap.LoadFromStream(new MemoryStream(bytes)).Image.Size);
        }

        [Theory]
        [InlineData(20, 11)]
        [InlineData(200, 200)]
        [InlineData(1026, 2)]
        public void C2LBitmapRefusesOddHeightTooManyPixelsAndTooLongASide(int width, int height)
        {
            // Each case must already fail in the constructor: an odd height, 40000 pixels, or a
            // side of 1026.
            Assert.Throws<InvalidOperationException>(() => new C2LBitmap(new Bitmap(width, height), "logo"));
        }

        [Fact]
        public void DataThatIsNotC2LOrPcxOrIsTruncatedRaisesFormatException()
        {
            var pcx = new PCXBitmap(Draw(64, 4, (x, y) => Colour(x))).Save();
            var c2l = new C2LBitmap(Draw(16, 4, (x, y) => Colour(x * 10)), "logo").Save();
            var depth = (byte[])pcx.Clone();
            // Byte 3 of the PCX header holds bits per pixel, and a value of 4 must be refused.
            depth[3] = 4;

            Assert.Throws<FormatException>(() => C2LBitmap.LoadFromStream(new MemoryStream(pcx)));
            Assert.Throws<FormatException>(() => PCXBitmap.LoadFromStream(new MemoryStream(c2l)));
            Assert.Throws<FormatException>(() => PCXBitmap.LoadFromStream(new MemoryStream(depth)));
            // Dropping the last 800 bytes removes at least the 769-byte palette trailer.
            Assert.Throws<FormatException>(() => PCXBitmap.LoadFromStream(new MemoryStream(pcx.Take(pcx.Length - 800).ToArray())));
            // Only 20 bytes past the C2L header remain.
            Assert.Throws<FormatException>(() => C2LBitmap.LoadFromStream(new MemoryStream(c2l.Take(C2LHeader.Size + 20).ToArray())));
        }
    }
}
