/*
 * Turns raw image bytes into a PCX still and copies the result onto a Still, along the same path
 * as the logo conversion. PCX input is kept byte for byte. C2L input, or anything System.Drawing
 * decodes, is re-encoded as PCX by a file-size optimiser bounded by the static maximum dimensions.
 * The work runs on a long-running task unwrapped to its inner task, and a CRC16 of the stored
 * bytes becomes the checksum.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ControlSoftware.Core.Devices;
using ControlSoftware.Core.Extensions;
using ControlSoftware.WPF.Imaging;
using ControlSoftware.WPF.Imaging.Encoders;
using PelbeTo.Imaging.Encoders;
using PelbeTo.Imaging.Optimisers;

namespace ControlSoftware.WPF.Devices
{
    public class StillConverter : IStillConverter
    {
        /// <summary>
        /// These are public and mutable, so changing them alters the bounds passed to every later
        /// optimisation; they are read only when OptimiseAsync is called.
        /// </summary>
        public static Int32 MaxImageWidth = 2048;
        public static Int32 MaxImageHeight = 2048;
        
        public async Task ConvertToAsync(Still still, Byte[] bitmapBytes, String path, CancellationToken ct)
        {
            still.Name = Path.GetFileNameWithoutExtension(path);
            var result = await this.ReadBitmap(bitmapBytes, path, ct);
            still.ImageData = result.ImageData;
            still.NativeBitmap = result.Optimised.ToBitmapSource();
            still.Length = still.ImageData.Length;
            still.Width = result.Optimised.Width;
            still.Height = result.Optimised.Height;
            still.Path = path;
            still.Checksum = result.Checksum;
        }

        private Task<StillConvertAsyncResult> ReadBitmap(Byte[] bitmapBytes, String path, CancellationToken ct)
        {
            return Task.Factory.StartNew(
                async () =>
                {
                    StillConvertAsyncResult result = new StillConvertAsyncResult();
                    using (MemoryStream ms = new MemoryStream(bitmapBytes))
                    {
                        try
                        {
                            if (Path.GetExtension(path).ToUpper() == ".PCX")
                            {
                                PCXBitmap pcxBitmap = PCXBitmap.LoadFromStream(ms);
                                result.Optimised = pcxBitmap.Image;
                                // The PCX file is stored unchanged, so its length and checksum are
                                // those of the input bytes; the decoded image only supplies the
                                // preview and the dimensions.
                                result.ImageData = bitmapBytes;
                            }
                            else
                            {
                                Bitmap bitmap;
                                if (Path.GetExtension(path).ToUpper() == ".C2L")
                                {
                                    C2LBitmap c2lBitmap = C2LBitmap.LoadFromStream(ms);
                                    bitmap = c2lBitmap.Image;
                                }
                                else
                                {
                                    bitmap = System.Drawing.Image.FromStream(ms) as Bitmap;
                                }
                                IImageEncoder pcxImageEncoder = new PCXImageEncoder();

                                const Int32 fileSizeLimit = 270000;
                                const Int32 fileSizeThreshold = 3000;
                                // The optimiser is given the encoder, the source bitmap, a
                                // 270000-byte limit and a 3000-byte threshold. The same encoder
                                // instance is saved below, so Save must follow OptimiseAsync.
                                FileSizeOptimiser optimiser = new FileSizeOptimiser(pcxImageEncoder, bitmap, fileSizeLimit, fileSizeThreshold);
                                result.Optimised = await optimiser.OptimiseAsync(StillConverter.MaxImageWidth, StillConverter.MaxImageHeight, ct);
                                // For C2L input this disposes the C2L bitmap's own Image, which is
                                // no longer needed once the optimised copy has been returned.
                                bitmap.Dispose();
                                result.ImageData = pcxImageEncoder.Save();
                            }

                            result.Checksum = ByteArrayExtensions.CRC16(result.ImageData);
                            return result;
                        }
                        catch (ArgumentException ae)
                        {
                            throw new InvalidOperationException(String.Format("Unable to read image!\n{0}", ae.Message));
                        }
                    }
                }, TaskCreationOptions.LongRunning).Unwrap();
        }
    }
}
