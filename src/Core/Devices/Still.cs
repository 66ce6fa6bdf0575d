namespace ControlSoftware.Core.Devices
{
    /// <summary>
    /// A still, held as an 8-bit PCX picture.
    /// </summary>
    public class Still : DeviceImage
    {
    }
}
