/*
 * Popup shown during payment. Finishing closes this QR-code popup and the VIP view, then tells the
 * main window the order is complete, while cancelling only closes the popup; every call goes to
 * the first open MainWindow, found once when the control is built.
 */
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace soldavik.UserComponent
{
    /// <summary>
    /// PayRQCodePopup.xaml 的交互逻辑
    /// </summary>
    public partial class PayRQCodePopup : UserControl
    {
        private MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
        
        public PayRQCodePopup()
        {
            InitializeComponent();
        }

        private void ClickFinish(object sender, RoutedEventArgs e)
        {
            // Both views are closed before the order-finish step runs on the main window.
            _mainWindow.ClosePayRQCodePopup();
            _mainWindow.CloseVip();
            _mainWindow.vip_OrderFinish();
        }

        private void CancelPay(object sender, RoutedEventArgs e)
        {
            _mainWindow.ClosePayRQCodePopup();
        }
    }
}
