namespace ControlSoftware.Core.Networking
{
    public interface IEthernetConnection
    {
        string Host { get; set; }

        int Port { get; set; }
    }
}
