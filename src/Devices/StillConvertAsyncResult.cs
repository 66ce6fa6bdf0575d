/*
 * Carries a converter's decoded bitmap, stored bytes and their CRC16 checksum.
 */
using System;
using System.Drawing;

namespace ControlSoftware.WPF.Devices
{
    public class StillConvertAsyncResult
    {
        public Bitmap Optimised;
        public Byte[] ImageData;
        public UInt16 Checksum;
    }
}
