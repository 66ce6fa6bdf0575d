namespace ControlSoftware.Core.FrontPanel
{
    public enum KeyState
    {
        Pressed,
        Released
    }
}
