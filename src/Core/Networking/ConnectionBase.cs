using System.Threading;
using System.Threading.Tasks;
using ControlSoftware.Core.MVVM;

namespace ControlSoftware.Core.Networking
{
    /// <summary>
    /// A link to a device, over Ethernet or a serial port.
    /// </summary>
    public abstract class ConnectionBase : MvxModel
    {
        private string _name;
        private ConnectionState _state;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public ConnectionState State
        {
            get { return _state; }
            set
            {
                _state = value;
                RaisePropertyChanged(() => State);
            }
        }

        public abstract Task ConnectAsync();

        public abstract Task DisconnectAsync();

        public abstract Task WriteAsync(byte[] data, int offset, int count, CancellationToken ct);

        /// <summary>
        /// Reads exactly count bytes.
        /// </summary>
        public abstract Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct);

        /// <summary>
        /// Reads up to and including the delimiter.
        /// </summary>
        public abstract Task<string> ReadLineAsync(CancellationToken ct, char delimater = '\r');

        public abstract Task ClearBuffers();
    }
}
