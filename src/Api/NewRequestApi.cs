/*
 * Builds the URLs and payloads for login, voice and song synthesis, text splitting, lyrics, audio
 * joining, product, payment, coupon and membership-rights calls. Login calls go through
 * RequestLogin. It wraps the parameters with NewParam.requestParam, sets the stored sid, encrypts
 * the body with AES256Util keyed on the command code, app id and a seconds timestamp, and posts
 * it. The reply then goes to ParseLoginResponse, which unwraps nested or encrypted data layers.
 * Every other call puts its command code in the c= query field and forwards to a NewRequest
 * method, stamped with APP.TimeStamp. GetUserRight rechecks the signed-in account after its await
 * before applying rights.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldavik.Common;
using soldavik.Utils;

namespace soldavik.Api
{
    //网络请求
    public class NewRequestApi
    {
        /// <summary>
        /// Sent as the v= field of every login URL built by RequestLogin; the non-login calls use
        /// APP.NewVersion instead.
        /// </summary>
        internal const string LoginApiVersion = "10.0";

        public static Task<JObject> loginQrcode()
        {
            // Command 10022 with an empty parameter object; the caller gets whatever layer
            // ParseLoginResponse settles on.
            return RequestLogin("10022", "LoginQrcode", new JObject());
        }
        public static Task<JObject> getLoginInfo(string sceneId)
        {
            // The key is sent spelled exactly as written here, with the sceneId argument as its
            // value.
            JObject param = new JObject
            {
                { "senceid", sceneId },
            };
            return RequestLogin("10023", "GetLoginInfo", param);
        }
        public static Task<JObject> loginByThirdParty(JObject param)
        {
            // Parameters are normalized first, so a WeChat authorization missing its ids fails
            // with InvalidOperationException before any network call.
            return RequestLogin("10002", "ThirdPartyLogin", BuildThirdPartyLoginParameters(param));
        }
        /// <summary>
        /// Returns a deep copy, so the caller's object is never modified. For authtype weixin or WX
        /// in any case, it takes openid, falling back to authpassword, and unionid, falling back to
        /// authunionid, and requires both to be non-blank. It then sets authtype to WX and copies
        /// openid into authcode and unionid into authpassword. Example: {authtype:"weixin",
        /// authpassword:"o1", authunionid:"u1"} becomes authtype WX, openid o1, unionid u1,
        /// authcode o1, authpassword u1. Any other authtype passes through unchanged.
        /// </summary>
        internal static JObject BuildThirdPartyLoginParameters(JObject param)
        {
            if (param == null) throw new ArgumentNullException("param");
            JObject safeParam = (JObject)param.DeepClone();
            string type = (string)safeParam["authtype"];
            if (string.Equals(type, "weixin", StringComparison.OrdinalIgnoreCase)
                || string.Equals(type, "WX", StringComparison.OrdinalIgnoreCase))
            {
                string openId = (string)safeParam["openid"];
                if (string.IsNullOrWhiteSpace(openId)) openId = (string)safeParam["authpassword"];
                string unionId = (string)safeParam["unionid"];
                if (string.IsNullOrWhiteSpace(unionId)) unionId = (string)safeParam["authunionid"];
                if (string.IsNullOrWhiteSpace(openId) || string.IsNullOrWhiteSpace(unionId))
                    throw new InvalidOperationException("未获取到完整的微信授权信息，请刷新二维码重新扫码");
                safeParam["authtype"] = "WX";
                safeParam["openid"] = openId;
                safeParam["unionid"] = unionId;
                safeParam["authcode"] = openId;
                safeParam["authpassword"] = unionId;
                // A blank name is filled from authname, or from the fixed default text when
                // authname is absent.
                if (string.IsNullOrWhiteSpace((string)safeParam["name"]))
                    safeParam["name"] = (string)safeParam["authname"] ?? "微信用户";
            }
            return safeParam;
        }
        /// <summary>
        /// Sends one encrypted login command. A single seconds timestamp is reused in the URL, in
        /// the encryption call and in the decrypt callback, so all three see the same value.
        /// </summary>
        private static async Task<JObject> RequestLogin(string c, string command, JObject param)
        {
            // Whole seconds since the Unix epoch in UTC, e.g. 1700000000.
            string timestamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            string url = "https://biz.example/biz/base/api/c=" + c + "&v=" + LoginApiVersion + "&a=" + APP.AppId + "&t=" + timestamp;
            JObject request = NewParam.requestParam(command, param, "0");
            // Replaces the base.sid produced by the wrapper with the sid saved in settings; this
            // line expects the wrapper to contain a base object.
            request["base"]["sid"] = UserInfo.GetSettingString("sid");
            string encrypted = AES256Util.EncryptWithAES(c, APP.AppId, timestamp, request.ToString(Formatting.None));
            // Sets the process-wide protocol list, so it applies to later
            // ServicePointManager-based connections as well, not just this request.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            // A new handler, client and content are created for each call and disposed once the
            // reply has been read; the client times out after 15 seconds.
            using (var handler = new System.Net.Http.HttpClientHandler { Proxy = null })
            using (var client = new System.Net.Http.HttpClient(handler))
            using (var content = new System.Net.Http.StringContent(encrypted, Encoding.UTF8, "application/json"))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                var response = await client.PostAsync(url, content);
                // A non-success HTTP status throws HttpRequestException here, before the body is
                // parsed.
                response.EnsureSuccessStatusCode();
                JObject result = JObject.Parse(await response.Content.ReadAsStringAsync());
                // Logs the raw reply's structure before unwrapping, so a failure inside
                // ParseLoginResponse still leaves a trace of what arrived.
                Log.log("登录接口 " + c + " 响应结构：" + DescribeLoginResponse(result));
                // The callback captures c and timestamp, so encrypted data layers are decrypted
                // with the same inputs that encrypted the request.
                return ParseLoginResponse(result, value => AES256Util.DecryptWithAES(c, APP.AppId, timestamp, value));
            }
        }

        /// <summary>
        /// Summarizes every JSON object in the tree, root first, as path, property names, code,
        /// status, and whether userid/userId and sid are non-blank, joined by semicolons. Example:
        /// {code:0,data:{sid:"x"}} gives
        /// path=,fields=code,data,code=0,status=,hasUserid=False,hasSid=False;path=data,fields=sid,code=,status=,hasUserid=False,hasSid=True.
        /// </summary>
        internal static string DescribeLoginResponse(JObject result)
        {
            if (result == null) return "null";
            return string.Join(";", result.DescendantsAndSelf().OfType<JObject>().Select(obj =>
                "path=" + obj.Path + ",fields=" + string.Join(",", obj.Properties().Select(p => p.Name))
                + ",code=" + (string)obj["code"] + ",status=" + (string)obj["status"]
                + ",hasUserid=" + (!string.IsNullOrWhiteSpace((string)(obj["userid"] ?? obj["userId"]))).ToString()
                + ",hasSid=" + (!string.IsNullOrWhiteSpace((string)obj["sid"])).ToString()));
        }

        /// <summary>
        /// Unwraps up to eight nested layers. A layer throws when its code is neither blank, 0 nor
        /// 200, or when its code is blank and its status is neither blank nor 0; the message comes
        /// from msg, message or descinfo. An object-valued data field becomes the next layer. A
        /// non-blank string is parsed directly if it starts with { after leading whitespace, and
        /// otherwise goes through decrypt first. An empty object is returned as is.
        /// </summary>
        internal static JObject ParseLoginResponse(JObject result, Func<string, string> decrypt)
        {
            JObject current = result;
            for (int i = 0; i < 8; i++)
            {
                if (current == null) throw new InvalidOperationException("登录接口未返回数据");
                if (current.Count == 0) return current;
                string code = (string)current["code"], status = (string)current["status"];
                if ((!string.IsNullOrWhiteSpace(code) && code != "0" && code != "200")
                    || (string.IsNullOrWhiteSpace(code) && !string.IsNullOrWhiteSpace(status) && status != "0"))
                    throw new InvalidOperationException((string)current["msg"] ?? (string)current["message"]
                        ?? (string)current["descinfo"] ?? "登录请求失败");
                JToken data = current["data"];
                JObject parsed = data as JObject;
                if (data != null && data.Type == JTokenType.String && !string.IsNullOrWhiteSpace(data.Value<string>()))
                {
                    string plain = data.Value<string>();
                    parsed = JObject.Parse(plain.TrimStart().StartsWith("{") ? plain : decrypt(plain));
                }
                // No data object means this layer is the result; userId is copied to userid so
                // callers can read one key.
                if (parsed == null)
                {
                    if (current["userid"] == null && current["userId"] != null) current["userid"] = current["userId"].DeepClone();
                    Log.log("登录解析结果：" + DescribeLoginResponse(current));
                    return current;
                }
                // Carries the outer sid down when the inner layer lacks one, so the final object
                // still holds it.
                if (parsed["sid"] == null && current["sid"] != null) parsed["sid"] = current["sid"].DeepClone();
                current = parsed;
            }
            // Reached only when each of the eight layers held yet another data layer, which is
            // treated as malformed.
            throw new InvalidOperationException("登录接口返回的数据层级异常");
        }
        //语音合成
        public static Task<JObject> synth(JObject param)
        {
            // The query fields are appended straight to APP.NewUrl; the synthesis-family calls
            // below differ only in command code and cmd name.
            string newUrl = APP.NewUrl + "c=12001&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
            return NewRequest.requestSynth(newUrl, "synth", param);
        }
        //歌曲合成
        public static Task<JObject> addMusic(JObject param)
        {
            string newUrl = APP.NewUrl + "c=12002&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
            return NewRequest.requestSynth(newUrl, "addMusic", param);
        }
        //智能拆句
        public static Task<JObject> splitText(JObject param)
        {
            string newUrl = APP.NewUrl + "c=12012&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
            return NewRequest.requestSynth(newUrl, "splitText", param);
        }
        public static Task<JObject> createLrc(JObject param)
        {
            string newUrl = APP.NewUrl + "c=12013&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
            return NewRequest.requestSynth(newUrl, "createLrc", param);
        }
        public static Task<JObject> synthV2(JObject param)
        {
            string newUrl = APP.NewUrl + "c=12014&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
            return NewRequest.requestSynth(newUrl, "synthV2", param);
        }
        public static Task<JObject> connectAudio(JObject param)
        {
            string newUrl = APP.NewUrl + "c=12018&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
            return NewRequest.requestSynth(newUrl, "connectAudio", param);
        }
        public static Task<JArray> GetProductInfo(JObject param)
        {
            // Uses the product path, and the reply is handled as an array by
            // NewRequest.DecryptArray.
            string newUrl = "https://biz.example/biz/product/c=10201&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
            return NewRequest.DecryptArray(newUrl, "GetProductInfo", param);
        }
        public static Task<JObject> WxUnifiedOrder(JObject param)
        {
            // Payment orders use the base path without /api/, unlike GetCouponInfo and the login
            // calls.
            string newUrl = "https://biz.example/biz/base/c=10401&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
            return NewRequest.RequestData(newUrl, "WxUnifiedOrder", param);
        }
        public static Task<JObject> AliUnifiedOrder(JObject param)
        {
            string newUrl = "https://biz.example/biz/base/c=10402&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
            return NewRequest.RequestData(newUrl, "AliUnifiedOrder", param);
        }
        public static Task<JObject> GetCouponInfo(JObject param)
        {
            string newUrl = "https://biz.example/biz/base/api/c=10202&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
            return NewRequest.DecryptData(newUrl, "GetCouponInfo", param);
        }
        public static async Task<JObject> GetUserRight(JObject param)
        {//GetUserRight    10006
            // The account id is read before the await and compared after it. If the user switched
            // accounts in the meantime, or the reply names a different userid, null is returned
            // and no rights are applied.
            string accountId = UserInfo.GetSettingString("userid");
            string requestUrl = "https://biz.example/biz/rights/c=10006&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
            var rights = await NewRequest.DecryptData(requestUrl, "GetUserRight", param);
            if (accountId != UserInfo.GetSettingString("userid")) return null;
            var returnedAccountId = (string)rights?["userid"];
            // A missing or empty userid in the reply is accepted; only a conflicting one is
            // rejected.
            if (!string.IsNullOrEmpty(returnedAccountId) && returnedAccountId != accountId) return null;
            GuestLogin.ApplyMembershipRights(rights, accountId);
            return rights;
        }
        public static Task<JObject> UserRightRecord(JObject param)
        {//UserRightRecord   10093
            string newUrl = "https://biz.example/biz/rights/c=10093&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
            return NewRequest.DecryptData(newUrl, "UserRightRecord", param);
        }

    }
}
