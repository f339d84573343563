/*
 * Hosts a browser window that shows the open-platform QR login page and inspects every finished
 * page load for an authorization code. When the page redirects back with a code query parameter,
 * the window closes and the code goes to Login.GetOpenid.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace soldavik.UserComponent
{
    /// <summary>
    /// WxLogin.xaml 的交互逻辑
    /// </summary>
    public partial class WxLogin : System.Windows.Window
    {
        private MainWindow _mainWindow = Application.Current.Windows.Cast<System.Windows.Window>()
                                           .FirstOrDefault(window => window is MainWindow) as MainWindow;
        public WxLogin()
        {
            InitializeComponent();
            string url = "https://open.weixin.qq.com/connect/qrconnect?appid=YOUR_WECHAT_APP_ID&redirect_uri=http%3a%2f%2fwww.app-site.example&response_type=code&scope=snsapi_login&state=123456#wechat_redirect";

            webBrowser.Navigate(new Uri(url));

            // Script-error suppression is applied again after every navigation.
            webBrowser.Navigated += (s, e) =>
            {
                Utils.Login.SuppressScriptErrors(webBrowser, true);
            };
            // Reads the current URL after each load. An empty result from GetQueryString means no
            // code has arrived yet, so the window stays open.
            webBrowser.LoadCompleted += (object sender, NavigationEventArgs args) =>
            {
                string redirectUrl = webBrowser.Source.ToString(); // 获取当前页面的URL
                string code = Utils.PyeTools.GetQueryString("code", redirectUrl);
                if (code != string.Empty)
                {
                    // The window closes first, so GetOpenid runs after it is gone.
                    Close();
                    Utils.Login.GetOpenid(code);
                }
            };
        }
    }
}
