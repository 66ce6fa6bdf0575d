/*
 * Checks the shared InputService singleton. Each Input call raises InputOccurred with the key's
 * code and state. ReleaseKeys raises a release for each key still pressed, which here is only B2.
 */
using System;
using System.Collections.Generic;
using ControlSoftware.Core.FrontPanel;
using Xunit;

namespace ControlSoftware.Tests
{
    public class FrontPanelTests
    {
        [Fact]
        public void InputServiceReportsInputsAndReleasesTheKeysStillHeld()
        {
            var seen = new List<PanelKey>();
            EventHandler<InputOccurredEventArgs> handler = (s, e) => seen.Add(e.Key);
            // Instance is shared by the whole run, so the handler is removed in finally to keep
            // later input out of this list.
            InputService.Instance.InputOccurred += handler;
            try
            {
                InputService.Instance.Input(KeyCodes.B1, KeyState.Pressed);
                Assert.Equal(KeyCodes.B1, seen[0].Code);
                Assert.Equal(KeyState.Pressed, seen[0].State);

                InputService.Instance.Input(KeyCodes.B2, KeyState.Pressed);
                InputService.Instance.Input(KeyCodes.B1, KeyState.Released);
                // Clearing here means only what ReleaseKeys raises is counted. B1 was already
                // released and must not appear again.
                seen.Clear();
                InputService.Instance.ReleaseKeys();

                var release = Assert.Single(seen);
                Assert.Equal(KeyCodes.B2, release.Code);
                Assert.Equal(KeyState.Released, release.State);
            }
            finally
            {
                InputService.Instance.InputOccurred -= handler;
            }
        }
    }
}
