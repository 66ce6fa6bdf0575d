namespace ControlSoftware.Core.Networking
{
    public enum ConnectionState
    {
        Closed,
        Opening,
        Open
    }
}
