using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ControlSoftware.WPF.Controls
{
    /// <summary>
    /// A front panel button that glows while IsPressed, which the front panel sets from the
    /// inputs it is told of.
    /// </summary>
    public class PanelButton : Button
    {
        public static new readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(
            "IsPressed", typeof(bool), typeof(PanelButton), new PropertyMetadata(false, OnIsPressedChanged));

        public new bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        private static void OnIsPressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PanelButton)d).Effect = (bool)e.NewValue
                ? new DropShadowEffect { Color = Colors.White, ShadowDepth = 0, BlurRadius = 20 }
                : null;
        }
    }
}
