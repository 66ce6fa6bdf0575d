/*
 * Code-behind for the front panel that drives on-screen PanelButtons and turns keyboard, mouse and
 * touch input into KeyCodes sent to the shared InputService. Loaded subscribes to the service's
 * InputOccurred event, to the view model's ClearButtonPresses and to key events on the main
 * window, and Unloaded removes those same handlers, so the two must stay paired. Input goes one
 * way: each source calls InputService.Instance.Input, and the service's InputOccurred event comes
 * back to set the matching named button's pressed state. Button clicks render either the OLED area
 * or the whole panel to BMP files in a folder under My Pictures.
 */
using ControlSoftware.Core.FrontPanel;
using ControlSoftware.Core.ViewModels;
using ControlSoftware.WPF.Controls;
using Microsoft.Win32;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ControlSoftware.WPF.Views
{
    public partial class FrontPanelView
    {
        /// <summary>
        /// Returns null when DataContext holds anything other than a FrontPanelViewModel. The
        /// Loaded and Unloaded handlers dereference it, so the view model must be set before the
        /// view loads.
        /// </summary>
        public FrontPanelViewModel ViewModel
        {
            get { return DataContext as FrontPanelViewModel; }
            set { DataContext = value; }
        }

        public FrontPanelView()
        {
            InitializeComponent();
            // Hooking in Loaded and unhooking in Unloaded keeps the singleton InputService and the
            // main window from holding this view through event handlers after it leaves the tree.
            Loaded += FrontPanelView_Loaded;
            Unloaded += FrontPanelView_Unloaded;
        }
        /// <summary>
        /// Resets every panel button. For each KeyCodes value it looks up an element named after
        /// the value plus "Button", so KeyCodes.Up finds "UpButton"; values with no such element
        /// return null and are skipped.
        /// </summary>
        private void ViewModel_ClearButtonPresses(object sender, EventArgs e)
        {
            foreach (KeyCodes key in Enum.GetValues(typeof(KeyCodes)))
            {
                PanelButton button = (PanelButton)FindName(key + "Button");
                if (button != null)
                {
                    button.IsPressed = false;
                    // Dropping touch, mouse and stylus capture means a press cut off mid-gesture
                    // no longer routes its later release to this button.
                    button.ReleaseAllTouchCaptures();
                    button.ReleaseMouseCapture();
                    button.ReleaseStylusCapture();
                }
            }
            // After the visuals are cleared, the service also releases its keys, so the view and
            // the service agree that nothing is held.
            InputService.Instance.ReleaseKeys();
        }

        private void FrontPanelView_Unloaded(object sender, RoutedEventArgs e)
        {
            // These removals must mirror the Loaded subscriptions. RemoveHandler works with a new
            // delegate because delegates to the same instance method on the same object compare
            // equal.
            InputService.Instance.InputOccurred -= Instance_InputOccurred;
            ViewModel.ClearButtonPresses -= ViewModel_ClearButtonPresses;

            Application.Current.MainWindow.RemoveHandler(UIElement.KeyUpEvent, new KeyEventHandler(Window_KeyUp));
            Application.Current.MainWindow.RemoveHandler(UIElement.KeyDownEvent, new KeyEventHandler(Window_KeyDown));
        }

        private void FrontPanelView_Loaded(object sender, RoutedEventArgs e)
        {
            InputService.Instance.InputOccurred += Instance_InputOccurred;

            // Handlers go on the main window so keys reach the panel wherever focus is.
            Application.Current.MainWindow.AddHandler(UIElement.KeyUpEvent, new KeyEventHandler(Window_KeyUp));
            Application.Current.MainWindow.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(Window_KeyDown));

            ViewModel.ClearButtonPresses += ViewModel_ClearButtonPresses;
        }

        private void Instance_InputOccurred(object sender, InputOccurredEventArgs e)
        {
            UpdateButtonPressed(e);
        }

        /// <summary>
        /// Mirrors the service's state onto the UI. The key's code plus "Button" names the element,
        /// which shows as pressed only while the state is KeyState.Pressed, whatever input source
        /// caused the event.
        /// </summary>
        private void UpdateButtonPressed(InputOccurredEventArgs e)
        {
            PanelButton button = (PanelButton)FindName(e.Key.Code + "Button");
            if (button != null)
            {
                button.IsPressed = (e.Key.State == KeyState.Pressed);
            }
        }

        private void OLEDButton_Click(object sender, RoutedEventArgs e)
        {
            CaptureImage();
        }

        private void ScreenShotButton_Click(object sender, RoutedEventArgs e)
        {
            ScreenShot();
        }

        /// <summary>
        /// Renders the OLEDScreen element into a 256 by 64 bitmap at 96 dpi, so one
        /// device-independent unit becomes one pixel. It writes the result as oled.bmp, replacing
        /// any earlier file of that name.
        /// </summary>
        private void CaptureImage()
        {
            // Layout is brought up to date first, so the ActualWidth, ActualHeight and margins
            // read by ModifyPosition are current.
            OLEDScreen.UpdateLayout();

            // Arranging at minus the margin places the element's top-left corner at the bitmap
            // origin; without this step the render would be shifted by the margin.
            ModifyPosition(OLEDScreen);

            RenderTargetBitmap bmp = new RenderTargetBitmap(256, 64, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(OLEDScreen);

            ModifyPositionBack(OLEDScreen);

            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "C2 Capture");
            // CreateDirectory does nothing when the folder already exists, so it can run on every
            // capture.
            Directory.CreateDirectory(folder);
            BmpBitmapEncoder bmpEncoder = new BmpBitmapEncoder();
            bmpEncoder.Frames.Add(BitmapFrame.Create(bmp));
            using (Stream stm = File.Create(Path.Combine(folder, "oled.bmp")))
            {
                bmpEncoder.Save(stm);
            }
        }

        /// <summary>
        /// Applies the same steps as CaptureImage to FrontPanel, rendering into a 743 by 143 bitmap
        /// saved as screenshot.bmp; content beyond that size is cut off.
        /// </summary>
        private void ScreenShot()
        {
            this.UpdateLayout();

            ModifyPosition(FrontPanel);

            RenderTargetBitmap bmp = new RenderTargetBitmap(743, 143, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(FrontPanel);

            ModifyPositionBack(FrontPanel);

            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "C2 Capture");
            Directory.CreateDirectory(folder);
            BmpBitmapEncoder bmpEncoder = new BmpBitmapEncoder();
            bmpEncoder.Frames.Add(BitmapFrame.Create(bmp));
            using (Stream stm = File.Create(Path.Combine(folder, "screenshot.bmp")))
            {
                bmpEncoder.Save(stm);
            }
        }

        /// <summary>
        /// Called right after Render, when the bitmap already holds the pixels; it re-measures the
        /// element with a zero available size.
        /// </summary>
        private void ModifyPositionBack(FrameworkElement fe)
        {
            fe.Measure(new Size(0, 0));
        }

        /// <summary>
        /// Measures with the element's actual size plus its margins, then arranges at the negated
        /// left and top margins. For example, a width of 256 with left and right margins of 10
        /// gives a measure width of 276, arranged from x = -10, so the content lands at x = 0.
        /// </summary>
        private void ModifyPosition(FrameworkElement fe)
        {
            Size logicalSize = new Size(fe.ActualWidth + fe.Margin.Left + fe.Margin.Right,
                                        fe.ActualHeight + fe.Margin.Top + fe.Margin.Bottom);
            fe.Measure(logicalSize);
            fe.Arrange(new Rect(-fe.Margin.Left,
                                -fe.Margin.Top,
                                logicalSize.Width,
                                logicalSize.Height));
        }
        
        /// <summary>
        /// Renders any visual at a chosen dpi, with pixel size equal to the descendant bounds
        /// scaled by dpi over 96. For example, bounds 300 wide at dpiX 192 give 600 pixels, and the
        /// int cast truncates any fractions. Returns null for a null target.
        /// </summary>
        private static BitmapSource CaptureScreen(Visual target, double dpiX = 96, double dpiY = 96)
        {
            if (target == null) return null;

            var bounds = VisualTreeHelper.GetDescendantBounds(target);
            double width = bounds.Width * dpiX / 96.0;
            double height = bounds.Height * dpiY / 96.0;
            var rtb = new RenderTargetBitmap((int)width, (int)height, dpiX, dpiY, PixelFormats.Pbgra32);

            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                // Painting the target through a VisualBrush into a rectangle at the origin draws
                // its content at 0,0 even when its bounds start elsewhere.
                VisualBrush vb = new VisualBrush(target);
                dc.DrawRectangle(vb, null, new Rect(new Point(), bounds.Size));
            }

            rtb.Render(dv);
            return rtb;
        }
        #region - Input -

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            MapButtonToKeyCode(e, KeyState.Pressed);
        }

        private void Window_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            MapButtonToKeyCode(e, KeyState.Released);
        }

        /// <summary>
        /// Turns a mouse press or release on a PanelButton into an InputService call. The button
        /// captures the mouse on press, so the release reaches it even if the pointer has moved
        /// off. The Tag text is parsed as a KeyCodes name; an empty or unparseable Tag sends
        /// nothing, though capture still changes, and a null Tag is ignored.
        /// </summary>
        private static void MapButtonToKeyCode(MouseButtonEventArgs e, KeyState state)
        {
            if (e.Source is PanelButton)
            {
                var button = e.Source as PanelButton;

                if (button.Tag != null)
                {
                    if (state == KeyState.Pressed)
                    {
                        button.CaptureMouse();
                    }
                    else
                    {
                        button.ReleaseMouseCapture();
                    }
                    var tag = button.Tag.ToString();

                    KeyCodes code = KeyCodes.None;
                    if (tag != "")
                    {
                        if (Enum.TryParse(tag, out code))
                        {
                            InputService.Instance.Input(code, state);
                        }
                    }
                }
            }
            else
            {
                // Any other source leaves the event unhandled, so other mouse handling still sees
                // it.
                e.Handled = false;
            }
        }

        private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // The event is marked handled before mapping, which stops every touch from routing
            // further, not only touches on panel buttons.
            e.Handled = true;
            TouchToKeyCode(e, KeyState.Pressed);
        }

        /// <summary>
        /// Touch counterpart of MapButtonToKeyCode. It captures or releases the specific
        /// TouchDevice, so each touch's release comes back to the button it pressed, then forwards
        /// the code parsed from the Tag.
        /// </summary>
        private void TouchToKeyCode(TouchEventArgs e, KeyState state)
        {
            var button = e.Source as PanelButton;
            if (button != null && button.Tag != null)
            {
                if (state == KeyState.Pressed)
                {
                    button.CaptureTouch(e.TouchDevice);
                }
                else
                {
                    button.ReleaseTouchCapture(e.TouchDevice);
                }
                var tag = button.Tag.ToString();

                KeyCodes code = KeyCodes.None;
                if (tag != "")
                {
                    if (Enum.TryParse(tag, out code))
                    {
                        InputService.Instance.Input(code, state);
                    }
                }
            }
        }

        private void Window_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            TouchToKeyCode(e, KeyState.Released);
        }

        /// <summary>
        /// Keyboard events are mapped and forwarded without being marked handled; keys with no
        /// mapping reach the service as KeyCodes.None.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            var key = MapKeyToKeyCode(e);
            InputService.Instance.Input(key, KeyState.Pressed);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            var key = MapKeyToKeyCode(e);
            InputService.Instance.Input(key, KeyState.Released);
        }
        
        /// <summary>
        /// Fixed keyboard layout: Enter gives Select, Back and Insert both give Back, and the arrow
        /// keys give directions. Top-row and numpad digits 1 to 6 both give B1 to B6, PageDown
        /// gives Preset, PageUp gives Power and Delete gives LeftAlt. Any other key returns None.
        /// </summary>
        private static KeyCodes MapKeyToKeyCode(KeyEventArgs e)
        {
            KeyCodes code = KeyCodes.None;
            switch (e.Key)
            {
                case Key.Enter:
                    code = KeyCodes.Select;
                    break;

                case Key.Back:
                    code = KeyCodes.Back;
                    break;
                case Key.Insert:
                    code = KeyCodes.Back;
                    break;

                case Key.Up:
                    code = KeyCodes.Up;
                    break;
                case Key.Down:
                    code = KeyCodes.Down;
                    break;
                case Key.Left:
                    code = KeyCodes.Left;
                    break;
                case Key.Right:
                    code = KeyCodes.Right;
                    break;

                case Key.Delete:
                    code = KeyCodes.LeftAlt;
                    break;

                case Key.PageDown:
                    code = KeyCodes.Preset;
                    break;

                case Key.D1:
                    code = KeyCodes.B1;
                    break;
                case Key.D2:
                    code = KeyCodes.B2;
                    break;
                case Key.D3:
                    code = KeyCodes.B3;
                    break;
                case Key.D4:
                    code = KeyCodes.B4;
                    break;
                case Key.D5:
                    code = KeyCodes.B5;
                    break;
                case Key.D6:
                    code = KeyCodes.B6;
                    break;

                case Key.NumPad1:
                    code = KeyCodes.B1;
                    break;
                case Key.NumPad2:
                    code = KeyCodes.B2;
                    break;
                case Key.NumPad3:
                    code = KeyCodes.B3;
                    break;
                case Key.NumPad4:
                    code = KeyCodes.B4;
                    break;
                case Key.NumPad5:
                    code = KeyCodes.B5;
                    break;
                case Key.NumPad6:
                    code = KeyCodes.B6;
                    break;

                case Key.PageUp:
                    code = KeyCodes.Power;
                    break;
            }

            return code;
        }
        #endregion
    }
}
