using System.Threading;
using System.Threading.Tasks;

namespace ControlSoftware.Core.Devices
{
    public interface IStillConverter
    {
        /// <summary>
        /// Fills the still from the picture's bytes; path names the picture and its format.
        /// </summary>
        Task ConvertToAsync(Still still, byte[] bitmapBytes, string path, CancellationToken ct);
    }
}
