using System.Threading;
using System.Threading.Tasks;

namespace ControlSoftware.Core.Devices
{
    public interface ILogoConverter
    {
        /// <summary>
        /// Fills the logo from the picture's bytes; path names the picture and its format.
        /// </summary>
        Task ConvertToAsync(Logo logo, byte[] bitmapBytes, string path, CancellationToken ct);
    }
}
