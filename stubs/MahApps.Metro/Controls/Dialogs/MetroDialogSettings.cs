// Stand-in for the MahApps.Metro library (MahApps.Metro.Controls.Dialogs): only the members that
// ControlSoftware calls.
namespace MahApps.Metro.Controls.Dialogs
{
    public enum MetroDialogColorScheme
    {
        Theme,
        Accented
    }

    public enum MessageDialogStyle
    {
        AffirmativeAndNegative,
        AffirmativeAndNegativeAndSingleAuxiliary
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative,
        FirstAuxiliary
    }

    public class MetroDialogSettings
    {
        /// <summary>
        /// Null here until set; MahApps makes it OK, and the negative Cancel.
        /// </summary>
        public string AffirmativeButtonText { get; set; }

        public string NegativeButtonText { get; set; }

        public string FirstAuxiliaryButtonText { get; set; }

        public string DefaultText { get; set; }

        public MetroDialogColorScheme ColorScheme { get; set; }
    }
}
