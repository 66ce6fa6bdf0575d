namespace ControlSoftware.Core.Networking
{
    public interface ISerialConnection
    {
        string PortName { get; set; }

        int BaudRate { get; set; }

        string[] GetPortNames();
    }
}
