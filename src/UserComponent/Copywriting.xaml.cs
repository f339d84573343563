/*
 * Lets the user pull text from one of three sources and pass it to the main window: a short-video
 * link, a local audio or video file, or a Word document. The link and file paths both end in a
 * server parse call that returns a task id. DescribeTaskStatus then polls that task once a second
 * until the recognized text arrives and fills the matching result box. The document path reads the
 * file locally and fills its box at once. A string type code ("1" link, "2" media, "3" text)
 * selects which controls the shared helpers touch, and a daily quota of 20 successful extractions
 * per user is kept in the "extractCount" setting as date|count|userid.
 */
namespace soldavik.UserComponent {
    using Aliyun.OSS;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using soldavik.Api;
    using soldavik.Common;
    using soldavik.Utils;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Windows.Shapes;

    public partial class Copywriting : System.Windows.Controls.UserControl {
        /// <summary>
        /// The host window, found among the open windows when this control is constructed; it stays
        /// null if no MainWindow is open at that moment, and UseCopywriting, CheckLoginAndVip and
        /// CloseCopywritingPopup all call into it.
        /// </summary>
        private MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

        public Copywriting() {
            this.InitializeComponent();
            // Loaded can fire again each time the control re-enters the visual tree, so every
            // showing starts with empty result boxes and link input, and with quota labels
            // recomputed from the current login and VIP settings.
            this.Loaded += Copywriting_Loaded;
        }

        private void Copywriting_Loaded(object sender, RoutedEventArgs e) {
            this.ClearText();
            this.ChangeStatus();
        }

        /// <summary>
        /// Empties the three result boxes and the link input box; the visibility of the result
        /// panels is left as it was.
        /// </summary>
        private void ClearText() {
            this.importCopywritingOfLink_text.Text = string.Empty;
            this.importCopywritingOfMedia_text.Text = string.Empty;
            this.importCopywritingOfText_text.Text = string.Empty;
            this.importCopywritingOfLink_import.Text = string.Empty;
        }

        /// <summary>
        /// Builds the text shown when a parse call fails. Keys are tried in the listed order, and
        /// the first string value that is non-blank and not a generic status word (the
        /// parse-failure text itself, "success" in any case, or its Chinese equivalent) wins,
        /// prefixed with the failure label. Non-string values are skipped. Example:
        /// {"msg":"timeout"} gives the label plus "timeout";
        /// {"message":"success","data":{"errorMsg":"x"}} skips "success", recurses into data and
        /// returns the label plus "x".
        /// </summary>
        private static string GetParseFailureMessage(JObject response) {
            if (response != null) {
                string[] messageKeys = new string[] { "message", "msg", "descinfo", "errorMsg", "errorMessage", "ErrorMsg", "ErrorMessage" };
                foreach (string key in messageKeys) {
                    JToken token = response[key];
                    if (token != null && token.Type == JTokenType.String) {
                        string message = token.ToString().Trim();
                        if (!string.IsNullOrWhiteSpace(message) && message != "解析失败" && !string.Equals(message, "success", StringComparison.OrdinalIgnoreCase) && message != "成功") {
                            return "解析失败：" + message;
                        }
                    }
                }

                // Only an object-valued data field is searched; when data is a string or absent,
                // the search ends here.
                if (response["data"] is JObject dataObject) {
                    return GetParseFailureMessage(dataObject);
                }
            }

            // Null input, or no usable message at any nesting depth, falls back to a fixed hint
            // about the 15-minute length limit and link reachability.
            return "未知原因，请确认视频不超过15分钟，且链接可正常访问。";
        }

