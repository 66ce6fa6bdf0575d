using System;

namespace ControlSoftware.Core.FrontPanel
{
    public class InputOccurredEventArgs : EventArgs
    {
        public InputOccurredEventArgs(PanelKey key)
        {
            Key = key;
        }

        public PanelKey Key { get; private set; }
    }
}
