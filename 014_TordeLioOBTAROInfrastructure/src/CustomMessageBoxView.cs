/*
 * Builds a WPF message box in code and shows it modally on the UI thread, returning whether the
 * confirm button closed it. Both Show overloads lead into ShowModal. ShowModal moves calls from
 * other threads onto the application dispatcher, builds the window, attaches it to a visible main
 * window when there is one, and blocks in ShowDialog. The constructor lays out the message and
 * buttons and, for a positive timeout, sets up a DispatcherTimer that starts once the window has
 * loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TordeLio.OBTARO.Infrastructure
{
    /// <summary>
    /// The application's modal message box: a message, a confirm button and, unless the button
    /// set is OK only, a cancel button, with texts chosen by the caller. Show returns true when the
    /// confirm button was pressed. With a timeout above zero the box closes itself after that many
    /// seconds (answering false).
    /// </summary>
    public class CustomMessageBoxView : Window
    {
        private CustomMessageBoxView(string message, string caption, MessageBoxButton buttons, string yesText, string cancelText, int timeoutSeconds)
        {
            Title = caption ?? string.Empty;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            MinWidth = 300;
            MaxWidth = 600;

            // IsDefault makes Enter press this button. Setting DialogResult closes the modal
            // window, so ShowDialog returns true.
            var yesButton = new Button { Content = string.IsNullOrEmpty(yesText) ? "OK" : yesText, MinWidth = 80, Margin = new Thickness(4), IsDefault = true };
            yesButton.Click += (s, e) => DialogResult = true;
            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttonPanel.Children.Add(yesButton);
            // Every button set other than OK (OKCancel, YesNo, YesNoCancel) gets a single cancel
            // button, and IsCancel maps Escape to it.
            if (buttons != MessageBoxButton.OK)
            {
                var cancelButton = new Button { Content = string.IsNullOrEmpty(cancelText) ? "Cancel" : cancelText, MinWidth = 80, Margin = new Thickness(4), IsCancel = true };
                cancelButton.Click += (s, e) => DialogResult = false;
                buttonPanel.Children.Add(cancelButton);
            }

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = message ?? string.Empty, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
            panel.Children.Add(buttonPanel);
            Content = panel;

            if (timeoutSeconds > 0)
            {
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(timeoutSeconds) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    if (IsVisible)
                        DialogResult = false;
                };
                // Starting on Loaded makes the countdown begin when the box appears: with a
                // timeout of 5, the box closes 5 seconds later and Show returns false. Stopping on
                // Closed leaves an answered box alone.
                Loaded += (s, e) => timer.Start();
                Closed += (s, e) => timer.Stop();
            }
        }

        public static bool Show(string message, string caption, MessageBoxButton requestCloseButton, string yesButtonText = null, int timeout = -1, string cancelButtonText = null)
        {
            return ShowModal(message, caption, requestCloseButton, yesButtonText, cancelButtonText, timeout);
        }

        /// <summary>
        /// A call such as Show(msg, cap, btn, "Yes", "No") picks this overload, because the other
        /// one expects an int in fifth place, so it never times out.
        /// </summary>
        public static bool Show(string message, string caption, MessageBoxButton requestCloseButton, string customBtnText, string cancelBtnText)
        {
            return ShowModal(message, caption, requestCloseButton, customBtnText, cancelBtnText, -1);
        }

        private static bool ShowModal(string message, string caption, MessageBoxButton buttons, string yesText, string cancelText, int timeoutSeconds)
        {
            Dispatcher dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
            // A worker-thread caller re-enters through Invoke and blocks until the user answers.
            // With no Application, the box opens on the calling thread.
            if (dispatcher != null && !dispatcher.CheckAccess())
                return (bool)dispatcher.Invoke(new Func<bool>(() => ShowModal(message, caption, buttons, yesText, cancelText, timeoutSeconds)));

            var box = new CustomMessageBoxView(message, caption, buttons, yesText, cancelText, timeoutSeconds);
            Window owner = Application.Current != null ? Application.Current.MainWindow : null;
            // The owner must be a window that has been shown, and the box can never own itself.
            if (owner != null && owner.IsVisible && !ReferenceEquals(owner, box))
            {
                box.Owner = owner;
                box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // Closing from the title bar, cancelling or timing out all give false.
            return box.ShowDialog() == true;
        }
    }
}
