/*
 * Login helpers. GetUserInfo refreshes account state through NewRequestApi. GetOpenid completes a
 * WeChat web scan by exchanging the authorization code for openid and unionid, then hands them to
 * the login view's third-party login. The third helper mutes script error dialogs of an embedded
 * WebBrowser. Both async methods are async void, so callers cannot await them; each catches and
 * logs its own exceptions.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using soldavik.Api;

namespace soldavik.Utils
{
    public class Login
    {
        private const string WxAppId = "YOUR_WECHAT_APP_ID";
        private const string WxAppSecret = "YOUR_WECHAT_APP_SECRET";
        public static string WxTokenUrl = "https://api.weixin.qq.com/sns/oauth2/access_token";

        /// <summary>
        /// 支付完成或关闭会员窗口后，从服务端重新读取账号与会员状态（写入本地并刷新主窗口）
        /// </summary>
        public static async void GetUserInfo()
        {
            try
            {
                await NewRequestApi.GetUserRight(new JObject());
            }
            catch (Exception ex)
            {
                Log.log("刷新会员状态失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 微信网页扫码：用授权 code 换取 openid/unionid，再走登录界面的第三方登录
        /// </summary>
        public static async void GetOpenid(string code)
        {
            try
            {
                JObject token;
                using (var client = new HttpClient())
                {
                    // The code is escaped before it goes into the query. An HTTP failure or a
                    // reply that is not JSON lands in the catch below and is shown to the user. A
                    // JSON reply without openid or unionid passes null for that value to
                    // thirdPartyLogin.
                    string url = WxTokenUrl + "?appid=" + WxAppId + "&secret=" + WxAppSecret + "&code=" + Uri.EscapeDataString(code) + "&grant_type=authorization_code";
                    token = JObject.Parse(await client.GetStringAsync(url));
                }
                MainWindow.Instance.loginView.thirdPartyLogin((string)token["openid"], (string)token["unionid"]);
            }
            catch (Exception ex)
            {
                Log.log("微信登录失败：" + ex.Message);
                MessageBox.Show(ex.Message, "登录失败");
            }
        }

        /// <summary>
        /// 屏蔽内嵌浏览器的脚本错误弹框
        /// </summary>
        public static void SuppressScriptErrors(WebBrowser webBrowser, bool hide)
        {
            // Reads the WebBrowser's non-public ActiveX field by reflection and sets its Silent
            // property. If the field is not found or holds null, the call does nothing.
            FieldInfo field = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            object activeX = field?.GetValue(webBrowser);
            activeX?.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, activeX, new object[] { hide });
        }
    }
}
