/*
 * Runs a login panel with three routes: a WeChat service-account QR code, an app-scan QR code, and
 * phone number plus SMS code. Each QR route pairs a 4-second poll timer with a 180-second expiry
 * timer. Loaded fetches or reuses the codes and starts those timers, and Unloaded stops all four.
 * A successful poll or form submit ends in BindSuccess, which stores the account settings,
 * refreshes membership rights and notifies the main window. In guest-binding mode the WeChat and
 * SMS routes bind the current guest through GuestLogin instead, and the app-scan route is hidden
 * and stopped.
 */
using soldavik.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using soldavik.Utils;
using System.Drawing;
using System.Windows.Interop;
using QRCoder;

namespace soldavik.UserComponent
{
    /// <summary>
    /// LoginView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginView : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// QR image address for the WeChat route; empty means there is no usable code, so the next
        /// Loaded fetches a new ticket.
        /// </summary>
        private string url_wxLogin = "";
        /// <summary>
        /// Decoded app-scan QR image kept for reuse; null forces appLogin_Loaded to request a new
        /// code.
        /// </summary>
        private ImageSource url_appLogin = null;
        /// <summary>
        /// Scene id of the current app-scan code; while empty, poll ticks return without sending a
        /// request.
        /// </summary>
        private string scene_id = "";
        /// <summary>
        /// Generation counter for the app-scan route. Each async request captures it and drops its
        /// result if it has changed, which happens in Timer_AllStop_APP and Clear_appLoginQrcode.
        /// </summary>
        private int appQrVersion;
        /// <summary>
        /// Keeps app poll ticks from overlapping, since one request can take longer than the
        /// 4-second interval.
        /// </summary>
        private bool appPollInProgress;
        /// <summary>
        /// Set while appLogin_Loaded is fetching, so a second load returns at once instead of
        /// issuing a parallel request.
        /// </summary>
        private bool appQrLoading;
        /// <summary>
        /// Last WeChat QR response; its "ticket" and "senceid" are sent by every poll, and while it
        /// is null the poll tick does nothing.
        /// </summary>
        private JObject wxLoginQrcode = null;
        /// <summary>
        /// Set only after an account login finishes in BindSuccess. It blocks further polls and
        /// submissions and ends the SMS countdown early, and Login_Loaded resets it.
        /// </summary>
        private bool loginSuccess = false;
        /// <summary>
        /// First MainWindow found among the open windows when this control is built; it is used for
        /// the loading overlay, closing the panel and refreshing login status.
        /// </summary>
        MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
        private System.Windows.Threading.DispatcherTimer timer = null;
        private System.Windows.Threading.DispatcherTimer timer_appLogin = null;
        private System.Windows.Threading.DispatcherTimer timer_expire = null;
        private System.Windows.Threading.DispatcherTimer timer_expire_appLogin = null;
        /// <summary>
        /// Stops a second account login from starting while one is awaiting the server.
        /// </summary>
        private bool accountLoginInProgress;

