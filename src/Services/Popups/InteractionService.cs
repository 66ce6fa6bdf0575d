/*
 * Shows the application's file pickers and dialogs and turns each user choice into a plain return
 * value. File methods use the Win32 open and save dialogs, report acceptance as a bool and pass
 * the chosen path back through a ref or out argument. Message, input and custom dialogs are shown
 * as awaited MahApps Metro dialogs on Application.Current.MainWindow. That window is cast with as,
 * so these methods expect it to be a MetroWindow. The image-load dialog builds its filter from the
 * installed GDI+ decoders plus PCX and C2L entries.
 */
using ControlSoftware.Core.Services.Popups;
using ControlSoftware.WPF.Controls;
using ControlSoftware.WPF.Imaging;
using Microsoft.Win32;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace ControlSoftware.WPF.Services.Popups
{
    public class InteractionService : IInteractionService
    {
        public bool TrySelectSingleFileLoad(ref string filename, string initialDirectory, string title, string filter = "")
        {
            // With no initial directory but a current filename, the dialog opens in that file's
            // folder. For example, filename "C:\data\a.bin" with initialDirectory "" gives
            // InitialDirectory "C:\data" and FileName "a.bin".
            var dialog = new OpenFileDialog {Title = title, Multiselect = false, CheckFileExists = true, InitialDirectory = initialDirectory == "" && filename != "" ? Path.GetDirectoryName(filename) : initialDirectory, Filter = filter, FileName = Path.GetFileName(filename)};
            var result = dialog.ShowDialog();
            if (result == true)
            {
                // The ref argument changes only when the user accepts. On cancel it keeps the
                // value that was passed in.
                filename = dialog.FileName;
                return true;
            }
            return false;
        }

        public bool TrySelectSingleFileSave(ref string filename, string initialDirectory, string title, string filter = "")
        {
            var dialog = new SaveFileDialog {Title = title, InitialDirectory = initialDirectory == "" && filename != "" ? Path.GetDirectoryName(filename) : initialDirectory, Filter = filter, FileName = Path.GetFileName(filename)};
            var result = dialog.ShowDialog();
            if (result == true)
            {
                filename = dialog.FileName;
                return true;
            }
            return false;
        }

        public async Task<bool> DisplayMessageAsync(string title, string message, string affimativeText,
            string negativeText)
        {
            var mw = Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow;

            var settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
            {
                AffirmativeButtonText = affimativeText,
                NegativeButtonText = negativeText,
                ColorScheme = MahApps.Metro.Controls.Dialogs.MetroDialogColorScheme.Accented
            };

            var result = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(mw, title, message,
                MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, settings);

            // Any result other than Affirmative, including the negative button, gives false.
            return result == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative;
        }

        public async Task<bool?> DisplayMessageWithCancelAsync(string title, string message, string affimativeText,
            string negativeText, string cancelText)
        {
            var mw = Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow;

            var settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
            {
                AffirmativeButtonText = affimativeText,
                NegativeButtonText = negativeText,
                FirstAuxiliaryButtonText = cancelText,
                ColorScheme = MahApps.Metro.Controls.Dialogs.MetroDialogColorScheme.Accented
            };

            var result = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(mw, title, message,
                MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings);

            // Affirmative maps to true and Negative to false. The auxiliary cancel button, or any
            // other result, falls through to null, so callers must test for null separately from
            // false.
            switch (result)
            {
                case MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative:
                    return true;
                case MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative:
                    return false;
            }
            return null;
        }

        public async Task<bool> DisplayDialogAsync(Cirrious.MvvmCross.ViewModels.MvxViewModel vm, string title, string affimativeText,
            string negativeText)
        {
            var mw = Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow;

            var settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
            {
                AffirmativeButtonText = affimativeText,
                NegativeButtonText = negativeText,
                ColorScheme = MahApps.Metro.Controls.Dialogs.MetroDialogColorScheme.Accented
            };
                                                  
            // The view model is shown through DataContext. The dialog is shown, awaited for a
            // button press and then hidden in that order, so it has left the window before the
            // result is returned.
            var dialog = new DialogView(mw, settings) { DataContext = vm, Title = title };

            await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMetroDialogAsync(mw, dialog);

            var result = await dialog.WaitForButtonPressAsync();

            await MahApps.Metro.Controls.Dialogs.DialogManager.HideMetroDialogAsync(mw, dialog);

            return result;
        }

        public async Task<string> TryRequestHostAddressAsync(string host)
        {
            var mw = Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow;

            var settings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
            {
                AffirmativeButtonText = "Connect",
                NegativeButtonText = "No thanks",
                DefaultText = host,
                ColorScheme = MahApps.Metro.Controls.Dialogs.MetroDialogColorScheme.Accented
            };

            // The field is prefilled with host, and the caller receives whatever text was entered,
            // which may differ from host.
            var result = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowInputAsync(mw, "New Ethernet Connection",
                "Please enter device's IP Address: e.g. 192.168.1.200", settings);

            return result;
        }

        public bool TryRequestImageFileLoad(out string filename, string filter = "")
        {
            // The out argument must be assigned on every path, so a cancelled dialog returns false
            // with an empty filename.
            filename = "";
            var dialog = new OpenFileDialog {Multiselect = false, Filter = filter == "" ? BuildImageCodecFilter() : filter};
            var result = dialog.ShowDialog();
            if (result == true)
            {
                filename = dialog.FileName;
                return true;
            }
            return false;
        }   

        private static string BuildImageCodecFilter(bool includeAllFiles = true)
        {
            var fileDialogFiltersAndExtensions = new StringBuilder();
            var imageCodecInfoArray = ImageCodecInfo.GetImageDecoders();
            var extensions = "";
            foreach (var info in imageCodecInfoArray)
            {
                // Drops the first eight characters of the GDI+ codec name and renames "Codec" to
                // "Files". For example, "Built-in BMP Codec" becomes " BMP Files" and then "BMP
                // Files" after Trim.
                var codecName = info.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                // Each entry is a display name followed by its pattern, separated by bars. For
                // example, "BMP Files (*.BMP;*.DIB;*.RLE)|*.BMP;*.DIB;*.RLE|".
                fileDialogFiltersAndExtensions.AppendFormat("{0} ({1})|{1}|", codecName, info.FilenameExtension);
                extensions += info.FilenameExtension + ";";
            }
            extensions += "*.PCX;";
            extensions += "*.C2L";
            // The combined entry holds every decoder's patterns plus PCX and C2L. It is inserted
            // at the front so the dialog's default first filter shows all supported images.
            if (includeAllFiles) fileDialogFiltersAndExtensions.Insert(0, string.Format("{0} ({1})|{1}|", "Image Files", extensions));
            fileDialogFiltersAndExtensions.AppendFormat("{0} ({1})|{1}|", "PCX Files", "*.PCX");
            fileDialogFiltersAndExtensions.AppendFormat("{0} ({1})|{1}|", "C2L Files", "*.C2L");

            // The only caller uses the default, so this entry always ends the string, and it
            // carries no trailing bar.
            if (includeAllFiles) fileDialogFiltersAndExtensions.AppendFormat("{0} ({1})|{1}", "All Files", "*.*");
            return fileDialogFiltersAndExtensions.ToString();
        }


        public bool TryRequestImageFileStore(ref string filename, string filter)
        {
            // Unlike TrySelectSingleFileSave, the full path is passed as FileName, no initial
            // directory is set, and the filter is used exactly as given.
            var dialog = new SaveFileDialog { FileName = filename, Filter = filter };
            var result = dialog.ShowDialog();
            if (result == true)
            {
                filename = dialog.FileName;
                return true;
            }
            return false;
        }
    }
}
