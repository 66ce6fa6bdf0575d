namespace ControlSoftware.Core.FrontPanel
{
    /// <summary>
    /// A front panel key and whether it went down or up.
    /// </summary>
    public class PanelKey
    {
        public PanelKey(KeyCodes code, KeyState state)
        {
            Code = code;
            State = state;
        }

        public KeyCodes Code { get; private set; }

        public KeyState State { get; private set; }
    }
}
