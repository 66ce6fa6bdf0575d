namespace ControlSoftware.Core.FrontPanel
{
    /// <summary>
    /// The keys of the device's front panel; None stands for a key that maps to none of them.
    /// </summary>
    public enum KeyCodes
    {
        None,
        Select,
        Back,
        Up,
        Down,
        Left,
        Right,
        LeftAlt,
        Preset,
        B1,
        B2,
        B3,
        B4,
        B5,
        B6,
        Power
    }
}
