// Stand-in for the MahApps.Metro library (MahApps.Metro.Controls.Dialogs): only the members that
// ControlSoftware calls.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// The content of a dialog that DialogManager shows over its MetroWindow.
    /// </summary>
    public class BaseMetroDialog : ContentControl
    {
        /// <summary>
        /// DialogManager shows the dialog over the window that it is given, which is owningWindow.
        /// </summary>
        public BaseMetroDialog(MetroWindow owningWindow, MetroDialogSettings settings)
        {
            Padding = new Thickness(20);
            if (settings.ColorScheme == MetroDialogColorScheme.Accented)
            {
                Background = SystemColors.HighlightBrush;
                Foreground = SystemColors.HighlightTextBrush;
            }
        }

        public string Title { get; set; }

        internal Window Host { get; set; }
    }
}
