using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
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
        /// 微信网页扫码：用授权 code 换取 openid/unionid，再走第三方登录
        /// </summary>
        public static async void GetOpenid(string code)
        {
            try
            {
                JObject token;
                using (var client = new HttpClient())
                {
                    string url = WxTokenUrl + "?appid=" + WxAppId + "&secret=" + WxAppSecret + "&code=" + Uri.EscapeDataString(code) + "&grant_type=authorization_code";
                    token = JObject.Parse(await client.GetStringAsync(url));
                }
                var param = new JObject
                {
                    ["authtype"] = "WX",
                    ["authname"] = "微信用户",
                    ["openid"] = token["openid"],
                    ["unionid"] = token["unionid"]
                };
                JObject data = await NewRequestApi.loginByThirdParty(param);
                string userid = (string)data["userid"];
                if (string.IsNullOrWhiteSpace(userid) || userid == "0")
                    throw new InvalidOperationException("登录接口未返回有效账号，请重试");
                UserInfo.UpdateSettingString("userid", userid);
                UserInfo.UpdateSettingString("userId", userid);
                UserInfo.UpdateSettingString("sid", (string)data["sid"] ?? "");
                UserInfo.UpdateSettingString("userName", (string)data["nickname"] ?? (string)data["name"] ?? "用户" + userid);
                if (!string.IsNullOrEmpty((string)data["vipstatus"]))
                {
                    UserInfo.UpdateSettingString("vipstatus", (string)data["vipstatus"]);
                    UserInfo.UpdateSettingString("vipendtime", (string)data["vipendtime"] ?? "");
                }
                UserInfo.UpdateSettingString("guestid", "0");
                UserInfo.UpdateSettingString("isGuest", "0");
                await NewRequestApi.GetUserRight(new JObject());
                MainWindow.Instance?.ChangeLoginStatus();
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
            FieldInfo field = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            object activeX = field?.GetValue(webBrowser);
            activeX?.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, activeX, new object[] { hide });
        }
    }
}
