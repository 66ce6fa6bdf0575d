/*
 * Converts between bitmaps and a paletted YUVA logo format whose pixels are 9-bit palette indices.
 * Building from a bitmap runs Optimise. It quantises pixels into a 32×32×32×8 YUVA space, retrying
 * with coarser steps until no more than 512 colours remain or ten tries are spent, then numbers
 * and packs the palette. The per-pixel YUVA cache and lookup tables it fills are what Save reads.
 * Loading reads the header, checks it, reads the palette, then decodes two interleaved row fields
 * into a bitmap, filling the same caches so a loaded image can be saved again. Both paths assign
 * the colour coefficients first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace ControlSoftware.WPF.Imaging.Encoders
{
    public class C2LBitmap
    {
        /// <summary>
        /// Formula defaults to Average, which is also what a loaded file decodes with, since
        /// nothing read from the header changes it.
        /// </summary>
        private C2LBitmap()
        {
            Formula = YUVFormula.Average;
        }
        /// <summary>
        /// Optimise validates the bitmap and fills the caches Save reads, and setting Image copies
        /// width and height into the header before the name is added.
        /// </summary>
        public C2LBitmap(Bitmap bitmap, String name)
            : this()
        {
            Image = Optimise(bitmap);
            Header.Name = name;
        }

        /// <summary>
        /// Serialises into memory and returns the bytes; this also updates CalculatedSizeInBytes.
        /// </summary>
        public byte[] Save()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                this.Save(ms);
                return ms.ToArray();
            }
        }
        public void Save(String fileName)
        {
            using (FileStream fs = File.Create(fileName))
            {
                this.Save(fs);
            }
        }
        /// <summary>
        /// Writes, in order, the header, the field of rows 1, 3, 5…, the field of rows 0, 2, 4…,
        /// the palette and the repeat table. The stream must allow seeking because writing starts
        /// at position 0. CalculatedSizeInBytes records the position after the last section.
        /// </summary>
        public void Save(Stream output)
        {
            output.Seek(0, SeekOrigin.Begin);
            this.WriteHeader(output);
            this.WriteLines(output, 1);
            this.WriteLines(output, 0);
            this.WritePalette(output);
            this.WriteRepeats(output);
            CalculatedSizeInBytes = (UInt16)output.Position;
        }

        /// <summary>
        /// Selects the coefficient set AssignLookupTableValues loads; any value other than BT601 or
        /// BT709 uses the Average set.
        /// </summary>
        public enum YUVFormula : byte
        {
            Average = 0,
            BT601 = 1,
            BT709 = 2
        }
        
        /// <summary>
        /// A logo may hold at most 32768 pixels, so a 256×128 image passes while 256×130 (33280) is
        /// rejected.
        /// </summary>
        private const int MaxLogoPixelCount = 32768;
        /// <summary>
        /// Y, U and V each take 5 bits (0–31) and alpha 3 bits (0–7), which is why a packed palette
        /// entry fits in 18 bits.
        /// </summary>
        private const int MaxColourSpaceRange = 32;
        private const int MaxColourSpaceAlphaRange = 8;
        /// <summary>
        /// Pixel indices are 9 bits wide, so 512 palette entries is the most a packet can address.
        /// </summary>
        private const int MaxColours = 512;
        private const int MaxImageDimension = 1024;

        /// <summary>
        /// Optimise lowers its quantiser scale by a tenth per try, from 1.0 down to 0.1, before
        /// giving up.
        /// </summary>
        private const int NumberOfAttempts = 10;

        private Bitmap _image;
        /// <summary>
        /// These are the forward (RGB to YUV) and inverse (YUV to RGB) coefficients, set together
        /// by AssignLookupTableValues from Formula.
        /// </summary>
        private float _r2y;
        private float _r2u;
        private float _r2v;
        private float _g2y;
        private float _g2u;
        private float _g2v;
        private float _b2y;
        private float _b2u;
        private float _b2v;
        private float _y2r;
        private float _y2g;
        private float _y2b;
        private float _u2r;
        private float _u2g;
        private float _u2b;
        private float _v2r;
        private float _v2g;
        private float _v2b;

        /*
         * BT.601
         * Rec 2020 https://en.wikipedia.org/wiki/Rec._2020
         * BT.709
         * 
         * BT.601
         * R = 1     Y + 0     U + 1.4   V
         * G = 1     Y - 0.34  U - 0.71  V
         * B = 1     Y + 1.772 U + 0     V
         *
         * R = 0.2568 R + 0.5041 G + 0.0979 B + 2/8   Y
         * G - 0.1482 R - 0.291  G + 0.4392 B + 16/8  U
         * B + 0.439  R - 0.3678 G - 0.0714 B + 16/8  V
         *
         *      + 0      - 0.3918 U + 2.0172 V
         * R =      Y ( + 1.1644       1.596      ) + 16/8  U ( + 0        ) + 16/8  V ( + 1.596    ) - 4
         * G =      Y ( + 1.1644                  ) + 16/8  U ( - 0.3918   ) + 16/8  V ( - 0.813    ) - 4
         * B =      Y ( + 1.1644 + 2.0172         ) + 16/8  U ( + 2.0172   ) + 16/8  V ( + 0        ) - 4
         * 
         * 
         * BT.709
         * R = 1     Y + 0        U + 1.5748 V
         * G = 1     Y - 0.187324 U - 0.468124 V
         * B = 1     Y + 1.8556   U - 0.0      V
         *  
         * R = 0.1826 R + 0.6142 G + 0.0620 B + 2/8   Y
         * G - 0.1006 R - 0.3386 G + 0.4392 B + 16/8  U
         * B + 0.4392 R - 0.3989 G - 0.0403 B + 16/8  V
         * 
         *      + 0      - 0.2132 U + 2.1124 V
         * R =      Y ( + 1.1644       1.7927     ) + 16/8  U ( + 0        ) + 16/8  V ( + 1.7927   ) - 4
         * G =      Y ( + 1.1644                  ) + 16/8  U ( - 0.2132   ) + 16/8  V ( - 0.5329   ) - 4
         * B =      Y ( + 1.1644 + 2.1124         ) + 16/8  U ( + 2.1124   ) + 16/8  V ( + 0        ) - 4
         */

        public YUVFormula Formula { get; set; }        

        /// <summary>
        /// When set, alpha comes from luma instead of from the pixel's own alpha.
        /// </summary>
        public bool KeyOnBrightness { get;  set; }

        /// <summary>
        /// Loading sets this to the length the section counts imply, and saving sets it to the
        /// number of bytes written.
        /// </summary>
        public UInt16 CalculatedSizeInBytes { get; set; }

        /// <summary>
        /// Starts at int.MaxValue so the retry loop in Optimise always runs at least once.
        /// </summary>
        private int _yuvTotalColors = int.MaxValue; // The total number of different colours + alpha in the image. (Up to a maximum of 512)

        // Get one of 512 indicies out of the YUVA (32*32*32*8) space permutations
        private bool[,,,] _yuvPalettePresent = new bool[MaxColourSpaceRange, MaxColourSpaceRange, MaxColourSpaceRange, MaxColourSpaceAlphaRange];   // 32 x 32 x 32 x 8
        /// <summary>
        /// Maps each present YUVA cell to its palette index. Indices are assigned in the same y, u,
        /// v, a scan order CreatePalette uses, so index i names _yuvPaletteEncoded[i].
        /// </summary>
        private int[,,,] _yuvPaletteLookup = new int[MaxColourSpaceRange, MaxColourSpaceRange, MaxColourSpaceRange, MaxColourSpaceAlphaRange];      // Up to 32 x 32 x 32 x 8
        /// <summary>
        /// Per-pixel YUVA cache indexed [x, y, component]; WriteLines reads it back to find each
        /// pixel's palette index.
        /// </summary>
        private int[,,] _yuvImagePixels = new int[MaxImageDimension, MaxImageDimension, 4];                         // 1024 x 1024 x 4
        /// <summary>
        /// Each entry packs Y, U, V and A in the layout EncodeYUVA uses.
        /// </summary>
        private int[] _yuvPaletteEncoded = new int[MaxColours];                                                     // Up to 512 entries

        private C2LHeader _header = new C2LHeader();
        public C2LHeader Header
        {
            get { return _header; }
            private set { _header = value; }
        }

        public Bitmap Image
        {
            get { return _image; }
            // Width and height are copied into the header as 16-bit values whenever the image is
            // set.
            private set
            {
                _image = value;
                Header.Width = (short)_image.Width;
                Header.Height = (short)_image.Height;
            }
        }

        #region YUV related routines - i.e. palette calculation / optimisation

        /// <summary>
        /// Converts an original bitmap into an 'optimised' one, according to rules solely to do with YUV valid palette/ranges
        /// (This has nothing to do with the actual dimensions of the image, hence why it is buried so low down
        /// </summary>
        /// <param name="original">The original bitmap</param>
        /// <returns>A modified bitmap that is in the nine bit YUV colour space</returns>
        private Bitmap Optimise(Bitmap original)
        {
            VerifyBitmapConstraints(original);

            // The output has the source's size; each pixel is replaced by its quantised YUVA
            // colour converted back to RGBA.
            Bitmap egress = new Bitmap(original.Width, original.Height);

            AssignLookupTableValues();

            // Transform to 9-bit, check colour count - take colour down until we have an acceptable number - should be right most times
            int y, u, v, a;
            int attempt = 0;
            // Each pass clears the presence table, requantises every pixel at the current scale
            // and recounts. For example, with 600 distinct colours at scale 1.0, the second pass
            // tries 0.9.
            while (_yuvTotalColors > MaxColours & attempt < NumberOfAttempts)
            {
                CleanYUVAPalette();

                // Attempt 0 gives 1.0, attempt 3 gives 0.7 and attempt 9 gives 0.1. Smaller scales
                // widen the quantisation step and merge more colours.
                float colourScaling = 1.0f - attempt / (float)NumberOfAttempts;
                for (int yi = 0; yi < egress.Height; yi++)
                {
                    for (int xi = 0; xi < egress.Width; xi++)
                    {
                        Color rgbaPixel = original.GetPixel(xi, yi);
                        ConvertToRestrictedYUVA(colourScaling, ref rgbaPixel, out y, out u, out v, out a);

                        StoreYUV(yi, xi, y, u, v, a);

                        Color convertedRgbaPixel = ConvertRestrictedYUVAToRGBA(y, u, v, a);
                        egress.SetPixel(xi, yi, convertedRgbaPixel);
                    }
                }

                CountAndAssignColourPaletteIndexes();
                attempt++;
            }

            // Ten passes without reaching 512 colours leave the image unusable, because indices
            // only have 9 bits.
            if (_yuvTotalColors > MaxColours)
            {
                throw new InvalidOperationException(String.Format("Too many colours ({0} reduced colours, limit is {1})", _yuvTotalColors, MaxColours));
            }

            // This must run after the final CountAndAssignColourPaletteIndexes so both walk the
            // same presence table.
            CreatePalette();

            return egress;
        }

        private void VerifyBitmapConstraints(Bitmap original)
        {
            // Rows are stored as two fields of alternating lines, so the height must be even.
            if (original.Height % 2 != 0) throw new InvalidOperationException(String.Format("Image has odd number for height {0}, (must be an even number)", original.Height));
            if (original.Width > MaxImageDimension || original.Height > MaxImageDimension) throw new InvalidOperationException(String.Format("Image is too large {0}x{1},\n(must not exceed {2}\nfor width or height)", original.Width, original.Height, MaxImageDimension));
            int totalPixelCount = original.Width*original.Height;
            if (totalPixelCount > MaxLogoPixelCount) throw new InvalidOperationException(String.Format("Image has {0} pixels, (limit is {1} pixels)", totalPixelCount, MaxLogoPixelCount));
        }

        /// <summary>
        /// Conversions in both directions share these coefficients, so this must run before
        /// quantising or decoding.
        /// </summary>
        private void AssignLookupTableValues()
        {
            switch (this.Formula)
            {
                case YUVFormula.BT601:
                    _r2y = 0.2568f;
                    _r2u = -0.1482f;
                    _r2v = +0.439f;
                    _g2y = 0.5041f;
                    _g2u = -0.291f;
                    _g2v = -0.3678f;
                    _b2y = 0.0979f;
                    _b2u = +0.4392f;
                    _b2v = -0.0714f;
                    _y2r = 1.1644f;
                    _y2g = 1.1644f;
                    _y2b = 1.1644f;
                    _u2r = 0;
                    _u2g = -0.3918f;
                    _u2b = 2.0172f;
                    _v2r = 1.596f;
                    _v2g = -0.813f;
                    _v2b = 0;
                    break;
                case YUVFormula.BT709:
                    _r2y = 0.1826f;
                    _r2u = -0.1006f;
                    _r2v = +0.4392f;
                    _g2y = 0.6142f;
                    _g2u = -0.3386f;
                    _g2v = -0.3989f;
                    _b2y = 0.0620f;
                    _b2u = +0.4392f;
                    _b2v = -0.0403f;
                    _y2r = 1.1644f;
                    _y2g = 1.1644f;
                    _y2b = 1.1644f;
                    _u2r = 0;
                    _u2g = -0.2132f;
                    _u2b = 2.1124f;
                    _v2r = 1.7927f;
                    _v2g = -0.5329f;
                    _v2b = 0;
                    break;
                default:
                    _r2y = 0.2197f;
                    _r2u = -0.1244f;
                    _r2v = +0.4392f;
                    _g2y = 0.5592f;
                    _g2u = -0.3148f;
                    _g2v = -0.3834f;
                    _b2y = 0.0800f;
                    _b2u = +0.4392f;
                    _b2v = -0.0559f;
                    _y2r = 1.1644f;
                    _y2g = 1.1644f;
                    _y2b = 1.1644f;
                    _u2r = 0;
                    _u2g = -0.3025f;
                    _u2b = 2.0648f;
                    _v2r = 1.6944f;
                    _v2g = -0.6729f;
                    _v2b = 0;
                    break;
            }
        }

        /// <summary>
        /// Only presence is reset; lookup entries stay, but CountAndAssignColourPaletteIndexes
        /// overwrites every one that is present again.
        /// </summary>
        private void CleanYUVAPalette()
        {
            for (int yy = 0; yy < MaxColourSpaceRange; yy++)
            {
                for (int uu = 0; uu < MaxColourSpaceRange; uu++)
                {
                    for (int vv = 0; vv < MaxColourSpaceRange; vv++)
                    {
                        for (int aa = 0; aa < MaxColourSpaceAlphaRange; aa++)
                        {
                            _yuvPalettePresent[yy, uu, vv, aa] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The cache is addressed x first although yi is passed first. Y, U and V must already be
        /// in 0–31 and A in 0–7 to index the presence table.
        /// </summary>
        private void StoreYUV(int yi, int xi, int y, int u, int v, int a)
        {
            _yuvImagePixels[xi, yi, 0] = y;     // Cache the YUVA components
            _yuvImagePixels[xi, yi, 1] = u;
            _yuvImagePixels[xi, yi, 2] = v;
            _yuvImagePixels[xi, yi, 3] = a;

            _yuvPalettePresent[y, u, v, a] = true;
        }

        /// <summary>
        /// Numbers present cells 0, 1, 2… in scan order, so with three colours present the first
        /// cell in y, u, v, a order gets 0 and the last gets 2; the total ends up in
        /// _yuvTotalColors.
        /// </summary>
        private void CountAndAssignColourPaletteIndexes()
        {
            _yuvTotalColors = 0;  // Any zero alpha is transparent, so be it

            for (int yy = 0; yy < MaxColourSpaceRange; yy++)
            {
                for (int uu = 0; uu < MaxColourSpaceRange; uu++)
                {
                    for (int vv = 0; vv < MaxColourSpaceRange; vv++)
                    {
                        for (int aa = 0; aa < MaxColourSpaceAlphaRange; aa++)
                        {
                            if (_yuvPalettePresent[yy, uu, vv, aa])
                            {
                                 _yuvPaletteLookup[yy, uu, vv, aa] = _yuvTotalColors++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills _yuvPaletteEncoded in the same order the indices were assigned; it is reached only
        /// after the count is known to be at most 512.
        /// </summary>
        private void CreatePalette()
        {
            int pi = 0;
            for (int yy = 0; yy < MaxColourSpaceRange; yy++)
            {
                for (int uu = 0; uu < MaxColourSpaceRange; uu++)
                {
                    for (int vv = 0; vv < MaxColourSpaceRange; vv++)
                    {
                        for (int aa = 0; aa < MaxColourSpaceAlphaRange; aa++)
                        {
                            if (_yuvPalettePresent[yy, uu, vv, aa])
                            {
                                int c = EncodeYUVA(yy, uu, vv, aa);
                                _yuvPaletteEncoded[pi++] = c;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of the quantiser: it removes the Y offset of 2 and the U/V offset of 16, scales
        /// back by 8 and rounds. With the Average coefficients, white stored as (29, 16, 16, 7)
        /// comes back as 252, 252, 252 with alpha 255.
        /// </summary>
        private Color ConvertRestrictedYUVAToRGBA(int y, int u, int v, int a)
        {
            int rc = (int)Math.Floor(((y - 2) * _y2r + (u - 16) * _u2r + (v - 16) * _v2r) * 8 + 0.5);
            int gc = (int)Math.Floor(((y - 2) * _y2g + (u - 16) * _u2g + (v - 16) * _v2g) * 8 + 0.5);
            int bc = (int)Math.Floor(((y - 2) * _y2b + (u - 16) * _u2b + (v - 16) * _v2b) * 8 + 0.5);
            int ac = (int)Math.Floor(a / 7.0 * 255 + 0.5);
            Clamp(ref rc, 0, 255);
            Clamp(ref gc, 0, 255);
            Clamp(ref bc, 0, 255);
            Clamp(ref ac, 0, 255);
            return Color.FromArgb(ac, rc, gc, bc);
        }
        
        /// <summary>
        /// Quantises one pixel: each channel's linear sum is divided by 8, scaled, rounded,
        /// unscaled and then offset. With the Average coefficients at scale 1.0, white (255, 255,
        /// 255, 255) gives Y 27 + 2 = 29, U and V 16, and alpha 7.
        /// </summary>
        private void ConvertToRestrictedYUVA(float colourScaling, ref  Color rgbPixel, out int y, out int u, out int v, out int a)
        {
            Byte r = rgbPixel.R;
            Byte g = rgbPixel.G;
            Byte b = rgbPixel.B;
            y = (int)((Math.Floor((r * _r2y + g * _g2y + b * _b2y) / 8.0f * colourScaling + 0.5) / colourScaling)) + 2;
            u = (int)((Math.Floor((r * _r2u + g * _g2u + b * _b2u) / 8.0f * colourScaling + 0.5) / colourScaling)) + 16;
            v = (int)((Math.Floor((r * _r2v + g * _g2v + b * _b2v) / 8.0f * colourScaling + 0.5) / colourScaling)) + 16;
            a = (int)((Math.Floor(rgbPixel.A / 255.0 * 7.0 * colourScaling + 0.5) / colourScaling));
            // Y stays within 2–29 and U and V within 2–30, so every value is a valid 5-bit table
            // index.
            Clamp(ref y, 2, 29);
            Clamp(ref u, 2, 30);
            Clamp(ref v, 2, 30);

            // Alternative approach to alpha
            if (KeyOnBrightness)
            {
                // Dividing by 27/7 maps the Y span 2–29 onto alpha 0–7; for example, Y 16 gives 14
                // / 3.857, which truncates to 3.
                a = (int)((y - 2) / (27.0 / 7));
            }
            Clamp(ref a, 0, 7);

            // Fully transparent pixels all collapse to one neutral YUV value, so together they use
            // a single palette entry.
            if (a == 0)
            {
                y = 2;
                u = 16;
                v = 16;
            }
        }

        #endregion

        /// <summary>
        /// Attempts to load a C2L image from a file.
        /// </summary>
        /// <param name="filename">A valid filename.</param>
        /// <returns></returns>
        public static C2LBitmap LoadFromFile(string filename)
        {
            C2LBitmap c2l = new C2LBitmap();
            c2l.Load(filename);
            return c2l;
        }

        /// <summary>
        /// Attempts to load a C2L image from a stream with seeking support.
        /// </summary>
        /// <param name="input">A stream opened with seeking support.</param>
        /// <returns></returns>
        public static C2LBitmap LoadFromStream(Stream input)
        {
            C2LBitmap c2L = new C2LBitmap();
            c2L.Load(input);
            return c2L;
        }

        #region Loading
        private void Load(String filename)
        {
            using (FileStream fs = File.OpenRead(filename))
            {
                this.Load(fs);
            }
        }

        /// <summary>
        /// The whole stream is copied into memory from position 0, so it must support seeking and
        /// Length. The coefficients are assigned before decoding because LookupColor depends on
        /// them.
        /// </summary>
        private void Load(Stream input)
        {
            input.Seek(0, SeekOrigin.Begin);

            byte[] data = new byte[input.Length];
            input.CopyTo(new MemoryStream(data));

            AssignLookupTableValues();

            this.ReadHeader(data);
            this.ValidateHeader();
            this.ReadImageData(data);
        }

        private void ReadHeader(Byte[] data)
        {
            // Data too short to hold a header is reported the same way as a wrong signature.
            if (data.Length < C2LHeader.Size)
            {
                throw new FormatException("This is not a C2L file.");
            }
            // The buffer is pinned so the header struct can be marshalled straight from its first
            // bytes; the handle is freed right after.
            GCHandle pinHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            _header = (C2LHeader)Marshal.PtrToStructure(pinHandle.AddrOfPinnedObject(), typeof(C2LHeader));
            pinHandle.Free();
        }
        

        private void ValidateHeader()
        {
            if (_header.Manufacturer != C2LManufacturer.TVONEC2L)
            {
                throw new FormatException("This is not a C2L file.");
            }
            
            // Signed dimensions can be negative, so those are rejected along with anything over
            // 1024 per side or 32768 pixels in total.
            int totalPixelCount = _header.Width * _header.Height;
            if (_header.Width < 0 || _header.Height < 0 || _header.Width > MaxImageDimension || _header.Height > MaxImageDimension || totalPixelCount > MaxLogoPixelCount)
            {
                throw new FormatException(String.Format("Invalid image dimensions: ({0}x{1}) ({2})", _header.Width, _header.Height, totalPixelCount));
            }
        }

        /// <summary>
        /// After the header come a 2-byte count and that many 9-byte packets for rows 1, 3, 5…,
        /// then the same for rows 0, 2, 4…, then a count and 3-byte palette entries, then a count
        /// and 3-byte repeat entries. A 64×32 image has 1024 pixels per field, so each field takes
        /// 2 + 128×9 = 1154 bytes.
        /// </summary>
        private void ReadImageData(Byte[] data)
        {
            _image = new Bitmap(_header.Width, _header.Height, PixelFormat.Format32bppArgb);
            int imageOffset = C2LHeader.Size;

            int numberOfEvenPackets = ReadPacketCount(data, imageOffset);
            int evenLinesSize = numberOfEvenPackets * 9;

            int numberOfOddPackets = ReadPacketCount(data, imageOffset + 2 + evenLinesSize);
            int oddLinesSize = numberOfOddPackets * 9;

            int totalPalettePackets = ReadPacketCount(data, imageOffset + 2 + evenLinesSize + 2 + oddLinesSize);
            if (totalPalettePackets > MaxColours)
            {
                throw new FormatException(String.Format("Too many colours ({0}, limit is {1})", totalPalettePackets, MaxColours));
            }
            int totalPaletteSize = totalPalettePackets * 3;

            int totalRepeatPackets = ReadPacketCount(data, imageOffset + 2 + evenLinesSize + 2 + oddLinesSize + 2 + totalPaletteSize);
            int totalRepeatSize = totalRepeatPackets * 3;

            // CalculatedSizeInBytes is the sum of all the sections; the C2L logo converter keeps
            // only that many bytes of its input.
            int totalSizeInBytes = imageOffset + 2 + evenLinesSize + 2 + oddLinesSize + 2 + totalPaletteSize + 2 + totalRepeatSize;
            this.CalculatedSizeInBytes = (UInt16)totalSizeInBytes;

            int paletteOffset = imageOffset + 2 + evenLinesSize + 2 + oddLinesSize;
            // The palette is read before the pixels because every decoded index is looked up in
            // it.
            this.ReadPalette(data, paletteOffset, totalPalettePackets);

            IEnumerable<int> even = NineBitDecoder(data, imageOffset + 2, numberOfEvenPackets);
            IEnumerator<int> evenPixels = even.GetEnumerator();

            IEnumerable<int> odd = NineBitDecoder(data, imageOffset + 2 + evenLinesSize + 2, numberOfOddPackets);
            IEnumerator<int> oddPixels = odd.GetEnumerator();

            // Each pass fills a pair of rows: the second field supplies row yi and the first field
            // row yi + 1, matching the order Save writes them.
            for (int yi = 0; yi < _header.Height; yi += 2)
            {
                for (int xi = 0; xi < _header.Width; xi++)
                {
                    oddPixels.MoveNext();
                    Color c1 = LookupColor(oddPixels.Current);
                    _image.SetPixel(xi, yi, c1);
                    CachePixel(yi, xi, oddPixels.Current);

                    evenPixels.MoveNext();
                    Color c2 = LookupColor(evenPixels.Current);
                    _image.SetPixel(xi, yi + 1, c2);
                    CachePixel(yi + 1, xi, evenPixels.Current);
                }
            }
        }

        /// <summary>
        /// Keeps a loaded pixel's YUVA and palette index, as Optimise does, so that Save writes it
        /// again.
        /// </summary>
        private void CachePixel(int yi, int xi, int yuvIndex)
        {
            int y, u, v, a;
            DecodeYUVA(_yuvPaletteEncoded[yuvIndex], out y, out u, out v, out a);
            StoreYUV(yi, xi, y, u, v, a);
            _yuvPaletteLookup[y, u, v, a] = yuvIndex;
        }

        /// <summary>
        /// The count is little-endian 16-bit, so bytes 0x80, 0x00 give 128.
        /// </summary>
        private static int ReadPacketCount(Byte[] data, int offset)
        {
            if (offset < 0 || offset + 2 > data.Length)
            {
                throw new FormatException("Unexpected end of C2L data.");
            }
            return data[offset] + (data[offset + 1] << 8);
        }

        /// <summary>
        /// Each entry is three little-endian bytes after the 2-byte count and holds the packed YUVA
        /// value.
        /// </summary>
        private void ReadPalette(Byte[] data, int paletteOffset, int palettePackets)
        {
            _yuvTotalColors = palettePackets;

            for (int i = 0; i < _yuvTotalColors; i++)
            {
                int offset = paletteOffset + 2 + (i * 3);
                int yuv = data[offset] + (data[offset + 1] << 8) + (data[offset + 2] << 16);
                _yuvPaletteEncoded[i] = yuv;
            }
        }

        /// <summary>
        /// Decodes the same way as ConvertRestrictedYUVAToRGBA, so a loaded pixel and a freshly
        /// quantised one with equal YUVA give equal colours.
        /// </summary>
        private Color LookupColor(int yuvIndex)
        {
            int yuva = _yuvPaletteEncoded[yuvIndex];
            int y, u, v, a;
            DecodeYUVA(yuva, out y, out u, out v, out a);

            int r = (int)Math.Floor(((y - 2) * _y2r + (u - 16) * _u2r + (v - 16) * _v2r) * 8 + 0.5);
            int g = (int)Math.Floor(((y - 2) * _y2g + (u - 16) * _u2g + (v - 16) * _v2g) * 8 + 0.5);
            int b = (int)Math.Floor(((y - 2) * _y2b + (u - 16) * _u2b + (v - 16) * _v2b) * 8 + 0.5);

            Clamp(ref r, 0, 255);
            Clamp(ref g, 0, 255);
            Clamp(ref b, 0, 255);

            return Color.FromArgb((int)Math.Floor(a / 7.0 * 255 + 0.5), r, g, b);
        }

        private void Clamp(ref int v, int min, int max)
        {
            if (v<min)
            {
                v=min;
            }
            if (v>max)
            {
                v=max;
            }
        }

        /// <summary>
        /// A packet is 8 low bytes followed by one byte holding each pixel's ninth bit, bit i for
        /// pixel i; a low byte of 0x05 with its bit set gives index 261. Indices are yielded
        /// lazily, 8 per packet, so the pixel loop can pull from both fields in step.
        /// </summary>
        private static IEnumerable<int> NineBitDecoder(Byte[] data, int imageOffset, Int64 totalNumberOfPackets)
        {
            Int64 count = 0;
            while (count < totalNumberOfPackets)
            {
                byte highBits = data[imageOffset + 8];

                for (int i = 0; i < 8; i++)
                {
                    int low = data[imageOffset++];

                    int high = ((highBits >> i) & 0x01) << 8;
                    int colourIndex = high + low;
                    yield return colourIndex;
                }
                // Skips the high-bit byte, leaving imageOffset at the start of the next packet.
                imageOffset++;
                count++;
            }
        }

        #endregion

        #region Saving

        private void WriteHeader(Stream output)
        {
            byte[] data = new byte[C2LHeader.Size];
            GCHandle pinHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            Marshal.StructureToPtr(Header, pinHandle.AddrOfPinnedObject(), false);
            pinHandle.Free();
            output.Write(data, 0, data.Length);
        }

        /// <summary>
        /// The packet count is the field's pixel count rounded up to whole packets of 8: a 100×2
        /// image has 100 pixels per field, so 13 packets are announced and written. Each pixel
        /// index's low byte goes in slot bitPosition and its ninth bit into bit bitPosition of the
        /// last byte.
        /// </summary>
        private void WriteLines(Stream output, int startY)
        {
            int expectedCount = Image.Width * Image.Height / 2;
            const int Latency = 8;
            int compressed = (expectedCount + Latency - 1) / Latency;
            byte[] data = new byte[9];
            data[0] = (byte)compressed;
            data[1] = (byte)(compressed >> 8);
            output.Write(data, 0, 2);

            int y = startY;
            int x = 0;
            while (y < Header.Height)
            {
                byte high = 0;
                for (int bitPosition = 0; bitPosition < 8; ++bitPosition)
                {
                    int yy = _yuvImagePixels[x, y, 0];
                    int uu = _yuvImagePixels[x, y, 1];
                    int vv = _yuvImagePixels[x, y, 2];
                    int aa = _yuvImagePixels[x, y, 3];

                    int colour = _yuvPaletteLookup[yy, uu, vv, aa];
                    byte low = (byte)colour;
                    byte msb = (byte)(colour >> 8);
                    byte bit = (byte)(msb << bitPosition);
                    high = (byte)(high | bit);

                    data[bitPosition] = low;
                    x++;
                    if (x == Header.Width)
                    {
                        x = 0;
                        y += 2;
                    }
                }
                data[8] = high;
                output.Write(data, 0, 9);
            }
        }

        /// <summary>
        /// Writes the 2-byte count, then each packed entry as three little-endian bytes, the order
        /// ReadPalette expects.
        /// </summary>
        private void WritePalette(Stream output)
        {
            byte[] data = new byte[3];
            data[0] = (byte)_yuvTotalColors;
            data[1] = (byte)(_yuvTotalColors >> 8);
            output.Write(data, 0, 2);

            for (int pi = 0; pi < _yuvTotalColors; pi++)
            {
                data[0] = (byte)_yuvPaletteEncoded[pi];
                data[1] = (byte)(_yuvPaletteEncoded[pi] >> 8);
                data[2] = (byte)(_yuvPaletteEncoded[pi] >> 16);

                output.Write(data, 0, 3);
            }
        }

        /// <summary>
        /// Writes a count equal to the colour count, followed by that many zero-filled 3-byte
        /// entries; loading uses the count only to size the data.
        /// </summary>
        private void WriteRepeats(Stream output)
        {
            byte[] data = new byte[3];
            data[0] = (byte)_yuvTotalColors;
            data[1] = (byte)(_yuvTotalColors >> 8);
            output.Write(data, 0, 2);

            data[0] = 0;
            data[1] = 0;
            data[2] = 0;

            for (int pi = 0; pi < _yuvTotalColors; pi++)
            {
                output.Write(data, 0, 3);
            }
        }

        /// <summary>
        /// Reverses EncodeYUVA: Y from bit 13 up, U from bits 8–12, V from bits 3–7 and alpha from
        /// bits 0–2.
        /// </summary>
        private static void DecodeYUVA(int c, out int y, out int u, out int v, out int a)
        {
            y = c >> 13;
            u = (c >> 8) & 0x1F;
            v = (c >> 3) & 0x1F;
            a = c & 0x07;
        }

        /// <summary>
        /// Packs 5-bit Y, U and V and 3-bit alpha into 18 bits: (2, 16, 16, 0) gives 16384 + 4096 +
        /// 128 = 20608.
        /// </summary>
        private static int EncodeYUVA(int y, int u, int v, int a)
        {
            return (y << 13) + (u << 8) + (v << 3) + a;
        }
        #endregion
    }
}
