using System;

namespace ControlSoftware.Core.Devices
{
    /// <summary>
    /// A picture converted into the device's format, with its preview and checksum.
    /// </summary>
    public abstract class DeviceImage
    {
        public string Name { get; set; }

        /// <summary>
        /// The bytes sent to the device.
        /// </summary>
        public byte[] ImageData { get; set; }

        /// <summary>
        /// The platform's preview of the picture.
        /// </summary>
        public object NativeBitmap { get; set; }

        public int Length { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public string Path { get; set; }

        public UInt16 Checksum { get; set; }
    }
}
