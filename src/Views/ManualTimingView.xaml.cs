/*
 * Code-behind of the manual timing view; the constructor builds it from its markup.
 */
using System.Windows;
using Cirrious.CrossCore;
using System.Windows.Media.Animation;

namespace ControlSoftware.WPF.Views
{
    public partial class ManualTimingView
    {
        public ManualTimingView()
        {
            InitializeComponent();
        }
    }
}
