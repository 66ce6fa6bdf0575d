using System;
using System.Collections.Generic;

namespace ControlSoftware.Core.FrontPanel
{
    /// <summary>
    /// Reports each front panel input and keeps track of the keys that are held down.
    /// </summary>
    public class InputService
    {
        private static readonly InputService _instance = new InputService();
        private readonly List<KeyCodes> _pressedKeys = new List<KeyCodes>();

        private InputService()
        {
        }

        public static InputService Instance
        {
            get { return _instance; }
        }

        public event EventHandler<InputOccurredEventArgs> InputOccurred;

        public void Input(KeyCodes code, KeyState state)
        {
            lock (_pressedKeys)
            {
                _pressedKeys.Remove(code);
                if (state == KeyState.Pressed)
                {
                    _pressedKeys.Add(code);
                }
            }

            var handler = InputOccurred;
            if (handler != null)
            {
                handler(this, new InputOccurredEventArgs(new PanelKey(code, state)));
            }
        }

        /// <summary>
        /// Sends a release for each key that is still held down.
        /// </summary>
        public void ReleaseKeys()
        {
            KeyCodes[] pressed;
            lock (_pressedKeys)
            {
                pressed = _pressedKeys.ToArray();
            }

            foreach (var code in pressed)
            {
                Input(code, KeyState.Released);
            }
        }
    }
}
