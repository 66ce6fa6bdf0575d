// Stand-in for the MvvmCross 3 library (Cirrious.CrossCore.Platform): only the members that
// ControlSoftware calls.
namespace Cirrious.CrossCore.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic
    }

    public interface IMvxTrace
    {
        void Trace(MvxTraceLevel level, string tag, string message);
    }
}
