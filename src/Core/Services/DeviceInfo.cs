namespace ControlSoftware.Core.Services
{
    /// <summary>
    /// A device that answered the discovery broadcast.
    /// </summary>
    public class DeviceInfo
    {
        public string Host { get; set; }
    }
}
