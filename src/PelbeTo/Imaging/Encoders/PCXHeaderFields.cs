namespace PelbeTo.Imaging.Encoders
{
    /// <summary>
    /// The header fields of a PCX file, each of one byte, with the format's values.
    /// </summary>
    public enum PCXManufacturer : byte
    {
        ZSoftPCX = 10
    }

    public enum PCXVersion : byte
    {
        Version2_8_Palette = 2,
        Version2_8_DefaultPalette = 3,
        Version3_0 = 5
    }

    public enum PCXEncoding : byte
    {
        RLE = 1
    }

    /// <summary>
    /// The picture's bounds in pixels, inclusive.
    /// </summary>
    public struct PCXWindow
    {
        public ushort Xmin;
        public ushort Ymin;
        public ushort Xmax;
        public ushort Ymax;
    }
}
