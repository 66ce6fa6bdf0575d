using System;

namespace ControlSoftware.Core.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// CRC-16/CCITT-FALSE: polynomial 0x1021, initial value 0xFFFF, no reflection, no final
        /// XOR. The ASCII bytes "123456789" give 0x29B1.
        /// </summary>
        public static UInt16 CRC16(this byte[] data)
        {
            UInt16 crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= (UInt16)(b << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (UInt16)((crc << 1) ^ 0x1021) : (UInt16)(crc << 1);
                }
            }
            return crc;
        }
    }
}
