// Stand-in for the MahApps.Metro library (MahApps.Metro.Controls): only the members that
// ControlSoftware calls.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// The window that hosts the Metro dialogs.
    /// </summary>
    public class MetroWindow : Window
    {
    }

    public class MetroProgressBar : ProgressBar
    {
    }
}
