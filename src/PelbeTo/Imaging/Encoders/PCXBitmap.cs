using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PelbeTo.Imaging.Encoders
{
    /// <summary>
    /// Sequential with Pack = 1 makes the marshalled layout follow field order with no padding. It
    /// must total 128 bytes, because WriteHeader copies into a 128-byte buffer and pixel data is
    /// read from offset 128.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PCXHeader
    {
        public PCXManufacturer Manufacturer = PCXManufacturer.ZSoftPCX;
        public PCXVersion Version = PCXVersion.Version3_0;
        public PCXEncoding Encoding = PCXEncoding.RLE;
        public byte BitsPerPixel = 8;
        public PCXWindow Window;
        public ushort HDpi = 72;
        public ushort VDpi = 72;
        /// <summary>
        /// Sixteen RGB triplets. The 256-entry palette at the end of the file is the one
        /// ReadPalette uses.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public byte[] Colormap = new byte[48];
        public byte Reserved;
        public byte NPlanes = 1;
        public ushort BytesPerLine;
        public ushort PaletteInfo = 1;
        public ushort HscreenSize;
        public ushort VscreenSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 54)]
        public byte[] Filler = new byte[54];
    }

    public class PCXBitmap
    {
        private PCXHeader _header;
        private Bitmap _image;

        public PCXHeader Header
        {
            get { return _header; }
            private set { _header = value; }
        }

        public Bitmap Image
        {
            get { return _image; }
            private set { _image = value; }
        }

        public PCXBitmap(Bitmap bitmap)
        {
            Header = new PCXHeader();
            // Window bounds are inclusive, so a 640-wide image has Xmax 639.
            Header.Window.Xmax = (ushort)(bitmap.Width - 1);
            Header.Window.Ymax = (ushort)(bitmap.Height - 1);
            // Each row is encoded from exactly Width pixels, so BytesPerLine matches what the
            // reader decodes per row.
            Header.BytesPerLine = (ushort)bitmap.Width;
            // With 256 colours, image colours use indices up to 254 and index 255 is reserved
            // black.
            var quantiser = new Quantisers.OctreeQuantiser(256);
            Image = quantiser.Quantise(bitmap);
        }

        private PCXBitmap()
        {

        }

        public static PCXBitmap LoadFromFile(string filename)
        {
            var result = new PCXBitmap();
            result.Load(filename);
            return result;
        }

        public static PCXBitmap LoadFromStream(Stream input)
        {
            var result = new PCXBitmap();
            result.Load(input);
            return result;
        }

        private void Load(string filename)
        {
            using (FileStream f = File.OpenRead(filename))
            {
                Load(f);
            }
        }

        private void Load(Stream input)
        {
            // The whole stream is read from its start, so it must be seekable and report its
            // Length.
            input.Seek(0, SeekOrigin.Begin);
            var data = new byte[input.Length];
            input.CopyTo(new MemoryStream(data));

            // Order matters. Validation needs the header, decoding needs its window and
            // BytesPerLine, and the palette goes onto the bitmap that ReadImageData creates.
            ReadHeader(data);
            ValidateHeader();

            ReadImageData(data);
            ReadPalette(data);
        }

        private void ReadHeader(byte[] data)
        {
            if (data.Length < Marshal.SizeOf(typeof(PCXHeader)))
            {
                throw new FormatException("This is not a PCX file.");
            }

            // The array is pinned so it cannot move while the marshaller reads from its address.
            var h = GCHandle.Alloc(data, GCHandleType.Pinned);
            _header = (PCXHeader)Marshal.PtrToStructure(h.AddrOfPinnedObject(), typeof(PCXHeader));
            h.Free();
        }

        private void ValidateHeader()
        {
            if (_header.Manufacturer != PCXManufacturer.ZSoftPCX)
            {
                throw new FormatException("This is not a PCX file.");
            }

            // A version byte of 0 is also accepted.
            if (_header.Version != PCXVersion.Version3_0
                && _header.Version != PCXVersion.Version2_8_DefaultPalette
                && _header.Version != PCXVersion.Version2_8_Palette
                && (byte)_header.Version != 0)
            {
                throw new FormatException(String.Format("Unsupported PCX version: {0}", _header.Version));
            }


            if (_header.BitsPerPixel != 8)
            {
                throw new FormatException(String.Format("Unsupported PCX bits per pixel: {0} bits per pixel, we only support 8bit", _header.BitsPerPixel));
            }

            int w = _header.Window.Xmax - _header.Window.Xmin + 1;
            int h = _header.Window.Ymax - _header.Window.Ymin + 1;

            // w or h is negative when the minimum exceeds the maximum by more than one.
            if (w < 0 || h < 0 || w > 65535 || h > 65535)
            {
                throw new FormatException(String.Format("Invalid image dimensions: ({0},{1})-({2},{3})",
                _header.Window.Xmin, _header.Window.Ymin,
                _header.Window.Xmax, _header.Window.Ymax));
            }

            // Only a single 8-bit plane gets past this check.
            int nbits = _header.BitsPerPixel * _header.NPlanes;

            if (nbits != 8)
            {
                throw new FormatException(String.Format("Unsupported PCX bit depth: {0}", nbits));
            }

        }

        private void ReadImageData(byte[] data)
        {
            // The size comes from Xmax and Ymax alone. This matches files written here, where Xmin
            // and Ymin are 0.
            _image = new Bitmap(_header.Window.Xmax + 1, _header.Window.Ymax + 1, PixelFormat.Format8bppIndexed);

            // This counts decoded bytes for the whole image. For example, 640 bytes per line, 1
            // plane and 480 rows give 307200.
            long totalNumberOfPixels = (long)_header.BytesPerLine * _header.NPlanes * (1 + _header.Window.Ymax - _header.Window.Ymin);

            BitmapData b = null;
            try
            {
                var r = new Rectangle(0, 0, _image.Width, _image.Height);
                b = _image.LockBits(r, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                unsafe
                {
                    byte* p = (byte*)b.Scan0.ToPointer();
                    byte* pLine;

                    const int imageOffset = 128; //image data starts @ 128 bytes

                    var decoder = RLEDecoder(data, imageOffset, totalNumberOfPixels);
                    var e = decoder.GetEnumerator();

                    // Rows are copied one by one because Stride is padded to a multiple of 4 and
                    // can exceed Width. Each row takes BytesPerLine decoded bytes, of which the
                    // first Width are pixels and the rest the line's padding.
                    for (int row = 0; row < _image.Height; row++)
                    {

                        pLine = p;

                        for (int col = 0; col < _header.BytesPerLine; col++, pLine++)
                        {
                            // Truncated data surfaces here as a FormatException thrown by the
                            // decoder.
                            e.MoveNext();
                            if (col < _image.Width) *pLine = e.Current;
                        }

                        p += b.Stride;
                    }
                }
            }
            finally
            {
                _image.UnlockBits(b);
            }
        }

        /// <summary>
        /// An enumerator that runs RLE decoding algorithm over the supplied data
        /// and yields single pixels that can then be used as input to reconstruct an image.
        /// </summary>
        /// <param name="data">The byte array containing the RLE data</param>
        /// <param name="imageOffset">The index at which the pixel data starts in the byte array,
        /// normally 128 bytes in, but we pass this in incase there are parts of the file we haven't read!</param>
        /// <param name="totalNumberOfPixels">The total number of pixels</param>
        /// <returns>An enumerable of indexed pixel colours</returns>
        private static IEnumerable<byte> RLEDecoder(byte[] data, int imageOffset, long totalNumberOfPixels)
        {
            // A byte with both top bits set starts a run: its low six bits give the count (0 to
            // 63) and the next byte gives the colour. 0xC5 0x07 yields index 7 five times. Any
            // other byte is one literal pixel.
            long count = 0;
            while (count < totalNumberOfPixels)
            {
                if (imageOffset >= data.Length)
                {
                    throw new FormatException("The PCX image data is truncated.");
                }

                byte pixel = data[imageOffset];
                byte runLength = 1;//default to 1
                byte colourIndex = pixel; //defaults to the indexed byte in the array

                bool isRunLengthFlag = ((RunFlag & pixel) == RunFlag);

                if (isRunLengthFlag)
                {
                    runLength = (byte)(pixel & RunLengthMask);
                    if (imageOffset + 1 >= data.Length)
                    {
                        throw new FormatException("The PCX image data is truncated.");
                    }
                    colourIndex = data[++imageOffset];
                }

                ++imageOffset;

                for (byte run = 0; run < runLength; run++)
                {
                    yield return colourIndex;
                }

                // A run is not cut at the limit, so the sequence can yield up to 62 bytes past
                // totalNumberOfPixels.
                count += runLength;
            }

        }

        private void ReadPalette(byte[] data)   
        {
            //this byte will be set to 12 if there's a palette at all (Ver 3.0 only)
            int paletteIndicatorOffset = data.Length - 768 - 1;

            // The file ends with the marker byte 12 followed by 768 palette bytes. A file shorter
            // than 769 bytes throws here.
            if (paletteIndicatorOffset < 0)
            {
                throw new FormatException("The PCX file does not contain a palette.");
            }

            //the palette takes up the last 768 bytes of the file
            int palOffset = paletteIndicatorOffset + 1;

            // A simple check assuming that the Version should be 3.0 (since we're serialising a 8bpp bitmap)
            // and that we should have a palette
            bool isValid = (_header.Version == PCXVersion.Version3_0 
                && data[paletteIndicatorOffset] == 12);
            if (!isValid)
            {
                throw new FormatException("The PCX file does not contain a palette.");
            }

            // Bitmap.Palette returns a copy, so the edited copy is assigned back after the loop.
            var p = _image.Palette;

            for (int i = 0; i < 256; i++)
            {
                int j = palOffset + i * 3;
                p.Entries[i] = Color.FromArgb(data[j], data[j + 1], data[j + 2]);
            }

            _image.Palette = p;
        }

        public byte[] Save()
        {
            using (var o = new MemoryStream())
            {
                Save(o);
                return o.ToArray();
            }           
        }

        public void Save(string fileName)
        {
            using (FileStream f = File.Create(fileName))
            {
                Save(f);
            }
        }

        /// <summary>
        /// The run flag is used by the RLE algorithm to identify repeated runs of pixels when serialised to the output stream
        /// and also when deserialising.
        /// </summary>
        private static readonly byte RunFlag = 0xC0;
        /// <summary>
        /// A byte mask for getting the current RLE run number 
        /// </summary>
        private static readonly byte RunLengthMask = 0x3F; //63
        /// <summary>
        /// The maximum number of repeating pixels that can be a held within an RLE run encoded byte, this is encoded
        /// in the last 6 bits as defined by RunLengthMask
        /// </summary>
        private static readonly byte MaxRunLength = RunLengthMask;

        public void Save(Stream output)
        {
            // Writing starts at offset 0, so the stream must be seekable. The order of header, RLE
            // rows, then palette matches the offsets Load reads.
            output.Seek(0, SeekOrigin.Begin);
            WriteHeader(output);
            WriteRLEEncodedBytes(output);
            WritePalette(output);
        }

        private void WriteHeader(Stream output)
        {
            var data = new byte[128];
            var h = GCHandle.Alloc(data, GCHandleType.Pinned);
            // false, because the buffer holds fresh bytes with no earlier structure to release.
            Marshal.StructureToPtr(_header, h.AddrOfPinnedObject(), false);
            h.Free();
            output.Write(data, 0, data.Length);
        }

        private void WritePalette(Stream output)
        {
            // The marker 12 plus the 768 bytes that follow make the 769 trailing bytes ReadPalette
            // expects.
            output.WriteByte(12);

            //the palette has a length of 768 (256 entries each with R,G,B properties)
            //and takes up the last 768 bytes of the output stream

            //This writes the R,G,B from the palette

            foreach (var e in _image.Palette.Entries)
            {
                output.WriteByte(e.R);
                output.WriteByte(e.G);
                output.WriteByte(e.B);
            }
        }

        private void WriteRLEEncodedBytes(Stream output)
        {
            BitmapData d = null;
            try
            {
                var r = new Rectangle(0, 0, _image.Width, _image.Height);
                d = _image.LockBits(r, ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);

                unsafe
                {
                    byte* pStart = (byte*)d.Scan0.ToPointer();
                    byte* pLocation = pStart;

                    //for each row in the bitmap, encode the pixels using the MostSignificantBit and the run length
                    //then write the encoded bytes into the output
                    for (int row = 0; row < _image.Height; row++)
                    {
                        // Each row starts at its own scan line, which skips the Stride padding.
                        // Runs never cross rows.
                        pLocation = pStart;
                        var encodedBytes = EncodeRow(_image, ref pLocation);
                        output.Write(encodedBytes, 0, encodedBytes.Length);
                        //move the reader along to the next row
                        pStart += d.Stride;
                    }
                }
            }
            finally
            {
                _image.UnlockBits(d);
            }
        }

        /// <summary>
        /// The first pixel is read before the loop, so Width must be at least 1. Runs are capped at
        /// MaxRunLength (63).
        /// </summary>
        private static unsafe byte[] EncodeRow(Bitmap image, ref byte* pSourcePixel)
        {
            var encodedBytes = new List<byte>();

            byte runValue;
            byte nextValue;

            byte runLength;

            runValue = *pSourcePixel++;
            runLength = 1;

            //looping from 1 because we read the first byte above
            for (int x = 1; x < image.Width; x++, pSourcePixel++)
            {
                nextValue = *pSourcePixel;
                if (nextValue == runValue)
                {
                    runLength++;
                    // A full run is flushed and its count reset to 0. The next equal pixel starts
                    // a new run, and a change right after the flush emits nothing. Seventy equal
                    // pixels give 0xFF v, 0xC7 v.
                    if (runLength == PCXBitmap.MaxRunLength)
                    {
                        encodedBytes.AddRange(Encode(nextValue, runLength));
                        runLength = 0;
                    }
                }
                else
                {
                    if (runLength != 0)
                    {
                        encodedBytes.AddRange(Encode(runValue, runLength));
                    }
                    runValue = nextValue;
                    runLength = 1;
                }
            }

            //encode any left over pixels that were set but the length haven't been encoded
            if (runLength != 0)
            {
                encodedBytes.AddRange(Encode(runValue, runLength));
            }

            return encodedBytes.ToArray();
        }

        private static List<byte> Encode(byte index, byte runCount)
        {
            var result = new List<byte>();

            // Single pixels are stored raw unless both top bits are set. Such an index would read
            // back as a run header, so it is written as a run of one: 200 (0xC8) becomes 0xC1
            // 0xC8.
            if (runCount == 1 && (PCXBitmap.RunFlag != (PCXBitmap.RunFlag & index)))
            {
                result.Add(index);
            }
            else
            {
                result.Add((byte)(runCount | PCXBitmap.RunFlag));
                result.Add(index);
            }

            return result;
        }

    }
}
