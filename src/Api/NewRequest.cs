/*
 * Sends API calls as encrypted POST bodies and turns the JSON replies into results or user
 * prompts. Each call builds the envelope with NewParam.requestParam and takes the c, a and t query
 * values from the request URL through ParseUrlParameters. It passes them with the serialized
 * envelope to AES256Util.EncryptWithAES and posts the ciphertext. The variants differ in how they
 * judge and unpack the reply: requestSynth expects code "200", DecryptData and DecryptArray expect
 * code "0", and RequestData returns the raw reply. Failure codes and messages lead to message
 * boxes or MainWindow membership/top-up popups, and the caller receives null.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using soldavik.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;

namespace soldavik.Api
{
    public class NewRequest
    {
        private static Dictionary<string, string> ParseUrlParameters(string url)
        {
            var parameters = new Dictionary<string, string>();
            
            try
            {
                var uri = new Uri(url);
                string queryString = uri.Query;
                
                // 如果Uri.Query为空，尝试手动解析
                if (string.IsNullOrEmpty(queryString))
                {
                    // 对于自定义协议（非HTTP/HTTPS），Uri.Query可能为空
                    // 尝试从AbsolutePath中提取
                    var path = uri.AbsolutePath;
                    // For schemes whose Uri.Query is empty, the text after the last '/' of
                    // AbsolutePath is treated as the query.
                    var lastSlashIndex = path.LastIndexOf('/');
                    // If there is no slash, or the slash is the final character, the whole path is
                    // used instead.
                    if (lastSlashIndex >= 0 && lastSlashIndex < path.Length - 1)
                    {
                        queryString = path.Substring(lastSlashIndex + 1);
                    }
                    else
                    {
                        queryString = path;
                    }
                }
                else
                {
                    // Uri.Query包含?，需要去掉
                    queryString = queryString.StartsWith("?") ? queryString.Substring(1) : queryString;
                }
                
                // An empty query string produces one empty piece, which the checks below skip.
                var pairs = queryString.Split('&');
                foreach (var pair in pairs)
                {
                    // The split is made at the first '=' only, so a value may itself contain '=',
                    // as in "t=a=b" giving t -> "a=b".
                    var keyValue = pair.Split(new[] { '=' }, 2);
                    // Pieces with no '=' or with an empty key are ignored.
                    if (keyValue.Length == 2 && keyValue[0].Length > 0)
                    {
                        var key = keyValue[0];
                        var value = keyValue[1];
                        
                        // URL解码
                        value = System.Web.HttpUtility.UrlDecode(value);
                        // A repeated key overwrites the earlier value, so the last one wins. Only
                        // the value is URL-decoded, not the key.
                        parameters[key] = value;
                    }
                }
            }
            catch (UriFormatException)
            {
                // 如果Uri解析失败，尝试手动解析
                var queryIndex = url.IndexOf('?');
                // The fallback works on the raw string. Everything after the first '?' is taken,
                // otherwise the text after the last '/'. The same pair rules then apply.
                string queryString;
                if (queryIndex >= 0)
                {
                    queryString = url.Substring(queryIndex + 1);
                }
                else
                {
                    // 对于自定义协议，尝试从路径中提取
                    var lastSlashIndex = url.LastIndexOf('/');
                    if (lastSlashIndex >= 0 && lastSlashIndex < url.Length - 1)
                    {
                        queryString = url.Substring(lastSlashIndex + 1);
                    }
                    else
                    {
                        queryString = url;
                    }
                }
                
                var pairs = queryString.Split('&');
                foreach (var pair in pairs)
                {
                    var keyValue = pair.Split(new[] { '=' }, 2);
                    if (keyValue.Length == 2 && keyValue[0].Length > 0)
                    {
                        var key = keyValue[0];
                        var value = keyValue[1];
                        value = System.Web.HttpUtility.UrlDecode(value);
                        parameters[key] = value;
                    }
                }
            }
            
            return parameters;
        }
        
        private static string GetParameterValue(Dictionary<string, string> parameters, string key)
        {
            // A missing key yields a fixed placeholder text rather than null, so the encryption
            // call always gets a non-null string.
            return parameters.ContainsKey(key) ? parameters[key] : "未找到";
        }

        /// <summary>
        /// Has no try/catch, unlike the other request methods. Network, JSON and encryption errors
        /// propagate to the caller.
        /// </summary>
        public async static Task<JObject> requestSynth(string requestUrl, string cmd, JObject param)
        {
            JObject requestParamPlaintext = NewParam.requestParam(cmd, param);
            Trace.WriteLine("requestUrl----------" + requestUrl);
            Trace.WriteLine("requestParamPlaintext----------" + requestParamPlaintext?.ToString());
            var parameter = ParseUrlParameters(requestUrl);
            String interfaceCode = GetParameterValue(parameter, "c");
            String appKey = GetParameterValue(parameter, "a");
            String timestamp = GetParameterValue(parameter, "t");

            // 禁用代理
            HttpClientHandler handler = new HttpClientHandler
            {
                Proxy = null
            };

            // ServicePointManager.SecurityProtocol is process-wide, so this assignment affects
            // every later connection in the application, including those made by the other methods
            // here.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; // 手动指定协议类型
            using HttpClient client = new HttpClient(handler);

            String requestParamJsonString = JsonConvert.SerializeObject(requestParamPlaintext);

            // The key inputs are taken from the URL's c, a and t parameters. A URL lacking them
            // encrypts with the placeholder text from GetParameterValue.
            String requestParamCiphertext = AES256Util.EncryptWithAES(interfaceCode, appKey, timestamp, requestParamJsonString);

            // The body is the ciphertext string, even though it is labelled application/json.
            StringContent requestParam = new StringContent(requestParamCiphertext, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(requestUrl, requestParam);

            // The body is read whatever the HTTP status is. Success or failure is judged only from
            // the JSON "code" field below.
            String result = response.Content.ReadAsStringAsync().Result;
            Trace.WriteLine("result----------" + result);

            // JObject.Parse throws if the reply is not a JSON object, and that exception leaves
            // this method.
            JObject resultJson = JObject.Parse(result);
            // A reply without "code", or with code "200", counts as success. Any other code shows
            // a dialog and returns null.
            if (resultJson.ContainsKey("code") && !"200".Equals(resultJson["code"].ToString()))
            {
                String title = "";
                // The dialog title depends on the stored vipstatus: "1" selects the top-up
                // wording, anything else the membership wording.
                if ("1".Equals(UserInfo.GetSettingString("vipstatus")))
                {
                    title = "请购买加油包";
                } else
                {
                    title = "请开通会员";
                }
                String message = resultJson["message"].ToString();
                // For the synth commands, a message mentioning shortage, points or characters is
                // replaced by a fixed points-shortage text chosen by vipstatus.
                if ((cmd == "synth" || cmd == "synthV2") && (message.Contains("不足") || message.Contains("积分") || message.Contains("字符")))
                {
                    message = "1".Equals(UserInfo.GetSettingString("vipstatus")) ? "积分不足，购买加油包可继续生成" : "积分不足，开通会员后继续生成";
                }
                // Messages without these purchase keywords get a plain OK box and null. Messages
                // with them get an OK/Cancel box whose OK opens a purchase popup.
                bool requiresPurchase = message.Contains("积分") || message.Contains("字符") || message.Contains("开通");
                if (!requiresPurchase)
                {
                    MessageBox.Show(message, "提示", MessageBoxButton.OK);
                    return null;
                }
                MessageBoxResult result1 = MessageBox.Show(message, title, MessageBoxButton.OKCancel);
                // OK opens the top-up popup when vipstatus is "1", and the membership popup
                // otherwise. Cancel just returns null.
                if (result1 == MessageBoxResult.OK && (message.Contains("积分") || message.Contains("字符") || message.Contains("开通")))
                {
                    // 获取 MainWindow 实例并调用 ShowVipPopup 方法
                    MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
                    if ("1".Equals(UserInfo.GetSettingString("vipstatus")))
                    {
                        _mainWindow.ShowOilPopup();
                    } else
                    {
                        _mainWindow.ShowVipPopup(null, null);
                    }
                }
                return null;
            }

            // data is turned into text and parsed directly as JSON, with no decryption. A string
            // token yields its raw text and an object yields its JSON, so both forms parse.
            String responseCiphertext = resultJson["data"].ToString();
            JObject responsePlaintext = JObject.Parse(responseCiphertext);

            return responsePlaintext;
        }

        /// <summary>
        /// Returns the reply's "data" object after checking both the outer code and a nested
        /// data.code. Every failure path returns null. MainWindow is looked up before the try so
        /// that the catch can close its loading indicator.
        /// </summary>
        public async static Task<JObject> DecryptData(string requestUrl, string cmd, JObject param)
        {
            MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

            // Any exception, from the network, JSON parsing or the casts below, is logged with cmd
            // and URL, closes the loading indicator, and yields null.
            try
            {
                JObject requestParamPlaintext = NewParam.requestParam(cmd, param);
                Console.WriteLine("requestUrl:" + requestUrl);
                Console.WriteLine("requestParamPlaintext:" + requestParamPlaintext?.ToString());
                var parameter = ParseUrlParameters(requestUrl);
                String interfaceCode = GetParameterValue(parameter, "c");
                String appKey = GetParameterValue(parameter, "a");
                String timestamp = GetParameterValue(parameter, "t");

                Uri requestUri = new Uri(requestUrl);
                using HttpClient client = new HttpClient();

                String requestParamJsonString = JsonConvert.SerializeObject(requestParamPlaintext);

                String requestParamCiphertext = AES256Util.EncryptWithAES(interfaceCode, appKey, timestamp, requestParamJsonString);

                StringContent requestParam = new StringContent(requestParamCiphertext, Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync(requestUri, requestParam);

                String result = response.Content.ReadAsStringAsync().Result;
                Console.WriteLine("result--------" + result);
                JObject result_ = (JObject)JsonConvert.DeserializeObject(result);

                // Success is code "0". The error text in these replies is read from "msg".
                if (result_["code"].ToString() != "0")
                {
                    // Outer code 200302 shows the server's msg in an OK/Cancel box. OK opens the
                    // top-up popup when vipstatus is "1", otherwise the membership popup.
                    if (result_["code"].ToString().Equals("200302"))
                    {
                        string message = result_["msg"].ToString();
                        MessageBoxResult messageResult = MessageBox.Show(message, "提示", MessageBoxButton.OKCancel);
                        if (messageResult == MessageBoxResult.OK)
                        {
                            // 获取 MainWindow 实例并调用 ShowVipPopup 方法
                            if ("1".Equals(UserInfo.GetSettingString("vipstatus")))
                            {
                                _mainWindow.ShowOilPopup();
                            } else
                            {
                                _mainWindow.ShowVipPopup(null, null);
                            }
                        }
                        return null;
                    }
                    else
                    {
                        // Other failures are triaged by msg text. "接口内部" returns null silently.
                        // "非会员" or "不足" opens the membership popup with no dialog. Any other text
                        // is shown in a plain message box.
                        if (result_["msg"].ToString().Contains("接口内部"))
                        {
                            return null;
                        } else if (result_["msg"].ToString().Contains("非会员") || result_["msg"].ToString().Contains("不足")) {
                            _mainWindow.ShowVipPopup(null, null);
                            return null;
                        } else {
                            MessageBox.Show(result_["msg"].ToString());
                            return null;
                        }
                    }
                }

                // The cast throws if "data" is an array or a plain value, and the catch then
                // returns null. A missing "data" gives null here and null as the result.
                JObject data = (JObject)result_["data"];
                // A nested data.code maps to a fixed message. For 200305, 200306 and 200307, the
                // top-up wording is used when vipstatus is "1". Example: data.code "200306" with
                // vipstatus "0" gives the membership text; OK then opens the membership popup and
                // null is returned.
                if (data != null && data["code"] != null)
                {
                    string code = data["code"].ToString();
                    string message = string.Empty;

                    if (code.Equals("200303"))
                    {
                        message = "体验次数已用完";
                    }
                    else if (code.Equals("200302"))
                    {
                        message = "今日使用次数已用完";
                    }
                    else if (code.Equals("200305"))
                    {
                        message = "此功能开通会员后，才可使用";
                        if ("1".Equals(UserInfo.GetSettingString("vipstatus")))
                        {
                            message = "积分不足，购买加油包可继续生成";
                        }
                    }
                    else if (code.Equals("200306"))
                    {
                        message = "积分不足，开通会员后继续生成";
                        if ("1".Equals(UserInfo.GetSettingString("vipstatus")))
                        {
                            message = "积分不足，购买加油包可继续生成";
                        }
                    }
                    else if (code.Equals("200307"))
                    {
                        message = "积分不足，开通会员后继续生成";
                        if ("1".Equals(UserInfo.GetSettingString("vipstatus")))
                        {
                            message = "积分不足，购买加油包可继续生成";
                        }
                    }

                    // Any other nested code leaves the message empty, so data is returned
                    // unchanged to the caller.
                    if (message.Length > 0)
                    {
                        MessageBoxResult messageResult = MessageBox.Show(message, "提示", MessageBoxButton.OKCancel);
                        if (messageResult == MessageBoxResult.OK)
                        {
                            // 获取 MainWindow 实例并调用 ShowVipPopup 方法
                            if ("1".Equals(UserInfo.GetSettingString("vipstatus")))
                            {
                                _mainWindow.ShowOilPopup();
                            }
                            else
                            {
                                _mainWindow.ShowVipPopup(null, null);
                            }
                        }
                        return null;
                    }
                }

                return data;
            }
            catch (Exception ex)
            {
                Log.log("（接口异常）cmd=" + cmd + " url=" + requestUrl + " 错误=" + ex.Message);
                _mainWindow?.CloseLoading();
                return null;
            }
        }

        /// <summary>
        /// Posts the encrypted envelope and returns the whole parsed reply without checking code or
        /// unpacking data. Callers such as ResolveResourceData do that later. It does not set the
        /// protocol itself, so the process-wide value from earlier calls applies. Exceptions are
        /// logged, close the loading indicator, and yield null.
        /// </summary>
        public async static Task<JObject> RequestData(string requestUrl, string cmd, JObject param)
        {
            MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            try
            {
                JObject requestParamPlaintext = NewParam.requestParam(cmd, param);
                Console.WriteLine("requestUrl:" + requestUrl);
                Console.WriteLine("requestParamPlaintext:" + requestParamPlaintext?.ToString());
                var parameter = ParseUrlParameters(requestUrl);
                String interfaceCode = GetParameterValue(parameter, "c");
                String appKey = GetParameterValue(parameter, "a");
                String timestamp = GetParameterValue(parameter, "t");

                Uri requestUri = new Uri(requestUrl);
                using HttpClient client = new HttpClient();

                String requestParamJsonString = JsonConvert.SerializeObject(requestParamPlaintext);

                String requestParamCiphertext = AES256Util.EncryptWithAES(interfaceCode, appKey, timestamp, requestParamJsonString);

                StringContent requestParam = new StringContent(requestParamCiphertext, Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync(requestUri, requestParam);

                String result = response.Content.ReadAsStringAsync().Result;
                Console.WriteLine("result--------" + result);
                // If the reply body is not a JSON object, the cast throws and the catch returns
                // null.
                JObject result_ = (JObject)JsonConvert.DeserializeObject(result);
                return result_;
            }
            catch (Exception ex)
            {
                Log.log("（接口异常）cmd=" + cmd + " url=" + requestUrl + " 错误=" + ex.Message);
                _mainWindow?.CloseLoading();
                return null;
            }
        }

        /// <summary>
        /// Same flow as DecryptData, but "data" must be a JSON array, and failure text is read from
        /// "message" rather than "msg". There is no nested-code handling and no OK/Cancel dialog.
        /// Shortage or non-member messages open the membership popup directly.
        /// </summary>
        public async static Task<JArray> DecryptArray(string requestUrl, string cmd, JObject param)
        {
            MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

            try
            {
                JObject requestParamPlaintext = NewParam.requestParam(cmd, param);
                Console.WriteLine("requestUrl:" + requestUrl);
                Console.WriteLine("requestParamPlaintext:" + requestParamPlaintext?.ToString());
                var parameter = ParseUrlParameters(requestUrl);
                String interfaceCode = GetParameterValue(parameter, "c");
                String appKey = GetParameterValue(parameter, "a");
                String timestamp = GetParameterValue(parameter, "t");

                Uri requestUri = new Uri(requestUrl);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; // 手动指定协议类型
                using HttpClient client = new HttpClient();

                String requestParamJsonString = JsonConvert.SerializeObject(requestParamPlaintext);

                String requestParamCiphertext = AES256Util.EncryptWithAES(interfaceCode, appKey, timestamp, requestParamJsonString);

                StringContent requestParam = new StringContent(requestParamCiphertext, Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync(requestUri, requestParam);

                String result = response.Content.ReadAsStringAsync().Result;
                Console.WriteLine("result--------" + result);
                JObject result_ = (JObject)JsonConvert.DeserializeObject(result);

                // Any code other than "0" returns null after the message-based handling below.
                if (result_["code"].ToString() != "0")
                {
                    if (result_["message"].ToString().Contains("接口内部"))
                    {
                        return null;
                    }
                    else if (result_["message"].ToString().Contains("非会员") || result_["message"].ToString().Contains("不足"))
                    {
                        _mainWindow.ShowVipPopup(null, null);
                        return null;
                    }
                    else
                    {
                        MessageBox.Show(result_["message"].ToString());
                        return null;
                    }
                }

                // The cast throws for a non-array "data", which the catch turns into null. A
                // missing "data" returns null.
                JArray data = (JArray)result_["data"];
                return data;
            }
            catch (Exception ex)
            {
                Log.log("（接口异常）cmd=" + cmd + " url=" + requestUrl + " 错误=" + ex.Message);
                _mainWindow?.CloseLoading();
                return null;
            }
        }

        /// <summary>
        /// 新接口返回的资源列表 data 可能已是 JSON，亦可能为 AES 加密后的字符串。
        /// </summary>
        public static JToken ResolveResourceData(JObject result, string c, string a, string t)
        {
            if (result == null)
                return null;
            try
            {
                // Only a reply whose code is present and equals "0" is used. Anything else,
                // including a null reply, yields null.
                var code = result.ContainsKey("code") ? result["code"] : null;
                if (code == null || !"0".Equals(code.ToString()))
                    return null;
                var dataToken = result.ContainsKey("data") ? result["data"] : null;
                if (dataToken == null || dataToken.Type == JTokenType.Null)
                    return null;
                // String data is treated as ciphertext. It is decrypted with the caller's c, a and
                // t, then parsed as any JSON token, object or array. Non-string data is returned
                // as is.
                if (dataToken.Type == JTokenType.String)
                {
                    var plain = AES256Util.DecryptWithAES(c, a, t, dataToken.ToString());
                    // An empty decryption result yields null instead of trying to parse it.
                    if (string.IsNullOrEmpty(plain))
                        return null;
                    return JsonConvert.DeserializeObject<JToken>(plain);
                }
                return dataToken;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ResolveResourceData error:" + ex.Message);
                return null;
            }
        }
    }
}
