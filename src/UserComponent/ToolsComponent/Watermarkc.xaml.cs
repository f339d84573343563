/*
 * Takes a video link from the text box, sends it to RequestApi.videoParse, and then either copies
 * the returned video URL to the clipboard or downloads that video to a file the user picks. Both
 * buttons pass the same gate in order: a user id (a silent guest login is tried before the login
 * popup), VIP status "1", then a non-empty link. Water closes the loading indicator itself, except
 * on a successful export; there, DownloadSave closes it after the dialog or the download.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Utils;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace soldavik.UserComponent.ToolsComponent
{
    /// <summary>
    /// Watermarkc.xaml 的交互逻辑
    /// </summary>
    public partial class Watermarkc : UserControl
    {
        private string VideoUrl = "";
        /// <summary>
        /// Looked up once, at construction, among the open windows, and used for the login, VIP and
        /// loading popups; FirstOrDefault yields null if no MainWindow is open at that moment.
        /// </summary>
        private MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
        public Watermarkc()
        {
            InitializeComponent();
        }
        private void ClickCopyLink(object sender, RoutedEventArgs e)
        {
            // A missing or empty user id first triggers a synchronous guest login. The login popup
            // is shown, and the action dropped, only if that login fails.
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                // 静默触发登录后继续执行
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }
            // Any vipstatus other than "1", including null, stops here with the VIP popup.
            if (UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null);
                return;
            }
            // Only a completely empty box is rejected; text made of whitespace still goes to the
            // parse request.
            if ("" == text.Text)
            {
                MessageBox.Show("链接不能为空...");
                return;
            }
            Water("0"); //获取链接
        }
        private void ClickExport(object sender, RoutedEventArgs e)
        {
            // Same gate as ClickCopyLink, in the same order, before Water is asked for a download.
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                // 静默触发登录后继续执行
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }
            if (UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null);
                return;
            }
            if ("" == text.Text)
            {
                MessageBox.Show("链接不能为空...");
                return;
            }
            Water("1");// 导出去水印
        }
        /// <summary>
        /// type chooses what happens after a successful parse: "0" copies the URL, and any other
        /// value downloads it.
        /// </summary>
        private async void Water(string type)
        {
            _mainWindow.ShowLoading("");
            JObject param = new JObject
            {
                { "url", text.Text}
            };
            JObject resultDatas = await RequestApi.videoParse(param);
            if (resultDatas != null)
            {
                // A reply with no code key is treated as an error: its descinfo text is shown if
                // present, otherwise a generic failure message.
                if (!resultDatas.ContainsKey("code"))
                {
                    JToken descinfo = resultDatas["descinfo"];
                    if(descinfo != null)
                    {
                        MessageBox.Show(descinfo.ToString());
                    }  
                    else
                    {
                        MessageBox.Show("解析失败");
                    }
                    _mainWindow.CloseLoading();
                    return;
                }
                // Only code 200 continues; any other code is appended to the failure text, and a
                // null reply falls to the retry message further down.
                int code = (int)resultDatas["code"];
                if (code == 200)
                {
                    if(type == "0")
                    {
                        _mainWindow.CloseLoading();
                        Clipboard.SetText(resultDatas["data"]["url"].ToString());
                        MessageBox.Show("链接已经复制", "");
                    }
                    else
                    {
                        // The trimmed description, cut to at most five characters, becomes the
                        // default file name, so "Summer trip video" gives "Summe_去水印" and the
                        // extension is mp4.
                        string desc = resultDatas["data"]["desc"].ToString().Trim();
                        if(desc.Length > 5)
                        {
                            desc = desc.Substring(0,5);
                        }
                        DownloadSave(resultDatas["data"]["url"].ToString(), "mp4", desc + "_去水印");
                    }
                }
                else
                {
                    _mainWindow.CloseLoading();   
                    MessageBox.Show("解析失败" + code.ToString());
                }
            }
            else
            {
                _mainWindow.CloseLoading();
                MessageBox.Show("解析失败，请稍后重试或联系客服.");
            }
        }
        private void clickClear(object sender, RoutedEventArgs e)
        {
            text.Text = "";
        }
        private void clickClose(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Repeats the login and VIP gate, asks for a target path, downloads into a temporary file
        /// beside it, and then copies that file over the target. A failed download therefore never
        /// reaches the copy step and leaves nothing under the chosen name.
        /// </summary>
        private async void DownloadSave(string url, string type, string title)
        {
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid")){
                {
                    // 静默触发登录后继续执行
                    if (!GuestLogin.EnsureLoggedInSync())
                    {
                        _mainWindow.ShowLoginPopup(null, null);
                        return;
                    }
                }
            }
            if ( UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null);
                return;
            }

            // A null Filter lists all files, and DefaultExt adds ".mp4" when the typed name has no
            // extension.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = "配音鱼-保存",
                RestoreDirectory = true,
                Filter = null,
                FileName = title,
                DefaultExt = "." + type
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                string filePaths = saveFileDialog.FileName;
                // A unique suffix keeps repeated downloads from clashing: a target of C:\v\a.mp4
                // downloads to C:\v\a.mp4.<32 hex chars>.download.
                string downloadPath = filePaths + "." + Guid.NewGuid().ToString("N") + ".download";

                try
                {
                    // Adds TLS 1.2 to the process-wide allowed protocols without removing the
                    // others.
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                    // There are at most two attempts. The filter below catches only on the first
                    // attempt, and only for closed, failed, timed-out or unreachable connections,
                    // waiting 1.2 seconds before the retry; any other error, or any failure on the
                    // second attempt, goes to the outer catch.
                    for (int attempt = 0; attempt < 2; attempt++)
                    {
                        try
                        {
                            using (WebClient wc = new WebClient())
                            {
                                await wc.DownloadFileTaskAsync(url, downloadPath);
                            }
                            break;
                        }
                        catch (WebException ex) when (attempt < 1 &&
                                                       (ex.Status == WebExceptionStatus.ConnectionClosed ||
                                                        ex.Status == WebExceptionStatus.ReceiveFailure ||
                                                        ex.Status == WebExceptionStatus.Timeout ||
                                                        ex.Status == WebExceptionStatus.ConnectFailure))
                        {
                            await Task.Delay(1200);
                        }
                    }

                    // Overwrites any existing file at the chosen path; the temporary file is
                    // removed in finally.
                    File.Copy(downloadPath, filePaths, true);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("（去水印）下载失败：" + ex);

                    // Picks a user message by error kind: a WebException with an HTTP response
                    // reports its status code (404, for example), one without a response reports a
                    // network problem, and file-system errors point at the save location.
                    string reason;
                    if (ex is WebException webError)
                    {
                        var response = webError.Response as HttpWebResponse;
                        reason = response == null
                            ? "网络连接中断或视频服务器暂时不可用，请检查网络后重试，或重新解析链接。"
                            : "视频服务器返回错误（HTTP " + (int)response.StatusCode + "），请重新解析链接后下载。";
                    }
                    else if (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        reason = "无法保存文件，请检查保存目录权限、磁盘空间，以及文件是否被占用。";
                    }
                    else
                    {
                        reason = "未知原因，请重新解析链接后下载。";
                    }

                    MessageBox.Show("视频下载失败：" + reason, "提示");
                    return;
                }
                finally
                {
                    // Runs both on success and after the catch returns. Loading closes and the
                    // temporary file is deleted, and a cleanup error is only traced, so it cannot
                    // replace the outcome already reported.
                    _mainWindow.CloseLoading();
                    try
                    {
                        if (File.Exists(downloadPath))
                        {
                            File.Delete(downloadPath);
                        }
                    }
                    catch (Exception cleanupError)
                    {
                        System.Diagnostics.Trace.WriteLine("（去水印）清理下载临时文件失败：" + cleanupError.Message);
                    }
                }

                MessageBox.Show("作品下载完成", "");
            }
            else
            {
                // A cancelled dialog still closes the loading indicator that Water left open.
                _mainWindow.CloseLoading();
            }
        }

        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            _mainWindow.CloseLoading();
        }
    }
}