        /// <summary>
        /// Link path: checks the input, login, VIP status and quota, then resolves the link through
        /// RemoveWatermark, sends the resulting play address to VideoParse and passes the returned
        /// task id to DescribeTaskStatus. The loading state set below stays on until the poller
        /// finishes, so every early failure after it is set must turn it off again.
        /// </summary>
        private async void ImportCopywritingForLink(object sender, RoutedEventArgs e) {
            if (string.IsNullOrWhiteSpace(this.importCopywritingOfLink_import.Text)) {
                MessageBox.Show("请输入链接");
            } else {
                if (!CheckLoginAndVip()) {
                    return;
                }
                /* 今天使用的次数 */
                string time_now = System.DateTime.Now.ToString("d");
                // The quota record is date|count|userid, where the date uses the current culture's
                // short date format, so it only matches strings written the same way. Example:
                // <today>|20|<current user> blocks, while <today>|19|<current user>, a record for
                // an older date or a record for another user passes.
                string extractCount = UserInfo.GetSettingString("extractCount");
                if (extractCount != null && extractCount != "") {
                    string[] extractCountParts = extractCount.Split('|');
                    if (extractCountParts[0] == time_now && Convert.ToInt32(extractCountParts[1]) >= 20 && extractCountParts[2] == UserInfo.GetSettingString("userid")) {
                        MessageBox.Show("今日次数已用完！");
                        return;
                    }
                }

                // Disabling the link button while the request is in flight keeps repeat clicks
                // from starting a second request.
                this.ChangeLoadingStatus_Copywriting("1", "1");
                JObject param = new JObject();
                param.Add("link", this.importCopywritingOfLink_import.Text);
                JObject apires = await RequestApi.RemoveWatermark(param);
                
                if (apires != null && (string)apires["code"] == "200") {
                    // The payload is decrypted with this endpoint's key and parsed as JSON; a type
                    // of "2" marks content this path rejects before any parse task is created.
                    string result = DesUtil.Decrypt(apires["data"].ToString(), "YOUR_DES_KEY_A");
                    JObject videoData = (JObject)JsonConvert.DeserializeObject(result);
                    if (videoData["type"].ToString().Equals("2")) {
                        ChangeLoadingStatus_Copywriting("1", "0");
                        MessageBox.Show("不支持图文视频！");
                        return;
                    }

                    JObject param_ = new JObject();
                    // Only the resolved play address, not the user's original link, is sent for
                    // parsing.
                    param_.Add("videoPath", videoData["playAddr"].ToString());
                    JObject apires_ = await RequestApi.VideoParse(param_);
                    // A missing response, a missing code and a non-200 code all end the same way:
                    // a message built from the response, and the link controls enabled again.
                    if (apires_ != null && apires_["code"] != null) {
                        if (apires_["code"].ToString() == "200") {
                            string result_ = DesUtil.Decrypt(apires_["data"].ToString(), "YOUR_DES_KEY_B");
                            JObject parseData = (JObject)JsonConvert.DeserializeObject(result_);
                            string taskId = parseData["taskId"].ToString();

                            // DescribeTaskStatus returns as soon as its timer starts, so this
                            // handler ends with the loading state still on; the poller turns it
                            // off.
                            this.DescribeTaskStatus(taskId, "1");
                        } else {
                            MessageBox.Show(GetParseFailureMessage(apires_));
                            this.ChangeLoadingStatus_Copywriting("1", "0");
                            return;
                        }
                    } else {
                        MessageBox.Show(GetParseFailureMessage(apires_));
                        this.ChangeLoadingStatus_Copywriting("1", "0");
                        return;
                    }
                } else {
                    MessageBox.Show(GetParseFailureMessage(apires));
                    this.ChangeLoadingStatus_Copywriting("1", "0");
                }
            }
        }

        private void UseCopywritingForLink(object sender, RoutedEventArgs e) {
            // Passes the link result box's text to the main window through UseCopywriting.
            this.UseCopywriting(this.importCopywritingOfLink_text.Text);
        }

