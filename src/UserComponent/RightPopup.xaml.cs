/*
 * Side panel of help and contact entries. Five popups are opened and closed from mouse handlers,
 * each one forcing its popup shut before reopening it. Three click handlers hand off to the main
 * window to show VIP rights, the feedback form or settings. The panel keeps no state beyond the
 * main-window reference found when the control is built.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using soldavik.Common;
using soldavik.Utils;
using Newtonsoft.Json.Linq;
using soldavik.Api;

namespace soldavik.UserComponent
{
    /// <summary>
    /// RightPopup.xaml 的交互逻辑
    /// </summary>
    public partial class RightPopup : UserControl
    {
        /// <summary>
        /// Resolved once at construction: the first open MainWindow, or null if none is open yet.
        /// The click handlers therefore need the main window to exist before this panel is created.
        /// </summary>
        private MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

        public RightPopup()
        {
            InitializeComponent();
        }

        private void ShowWechatPublicAccountPopup(object sender, MouseEventArgs e)
        {
            // Setting false before true makes an already open popup close and open again.
            // Otherwise assigning true to a popup that is already open would change nothing.
            showWechatPublicAccountPopup.IsOpen = false;
            showWechatPublicAccountPopup.IsOpen = true;
        }

        private void CloseShowWechatPublicAccountPopup(object sender, MouseEventArgs e)
        {
            showWechatPublicAccountPopup.IsOpen = false;
        }

        private void ShowServePhoneNumberPopup(object sender, MouseEventArgs e)
        {
            showServePhoneNumberPopup.IsOpen = false;
            showServePhoneNumberPopup.IsOpen = true;
        }

        private void CloseShowServePhoneNumberPopup(object sender, MouseEventArgs e)
        {
            showServePhoneNumberPopup.IsOpen = false;
        }

        private void ShowServeWechatPopup(object sender, MouseEventArgs e)
        {
            showServeWechatPopup.IsOpen = false;
            showServeWechatPopup.IsOpen = true;
        }

        private void CloseShowServeWechatPopup(object sender, MouseEventArgs e)
        {
            showServeWechatPopup.IsOpen = false;
        }

        private void ShowServeMobileAppPopup(object sender, MouseEventArgs e)
        {
            showServeMobileAppPopup.IsOpen = false;
            showServeMobileAppPopup.IsOpen = true;
        }

        private void CloseShowServeMobileAppPopup(object sender, MouseEventArgs e)
        {
            showServeMobileAppPopup.IsOpen = false;
        }

        private void ShowAppletPopup(object sender, MouseEventArgs e)
        {
            showAppletPopup.IsOpen = false;
            showAppletPopup.IsOpen = true;
        }

        private void CloseShowAppletPopup(object sender, MouseEventArgs e)
        {
            showAppletPopup.IsOpen = false;
        }

        //展示权益
        private void ShowRightsPopup(object sender, RoutedEventArgs e)
        {
            // Opening and closing the rights, feedback and settings views is left entirely to the
            // main window.
            _mainWindow.ShowVipRight();
        }

        //意见反馈
        private void ShowReportPopup(object sender, MouseButtonEventArgs e)
        {
            _mainWindow.ShowReportPopup();
        }

        //设置
        private void ShowSetPopup(object sender, MouseButtonEventArgs e)
        {
            _mainWindow.ShowSetPopup();
        }
    }
}
