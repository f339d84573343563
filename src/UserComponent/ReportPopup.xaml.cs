/*
 * Feedback form with three screenshot slots, a message field and a contact field. Picking an image
 * uploads it to Aliyun OSS on a background thread and stores the returned URL in that slot's
 * field. Submitting joins those URLs with CRLF and sends them, with both texts, through
 * RequestApi.SendAdvice while the main window shows its loading overlay. Each Loaded event clears
 * everything, so a reopened form starts empty. The three picture handlers differ only in which
 * slot they fill.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using soldavik.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using soldavik.Common;
using soldavik.Api;

namespace soldavik.UserComponent
{
    /// <summary>
    /// ReportPopup.xaml 的交互逻辑
    /// </summary>
    public partial class ReportPopup : UserControl
    {
        /// <summary>
        /// Uploaded URL per slot; an empty string means no image, which Report relies on when
        /// joining the URLs.
        /// </summary>
        private string Picture_1 = "";
        private string Picture_2 = "";
  
        private string Picture_3 = "";
        private MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

        public ReportPopup()
        {
            InitializeComponent();
            this.Loaded += ReportPopup_Loaded;
        }

        private void ReportPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset on every load so that values from an earlier submission never carry into a new
            // one.
            Picture_1 = "";
            Picture_2 = "";
            Picture_3 = "";

            reportContent.Text = "";
            contactInformation.Text = "";

            // Puts the placeholder image back in each slot.
            picture_1.Source = new BitmapImage(new Uri("../Assets/Images/Popup/+.png",UriKind.Relative));
            picture_2.Source = new BitmapImage(new Uri("../Assets/Images/Popup/+.png", UriKind.Relative));
            picture_3.Source = new BitmapImage(new Uri("../Assets/Images/Popup/+.png", UriKind.Relative));

            // Dismisses the main window's loading overlay once the form has loaded.
            _mainWindow.CloseLoading();
        }

        private void CloseReportPopup(object sender, RoutedEventArgs e)
        {
            _mainWindow.CloseReportPopup();
        }

        //后台上传，失败时提示并返回 false
        private static async Task<bool> Upload(Action upload)
        {
            // Runs the upload on the thread pool and catches any exception it throws after the
            // await. It shows the message and returns false, so the caller stops and the slot
            // keeps its previous image and URL.
            try
            {
                await Task.Run(upload);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("上传失败：" + ex.Message);
                return false;
            }
        }

        //上传反馈截图
        private async void SelectPicture_1(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "配音鱼-选择图片";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = "选择图片|*.png;*.jpg";
            // Only a confirmed file selection leads to an upload.
            if ((bool)openFileDialog.ShowDialog())
            {
                string filename = openFileDialog.FileName;
                // The file name is the text after the last backslash and the extension the text
                // after its last dot, e.g. C:\shots\err.png gives err.png and then png.
                string file = filename.Substring(filename.LastIndexOf("\\") + 1);
                string extension = file.Substring(file.LastIndexOf('.') + 1);
                DateTime dt = DateTime.Now;
                Uri uri = null;
                if (!await Upload(() =>
                {
                    // Object key is web2/music/ plus the unpadded year/month/day, then the user id
                    // directly followed by the current Unix seconds, then the original extension.
                    string urlpath = "web2/music/" + dt.Year.ToString() + "/" + dt.Month.ToString() + "/" + dt.Day.ToString() + "/" + APP.UserId + DateTimeOffset.Now.ToUnixTimeSeconds() + "." + extension;
                    // The lambda captures uri and sets it on the worker thread; it is read below
                    // only after Upload has reported success.
                    uri = AliyunOssUtil.upload(urlpath, filename);
                })) return;

                // Shows the uploaded image from its remote URL and records that URL for
                // submission.
                picture_1.Source = new BitmapImage(uri);
                Picture_1 = uri.ToString();
            }
        }

        //上传反馈截图
        private async void SelectPicture_2(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "配音鱼-选择图片";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = "选择图片|*.png;*.jpg";
            if ((bool)openFileDialog.ShowDialog())
            {
                string filename = openFileDialog.FileName;
                string file = filename.Substring(filename.LastIndexOf("\\") + 1);
                string extension = file.Substring(file.LastIndexOf('.') + 1);
                DateTime dt = DateTime.Now;
                Uri uri = null;
                if (!await Upload(() =>
                {
                    string urlpath = "web2/music/" + dt.Year.ToString() + "/" + dt.Month.ToString() + "/" + dt.Day.ToString() + "/" + APP.UserId + DateTimeOffset.Now.ToUnixTimeSeconds() + "." + extension;
                    uri = AliyunOssUtil.upload(urlpath, filename);
                })) return;

                picture_2.Source = new BitmapImage(uri);
                Picture_2 = uri.ToString();
            }
        }

        //上传反馈截图
        private async void SelectPicture_3(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "配音鱼-选择图片";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = "选择图片|*.png;*.jpg";
            if ((bool)openFileDialog.ShowDialog())
            {
                string filename = openFileDialog.FileName;
                string file = filename.Substring(filename.LastIndexOf("\\") + 1);
                string extension = file.Substring(file.LastIndexOf('.') + 1);
                DateTime dt = DateTime.Now;
                Uri uri = null;
                if (!await Upload(() =>
                {
                    string urlpath = "web2/music/" + dt.Year.ToString() + "/" + dt.Month.ToString() + "/" + dt.Day.ToString() + "/" + APP.UserId + DateTimeOffset.Now.ToUnixTimeSeconds() + "." + extension;
                    uri = AliyunOssUtil.upload(urlpath, filename);
                })) return;

                picture_3.Source = new BitmapImage(uri);
                Picture_3 = uri.ToString();
            }
        }

        //提交反馈
        private async void Report(object sender, RoutedEventArgs e)
        {
            // Both fields must contain something other than whitespace; the check trims, but the
            // untrimmed text is what gets sent.
            if (reportContent.Text.Trim() == "")
            {
                MessageBox.Show("请输入反馈内容！");
                return;
            }
            if (contactInformation.Text.Trim() == "")
            {
                MessageBox.Show("请留下您的联系方式！");
                return;
            }

            // The overlay is closed again in both result branches below.
            _mainWindow.ShowLoading("");

            // Builds a CRLF-separated list in slot order. With slots 1 and 2 filled the result is
            // URL1 CRLF URL2, with 2 and 3 it is URL2 CRLF URL3, and with 1 and 3 it is URL1 CRLF
            // URL3.
            string urls = "";
            if (Picture_1 != "")
            {
                urls = Picture_1 + "\r\n";
            }
            if (Picture_2 != "" && Picture_3 != "")
            {
                urls = urls + Picture_2 + "\r\n";
            }
            if (Picture_2 != "" && Picture_3 == "")
            {
                urls = urls + Picture_2;
            }
            if (Picture_3 != "")
            {
                urls = urls + Picture_3;
            }

            //提交保存
            JObject param = new JObject();
            param.Add("title", "意见反馈");
            // The type field is always sent as an empty string.
            param.Add("type", "");
            param.Add("advice", reportContent.Text);
            param.Add("contact", contactInformation.Text);
            param.Add("url", urls);
            JObject result = await RequestApi.SendAdvice(param);
            // Success depends only on the info field equalling "success". On failure the popup
            // stays open with its inputs intact, so the user can retry.
            if (result["info"].ToString() == "success")
            {
                _mainWindow.CloseLoading();
                MessageBox.Show("举报已提交！","");
                _mainWindow.CloseReportPopup();
            }
            else
            {
                _mainWindow.CloseLoading();
                MessageBox.Show("举报提交失败！", "");
            }
        }
    }
}