        /// <summary>
        /// Media path: applies the same login, VIP and quota gates as the link path, then lets the
        /// user pick one file. The file is checked for size and duration, uploaded to object
        /// storage on a worker thread, and its URL is sent to VideoParse; the resulting task is
        /// polled with type "2".
        /// </summary>
        private async void ChooseImportCopywritingOfMedia(object sender, MouseButtonEventArgs e) {
            if (!CheckLoginAndVip()) {
                return;
            }
            /* 今天使用的次数 */
            string time_now = System.DateTime.Now.ToString("d");
            string extractCount = UserInfo.GetSettingString("extractCount");
            if (extractCount != null && extractCount != "") {
                string[] extractCountParts = extractCount.Split('|');
                if (extractCountParts[0] == time_now && Convert.ToInt32(extractCountParts[1]) >= 20 && extractCountParts[2] == UserInfo.GetSettingString("userid")) {
                    MessageBox.Show("今日次数已用完！", "");
                    return;
                }
            }

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "配音鱼-选择音视频文件";
            dialog.RestoreDirectory = true;
            dialog.Multiselect = false;
            // Multiselect is off, and the filter admits only the listed audio and video
            // extensions.
            dialog.Filter = "音视频文件|*.mp3;*.mp4;*.wav;*.aac;*.opus";

            // ShowDialog returns true only when the user confirms a file; cancelling leaves the
            // controls untouched, because the loading state is set only after this check.
            if ((bool)dialog.ShowDialog()) {
                this.ChangeLoadingStatus_Copywriting("2", "1");
                string filePath = dialog.FileName;
                // 100 is compared with the GetMediaSize result and 900 with the GetVideoTime
                // result, matching the 100M and 15-minute limits the messages state. Each failing
                // check turns the loading state back off before returning.
                int size = MediaInfo.GetMediaSize(filePath);
                int time = (int)MediaInfo.GetVideoTime(filePath);
                if (size > 100) {
                    this.ChangeLoadingStatus_Copywriting("2", "0");
                    MessageBox.Show("请选择大小不超过100M的音视频文件！", "");
                    return;
                }
                if (time > 900) {
                    this.ChangeLoadingStatus_Copywriting("2", "0");
                    MessageBox.Show("请选择时长不超过15分钟的音视频文件！", "");
                    return;
                }

                string _file = filePath.Substring(filePath.LastIndexOf("\\") + 1);
                string fileName = _file.Split('.')[0];
                string ext = System.IO.Path.GetExtension(filePath);
                DateTime dt = DateTime.Now;
                Uri url = null;
                try {
                    // The upload runs on the thread pool so the UI stays responsive; url is read
                    // only after the await, back on the UI thread, and upload exceptions reach the
                    // catch below. The key is web2/music/year/month/day/ (unpadded) followed by
                    // the user id, the Unix time in seconds and the extension, with no separator
                    // between the id and the time. Example: user 42 at second 1000 uploading a.mp3
                    // gives a name ending in 421000.mp3.
                    await Task.Run(() => {
                         //OSS
                        url = AliyunOssUtil.upload("web2/music/" + dt.Year.ToString() + "/" + dt.Month.ToString() + "/" + dt.Day.ToString() + "/" + APP.UserId + ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString() + ext, filePath);
                    });
                } catch (Exception ex) {
                    this.ChangeLoadingStatus_Copywriting("2", "0");
                    MessageBox.Show("上传失败：" + ex.Message, "");
                    return;
                }

                // Everything from the first '?' onward is dropped, so query parameters on the
                // returned URL are not sent to VideoParse; a URL without '?' is used as it is.
                string newUrl = url.ToString();
                int questionMarkIndex = newUrl.IndexOf('?');
                if (questionMarkIndex != -1) {
                    newUrl = newUrl.Substring(0, questionMarkIndex);
                }

                JObject param_ = new JObject();
                param_.Add("videoPath", newUrl);
                JObject apires_ = await RequestApi.VideoParse(param_);
                // Unlike the link path, failures here always show the fixed parse-failure text
                // rather than a message taken from the response.
                if (apires_ != null && apires_["code"] != null) {
                    if (apires_["code"].ToString() == "200") {
                        string result_ = DesUtil.Decrypt(apires_["data"].ToString(), "YOUR_DES_KEY_B");
                        JObject parseData = (JObject)JsonConvert.DeserializeObject(result_);
                        string taskId = parseData["taskId"].ToString();
                        this.DescribeTaskStatus(taskId, "2");
                    } else {
                        MessageBox.Show("解析失败");
                        this.ChangeLoadingStatus_Copywriting("2", "0");
                        return;
                    }
                } else {
                    MessageBox.Show("解析失败");
                    this.ChangeLoadingStatus_Copywriting("2", "0");
                    return;
                }
            }
        }

        private void UseCopywritingForMedia(object sender, RoutedEventArgs e) {
            this.UseCopywriting(this.importCopywritingOfMedia_text.Text);
        }

