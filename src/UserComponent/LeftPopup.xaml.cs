/*
 * A side panel that shows the app version from APP.CurrentVersion and opens or closes two hover
 * popups on mouse events. A click hands the settings popup over to the main window. The main
 * window is found once, when the control is constructed, by scanning the open windows, and that
 * reference is used for every later click.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using soldavik.UserComponent;
using soldavik.Common;
using soldavik.Utils;

namespace soldavik.UserComponent
{
    /// <summary>
    /// LeftPopup.xaml 的交互逻辑
    /// </summary>
    public partial class LeftPopup : UserControl
    {
        /// <summary>
        /// Resolved during field initialisation, so it holds whatever MainWindow was open when this
        /// control was created.
        /// </summary>
        MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
        public LeftPopup()
        {
            InitializeComponent();
            version.Text = APP.CurrentVersion;
        }

        private void ShowAppletPopup(object sender, MouseEventArgs e)
        {
            // Closing before opening makes the popup open afresh even if it was already open,
            // because setting IsOpen to true twice changes nothing.
            showAppletPopup.IsOpen=false;    
            showAppletPopup.IsOpen=true;
        }

        private void CloseShowAppletPopup(object sender, MouseEventArgs e)
        {
            showAppletPopup.IsOpen = false;
        }

        private void ShowPhonePopup(object sender, MouseEventArgs e)
        {
            showPhonePopup.IsOpen = true;
        }

        private void CloseShowPhonePopup(object sender, MouseEventArgs e)
        {
            showPhonePopup.IsOpen = false;
        }

        private void ShowSetPopup(object sender, MouseButtonEventArgs e)
        {
            // The settings popup belongs to the main window, so this control only forwards the
            // request.
            _mainWindow.ShowSetPopup();
        }
    }
}
