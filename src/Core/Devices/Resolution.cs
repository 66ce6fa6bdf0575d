namespace ControlSoftware.Core.Devices
{
    public class Resolution
    {
        /// <summary>
        /// True for the device's built-in resolutions, false for the custom ones.
        /// </summary>
        public bool IsReadOnly { get; set; }
    }
}
