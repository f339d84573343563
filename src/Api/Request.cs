/*
 * Sends the wrapper from Param.requestParam to the server in several encrypted forms, each keyed
 * on the command code cut from the c= query field. requestSynth AES-encrypts with
 * APP.WinKeyPreFix, that code and every fourth machineId character, and shows server errors in a
 * dialog. request and requestTimeStamp DES-encrypt with the code plus four machineId characters
 * and make up to three attempts. requestWorks and requestCopywriting use fixed key patterns.
 * request keeps static state across calls: requestCount and the stored time_diff let the first
 * call fetch server time and later calls reuse the offset.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldavik.Common;
using soldavik.Utils;

namespace soldavik.Api
{
    //网络请求
    public class Request
    {
        private ICallback _callback;

        public static async Task<JObject> requestSynth(string requestUrl, string cmd, JObject param)
        {
            JObject requestParamPlaintext = Param.requestParam(cmd, param);
            var handler = new HttpClientHandler
            {
                Proxy = null
            };
            using var client = new HttpClient(handler);
            string requestParamJsonString = JsonConvert.SerializeObject(requestParamPlaintext);
            Console.WriteLine("requestUrl---" + requestUrl);
            Console.WriteLine("requestParamJsonString---" + requestParamJsonString);
            //(p,mp3,pop,tts,timber设置不同加密的key)
            string key = requestUrl.Replace("c=", "|").Split('|')[1].Split('&')[0];

            // AES加密
            string machineId = "";
            // aeskey takes the machineId characters at indexes 0, 4, 8 and so on, which is 8
            // characters for a 32-digit Guid. The code before it is the text after the first c= up
            // to the next &, e.g. 12001 from ...c=12001&v=...
            string aeskey = "";
            // An empty machineId is replaced by a new 32-hex-digit Guid and saved. Later requests
            // reuse it, including request and requestTimeStamp, which read machineId up to index
            // 15.
            if (UserInfo.GetSettingString("machineId").Length > 0) {
                machineId = UserInfo.GetSettingString("machineId");
            } else {
                //产生唯一机器ID
                machineId = System.Guid.NewGuid().ToString("N");
                UserInfo.UpdateSettingString("machineId", machineId);
            }

            for (int i = 0; i < machineId.Length; i += 4) {
                aeskey += machineId[i];
            }
            // The AES key is APP.WinKeyPreFix + command code + aeskey; the reply's data field is
            // decrypted with the same key.
            string requestParamCiphertext = AesUtil.Encrypt(requestParamJsonString, APP.WinKeyPreFix + key + aeskey, "");

            StringContent requestParam = new StringContent(requestParamCiphertext, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(requestUrl, requestParam);
            string result = response.Content.ReadAsStringAsync().Result;
            Console.WriteLine("result---" + result);
            //将字符串反序列化字典
            JObject resultJson = JObject.Parse(result);
            // Any code other than 200 shows the message in an OK/Cancel dialog and returns null. A
            // reply with no code is treated as success, and its data is decrypted.
            if (resultJson.ContainsKey("code") && "200" != resultJson["code"].ToString() ) {
                MessageBoxResult result1 = MessageBox.Show(resultJson["message"].ToString(), "提示",
                        MessageBoxButton.OKCancel);
                if (result1 == MessageBoxResult.OK) {
                    // The top-up popup opens only when OK was pressed, the message contains both
                    // 积分 and 购买, and vipstatus is "1".
                    if(resultJson["message"].ToString().Contains("积分") && resultJson["message"].ToString().Contains("购买") && "1" == UserInfo.GetSettingString("vipstatus")) {
                        MainWindow _mainWindow = Application.Current.Windows.Cast<Window>()
                            .FirstOrDefault(window => window is MainWindow) as MainWindow;
                        _mainWindow.ShowOilPopup();
                    }
                }
                return null;
            }
            string responseCiphertext = resultJson["data"].ToString();
            string responseData = AesUtil.Decrypt(responseCiphertext, APP.WinKeyPreFix + key + aeskey, "");
            Console.WriteLine("responseData---" + responseData);

            return JObject.Parse(responseData);
        }

        /// <summary>
        /// 已发出的请求次数：首次请求先取服务器时间
        /// </summary>
        public static int requestCount = 0;
        /// <summary>
        /// Builds the wrapper with a server-aligned timestamp, DES-encrypts it, and posts it. It
        /// returns the first reply that decrypts to neither empty nor error, or null after three
        /// failed attempts.
        /// </summary>
        public static async Task<JObject> request(string requestUrl, string cmd, JObject param)
        {
            #region 获取网络请求时间
            ////获取时间戳
            string time = "0";
            // Only the first call, while requestCount is 0, asks RequestApi.GetTimestamp for
            // server seconds and stores server minus local as time_diff. Example: server
            // 1700000100 and local 1700000000 give time_diff 100 and time 1700000100. If that
            // lookup fails, time stays 0 and Param.requestParam uses local milliseconds.
            if (Request.requestCount == 0) {
                try {
                    var timestampResult = await RequestApi.GetTimestamp(null);
                    if (timestampResult != null && timestampResult["timestamp"] != null) {
                        int time_line = Convert.ToInt32(timestampResult["timestamp"].ToString());
                        int time_now = (int)(DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds;
                        int time_diff = time_line - time_now;
                        time = time_line.ToString();
                        UserInfo.UpdateSettingString("time_diff", time_diff.ToString());
                    } else {
                        // 服务器响应异常，使用默认时间
                        Log.log("（时间戳）获取失败，本次使用默认时间 0");
                    }
                } catch (Exception ex) {
                    // 网络异常或超时，使用默认时间继续执行
                    Log.log("（时间戳）异常，本次使用默认时间 0：" + ex.Message);
                }
            } else {
                // Later calls add the stored offset to local seconds; a missing or unparsable
                // time_diff leaves the offset at 0.
                int time_now = (int)(DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds;
                int.TryParse(UserInfo.GetSettingString("time_diff"), out int time_diff);
                time = (time_now + time_diff).ToString();
            }
            #endregion

            JObject requestParamPlaintext = Param.requestParam(cmd, param, time);
            // Incremented before sending, so even a failed first call is never followed by a
            // second server-time lookup.
            Request.requestCount++;
            var handler = new HttpClientHandler
            {
                Proxy = null
            };
            using var client = new HttpClient(handler);
            string requestParamJsonString = JsonConvert.SerializeObject(requestParamPlaintext);
            // Characters 3, 7, 11 and 15 of machineId form the key suffix, so machineId needs at
            // least 16 characters; for 0123456789abcdef the suffix is 37bf.
            string machineId = UserInfo.GetSettingString("machineId");
            //取出字符  动态加密key
            string aeskey = machineId[3].ToString() + machineId[7].ToString() + machineId[11].ToString() + machineId[15].ToString();
            // The DES key is command code plus suffix, e.g. 10001 and 37bf give 1000137bf;
            // requestKey repeats the same derivation for decrypting replies.
            string requestParamCiphertext = DesUtil.Encrypt(requestParamJsonString, requestUrl.Replace("c=", "|").Split('|')[1].Split('&')[0] + aeskey);
            string requestKey = requestUrl.Replace("c=", "|").Split('|')[1].Split('&')[0] + aeskey;

            // 重试机制：最多尝试3次
            for (int retry = 0; retry < 3; retry++) {
                string result = "";
                string responseData = "";
                try {
                    // A new StringContent is made for each attempt and is sent with type
                    // text/html.
                    StringContent requestParamRetry = new StringContent(requestParamCiphertext, Encoding.UTF8, "text/html");
                    var response = await client.PostAsync(requestUrl, requestParamRetry);
                    result = response.Content.ReadAsStringAsync().Result;
                    // The whole response body is decrypted, unlike requestWorks, which decrypts
                    // only its data field.
                    responseData = DesUtil.Decrypt(result, requestKey);
                    if (!string.IsNullOrEmpty(responseData) && responseData != "error") {
                        JObject data = (JObject)JsonConvert.DeserializeObject(responseData);
                        return data;
                    }
                } catch (Exception ex) {
                    // 网络异常
                    Log.log("（接口异常）cmd=" + cmd + " 重试次数=" + retry + " url=" + requestUrl + " 错误=" + ex.Message);
                }
                // Reached after an exception or an empty or error decryption; it logs the response
                // length and decrypted text before the 800 ms pause.
                Log.log("（接口返回异常）cmd=" + cmd + " 重试次数=" + retry + " url=" + requestUrl + " 响应长度=" + result.Length + " 解密结果=" + responseData);
                // 等待一小段时间再重试
                await Task.Delay(800);
            }
            // 三次都失败，返回null但不阻塞流程
            return null;
        }

        /// <summary>
        /// Makes a single attempt, DES-encrypting with my + command code + wi, so c=10001 gives
        /// my10001wi. Only the reply's data field is decrypted. A reply that is not JSON or has no
        /// data field throws to the caller, and an empty or error decryption is logged and gives
        /// null.
        /// </summary>
        public static async Task<JObject> requestWorks(string requestUrl, string cmd, JObject param)
        {
            JObject requestParamPlaintext = Param.requestParam(cmd, param);
            using var client = new HttpClient();
            string requestParamJsonString = JsonConvert.SerializeObject(requestParamPlaintext);
            string securityKey = "my" + requestUrl.Replace("c=", "|").Split('|')[1].Split('&')[0] + "wi";
            string requestParamCiphertext = DesUtil.Encrypt(requestParamJsonString, securityKey);

            StringContent requestParam = new StringContent(requestParamCiphertext, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(requestUrl, requestParam);
            string result = response.Content.ReadAsStringAsync().Result;
            string responseCiphertext = JObject.Parse(result)["data"].ToString();
            //解密
            string responseData = DesUtil.Decrypt(responseCiphertext, securityKey);
            JObject data = null;
            if (!string.IsNullOrEmpty(responseData) && responseData != "error")
            {
                data = (JObject)JsonConvert.DeserializeObject(responseData);
            }
            else
            {
                Log.log("（作品接口返回异常）cmd=" + cmd + " url=" + requestUrl + " 解密结果=" + responseData);
            }
            return data;
        }

        /// <summary>
        /// Posts the wrapper unencrypted as JSON and reads the message field of the reply; the
        /// method then returns null.
        /// </summary>
        public static async Task<JObject> requestAdvertisement(string requestUrl, string cmd, JObject param)
        {
            JObject requestParamPlaintext = Param.requestParam(cmd, param);
            using var client = new HttpClient();

            string requestParamJsonString = JsonConvert.SerializeObject(requestParamPlaintext);

            StringContent requestParam = new StringContent(requestParamJsonString, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(requestUrl, requestParam);
            string result = response.Content.ReadAsStringAsync().Result;
            string responseCiphertext = JObject.Parse(result)["message"].ToString();
            return null;
        }

        /// <summary>
        /// Same key derivation, body type, three-attempt loop and 800 ms pause as request, but it
        /// uses Param.requestParam's own timestamp and never touches requestCount or time_diff.
        /// </summary>
        public static async Task<JObject> requestTimeStamp(string requestUrl, string cmd, JObject param)
        {
            JObject requestParamPlaintext = Param.requestParam(cmd, param);
            var handler = new HttpClientHandler
            {
                Proxy = null
            };
            using var client = new HttpClient(handler);
            string requestParamJsonString = JsonConvert.SerializeObject(requestParamPlaintext);
            string machineId = UserInfo.GetSettingString("machineId");
            string aeskey = machineId[3].ToString() + machineId[7].ToString() + machineId[11].ToString() + machineId[15].ToString();

            string requestParamCiphertext = DesUtil.Encrypt(requestParamJsonString, requestUrl.Replace("c=", "|").Split('|')[1].Split('&')[0] + aeskey);
            string requestKey = requestUrl.Replace("c=", "|").Split('|')[1].Split('&')[0] + aeskey;

            for (int retry = 0; retry < 3; retry++) {
                string result = "";
                string responseData = "";
                try {
                    StringContent requestParamRetry = new StringContent(requestParamCiphertext, Encoding.UTF8, "text/html");
                    var response = await client.PostAsync(requestUrl, requestParamRetry);
                    result = response.Content.ReadAsStringAsync().Result;
                    responseData = DesUtil.Decrypt(result, requestKey);
                    if (!string.IsNullOrEmpty(responseData) && responseData != "error") {
                        JObject data = (JObject)JsonConvert.DeserializeObject(responseData);
                        return data;
                    }
                } catch (Exception ex) {
                    Log.log("（时间戳接口异常）cmd=" + cmd + " 重试次数=" + retry + " url=" + requestUrl + " 错误=" + ex.Message);
                }
                Log.log("（时间戳接口返回异常）cmd=" + cmd + " 重试次数=" + retry + " url=" + requestUrl + " 响应长度=" + result.Length + " 解密结果=" + responseData);
                await Task.Delay(800);
            }
            return null;
        }

        /// <summary>
        /// The key is sqx + the caller's key + the first letter of winpyy. The reply is
        /// deserialized without decryption, and a literal error reply shows a Growl notice and
        /// gives null.
        /// </summary>
        public static async Task<JObject> requestCopywriting(string requestUrl, string cmd, JObject param, string key)
        {
            JObject requestParamPlaintext = Param.requestParam(cmd, param);
            using var client = new HttpClient();

            string requestParamJsonString = JsonConvert.SerializeObject(requestParamPlaintext);

            string requestParamCiphertext = DesUtil.Encrypt(requestParamJsonString, "sqx"+ key + "winpyy".Substring(0, 1));

            StringContent requestParam = new StringContent(requestParamCiphertext, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(requestUrl, requestParam);
            string result = response.Content.ReadAsStringAsync().Result;
            JObject data = null;
            if (result != "error") {
                data = (JObject)JsonConvert.DeserializeObject(result);
            } else {
                HandyControl.Controls.Growl.Info("服务器请求失败");
            }
            return data;
        }
    }
}
