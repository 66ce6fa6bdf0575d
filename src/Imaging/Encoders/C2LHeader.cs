/*
 * Defines a packed header record, with no padding between fields, holding a manufacturer value, a
 * name of exactly 24 characters, and 16-bit width and height. Size gives its marshalled length in
 * bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace ControlSoftware.WPF.Imaging.Encoders
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class C2LHeader
    {
        /// <summary>
        /// The marshalled size of the header in bytes.
        /// </summary>
        public static readonly int Size = Marshal.SizeOf(typeof(C2LHeader));

        public C2LManufacturer Manufacturer;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public String Name;

        public short Width;
        public short Height;

        public C2LHeader()
        {
            Manufacturer = C2LManufacturer.TVONEC2L;
            Name = new string(' ', 24);
        }
    }
}
