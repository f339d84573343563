/*
 * A user control whose button asks the main window to close this view. The main window is found by
 * scanning the application's open windows. The closeLogin delegate field lets a host receive a
 * string, which TransData passes on.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace soldavik.UserComponent
{
    /// <summary>
    /// Equity.xaml 的交互逻辑
    /// </summary>
    public partial class Equity : UserControl
    {
        public CloseLogin closeLogin;
        public Equity()
        {
            InitializeComponent();
        }

        private void TransData(string u)
        {
            closeLogin(u);
        }

        public delegate void CloseLogin(string value1);
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Takes the first open window that is a MainWindow; the as-cast gives the typed
            // reference that CloseEquity needs.
            MainWindow mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            mainWindow.CloseEquity();
        }
    }
}