        /// <summary>
        /// Text path: only login and VIP status are checked, so importing a document never touches
        /// the daily quota or the poller. The document is read synchronously on the UI thread and
        /// written straight into the text result box.
        /// </summary>
        private async void ChooseImportCopywritingOfText(object sender, MouseButtonEventArgs e) {
            if (!CheckLoginAndVip()) {
                return;
            }

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "配音鱼-选择文本文件";
            dialog.RestoreDirectory = true;
            dialog.Multiselect = false;
            dialog.Filter = "Word 文档 (*.docx)|*.docx";

            if ((bool)dialog.ShowDialog()) {
                string filePath = dialog.FileName;
                // The extension is checked again here, case-insensitively, so a file chosen
                // despite the filter is rejected before the loading state is set.
                if (!string.Equals(System.IO.Path.GetExtension(filePath), ".docx", StringComparison.OrdinalIgnoreCase)) {
                    MessageBox.Show("仅支持导入docx格式的文本文件");
                    return;
                }
                this.ChangeLoadingStatus_Copywriting("3", "1");
                string fileContent = "";
                try {
                    string content = ReadDocxUtil.ReadFileContentDoc(filePath);
                    // Any <br> in the reader's output becomes a system newline, and every "&nbsp"
                    // sequence is removed.
                    fileContent = content.Replace("<br>", Environment.NewLine).Replace("&nbsp", "");
                } catch (Exception ex) {
                    // A locked file is recognised by a substring of the localized exception
                    // message (file used by another process) and gets a hint to close it; any
                    // other error shows its own message.
                    if (ex.Message.Contains("另一进程使用")) {
                        MessageBox.Show("请关闭文件再上传");
                    } else {
                        MessageBox.Show(ex.Message);
                    }
                    this.ChangeLoadingStatus_Copywriting("3", "0");
                    return;
                }
                
                // Success ends loading, shows the text result panel and fills it; no counter is
                // advanced.
                this.ChangeLoadingStatus_Copywriting("3", "0");
                this.ChangeResultShowStatus_Copywriting("3", "1");
                this.importCopywritingOfText_text.Text = fileContent;
            }
        }

        private void UseCopywritingForText(object sender, RoutedEventArgs e) {
            this.UseCopywriting(this.importCopywritingOfText_text.Text);
        }

