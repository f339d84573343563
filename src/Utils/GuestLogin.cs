/*
 * Gives a device with no account session a guest identity, and keeps the locally stored membership
 * rights in line with the server. LoginAsGuest posts an AES-encrypted request to command 10008 and
 * returns the server data. ApplyGuestData writes userid, guestid, isGuest and sid into UserInfo
 * settings and refreshes MainWindow. EnsureLoggedInSync (blocking) and VisitorLoginIfNeeded
 * (fire-and-forget) chain those two and then fetch rights through FetchUserRight. BindGuest and
 * its SMS and WeChat wrappers turn the stored guest into a real account through command 10009. The
 * write paths recheck the stored userid or guestid after each request, so a login or account
 * switch during the request discards the result.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Common;

namespace soldavik.Utils
{
    /// <summary>
    /// 自动游客登录：无账号态下退化为游客身份，使设备可免登录试用。
    /// 本地已有账号凭证（userid）时视为登录态，不再发游客请求；
    /// 仅当本地没有任何账号会话时才请求游客身份。
    /// </summary>
    internal class GuestLogin
    {
        /// <summary>
        /// The query string (c=command, v, a=AppId, t=timestamp) is appended directly after the
        /// trailing slash of this base.
        /// </summary>
        private const string BizBaseApi = "https://biz.voiceapp.example/biz/base/api/";

        /// <summary>
        /// 用设备号换取游客身份。成功返回服务端 data（含 userid/sid/guestid）；
        /// 失败（离线/接口不可用等）返回 null。
        /// </summary>
        public static async Task<JObject> LoginAsGuest()
        {
            try
            {
                // This one t goes into the URL, the encryption of the body and the decryption of
                // an encrypted data field, so it is read once and reused.
                string t = APP.TimeStamp;
                string requestUrl = BizBaseApi + "c=" + "10008" + "&v=10.0&a=" + APP.AppId + "&t=" + t;

                JObject requestParamPlaintext = NewParam.requestParam("VisitorLogin", new JObject(), "0");
                string requestParamJsonString = JsonConvert.SerializeObject(requestParamPlaintext);
                // The whole request body is this ciphertext string, keyed by command code 10008,
                // AppId and t.
                string requestParamCiphertext = AES256Util.EncryptWithAES("10008", APP.AppId, t, requestParamJsonString);

                // ServicePointManager.SecurityProtocol is process-wide, so this assignment affects
                // every later connection made through that stack.
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;

                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10); // 短超时：失败立即返回
                    var content = new StringContent(requestParamCiphertext, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(requestUrl, content);
                    string result = await response.Content.ReadAsStringAsync();
                    Log.log("GuestLogin c=10008 响应长度：" + (result == null ? "null" : result.Length.ToString()));
                    Console.WriteLine("GuestLogin result length--------" + (result == null ? 0 : result.Length));

                    // DeserializeObject gives null for an empty body, and the cast gives null for
                    // non-object JSON such as an array, so both cases end here.
                    JObject result_ = JsonConvert.DeserializeObject(result) as JObject;
                    if (result_ == null)
                    {
                        Console.WriteLine("GuestLogin 响应解析失败");
                        return null;
                    }
                    // A missing code field counts as success; only a present code other than "0"
                    // fails.
                    if (result_["code"] != null && result_["code"].ToString() != "0")
                    {
                        string msg = result_["msg"] != null ? result_["msg"].ToString() : "";
                        Console.WriteLine("GuestLogin code=" + result_["code"].ToString() + " msg=" + msg);
                        return null;
                    }
                    JObject data = result_["data"] as JObject;
                    // data may come back either as a plain object or as an encrypted string. The
                    // string form is decrypted with the same command, AppId and t that were used
                    // for the request.
                    if (data == null && result_["data"] != null && result_["data"].Type == JTokenType.String)
                    {
                        string plain = AES256Util.DecryptWithAES("10008", APP.AppId, t, result_["data"].ToString());
                        data = JsonConvert.DeserializeObject(plain) as JObject;
                    }
                    if (data == null)
                    {
                        Console.WriteLine("GuestLogin data为空");
                        return null;
                    }
                    return data;
                }
            }
            catch (Exception ex)
            {
                // Timeouts, network errors and decryption or parse failures all land here, so
                // every failure reaches the caller as null.
                Log.log("GuestLogin 异常：" + ex.GetType().Name + "：" + ex.Message + Environment.NewLine + ex.StackTrace);
                Console.WriteLine("GuestLogin 异常：" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 把游客登录返回的 data 写入会话（随后即处于登录态）。
        /// </summary>
        public static bool ApplyGuestData(JObject data)
        {
            try
            {
                // 异步关键路径：若请求期间用户已登录，放弃写入，避免污染真实会话
                if (UserInfo.GetSettingString("userid") != null && UserInfo.GetSettingString("userid").Length > 0)
                {
                    Log.log("GuestLogin ApplyGuestData 放弃写入：请求期间用户已登录");
                    Console.WriteLine("GuestLogin 请求期间用户已登录，放弃写入游客态");
                    return false;
                }

                // Takes the first of userid and guestid that parses as a positive long, so
                // {"userid":"0","guestid":"57"} stores 57 as the user id. A null data throws
                // inside the try and ends as false.
                string userid = FirstPositiveString(data, "userid", "guestid");
                if (userid.Length == 0)
                {
                    Log.log("GuestLogin ApplyGuestData 失败：响应无有效userid/guestid");
                    Console.WriteLine("GuestLogin 未返回有效userid");
                    return false;
                }

                string guestid = "";
                JToken tokGuestid;
                if (data.TryGetValue("guestid", out tokGuestid) && tokGuestid != null)
                {
                    guestid = tokGuestid.ToString();
                }
                // The same value is stored under both the userid and userId keys.
                UserInfo.UpdateSettingString("userid", userid);
                UserInfo.UpdateSettingString("userId", userid);
                UserInfo.UpdateSettingString("guestid", guestid);
                // 仅服务端 guestid>0 才视为游客；否则按正式用户处理
                UserInfo.UpdateSettingString("isGuest", IsPositive(guestid) ? "1" : "0");

                string sid = "";
                JToken tokSid;
                if (data.TryGetValue("sid", out tokSid) && tokSid != null)
                {
                    sid = tokSid.ToString();
                }
                // An empty sid leaves any previously stored sid in place.
                if (sid.Length > 0)
                {
                    UserInfo.UpdateSettingString("sid", sid);
                }

                Log.log("GuestLogin 写会话成功 userid=" + userid + " guestid=" + guestid);
                Console.WriteLine("GuestLogin 成功 userid=" + userid + " guestid=" + guestid);

                // 登录态已生成，通知主界面刷新登录状态。
                if (Application.Current != null)
                {
                    // Dispatcher.Invoke blocks the calling thread until the UI thread has run the
                    // refresh.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Only the first open MainWindow is refreshed; if none is open, nothing
                        // happens.
                        var window = Application.Current.Windows.Cast<Window>()
                            .FirstOrDefault(item => item is MainWindow) as MainWindow;
                        if (window != null)
                        {
                            window.ChangeLoginStatus();
                        }
                    });
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.log("GuestLogin ApplyGuestData 异常：" + ex.GetType().Name + "：" + ex.Message);
                Console.WriteLine("GuestLogin ApplyGuestData 异常：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 同步确保拥有游客态登录身份，返回是否可继续（已登录则直接 true）。
        /// 供依赖登录态的入口阻塞调用；事件回调等不适合调用。
        /// </summary>
        public static bool EnsureLoggedInSync()
        {
            try
            {
                Log.log("GuestLogin EnsureLoggedInSync 开始 market=" + APP.Market);
                // 凭证在则视为登录，免二次请求。
                if (UserInfo.GetSettingString("userid") != null && UserInfo.GetSettingString("userid").Length > 0)
                {
                    return true;
                }
                // Checks run in this order: an existing userid returns true even on the huawei
                // market, huawei otherwise returns false without a request, and a missing
                // machineId also returns false.
                if (APP.Market == "huawei")
                {
                    Log.log("GuestLogin EnsureLoggedInSync 跳过：华为渠道");
                    return false;
                }
                if (UserInfo.GetSettingString("machineId") == null || UserInfo.GetSettingString("machineId").Length == 0)
                {
                    Log.log("GuestLogin EnsureLoggedInSync 跳过：设备号未就绪");
                    return false;
                }
                // Task.Run keeps LoginAsGuest's continuations on the thread pool, so blocking this
                // thread with GetResult does not hold them up.
                var data = Task.Run(() => LoginAsGuest()).GetAwaiter().GetResult();
                if (data == null)
                {
                    Log.log("GuestLogin EnsureLoggedInSync 失败：LoginAsGuest 返回 null（详见上方 GuestLogin 日志）");
                    return false;
                }
                if (!ApplyGuestData(data))
                {
                    return false;
                }
                // A failed rights fetch is only logged; the guest login still counts as success.
                try
                {
                    Task.Run(() => FetchUserRight()).GetAwaiter().GetResult();
                }
                catch (Exception rightEx)
                {
                    Log.log("GuestLogin EnsureLoggedInSync 权益校准异常：" + rightEx.GetType().Name + "：" + rightEx.Message);
                }
                // 确保主界面立即刷新登录状态。
                RefreshMainWindowLoginStatus();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("GuestLogin EnsureLoggedInSync 异常：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 在需要登录态但尚无账号会话时，自动游客登录一次。
        /// 有账号凭证（userid）时只更新会员权益，不发游客请求。
        /// 不抛异常、不弹窗；失败时保持未登录状态。
        /// </summary>
        public static async void VisitorLoginIfNeeded()
        {
            // async void gives the caller nothing to await or observe, so every exception has to
            // be caught here. The huawei check comes first here, unlike in EnsureLoggedInSync, so
            // on that market even a logged-in user gets no rights refresh.
            try
            {
                if (APP.Market == "huawei")
                {
                    return;
                }
                if (UserInfo.GetSettingString("userid") != null && UserInfo.GetSettingString("userid").Length > 0)
                {
                    // 已登录：刷新服务端权益
                    await RefreshMembershipRightsAsync();
                    return;
                }
                if (UserInfo.GetSettingString("machineId") == null || UserInfo.GetSettingString("machineId").Length == 0)
                {
                    return;
                }
                JObject data = await LoginAsGuest();
                if (data == null)
                {
                    return;
                }
                if (!ApplyGuestData(data))
                {
                    return;
                }
                // 游客态下补拉后端会员权益
                await RefreshMembershipRightsAsync();
            }
            catch (Exception ex)
            {
                Log.log("GuestLogin VisitorLoginIfNeeded 异常：" + ex.GetType().Name + "：" + ex.Message);
                Console.WriteLine("GuestLogin VisitorLoginIfNeeded 异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Reset to null at the start of each BindGuest call and set to a user-facing message when
        /// that call returns null; read it right after the call.
        /// </summary>
        public static string LastBindingError { get; private set; }

        /// <summary>把当前游客与微信/短信身份绑定为一个账号；成功后返回正常登录数据。</summary>
        public static async Task<JObject> BindGuest(JObject param)
        {
            LastBindingError = null;
            try
            {
                string guestid = UserInfo.GetSettingString("guestid");
                // The stored guestid must parse as a positive long; a cleared or zero guestid
                // fails before any request is sent.
                if (!IsPositive(guestid)) throw new InvalidOperationException("当前游客身份已失效，请重新打开绑定界面");
                // Cloned so that adding guestid does not change the caller's object.
                param = (JObject)param.DeepClone();
                param["guestid"] = guestid;
                // Here t is computed as Unix seconds from UtcNow instead of APP.TimeStamp, and it
                // is reused when decrypting the response.
                string t = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
                string requestUrl = BizBaseApi + "c=" + "10009" + "&v=10.0&a=" + APP.AppId + "&t=" + t;
                JObject request = NewParam.requestParam("VisitorLoginBind", param, "0");
                // The stored guest sid goes into the base object of the built request.
                request["base"]["sid"] = UserInfo.GetSettingString("sid");
                string encrypted = AES256Util.EncryptWithAES("10009", APP.AppId, t, request.ToString(Formatting.None));
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                using (var client = new HttpClient())
                using (var content = new StringContent(encrypted, Encoding.UTF8, "application/json"))
                {
                    client.Timeout = TimeSpan.FromSeconds(15);
                    var response = await client.PostAsync(requestUrl, content);
                    // A non-2xx status throws HttpRequestException, which the catch reports as a
                    // network failure.
                    response.EnsureSuccessStatusCode();
                    var result = JObject.Parse(await response.Content.ReadAsStringAsync());
                    Log.log("绑定接口10009响应结构：" + NewRequestApi.DescribeLoginResponse(result));
                    // The callback handed to ParseLoginResponse decrypts with command 10009, AppId
                    // and this same t.
                    var data = NewRequestApi.ParseLoginResponse(result, value => AES256Util.DecryptWithAES("10009", APP.AppId, t, value));
                    // An empty, whitespace or "0" userid counts as no account.
                    if (string.IsNullOrWhiteSpace((string)data["userid"]) || (string)data["userid"] == "0") throw new InvalidOperationException("绑定接口未返回有效账号，请稍后重试");
                    // guestid is read again after the awaits, and the result is dropped if it
                    // changed in the meantime. The returned data is not written to the session
                    // here.
                    if (UserInfo.GetSettingString("guestid") != guestid) throw new InvalidOperationException("账号状态已变化，请重新打开绑定界面");
                    return data;
                }
            }
            catch (Exception ex)
            {
                // HttpClient reports its 15-second timeout as TaskCanceledException.
                // InvalidOperationException carries the messages thrown above. Anything else, such
                // as unparsable JSON, maps to a parse failure.
                LastBindingError = ex is TaskCanceledException ? "绑定请求超时，请检查网络后重试"
                    : ex is HttpRequestException ? "绑定网络请求失败，请检查网络后重试"
                    : ex is InvalidOperationException ? ex.Message : "绑定响应解析失败，请稍后重试";
                Log.log("绑定接口10009失败：" + ex.GetType().Name + "，" + LastBindingError);
                return null;
            }
        }

        /// <summary>短信绑定，经由10009接口。</summary>
        public static Task<JObject> BindGuestBySms(string phone, string smscode)
        {
            // authcode, authunionid, unionid and authpassword are the phone followed by AppId. The
            // raw phone goes to authname, name and telephone, and the SMS code is passed through
            // unchanged.
            var param = new JObject
            {
                { "authtype", "SMS" }, { "authcode", phone + APP.AppId }, { "authname", phone },
                { "authunionid", phone + APP.AppId }, { "unionid", phone + APP.AppId },
                { "authpassword", phone + APP.AppId }, { "name", phone }, { "telephone", phone },
                { "smscode", smscode }
            };
            return BindGuest(param);
        }

        /// <summary>微信绑定，经由10009接口。</summary>
        public static Task<JObject> BindGuestByWeChat(string openid, string unionid)
        {
            // authcode and authpassword use unionid, falling back to openid when unionid is null
            // or blank. authunionid and unionid are sent unchanged even when blank.
            var param = new JObject
            {
                { "authtype", "WX" }, { "authname", "微信用户" },
                { "authcode", string.IsNullOrWhiteSpace(unionid) ? openid : unionid },
                { "authpassword", string.IsNullOrWhiteSpace(unionid) ? openid : unionid },
                { "authunionid", unionid }, { "openid", openid }, { "unionid", unionid },
                { "photo", "" }, { "telephone", "" }, { "email", "" }
            };
            return BindGuest(param);
        }

        /// <summary>
        /// 拉取最新会员权益并写入本地设置，使会员状态反映实时情况。
        /// </summary>
        private static async Task<JObject> FetchUserRight()
        {
            // The account is captured before the request so that a switch during the request can
            // be detected afterwards.
            string accountId = UserInfo.GetSettingString("userid");
            JObject right;
            try
            {
                string t = APP.TimeStamp;
                // Rights use their own path and send APP.NewVersion as v, where the login calls
                // send a fixed 10.0.
                string requestUrl = "https://biz.voiceapp.example/biz/rights/c=10006&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + t;
                JObject requestParamPlaintext = NewParam.requestParam("GetUserRight", new JObject(), "0");
                string requestParamJsonString = JsonConvert.SerializeObject(requestParamPlaintext);
                string requestParamCiphertext = AES256Util.EncryptWithAES("10006", APP.AppId, t, requestParamJsonString);

                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls |
                    System.Net.SecurityProtocolType.Tls11 |
                    System.Net.SecurityProtocolType.Tls12;

                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    var content = new StringContent(requestParamCiphertext, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(requestUrl, content);
                    string result = await response.Content.ReadAsStringAsync();

                    // Only the first 800 characters of the response are logged.
                    Log.log("GuestLogin c=10006 响应：" + (result == null ? "null" : (result.Length > 800 ? result.Substring(0, 800) : result)));

                    JObject result_ = JsonConvert.DeserializeObject(result) as JObject;
                    if (result_ == null)
                    {
                        Log.log("GuestLogin c=10006 响应解析失败");
                        return null;
                    }
                    if (result_["code"] != null && result_["code"].ToString() != "0")
                    {
                        Log.log("GuestLogin c=10006 code=" + result_["code"].ToString() + " msg=" + (result_["msg"] != null ? result_["msg"].ToString() : ""));
                        return null;
                    }
                    // right stays null when data is missing or does not yield an object;
                    // ApplyMembershipRights then only logs a failure.
                    right = result_["data"] as JObject;
                    if (right == null && result_["data"] != null && result_["data"].Type == JTokenType.String)
                    {
                        string plain = AES256Util.DecryptWithAES("10006", APP.AppId, t, result_["data"].ToString());
                        right = JsonConvert.DeserializeObject(plain) as JObject;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.log("GuestLogin c=10006 请求异常：" + ex.GetType().Name + "：" + ex.Message);
                return null;
            }
            // The response is dropped when the stored userid changed while the request was
            // running.
            if (accountId != UserInfo.GetSettingString("userid")) return null;
            ApplyMembershipRights(right, accountId);
            return right;
        }

        /// <summary>仅把会员权益写入本请求自己的账号（账号切换后丢弃响应）。</summary>
        internal static void ApplyMembershipRights(JObject right, string accountId)
        {
            // Nothing is written unless accountId is non-empty and is still the stored userid.
            if (string.IsNullOrEmpty(accountId) || accountId != UserInfo.GetSettingString("userid")) return;
            string rightUserid = (string)right?["userid"];
            // A userid in the response must match the account; an absent or empty one is accepted.
            if (!string.IsNullOrEmpty(rightUserid) && rightUserid != accountId) return;
            // Local rights change only when vipstatus is present and non-empty. vipendtime is then
            // copied whenever the key exists, even if its value is empty.
            if (right != null && right["vipstatus"] != null && right["vipstatus"].ToString().Length > 0)
            {
                UserInfo.UpdateSettingString("vipstatus", right["vipstatus"].ToString());
                if (right["vipendtime"] != null)
                {
                    UserInfo.UpdateSettingString("vipendtime", right["vipendtime"].ToString());
                }
                // After the match check above, this userid equals accountId, so these writes only
                // refresh both spellings of the key.
                if (right["userid"] != null && right["userid"].ToString().Length > 0)
                {
                    UserInfo.UpdateSettingString("userid", right["userid"].ToString());
                    UserInfo.UpdateSettingString("userId", right["userid"].ToString());
                }
                Log.log("GuestLogin 权益校准 vipstatus=" + right["vipstatus"].ToString());
            }
            else
            {
                Log.log("GuestLogin 权益校准失败：c=10006 无有效 vipstatus");
            }
            // The UI refresh runs whenever the vipstatus key exists, even when empty. BeginInvoke
            // only queues it, so the caller is not blocked.
            if (right != null && right["vipstatus"] != null)
            {
                var app = Application.Current;
                if (app == null) return;
                app.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The account is checked again on the UI thread, since it can change before
                    // the queued work runs.
                    if (accountId != UserInfo.GetSettingString("userid")) return;
                    var window = app.Windows.Cast<Window>().OfType<MainWindow>().FirstOrDefault();
                    window?.ChangeLoginStatus();
                    // A guest whose stored vipstatus is "1" is asked to bind to a real account.
                    if (UserInfo.GetSettingString("isGuest") == "1" && UserInfo.GetSettingString("vipstatus") == "1")
                        window?.RequireGuestBinding();
                }));
            }
        }

        /// <summary>
        /// Blocking MainWindow refresh, the same as the one in ApplyGuestData; EnsureLoggedInSync
        /// runs it after the rights fetch.
        /// </summary>
        private static void RefreshMainWindowLoginStatus()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var window = Application.Current.Windows.Cast<Window>()
                        .FirstOrDefault(item => item is MainWindow) as MainWindow;
                    if (window != null)
                    {
                        window.ChangeLoginStatus();
                    }
                });
            }
        }

        /// <summary>
        /// 异步拉取服务端最新会员权益并按需重写本地缓存（服务端权益为权威来源）。
        /// </summary>
        public static async Task RefreshMembershipRightsAsync()
        {
            // FetchUserRight already returns null on request errors; this catch covers anything
            // thrown after its own try, such as while writing settings.
            try
            {
                await FetchUserRight();
            }
            catch (Exception ex)
            {
                Log.log("RefreshMembershipRightsAsync 异常：" + ex.GetType().Name + "：" + ex.Message);
                Console.WriteLine("RefreshMembershipRightsAsync 异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Tries the names in the given order and returns the first value that parses as a positive
        /// long. It returns an empty string, never null, when none does.
        /// </summary>
        private static string FirstPositiveString(JObject obj, params string[] names)
        {
            foreach (string name in names)
            {
                JToken tok;
                if (obj.TryGetValue(name, out tok) && tok != null && IsPositive(tok.ToString()))
                {
                    return tok.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Null, empty, non-numeric, zero, negative and out-of-range text all give false; "12"
        /// gives true.
        /// </summary>
        private static bool IsPositive(string s)
        {
            long v;
            return long.TryParse(s, out v) && v > 0;
        }
    }
}
