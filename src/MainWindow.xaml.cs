/*
 * Builds the main window: its title combines the "AppName" resource with the entry assembly's
 * version, and its constructor caps animation frame rate before loading XAML. Content changes are
 * checked in debug builds only, where anything other than a MainView fails an assertion.
 */
using ControlSoftware.Core;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Animation;

namespace ControlSoftware.WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public string AppTitle
        {
            get
            {
                var app = Application.Current.Resources["AppName"] as string;
                var ver = Assembly.GetEntryAssembly().GetName().Version.ToString();
                return string.Format("{0} v{1}", app, ver);
            }
        }

        public MainWindow()
        {
            // Sets a 30 fps default for every Timeline before any animation starts. Metadata for a
            // type can be overridden only once, so this must run once per process.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline),
                new FrameworkPropertyMetadata { DefaultValue = 30 });

            InitializeComponent();
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            Debug.Assert(newContent is Views.MainView);
            base.OnContentChanged(oldContent, newContent);
        }
    }
}
