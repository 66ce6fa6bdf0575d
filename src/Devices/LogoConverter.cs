/*
 * Turns raw image bytes into a C2L logo and copies the result onto a Logo. ConvertToAsync names
 * the logo after the file, awaits ReadBitmap, then sets the stored bytes, their length, the
 * optimised bitmap's size, a WPF bitmap and a CRC16 checksum. ReadBitmap keeps .C2L input as
 * parsed. It converts PCX, or anything System.Drawing decodes, through the C2LBitmap constructor,
 * which enforces the logo size and colour limits.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using ControlSoftware.Core.Devices;
using ControlSoftware.Core.Extensions;
using ControlSoftware.WPF.Imaging;
using ControlSoftware.WPF.Imaging.Encoders;
using System.Threading.Tasks;
using PelbeTo.Imaging.Encoders;

namespace ControlSoftware.WPF.Devices
{
    public class LogoConverter : ILogoConverter
    {
        public async Task ConvertToAsync(Logo logo, Byte[] bitmapBytes, String path, CancellationToken ct)
        {
            logo.Name = Path.GetFileNameWithoutExtension(path);
            var result = await this.ReadBitmap(bitmapBytes, path, logo.Name, ct);
            logo.ImageData = result.ImageData;
            logo.NativeBitmap = result.Optimised.ToBitmapSource();
            logo.Length = logo.ImageData.Length;
            logo.Width = result.Optimised.Width;
            logo.Height = result.Optimised.Height;
            logo.Path = path;
            logo.Checksum = result.Checksum;
        }

        private Task<StillConvertAsyncResult> ReadBitmap(Byte[] bitmapBytes, String path, String name, CancellationToken ct)
        {
            // StartNew with an async lambda yields a Task of a Task. Unwrap hands the caller the
            // inner task, so awaiting it waits for the conversion itself and surfaces its
            // exceptions.
            return Task.Factory.StartNew(
                async () =>
                {
                    StillConvertAsyncResult result = new StillConvertAsyncResult();
                    using (MemoryStream ms = new MemoryStream(bitmapBytes))
                    {
                        try
                        {
                            if (Path.GetExtension(path).ToUpper() == ".C2L")
                            {
                                C2LBitmap c2lBitmap = C2LBitmap.LoadFromStream(ms);
                                result.Optimised = c2lBitmap.Image;
                                // Only the first CalculatedSizeInBytes bytes, as summed from the
                                // section counts during load, are kept, so anything after the C2L
                                // data is left out of the stored image and its checksum.
                                result.ImageData = bitmapBytes.Take(c2lBitmap.CalculatedSizeInBytes).ToArray();
                            }
                            else
                            {
                                Bitmap bitmap;
                                if (Path.GetExtension(path).ToUpper() == ".PCX")
                                {
                                    PCXBitmap pcxBitmap = PCXBitmap.LoadFromStream(ms);
                                    bitmap = pcxBitmap.Image;
                                }
                                else
                                {
                                    bitmap = System.Drawing.Image.FromStream(ms) as Bitmap;
                                }
                                C2LBitmap c2lBitmap = new C2LBitmap(bitmap, name);
                                // The source bitmap is no longer needed once the constructor has
                                // built its own optimised copy, which is what Image returns.
                                bitmap.Dispose();
                                result.Optimised = c2lBitmap.Image;
                                result.ImageData = c2lBitmap.Save();
                            }
                            
                            result.Checksum = ByteArrayExtensions.CRC16(result.ImageData);
                            return result;
                        }
                        catch (ArgumentException ae)
                        {
                            // Unreadable input, such as data Image.FromStream cannot decode,
                            // becomes an InvalidOperationException carrying the original message;
                            // other exceptions pass through unchanged.
                            throw new InvalidOperationException(String.Format("Unable to read image!\n{0}", ae.Message));
                        }
                    }
                }, TaskCreationOptions.LongRunning).Unwrap();
        }
    }
}