        public LoginView()
        {
            InitializeComponent();

            this.Loaded += Login_Loaded;
            // Stops both routes when the control leaves the tree; the cached codes are kept, so a
            // later Loaded can show them again.
            this.Unloaded += (sender, e) => { Timer_AllStop(); Timer_AllStop_APP(); };
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(4000);
            // WeChat poll: every 4 seconds it asks for the login state of the current ticket. Once
            // both openid and unionid are non-empty, it stops itself and hands them to
            // thirdPartyLogin.
            timer.Tick += new EventHandler(async (s, ee) => {
                if (wxLoginQrcode == null) return;
                JObject loginInfo = await GetWxLoginInfo(wxLoginQrcode["ticket"].ToString(), wxLoginQrcode["senceid"].ToString());
                var openid = loginInfo["openid"].ToString();
                var unionid = loginInfo["unionid"].ToString();
                if (openid != "" && unionid != "")
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Stopping the poll before the handoff keeps the next tick from starting
                        // the same login again.
                        if (timer != null)
                        {
                            timer.Stop();
                        }

                        thirdPartyLogin(openid, unionid);
                    });
                }
            });

            timer_appLogin = new System.Windows.Threading.DispatcherTimer();
            timer_appLogin.Interval = TimeSpan.FromMilliseconds(4000);
            // App-scan poll: it asks whether the current scene has been scanned. If so, it logs in
            // by account id or by the WeChat identity, then finishes through BindSuccess.
            timer_appLogin.Tick += new EventHandler(async (s, ee) =>
            {
                // Skips the tick in binding mode, while a request is pending, after success, or
                // when no code has been loaded.
                if (IsGuestBinding || appPollInProgress || loginSuccess || string.IsNullOrEmpty(scene_id)) return;
                var requestVersion = appQrVersion;
                var completingLogin = false;
                appPollInProgress = true;
                try
                {
                    var data = await NewRequestApi.getLoginInfo(scene_id);
                    // Rechecks after the await, because the mode, visibility, QR generation or
                    // login state may have changed while the request was out.
                    if (IsGuestBinding || !IsVisible || requestVersion != appQrVersion || loginSuccess) return;

                    var scannedUserId = ProfileValue(data, "userid", "userId");
                    var openId = ProfileValue(data, "openid");
                    var unionId = ProfileValue(data, "unionid");
                    long scannedUserIdValue;
                    // The account counts only if userid parses as a positive number, so "0", "" or
                    // "abc" give false.
                    var hasUser = long.TryParse(scannedUserId, out scannedUserIdValue) && scannedUserIdValue > 0;
                    // With neither an account nor a WeChat identity, nobody has scanned yet, and
                    // polling continues silently.
                    if (!hasUser && string.IsNullOrWhiteSpace(openId) && string.IsNullOrWhiteSpace(unionId)) return;

                    // From here on the overlay is shown, errors are reported in a message box, and
                    // finally closes the overlay.
                    completingLogin = true;
                    _mainWindow.ShowLoadingLogin();
                    if (!hasUser)
                    {
                        // unionid is preferred as the login credential; openid is used only when
                        // unionid is blank.
                        var authId = string.IsNullOrWhiteSpace(unionId) ? openId : unionId;
                        var param = new JObject
                        {
                            ["authtype"] = "WX",
                            ["authname"] = ProfileValue(data, "nickname", "name", "authname"),
                            ["authcode"] = authId,
                            ["authpassword"] = authId,
                            ["authunionid"] = unionId,
                            ["openid"] = openId,
                            ["unionid"] = unionId,
                            ["photo"] = ProfileValue(data, "photo", "avatar", "headimgurl"),
                            ["telephone"] = "",
                            ["email"] = ""
                        };
                        data = await NewRequestApi.loginByThirdParty(param);
                    }
                    else
                    {
                        // Writes the id back under "userid" because BindSuccess reads only that
                        // key, even when the server sent "userId".
                        data["userid"] = scannedUserId;
                    }

                    if (IsGuestBinding || !IsVisible || requestVersion != appQrVersion || loginSuccess) return;

                    long accountId;
                    // A missing or non-positive id is turned into an exception so that the catch
                    // block reports it.
                    if (!long.TryParse(ProfileValue(data, "userid", "userId"), out accountId) || accountId <= 0)
                        throw new InvalidOperationException("登录接口未返回有效账号，请刷新二维码后重试");

                    // Passing false makes BindSuccess show "登录成功" rather than the binding message.
                    await BindSuccess(data, false);
                    loginSuccess = true;
                    Timer_AllStop();
                    Timer_AllStop_APP();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("APP扫码登录失败：" + ex.Message);
                    // Only failures after a scan, for the current code and while visible, reach
                    // the user; earlier network errors are only traced.
                    if (completingLogin && requestVersion == appQrVersion && IsVisible)
                        System.Windows.MessageBox.Show(ex.Message, "登录失败");
                }
                finally
                {
                    if (completingLogin) _mainWindow.CloseLoadingLogin();
                    appPollInProgress = false;
                }
            });

            timer_expire = new System.Windows.Threading.DispatcherTimer();
            timer_expire.Interval = TimeSpan.FromMilliseconds(180000);
            // After 180 seconds the WeChat code is treated as expired. The overlay appears, the
            // address is cleared so a new ticket is fetched next time, and polling stops.
            timer_expire.Tick += new EventHandler(async (s, ee) =>
            {
                loginUrl_expire.Visibility = System.Windows.Visibility.Visible;
                url_wxLogin = "";
                Timer_AllStop();
            });

            timer_expire_appLogin = new System.Windows.Threading.DispatcherTimer();
            timer_expire_appLogin.Interval = TimeSpan.FromMilliseconds(180000);
            // App-code expiry clears the scene and image and bumps the generation, so any poll
            // still in flight discards its result.
            timer_expire_appLogin.Tick += new EventHandler(async (s, ee) =>
            {
                loginUrl_expire_app.Visibility = System.Windows.Visibility.Visible;
                Clear_appLoginQrcode();
                Timer_AllStop_APP();
            });
        }

        private async void Login_Loaded(object sender, RoutedEventArgs e)
        {
            loading.Visibility = System.Windows.Visibility.Visible;
            
            // Resets the flag so that polls and submissions work again on every showing of the
            // panel.
            loginSuccess = false;

            ClearText();
            // Drops the cached app code and requests a fresh one on each load.
            if (!IsGuestBinding)
                refreshAppLoginUrl(null, null);
            try
            {
                // A new ticket is fetched only when none is cached or the expired overlay is
                // showing; otherwise the cached image is reused.
                if (url_wxLogin == "" || loginUrl_expire.Visibility == System.Windows.Visibility.Visible)
                {
                    loginUrl_expire.Visibility = System.Windows.Visibility.Hidden;
                    wxLoginQrcode = await GetWxLoginQrcode();
                    var url = "https://mp.weixin.qq.com/cgi-bin/showqrcode?ticket=" + wxLoginQrcode["ticket"].ToString();
                    loginUrl.Source = new BitmapImage(new Uri(url));
                    url_wxLogin = url;
                    timer_expire.Start();
                    loginUrl_expire.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    // Reusing the cached code restarts the expiry timer, so the 180-second window
                    // counts from this load.
                    loginUrl.Source = new BitmapImage(new Uri(url_wxLogin));
                    loginUrl_expire.Visibility = System.Windows.Visibility.Hidden;
                    timer_expire.Start();
                }
                
                loading.Visibility = System.Windows.Visibility.Hidden;
                timer.Start();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("获取微信登录二维码失败：" + ex.Message);
                loginUrl_expire.Visibility = System.Windows.Visibility.Visible;
            }
            finally
            {
                loading.Visibility = System.Windows.Visibility.Hidden;
            }
        }


        /// <summary>
        /// Requests a new WeChat QR ticket; the poll later reads "ticket" and "senceid" from this
        /// response.
        /// </summary>
        async Task<JObject> GetWxLoginQrcode()
        {
            var param = new JObject();
            param.Add("wxappid", "YOUR_WX_APP_ID");
            JObject wxLoginQrcode = await RequestApi.WxLoginQrcode(param);
            return wxLoginQrcode;
        }

        /// <summary>
        /// Asks the server whether the given ticket has been scanned; the poll treats non-empty
        /// openid and unionid as a completed scan.
        /// </summary>
        async Task<JObject> GetWxLoginInfo(string ticket, string senceid)
        {
            var param = new JObject();
            param.Add("ticket", ticket);
            param.Add("senceid", senceid);
            param.Add("wxappid", "???");
            JObject loginInfo = await RequestApi.GetWxLoginInfo(param);
            return loginInfo;
        }

        public bool IsGuestBinding { get; private set; }

        /// <summary>
        /// Relabels the tabs, hint and button for binding or login. Binding mode hides the app-scan
        /// tab and close button, stops app polling, and moves off the app tab if it was selected.
        /// </summary>
        public void SetGuestBindingMode(bool binding)
        {
            IsGuestBinding = binding;
            wxLoginTab.Header = binding ? "微信绑定" : "微信登录";
            phoneLoginTab.Header = binding ? "手机号绑定" : "手机号登录";
            mobileLoginButton.Content = binding ? "绑定" : "登录";
            wxLoginHint.Text = binding ? "微信扫一扫点击“关注服务号”绑定" : "微信扫一扫点击“关注服务号”登录";
            appScanTab.Visibility = binding ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            closeLoginButton.Visibility = binding ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            if (binding)
            {
                Timer_AllStop_APP();
                if (loginTabs.SelectedItem == appScanTab)
                    loginTabs.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Binds the guest when in binding mode or when the stored isGuest setting is "1";
        /// otherwise logs in with openid as the password and unionid as the union id.
        /// </summary>
        internal async void thirdPartyLogin(string openid, string unionid)
        {
            if (IsGuestBinding || soldavik.Utils.UserInfo.GetSettingString("isGuest") == "1")
            {
                BindByWeChat(openid, unionid);
                return;
            }

            var param = new JObject
            {
                ["authtype"] = "WX",
                ["authname"] = "微信用户",
                ["authpassword"] = openid,
                ["authunionid"] = unionid
            };
            await SubmitAccountLogin(param);
        }

        /// <summary>
        /// Common account login for the WeChat and SMS routes. The server must return a userid that
        /// is neither blank nor "0". Timers are stopped before and after BindSuccess, and any error
        /// is shown in a message box.
        /// </summary>
        private async Task SubmitAccountLogin(JObject param)
        {
            if (accountLoginInProgress || loginSuccess) return;
            accountLoginInProgress = true;
            _mainWindow.ShowLoadingLogin();
            try
            {
                var data = await NewRequestApi.loginByThirdParty(param);
                if (string.IsNullOrWhiteSpace((string)data["userid"]) || (string)data["userid"] == "0")
                    throw new InvalidOperationException("登录接口未返回有效账号，请重试");
                Timer_AllStop();
                Timer_AllStop_APP();
                await BindSuccess(data, false);
                loginSuccess = true;
                Timer_AllStop();
                Timer_AllStop_APP();
                ClearText();
            }
            catch (Exception ex)
            {
                Log.log("账号登录失败：" + ex.GetType().Name + "，" + ex.Message);
                System.Windows.MessageBox.Show(ex.Message, "登录失败");
            }
            finally
            {
                // Runs on every path, so a failed login leaves the panel usable for another
                // attempt.
                accountLoginInProgress = false;
                _mainWindow.CloseLoadingLogin();
            }
        }

        /// <summary>
        /// Requires an 11-character phone number. It sends the code request on a separate thread,
        /// then disables the sender, which must be a TextBlock, for a countdown.
        /// </summary>
        private async void clickGetCode(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (phoneNumber.Text.Trim().Length == 11)
            {
                string phone = phoneNumber.Text.Trim();
                // The send runs on its own thread and its outcome is not awaited, so the countdown
                // starts whether or not the send succeeds.
                System.Threading.Thread mThread = new System.Threading.Thread(async () =>
                {
                    var param = new JObject();
                    param.Add("telephone", phone);
                    param.Add("signName", "示例签名");
                    //验证码由服务端在登录时校验
                    await RequestApi.sendAuthCode(param);
                });
                mThread.Start();


                int countdownSeconds = 60;
                TextBlock block = sender as TextBlock;
                string blockText = block.Text;
                block.IsEnabled = false;
                // Shows "重新获取(59s)" down to "(0s)", one step per second, for 60 seconds in total;
                // it stops early once a login succeeds.
                for (int i = countdownSeconds - 1; i >= 0; i--)
                {
                    block.Text = $"重新获取({i}s)";
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    if (loginSuccess) { break; }
                }
                block.IsEnabled = true;
                block.Text = blockText;
            }
            else
            {
                System.Windows.MessageBox.Show("请输入正确的手机号");
            }
        }

        /// <summary>
        /// Checks only the lengths: an 11-character phone number and a 4-character code. It then
        /// binds or logs in, following the same guest rule as thirdPartyLogin.
        /// </summary>
        private async void clickMobileLogin(object sender, System.Windows.RoutedEventArgs e)
        {
            string phone = phoneNumber.Text.Trim();

            string smsCode = captcha.Text.Trim();
            if (phone.Length != 11) { System.Windows.MessageBox.Show("请输入正确的手机号"); return; }
            if (smsCode.Length != 4) { System.Windows.MessageBox.Show("请输入正确的验证码"); return; }

            if (IsGuestBinding || soldavik.Utils.UserInfo.GetSettingString("isGuest") == "1")
            {
                BindBySms(phone, smsCode);
                return;
            }

            // The phone number followed by the app id serves as the code, union id and password;
            // for example, phone 13800000000 gives "13800000000" plus the app id.
            var param = new JObject
            {
                ["authtype"] = "SMS",
                ["authcode"] = phone + Common.APP.AppId,
                ["authname"] = phone,
                ["authunionid"] = phone + Common.APP.AppId,
                ["unionid"] = phone + Common.APP.AppId,
                ["authpassword"] = phone + Common.APP.AppId,
                ["name"] = phone,
                ["telephone"] = phone,
                ["smscode"] = smsCode
            };
            await SubmitAccountLogin(param);
        }


        /// <summary>
        /// Closes the login panel first and shows the overlay during the GuestLogin call. A null
        /// result means failure, reported with GuestLogin's last error or a default message.
        /// </summary>
        private async void BindBySms(string phone, string smscode)
        {
            _mainWindow.CloseLogin();
            _mainWindow.ShowLoadingLogin();
            var data = await GuestLogin.BindGuestBySms(phone, smscode);
            _mainWindow.CloseLoadingLogin();

            if (data == null)
            {
                System.Windows.MessageBox.Show(GuestLogin.LastBindingError ?? "绑定失败，请稍后重试", "绑定失败");
                return;
            }

            // The default isBinding of true makes BindSuccess report "绑定成功".
            await BindSuccess(data);
        }

        /// <summary>
        /// WeChat counterpart of BindBySms, with the same close, overlay and null-means-failure
        /// handling.
        /// </summary>
        private async void BindByWeChat(string openid, string unionid)
        {
            _mainWindow.CloseLogin();
            _mainWindow.ShowLoadingLogin();
            var data = await GuestLogin.BindGuestByWeChat(openid, unionid);
            _mainWindow.CloseLoadingLogin();

            if (data == null)
            {
                System.Windows.MessageBox.Show(GuestLogin.LastBindingError ?? "绑定失败，请稍后重试", "绑定失败");
                return;
            }
            await BindSuccess(data);
        }

        /// <summary>
        /// Stores the returned account in settings, refreshes membership rights, then notifies the
        /// main window and shows a result message. It stops early if userid is missing or "0".
        /// </summary>
        private async Task BindSuccess(JObject data, bool isBinding = true)
        {
            string userid = data["userid"] != null ? data["userid"].ToString() : "";
            if (userid.Length == 0 || userid == "0")
            {
                System.Windows.MessageBox.Show("绑定失败，请稍后重试");
                return;
            }

            // The id is stored under both spellings, "userid" and "userId".
            soldavik.Utils.UserInfo.UpdateSettingString("userid", userid);
            soldavik.Utils.UserInfo.UpdateSettingString("userId", userid);
            soldavik.Utils.UserInfo.UpdateSettingString("sid", (string)data["sid"] ?? "");

            if (data["telephone"] != null && data["telephone"].ToString().Length > 0)
            {
                soldavik.Utils.UserInfo.UpdateSettingString("telephone", data["telephone"].ToString());
            }

            // Prefer the returned nickname and never keep a guest display name on a
            // just-logged-in ordinary account.
            var displayName = ProfileValue(data, "nickname", "authname", "name").Trim();
            // For example, the nickname "游客7" is rejected, so the telephone is used; with no
            // telephone, userid 42 gives "用户42".
            if (string.IsNullOrWhiteSpace(displayName) || displayName.StartsWith("游客", StringComparison.Ordinal))
            {
                displayName = ProfileValue(data, "telephone").Trim();
                if (string.IsNullOrWhiteSpace(displayName)) displayName = "用户" + userid;
            }
            soldavik.Utils.UserInfo.UpdateSettingString("userName", displayName);

            // VIP fields are written only when vipstatus is non-empty; the rights request below
            // may then overwrite them.
            if (data["vipstatus"] != null && data["vipstatus"].ToString().Length > 0)
            {
                soldavik.Utils.UserInfo.UpdateSettingString("vipstatus", data["vipstatus"].ToString());
                if (data["vipendtime"] != null)
                {
                    soldavik.Utils.UserInfo.UpdateSettingString("vipendtime", data["vipendtime"].ToString());
                }
            }


            // Clears the guest markers, so later logins no longer take the binding path keyed on
            // isGuest.
            soldavik.Utils.UserInfo.UpdateSettingString("guestid", "0");
            soldavik.Utils.UserInfo.UpdateSettingString("isGuest", "0");

            // Refresh the rights and discard this response if another account has
            // won the login transition in the meantime.
            try
            {
                var rights = await NewRequestApi.GetUserRight(new JObject());
                if (soldavik.Utils.UserInfo.GetSettingString("userid") != userid) return;
                if (rights != null)
                {
                    if (rights["vipstatus"] != null)
                        soldavik.Utils.UserInfo.UpdateSettingString("vipstatus", rights["vipstatus"].ToString());
                    if (rights["vipendtime"] != null)
                        soldavik.Utils.UserInfo.UpdateSettingString("vipendtime", rights["vipendtime"].ToString());
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("绑定后刷新会员权益失败：" + ex.Message);
            }

            if (soldavik.Utils.UserInfo.GetSettingString("userid") != userid)
                return;

            _mainWindow.CompleteGuestBinding();
            _mainWindow.ChangeLoginStatus();
            // The same method serves binding and login, and the flag picks the message.
            System.Windows.MessageBox.Show(isBinding ? "绑定成功" : "登录成功");
        }


        /// <summary>
        /// Stops only the WeChat poll before closing; the expiry timer and app timers are left to
        /// Unloaded.
        /// </summary>
        private void CloseLogin(object sender, System.Windows.RoutedEventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
            }
            loading.Visibility = System.Windows.Visibility.Hidden;
            _mainWindow.CloseLogin();
        }

        /// <summary>
        /// Always fetches a new WeChat ticket. Both WeChat timers are stopped first so that the old
        /// ticket is not polled or expired during the fetch.
        /// </summary>
        private async void refreshLoginUrl(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Timer_AllStop();
            loading.Visibility = System.Windows.Visibility.Visible;
            loginUrl.Visibility = System.Windows.Visibility.Hidden;
            loginUrl_expire.Visibility = Visibility.Hidden;
            wxLoginQrcode = await GetWxLoginQrcode();
            var url = "https://mp.weixin.qq.com/cgi-bin/showqrcode?ticket=" + wxLoginQrcode["ticket"].ToString();
            loginUrl.Source = new BitmapImage(new Uri(url));
            url_wxLogin = url;
            loading.Visibility = System.Windows.Visibility.Hidden;
            loginUrl.Visibility = System.Windows.Visibility.Visible;
            loginUrl_expire.Visibility = Visibility.Hidden;
            timer.Start();
            timer_expire.Start();
        }

        /// <summary>
        /// Bumps the generation so in-flight app requests are discarded, and nulls the cache so
        /// appLogin_Loaded fetches a new code.
        /// </summary>
        private async void refreshAppLoginUrl(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Timer_AllStop_APP();
            url_appLogin = null;
            appLogin_Loaded(null, null);
        }

        /// <summary>
        /// 停止所有APP处理
        /// </summary>
        public void Timer_AllStop_APP()
        {
            // Bumping the version here makes every pending poll or load for the app route drop its
            // result.
            appQrVersion++;
            if (timer_appLogin != null)
            {
                timer_appLogin.Stop();
            }
            if (timer_expire_appLogin != null)
            {
                timer_expire_appLogin.Stop();
            }
        }

        /// <summary>
        /// 停止所有计时器处理
        /// </summary>
        public void Timer_AllStop()
        {
            if (timer != null)
            {
                timer.Stop();
            }
            if (timer_expire != null)
            {
                timer_expire.Stop();
            }
        }
        /// <summary>
        /// Stops the app route and the WeChat poll but leaves the WeChat expiry timer running.
        /// </summary>
        public void Timer_Stop()
        {
            Timer_AllStop_APP();
            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// After this the WeChat poll does nothing and the next Loaded fetches a new ticket.
        /// </summary>
        public void Clear_wxLoginQrcode()
        {
            wxLoginQrcode = null;
            url_wxLogin = "";
        }

        /// <summary>
        /// The next app load fetches a new code, and the bumped version discards any older
        /// responses.
        /// </summary>
        public void Clear_appLoginQrcode()
        {
            appQrVersion++;
            scene_id = "";
            url_appLogin = null;
        }

        public void ClearText()
        {
            captcha.Text = "";
        }

        /// <summary>
        /// APP扫码登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void appLogin_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads or reuses the app-scan QR code, then starts polling. It does nothing in
            // binding mode or while another load is running.
            if (IsGuestBinding || appQrLoading) return;
            var requestVersion = appQrVersion;
            appQrLoading = true;
            loading_app.Visibility = Visibility.Visible;
            try
            {
                if (url_appLogin == null || loginUrl_expire_app.Visibility == Visibility.Visible)
                {
                    loginUrl_expire_app.Visibility = System.Windows.Visibility.Hidden;
                    var data = await NewRequestApi.loginQrcode();
                    // The response is dropped if the mode, visibility or generation changed during
                    // the request.
                    if (IsGuestBinding || !IsVisible || requestVersion != appQrVersion) return;
                    // Either key spelling is accepted, and a missing scene or image is raised as a
                    // failure.
                    var scene_id = ProfileValue(data, "senceid", "sceneid");
                    var codeUrl = ProfileValue(data, "codeurl");
                    if (string.IsNullOrWhiteSpace(scene_id) || string.IsNullOrWhiteSpace(codeUrl))
                        throw new InvalidOperationException("获取APP扫码登录二维码失败");

                    this.scene_id = scene_id;
                    var img = LoadAppQrImage(codeUrl);
                    loginUrl_app.Source = img;
                    url_appLogin = img;

                    timer_expire_appLogin.Start();
                    loginUrl_expire_app.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    loginUrl_app.Source = url_appLogin;
                    loginUrl_expire_app.Visibility = System.Windows.Visibility.Hidden;
                }

                loading_app.Visibility = System.Windows.Visibility.Hidden;
                loginUrl_app.Visibility = Visibility.Visible;
                timer_appLogin.Start();
            }
            catch (Exception ex)
            {
                // A failure from a superseded request changes nothing, because a newer load owns
                // the state.
                if (requestVersion != appQrVersion) return;
                url_appLogin = null;
                this.scene_id = "";
                loginUrl_app.Source = null;
                // Shows the expired overlay so that clicking it retries with a fresh code.
                loginUrl_expire_app.Visibility = System.Windows.Visibility.Visible;
                System.Diagnostics.Trace.WriteLine("获取APP登录二维码失败：" + ex.Message);
            }
            finally
            {
                appQrLoading = false;
                loading_app.Visibility = System.Windows.Visibility.Hidden;
                // Restarts the load when the generation changed meanwhile. For example, load A
                // starts at version 5 and a refresh bumps it to 6; the refresh's own load returns
                // because A is loading, A is discarded, and this call fetches again at version 6.
                if (!IsGuestBinding && IsVisible && !loginSuccess && requestVersion != appQrVersion)
                    appLogin_Loaded(null, null);
            }
        }

        /// <summary>
        /// Returns the first non-blank value among the given keys, in order, or "" when data is
        /// null or no key matches; for example, {"userid":"","userId":"42"} with
        /// ("userid","userId") gives "42".
        /// </summary>
        private static string ProfileValue(JObject data, params string[] names)
        {
            if (data != null)
            {
                foreach (var name in names)
                {
                    var value = (string)data[name];
                    if (!string.IsNullOrWhiteSpace(value)) return value;
                }
            }
            return "";
        }

        /// <summary>
        /// Decodes a base64 image, dropping anything up to the first comma, so
        /// "data:image/png;base64,&lt;payload&gt;" keeps only &lt;payload&gt;. Invalid base64
        /// throws, which appLogin_Loaded catches.
        /// </summary>
        private static ImageSource LoadAppQrImage(string codeUrl)
        {
            var base64 = codeUrl.Trim();
            var separator = base64.IndexOf(',');
            if (separator >= 0) base64 = base64.Substring(separator + 1);
            var img = new BitmapImage();
            using (var imgStream = new System.IO.MemoryStream(Convert.FromBase64String(base64)))
            {
                img.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the stream can be disposed when
                // the using block ends; Freeze makes the image usable from any thread.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.StreamSource = imgStream;
                img.EndInit();
                img.Freeze();
            }
            return img;
        }

        /// <summary>
        /// Renders a URL as a QR code with error correction level Q and 100 pixels per module, then
        /// converts the GDI bitmap into a WPF image through an HBITMAP.
        /// </summary>
        public ImageSource GetQRCodeImage(string url)
        {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q);
            // 创建QRCode对象  
            QRCode qrCode = new QRCode(qrCodeData);
            using Bitmap qrCodeImage = qrCode.GetGraphic(100);
            IntPtr hBitmap = qrCodeImage.GetHbitmap();
            ImageSource imageSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // CreateBitmapSourceFromHBitmap copies the pixels, so the GDI handle that GetHbitmap
            // created is released here.
            DeleteObject(hBitmap);
            return imageSource;
        }

        /// <summary>
        /// Imports the GDI call that frees the HBITMAP handle created in GetQRCodeImage.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);


    }
}