        /// <summary>
        /// Toggles one import row's busy state. Type "1" is link, "2" media and "3" text; status
        /// "1" disables the button and shows its spinner, "0" reverses both. Any other type or
        /// status changes nothing, so callers must pass these exact strings.
        /// </summary>
        private void ChangeLoadingStatus_Copywriting(string type, string status) {
            if (type == "1") {
                if (status == "1") {
                    this.importCopywritingOfLink.IsEnabled = false;
                    this.importCopywritingOfLink_loading.Visibility = Visibility.Visible;
                }
                if (status == "0") {
                    this.importCopywritingOfLink.IsEnabled = true;
                    this.importCopywritingOfLink_loading.Visibility = Visibility.Collapsed;
                }
            }
            if (type == "2") {
                if (status == "1") {
                    this.importCopywritingOfMedia.IsEnabled = false;
                    this.importCopywritingOfMedia_loading.Visibility = Visibility.Visible;
                }
                if (status == "0") {
                    this.importCopywritingOfMedia.IsEnabled = true;
                    this.importCopywritingOfMedia_loading.Visibility = Visibility.Collapsed;
                }
            }
            if (type == "3") {
                if (status == "1") {
                    this.importCopywritingOfText.IsEnabled = false;
                    this.importCopywritingOfText_loading.Visibility = Visibility.Visible;
                }
                if (status == "0") {
                    this.importCopywritingOfText.IsEnabled = true;
                    this.importCopywritingOfText_loading.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Shows (status "1") or hides (status "0") the result panel of the row chosen by type,
        /// using the same codes as ChangeLoadingStatus_Copywriting; other values are ignored.
        /// </summary>
        private void ChangeResultShowStatus_Copywriting(string type, string status) {
            if (type == "1") {
                if (status == "1") {
                    this.importCopywritingOfLink_result.Visibility = Visibility.Visible;
                }
                if (status == "0") {
                    this.importCopywritingOfLink_result.Visibility = Visibility.Collapsed;
                }
            }
            if (type == "2") {
                if (status == "1") {
                    this.importCopywritingOfMedia_result.Visibility = Visibility.Visible;
                }
                if (status == "0") {
                    this.importCopywritingOfMedia_result.Visibility = Visibility.Collapsed;
                }
            }
            if (type == "3") {
                if (status == "1") {
                    this.importCopywritingOfText_result.Visibility = Visibility.Visible;
                }
                if (status == "0") {
                    this.importCopywritingOfText_result.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Creates a speech-recognition task for a media URL directly through the Tencent Cloud ASR
        /// SDK, using the credentials held on APP, and returns the task id. Null or empty input
        /// returns an empty string without making a request. The call is synchronous, so it blocks
        /// the calling thread until the service answers.
        /// </summary>
        public string getTaskId(string url) {
            if (url == "" || url == null) {
                return "";
            }
            TencentCloud.Common.Credential cred = new TencentCloud.Common.Credential {
                SecretId = APP.TxRecordID,
                SecretKey = APP.TxRecordKey
            };

            TencentCloud.Common.Profile.ClientProfile clientProfile = new TencentCloud.Common.Profile.ClientProfile();
            TencentCloud.Common.Profile.HttpProfile httpProfile = new TencentCloud.Common.Profile.HttpProfile();
            httpProfile.Endpoint = "asr.tencentcloudapi.com";
            clientProfile.HttpProfile = httpProfile;
            TencentCloud.Asr.V20190614.AsrClient asrClient = new TencentCloud.Asr.V20190614.AsrClient(cred, "", clientProfile);
            TencentCloud.Asr.V20190614.Models.CreateRecTaskRequest req = new TencentCloud.Asr.V20190614.Models.CreateRecTaskRequest();

            // The request uses the 16 kHz Chinese engine, one channel and no speaker separation;
            // SourceType 0 tells the service to fetch the audio from Url.
            req.EngineModelType = "16k_zh";
            req.ChannelNum = 1;
            req.SpeakerDiarization = 0;
            req.SpeakerNumber = 0;
            req.ResTextFormat = 0;
            req.SourceType = 0;
            req.Url = url;

            TencentCloud.Asr.V20190614.Models.CreateRecTaskResponse resp = asrClient.CreateRecTaskSync(req);
            // The response is round-tripped through JSON and the id is read from Data.TaskId; a
            // response without Data throws here.
            JObject response = (JObject)JsonConvert.DeserializeObject(TencentCloud.Common.AbstractModel.ToJsonString(resp));

            return response["Data"]["TaskId"].ToString();
        }

        /// <summary>
        /// Polls GetTransResult for the task once a second on the UI thread through a
        /// DispatcherTimer, and returns as soon as the timer starts. Status "2" puts the text into
        /// the result box chosen by type, status "3" reports failure, and any other status keeps
        /// polling. Each of those endings stops the timer, clears isQuerying and turns the row's
        /// loading state off.
        /// </summary>
        public async void DescribeTaskStatus(string taskId, string type) {
            // 每个查询各用一个标志：链接与音视频同时查询时，先结束的不会让另一个的计时器停在半途
            bool isQuerying = true;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            // The handler is async and the timer keeps ticking while it awaits, so when a request
            // takes longer than a second, several ticks can be in flight at once.
            timer.Tick += async (s, e) => {
                JObject param = new JObject();
                param.Add("taskId", taskId);
                JObject apires = await RequestApi.GetTransResult(param);
                // A missing response or a non-200 code ends polling at once with no retry, so one
                // failed poll abandons the task.
                if (apires == null || (string)apires["code"] != "200")
                {
                    if ("1" == type)
                    {
                        ChangeLoadingStatus_Copywriting("1", "0");
                    }
                    if ("2" == type)
                    {
                        ChangeLoadingStatus_Copywriting("2", "0");
                    }
                    if ("3" == type)
                    {
                        ChangeLoadingStatus_Copywriting("3", "0");
                    }
                    timer.Stop();
                    isQuerying = false;

                    MessageBox.Show(GetParseFailureMessage(apires));
                    return;
                }
                string result = DesUtil.Decrypt(apires["data"].ToString(), "YOUR_DES_KEY_C");
                JObject taskResult = (JObject)JsonConvert.DeserializeObject(result);

                // This check sits after the await because that is where a late tick resumes; a
                // successful result arriving after the query has ended is dropped here.
                if (!isQuerying) return;

                try {
                    if (taskResult["status"].ToString() == "2") {
                        string text = taskResult["result"].ToString();
                        // Every bracketed span is removed, e.g. "[a]hello [b]world" becomes "hello
                        // world".
                        text = System.Text.RegularExpressions.Regex.Replace(text, @"\[[^\]]+\]", "");

                        // Quota is counted here, on success only. A missing record, a record from
                        // another date or one for another user restarts at 1 with 19 left;
                        // otherwise the count is re-read and incremented, e.g. a stored 3 becomes
                        // 4 and the label shows 20 − 4 = 16.
                        string time_now = System.DateTime.Now.ToString("d");
                        string extractCount = UserInfo.GetSettingString("extractCount");
                        if (extractCount == null || extractCount == "") {
                            UserInfo.UpdateSettingString("extractCount", System.DateTime.Now.ToString("d") + "|1|" + UserInfo.GetSettingString("userid"));
                            PaintNumText.Text = "今天剩余提取次数：19次";
                        } else {
                            string[] extractCountParts = extractCount.Split('|');
                            if (extractCountParts[0] != time_now) {
                                UserInfo.UpdateSettingString("extractCount", System.DateTime.Now.ToString("d") + "|1|" + UserInfo.GetSettingString("userid"));
                                PaintNumText.Text = "今天剩余提取次数：19次";
                            } else if (extractCountParts[0] == time_now) {
                                if (UserInfo.GetSettingString("userid") != extractCountParts[2]) {
                                    UserInfo.UpdateSettingString("extractCount", System.DateTime.Now.ToString("d") + "|1|" + UserInfo.GetSettingString("userid"));
                                    PaintNumText.Text = "今天剩余提取次数：19次";
                                } else {
                                    string newCount = (Convert.ToInt32(UserInfo.GetSettingString("extractCount").Split('|')[1]) + 1).ToString();
                                    UserInfo.UpdateSettingString("extractCount", System.DateTime.Now.ToString("d") + "|" + newCount + "|" + UserInfo.GetSettingString("userid"));
                                    PaintNumText.Text = "今天剩余提取次数：" + (20 - Convert.ToInt32(newCount)).ToString() + "次";
                                }
                            }
                        }

                        // isQuerying is cleared before the UI updates, so any tick that resumes
                        // afterwards returns early.
                        isQuerying = false;
                        if ("1" == type) {
                            this.ChangeLoadingStatus_Copywriting("1", "0");
                            this.ChangeResultShowStatus_Copywriting("1", "1");
                            this.importCopywritingOfLink_text.Text = text;
                        }
                        if ("2" == type) {
                            this.ChangeLoadingStatus_Copywriting("2", "0");
                            this.ChangeResultShowStatus_Copywriting("2", "1");
                            this.importCopywritingOfMedia_text.Text = text;
                        }
                        if ("3" == type) {
                            this.ChangeLoadingStatus_Copywriting("3", "0");
                            this.ChangeResultShowStatus_Copywriting("3", "1");
                            this.importCopywritingOfText_text.Text = text;
                        }
                        timer.Stop();
                    } else if (taskResult["status"].ToString() == "3") {
                        /* 返回遇到问题 */
                        timer.Stop();
                        isQuerying = false;

                        // Status "3" means the task failed; the message is looked up in the
                        // decrypted task result, including its nested data object.
                        MessageBox.Show(GetParseFailureMessage(taskResult), "");
                        if ("1" == type) {
                            this.ChangeLoadingStatus_Copywriting("1", "0");
                        }
                        if ("2" == type) {
                            this.ChangeLoadingStatus_Copywriting("2", "0");
                        }
                        if ("3" == type) {
                            this.ChangeLoadingStatus_Copywriting("3", "0");
                        }
                    }

                } catch {
                    // Any exception while handling the result, such as a missing status or result
                    // field, ends polling for this row, which is taken directly from type.
                    timer.Stop();
                    isQuerying = false;
                    ChangeLoadingStatus_Copywriting(type, "0");
                    MessageBox.Show(GetParseFailureMessage(taskResult), "");
                }
            };

            // The first poll happens one interval (one second) after Start, not immediately.
            timer.Start();
        }
        /// <summary>
        /// Copies the link result to the clipboard; a whitespace-only box counts as empty, but the
        /// untrimmed text is what gets copied. The media and text copy handlers below follow the
        /// same rule for their own boxes.
        /// </summary>
        private void importCopywritingOfLink_copy(object sender, RoutedEventArgs e) {
            // Check if the TextBox is empty or contains only whitespace characters
            if (string.IsNullOrEmpty(this.importCopywritingOfLink_text.Text.Trim())) {
                MessageBox.Show("内容为空");
            } else {
                // Runs on the UI thread
                Clipboard.SetDataObject(this.importCopywritingOfLink_text.Text);
                MessageBox.Show("复制成功");
            }
        }
        private void importCopywritingOfMedia_copy(object sender, RoutedEventArgs e) {
            // Check if the TextBox is empty or contains only whitespace characters
            if (string.IsNullOrEmpty(this.importCopywritingOfMedia_text.Text.Trim())) {
                MessageBox.Show("内容为空");
            } else {
                // Runs on the UI thread
                Clipboard.SetDataObject(this.importCopywritingOfMedia_text.Text);
                MessageBox.Show("复制成功");
            }
        }
        private void importCopywritingOfText_copy(object sender, RoutedEventArgs e) {
            // Check if the TextBox is empty or contains only whitespace characters
            if (string.IsNullOrEmpty(this.importCopywritingOfText_text.Text.Trim())) {
                MessageBox.Show("内容为空");
            } else {
                // Runs on the UI thread
                Clipboard.SetDataObject(this.importCopywritingOfText_text.Text);
                MessageBox.Show("复制成功");
            }
        }
        /// <summary>
        /// Passes the chosen text to the rest of the app through the static Delegate_Text.Send,
        /// then closes the popup through the main window; whitespace-only text is refused with a
        /// message instead.
        /// </summary>
        private void UseCopywriting(string text) {
            if (string.IsNullOrEmpty(text.Trim())) {
                MessageBox.Show("内容为空");
            } else {
                Delegate_Text.Send = text;
                this._mainWindow.CloseCopywriting();
            }
        }
        /// <summary>
        /// Gate for all three import paths. With no stored user id it first tries a guest login,
        /// and only if that fails does it show the login popup and return false. A logged-in or
        /// newly guest-logged user still needs vipstatus "1"; anyone else gets an OK/Cancel prompt,
        /// where OK opens the VIP popup, and the method returns false either way.
        /// </summary>
        bool CheckLoginAndVip() {
            if (UserInfo.GetSettingString("userid") == null || UserInfo.GetSettingString("userid") == "")/* 检查是否登陆 */ {
                if (!GuestLogin.EnsureLoggedInSync()) {
                    this._mainWindow.ShowLoginPopup(null, null);
                    return false;
                }
            }

            if (UserInfo.GetSettingString("vipstatus") != "1") {
                MessageBoxResult buyVIPdialog = MessageBox.Show("开通会员使用此功能", "提示", MessageBoxButton.OKCancel);
                if (buyVIPdialog == MessageBoxResult.OK) {
                    this._mainWindow.ShowVipPopup(null, null);
                }
                return false;

            }
            return true;
        }

        private void CloseCopywritingPopup(object sender, RoutedEventArgs e) {
            this._mainWindow.CloseCopywriting();
        }

        /// <summary>
        /// Switches the hint by the selected tab's header and picks the quota labels. No user shows
        /// PaintNumText4 and a non-VIP user PaintNumText3. A VIP user sees PaintNumText and
        /// PaintNumText2 on the two extraction tabs but no label on the document tab, matching that
        /// path, which neither checks nor counts quota. Any other header is treated as the document
        /// tab.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            string userId = UserInfo.GetSettingString("userid");



            // Tabs are matched by their displayed header text, so renaming a tab header changes
            // which branch runs; the remaining-count text itself is not recomputed here.
            TabItem tabItem = this.control.SelectedItem as TabItem;
            string header = tabItem.Header.ToString();
            // 切换tip显示
            if (header == "短视频链接") {
                this.tip1.Visibility = Visibility.Visible;
                this.tip2.Visibility = Visibility.Collapsed;
                if (userId == "" || userId == null) {
                    this.PaintNumText.Visibility = Visibility.Collapsed;
                    this.PaintNumText2.Visibility = Visibility.Collapsed;
                    this.PaintNumText3.Visibility = Visibility.Collapsed;
                    this.PaintNumText4.Visibility = Visibility.Visible;
                } else if (UserInfo.GetSettingString("vipstatus") != "1") {
                    this.PaintNumText.Visibility = Visibility.Collapsed;
                    this.PaintNumText2.Visibility = Visibility.Collapsed;
                    this.PaintNumText3.Visibility = Visibility.Visible;
                    this.PaintNumText4.Visibility = Visibility.Collapsed;
                } else {
                    this.PaintNumText.Visibility = Visibility.Visible;
                    this.PaintNumText2.Visibility = Visibility.Visible;

                    this.PaintNumText3.Visibility = Visibility.Collapsed;
                    this.PaintNumText4.Visibility = Visibility.Collapsed;
                }

            } else if (header == "本地音视频") {
                this.tip1.Visibility = Visibility.Collapsed;
                this.tip2.Visibility = Visibility.Visible;
                if (userId == "" || userId == null) {
                    this.PaintNumText.Visibility = Visibility.Collapsed;
                    this.PaintNumText2.Visibility = Visibility.Collapsed;
                    this.PaintNumText3.Visibility = Visibility.Collapsed;
                    this.PaintNumText4.Visibility = Visibility.Visible;
                } else if (UserInfo.GetSettingString("vipstatus") != "1") {
                    this.PaintNumText.Visibility = Visibility.Collapsed;
                    this.PaintNumText2.Visibility = Visibility.Collapsed;

                    this.PaintNumText3.Visibility = Visibility.Visible;
                    this.PaintNumText4.Visibility = Visibility.Collapsed;
                } else {
                    this.PaintNumText.Visibility = Visibility.Visible;
                    this.PaintNumText2.Visibility = Visibility.Visible;

                    this.PaintNumText3.Visibility = Visibility.Collapsed;
                    this.PaintNumText4.Visibility = Visibility.Collapsed;
                }
            } else {
                this.tip1.Visibility = Visibility.Collapsed;
                this.tip2.Visibility = Visibility.Collapsed;
                if (userId == "" || userId == null) {
                    this.PaintNumText.Visibility = Visibility.Collapsed;
                    this.PaintNumText2.Visibility = Visibility.Collapsed;
                    this.PaintNumText3.Visibility = Visibility.Collapsed;
                    this.PaintNumText4.Visibility = Visibility.Visible;
                } else if (UserInfo.GetSettingString("vipstatus") != "1") {
                    this.PaintNumText.Visibility = Visibility.Collapsed;
                    this.PaintNumText2.Visibility = Visibility.Collapsed;

                    this.PaintNumText3.Visibility = Visibility.Visible;
                    this.PaintNumText4.Visibility = Visibility.Collapsed;
                } else {
                    this.PaintNumText.Visibility = Visibility.Collapsed;
                    this.PaintNumText2.Visibility = Visibility.Collapsed;

                    this.PaintNumText3.Visibility = Visibility.Collapsed;
                    this.PaintNumText4.Visibility = Visibility.Collapsed;
                }
            }

        }


        /// <summary>
        /// Sets the quota labels for the current login and VIP state, as on the extraction tabs,
        /// and for VIP users refreshes the remaining count from the stored record.
        /// </summary>
        public void ChangeStatus() {
            string userId = UserInfo.GetSettingString("userid");
            string vipStatus = UserInfo.GetSettingString("vipstatus");
            if (userId == "" || userId == null) {
                this.PaintNumText.Visibility = Visibility.Collapsed;
                this.PaintNumText2.Visibility = Visibility.Collapsed;
                this.PaintNumText3.Visibility = Visibility.Collapsed;
                this.PaintNumText4.Visibility = Visibility.Visible;
            } else if (vipStatus != "1") {
                this.PaintNumText.Visibility = Visibility.Collapsed;
                this.PaintNumText2.Visibility = Visibility.Collapsed;
                this.PaintNumText3.Visibility = Visibility.Visible;
                this.PaintNumText4.Visibility = Visibility.Collapsed;
            } else {
                this.PaintNumText.Visibility = Visibility.Visible;
                this.PaintNumText2.Visibility = Visibility.Visible;
                this.PaintNumText3.Visibility = Visibility.Collapsed;
                this.PaintNumText4.Visibility = Visibility.Collapsed;
                string time_now = System.DateTime.Now.ToString("d");
                string extractCount = UserInfo.GetSettingString("extractCount");
                if (extractCount == null || extractCount == "") {
                    return;
                }
                string[] extractCountParts = extractCount.Split('|');
                // The count is written only when the record is for today and the current user,
                // e.g. a stored count of 5 gives 15 left; with no record or a stale one, the label
                // keeps the text it already had.
                if (extractCountParts[0] == time_now && extractCountParts[2] == UserInfo.GetSettingString("userid")) {
                    this.PaintNumText.Text = "今天剩余提取次数：" + (20 - Convert.ToInt32(extractCountParts[1])).ToString() + "次";
                }
            }
        }
    }
}
