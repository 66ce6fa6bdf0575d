// Stand-in for the MahApps.Metro library (MahApps.Metro.Controls.Dialogs): only the members that
// ControlSoftware calls. A dialog is shown in a borderless window owned by, and centred on, the
// MetroWindow.
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        public static Task ShowMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog)
        {
            dialog.Host = new Window
            {
                Owner = window,
                Title = dialog.Title,
                Content = dialog,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle = WindowStyle.ToolWindow,
                ShowInTaskbar = false
            };
            // Only HideMetroDialogAsync closes the dialog, as only its buttons end it.
            dialog.Host.Closing += (s, e) => e.Cancel = dialog.Host != null;
            dialog.Host.Show();
            return Task.FromResult(true);
        }

        public static Task HideMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog)
        {
            if (dialog.Host != null)
            {
                var host = dialog.Host;
                dialog.Host = null;
                host.Content = null;
                host.Close();
            }
            return Task.FromResult(true);
        }

        public static async Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
            MessageDialogStyle style, MetroDialogSettings settings)
        {
            var buttons = new Dictionary<string, MessageDialogResult>
            {
                { settings.AffirmativeButtonText, MessageDialogResult.Affirmative },
                { settings.NegativeButtonText, MessageDialogResult.Negative }
            };
            if (style == MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary)
            {
                buttons.Add(settings.FirstAuxiliaryButtonText, MessageDialogResult.FirstAuxiliary);
            }

            var result = await ShowAsync(window, title, message, null, settings, buttons);
            return result.Key;
        }

        /// <summary>
        /// Returns the text entered, or null when the user declines.
        /// </summary>
        public static async Task<string> ShowInputAsync(this MetroWindow window, string title, string message,
            MetroDialogSettings settings)
        {
            var input = new TextBox { Text = settings.DefaultText, Margin = new Thickness(0, 10, 0, 0) };
            var buttons = new Dictionary<string, MessageDialogResult>
            {
                { settings.AffirmativeButtonText, MessageDialogResult.Affirmative },
                { settings.NegativeButtonText, MessageDialogResult.Negative }
            };

            var result = await ShowAsync(window, title, message, input, settings, buttons);
            return result.Key == MessageDialogResult.Affirmative ? result.Value : null;
        }

        private static async Task<KeyValuePair<MessageDialogResult, string>> ShowAsync(MetroWindow window, string title,
            string message, TextBox input, MetroDialogSettings settings, Dictionary<string, MessageDialogResult> buttons)
        {
            var pressed = new TaskCompletionSource<MessageDialogResult>();
            var buttonRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var button in buttons)
            {
                var result = button.Value;
                var control = new Button { Content = button.Key, Margin = new Thickness(5, 10, 0, 0), MinWidth = 80 };
                control.Click += (s, e) => pressed.TrySetResult(result);
                buttonRow.Children.Add(control);
            }

            var body = new StackPanel();
            body.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            if (input != null)
            {
                body.Children.Add(input);
            }
            body.Children.Add(buttonRow);

            var dialog = new BaseMetroDialog(window, settings) { Title = title, Content = body };
            await ShowMetroDialogAsync(window, dialog);
            var pressedResult = await pressed.Task;
            await HideMetroDialogAsync(window, dialog);
            return new KeyValuePair<MessageDialogResult, string>(pressedResult, input != null ? input.Text : null);
        }
    }
}
