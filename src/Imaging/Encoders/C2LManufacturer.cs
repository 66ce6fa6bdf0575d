namespace ControlSoftware.WPF.Imaging.Encoders
{
    /// <summary>
    /// The first byte of a C2L file. Its value is stated nowhere in these sources; 0xC2 is the
    /// one chosen here, and files written here carry it.
    /// </summary>
    public enum C2LManufacturer : byte
    {
        TVONEC2L = 0xC2
    }
}
