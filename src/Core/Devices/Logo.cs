namespace ControlSoftware.Core.Devices
{
    /// <summary>
    /// A logo, held in the device's C2L format.
    /// </summary>
    public class Logo : DeviceImage
    {
    }
}
