using System.Diagnostics;
using Cirrious.CrossCore.Platform;

namespace ControlSoftware.WPF
{
    /// <summary>
    /// Writes the MvvmCross trace to the debug output.
    /// </summary>
    public class DebugTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, string message)
        {
            Debug.WriteLine("{0}:{1}:{2}", tag, level, message);
        }
    }
}
