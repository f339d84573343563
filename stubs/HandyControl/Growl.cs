// Stand-in for HandyControl (no package served): only Growl.Info, a message that
// shows for a few seconds in a small window and closes itself.
using System;
using System.Windows;
using System.Windows.Threading;

namespace HandyControl.Controls
{
    public static class Growl
    {
        public static void Info(string message, string token = "")
        {
            // Token ignored here, unlike HandyControl, where it picks the growl panel.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                var window = new Window
                {
                    Content = new System.Windows.Controls.TextBlock { Text = message, Margin = new Thickness(16) },
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.ToolWindow,
                    Topmost = true,
                    ShowActivated = false,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                timer.Tick += (s, e) => { timer.Stop(); window.Close(); };
                window.Show();
                timer.Start();
            });
        }
    }
}
