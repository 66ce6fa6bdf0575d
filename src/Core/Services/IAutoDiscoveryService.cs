using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ControlSoftware.Core.Services
{
    public interface IAutoDiscoveryService
    {
        ObservableCollection<DeviceInfo> DetectedDevices { get; set; }

        Task BroadCastDiscovery();
    }
}
