/*
 * Trims a chosen number of seconds off the start and end of a work's audio, then previews the
 * result or downloads it as MP3 or MP4. InitUI must run first: it stores the work and downloads
 * its audio to a local file only to measure audioDuration, which input validation and the cut
 * request both depend on. Each action validates the text boxes, then asks the SmallTools API to
 * cut the audio and gets back a new URL. A preview plays that URL through a freshly created NAudio
 * device and reader, while downloads need VIP status and save the URL through PyeTools, with MP4
 * first passing through GenerateMp4. A toggle switches between fixed defaults and user-editable
 * values.
 */
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Models;
using soldavik.Utils;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace soldavik.Views
{
    /// <summary>
    /// RemoveHead.xaml 的交互逻辑
    /// </summary>
    public partial class RemoveHead : UserControl
    {
        /// <summary>
        /// Set by InitUI. Its url is the audio sent for cutting, and its title names downloaded
        /// files.
        /// </summary>
        public WorksModel worksModel { get; set; } // 音频地址

        private MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

        /// <summary>
        /// Output device and reader for the preview. Both are recreated on every preview and
        /// released in Close.
        /// </summary>
        NAudio.Wave.IWavePlayer _device;
        NAudio.Wave.MediaFoundationReader _reader;
        System.Threading.CancellationTokenSource _cts;

        /// <summary>
        /// Compared directly with the text-box values, and multiplied by 1000 together with them in
        /// the cut request.
        /// </summary>
        private double audioDuration;
        /// <summary>
        /// URL of the latest cut result. InitUI resets it.
        /// </summary>
        private string cutdownUrl;

        public RemoveHead()
        {
            InitializeComponent();
            Loaded += RemoveHead_Loaded;
        }

        private void RemoveHead_Loaded(object sender, RoutedEventArgs e)
        {
            // Checking the toggle runs ToggleButton_Checked, so the view opens with the fixed 2
            // and 0 values in locked boxes.
            subtitleToggleButton.IsChecked = true;
        }

        public async void InitUI(WorksModel worksModel)
        {
            this.worksModel = worksModel;
            workTitle.Text = worksModel.title;
            description.Text = worksModel.description;
            if (!string.IsNullOrEmpty(worksModel.anchorImgUrl))
            {
                anchorHead.Source = new BitmapImage(new Uri(worksModel.anchorImgUrl));
            }

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmp.mp3");
            // The download is awaited so the file is complete before its duration is read.
            await DownloadImage.DownloadFile(worksModel.url, path);

            audioDuration = MediaInfo.GetVideoTime(path);
            tryListen.Text = "修改试听";
            cutdownUrl = string.Empty;
            // A preview left playing from an earlier work is stopped, and the device reference is
            // dropped so the next preview builds a new one.
            if (_device != null && _device.PlaybackState == NAudio.Wave.PlaybackState.Playing)
            {
                _device.Stop();
            }
            _device = null;
        }

        //关闭界面
        private void Close(object sender, RoutedEventArgs e)
        {
            _device?.Stop();
            _device?.Dispose();
            _reader?.Dispose();
            _reader = null;
            _device = null;
            tryListen.Text = "修改试听";

            _mainWindow.CloseRemoveHead();
        }

        //播放
        private async void TryingListen(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            // A click during playback acts as stop and returns without cutting again.
            if (_device != null && _device.PlaybackState == NAudio.Wave.PlaybackState.Playing)
            {
                _device.Stop();
                tryListen.Text = "修改试听";
                return;
            }

            if (!CheckUserInput()) return;

            // Every preview asks the server to cut again, even when the inputs are unchanged.
            cutdownUrl = await CutdownMp3();
            if (string.IsNullOrEmpty(cutdownUrl))
            {
                return;
            }

            try
            {
                // The previous device and reader are released before new ones are created, so only
                // one output is open at a time.
                _device?.Stop();
                _device?.Dispose();
                _reader?.Dispose();
                _device = null;
                _device = new NAudio.Wave.WaveOutEvent();
                _reader = new NAudio.Wave.MediaFoundationReader(cutdownUrl);
                _device.Init(_reader);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return;
            }
            // The check runs after Init. When no active render endpoint exists, the user is told
            // and nothing plays.
            bool hasAudioDevice = CheckAudioDevice();
            if (!hasAudioDevice)
            {
                MessageBox.Show("系统暂无可用音频设备导致本次播放失败，建议检查耳机等设备是否接入、检查声卡驱动、重启客户端或重启电脑", "error");
                return;
            }

            // Each device is new, so the handler is attached once per device.
            _device.PlaybackStopped += Device_OnPlaybackStopped;
            _device.Play();
            tryListen.Text = "点击暂停";
        }

        /// <summary>
        /// Runs both at natural end of playback and after Stop. It rewinds the reader and restores
        /// the label.
        /// </summary>
        private void Device_OnPlaybackStopped(object sender, NAudio.Wave.StoppedEventArgs e)
        {
            if (_reader != null) _reader.Position = 0;
            _device?.Stop();
            tryListen.Text = "修改试听";
        }

        /// <summary>
        /// Counts active render endpoints. The using declaration disposes the enumerator when the
        /// method returns.
        /// </summary>
        public bool CheckAudioDevice()
        {
            using NAudio.CoreAudioApi.MMDeviceEnumerator devEnum = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            NAudio.CoreAudioApi.MMDeviceCollection sources = devEnum.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active);
            if (sources.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private async void DownloadMp3(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The VIP check comes first: CheckVip returns "0" after showing the VIP popup, and the
            // download is abandoned.
            string result = CheckVip();
            if ("0" == result) return;

            if (!CheckUserInput())
            {
                return;
            }

            cutdownUrl = await CutdownMp3();
            if (string.IsNullOrEmpty(cutdownUrl))
            {
                return; 
            }
            //下载去头尾之后的连接
            PyeTools.DownloadSave(cutdownUrl, "mp3", worksModel.title);
        }

        private async void DownloadMp4(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string result = CheckVip();
            if ("0" == result) return;

            if (!CheckUserInput())
            {
                return;
            }

            // An empty URL means the cut request returned nothing, so no MP4 is requested.
            cutdownUrl = await CutdownMp3();
            if (string.IsNullOrEmpty(cutdownUrl))
            {
                return;
            }

            JObject param = new JObject();
            // The MP4 request carries the cut audio URL, and coverUrl and imageUrl are each sent
            // as a single space.
            param.Add("coverUrl", " ");
            param.Add("imageUrl", " ");
            param.Add("musicUrl", cutdownUrl);

            // The loading overlay covers the generation request and is closed before the response
            // is examined.
            _mainWindow.ShowLoadingMP4();
            JObject resultDatas = await RequestApi.GenerateMp4(param);
            _mainWindow.CloseLoadingMP4();

            //下载去头尾之后的连接
            if (resultDatas != null)
            {
                // A null response is reported to the user as an expired work.
                PyeTools.DownloadSave((resultDatas["mp4Url"]).ToString(), "mp4", worksModel.title);
            }
            else
            {
                MessageBox.Show("作品已过期，请重新合成！");
            }
        }

        /// <summary>
        /// Both boxes must be non-empty and numeric, and together they may not exceed the audio
        /// length. With a duration of 30, head 20 plus tail 15 makes 35 and is rejected, while 20
        /// plus 10 makes exactly 30 and passes.
        /// </summary>
        private bool CheckUserInput()
        {
            if (string.IsNullOrEmpty(removeHeadTB.Text.Trim()))
            {
                MessageBox.Show("请输入去头部分");
                return false;
            }

            if (!IsValidNumber(removeHeadTB.Text.Trim()))
            {
                MessageBox.Show("去头部分请输入数字");
                return false;
            }

            if (string.IsNullOrEmpty(removeTailTB.Text.Trim()))
            {
                MessageBox.Show("请输入去尾部分");
                return false;
            }

            if (!IsValidNumber(removeTailTB.Text.Trim()))
            {
                MessageBox.Show("去尾部分请输入数字");
                return false;
            }

            // double.Parse accepts the surrounding whitespace that was trimmed only for the checks
            // above.
            double removeHead = double.Parse(removeHeadTB.Text, CultureInfo.InvariantCulture);
            double removeTail = double.Parse(removeTailTB.Text, CultureInfo.InvariantCulture);
            if (removeHead + removeTail > audioDuration)
            {
                MessageBox.Show("去头时间和去尾时间大于音频时间");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The cut range runs from the head value to the duration minus the tail, both multiplied
        /// by 1000. For example, duration 30, head 2 and tail 3 give startTime 2000 and endTime
        /// 27000. Returns the response's mp3Url, or an empty string when the response is null.
        /// </summary>
        private async Task<string> CutdownMp3()
        {
            JObject param = new JObject();
            param.Add("mp3url", worksModel.url);
            param.Add("startTime", 1000 * double.Parse(removeHeadTB.Text, CultureInfo.InvariantCulture));
            param.Add("endTime", 1000 * (audioDuration - double.Parse(removeTailTB.Text, CultureInfo.InvariantCulture)));
            param.Add("workType", "4");

            // The loading overlay is shown only while the request is pending.
            _mainWindow.ShowLoading("");
            JObject result = await RequestApi.SmallTools(param);  //去头尾工具api
            _mainWindow.CloseLoading();
            if (result != null)
            {
                return result["mp3Url"].ToString();
            }
            return string.Empty;
        }

        //暂时限制vip下才可下载
        private string CheckVip()
        {
            // Any vipstatus setting other than "1" counts as non-VIP. The result is the string "0"
            // or "1".
            if (UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null);
                return "0";
            }
            else
            {
                return "1";
            }
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Guards against the event firing before the named text boxes are connected.
            if (removeHeadTB != null)
            {
                removeTailTB.IsEnabled = false;
                removeHeadTB.IsEnabled = false;
                // Checked mode fixes a 2 s head trim and no tail trim, and greys out the locked
                // boxes.
                removeHeadTB.Text = "2";
                removeTailTB.Text = "0";
                removeHeadBorder.BorderBrush = new SolidColorBrush(Colors.LightGray);
                removeTailBorder.BorderBrush = new SolidColorBrush(Colors.LightGray);
            }

        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (removeHeadTB != null)
            {
                removeTailTB.IsEnabled = true;
                removeHeadTB.IsEnabled = true;
                // Unchecked mode unlocks both boxes, resets them to 0 and restores black borders.
                removeHeadTB.Text = "0";
                removeTailTB.Text = "0";
                removeHeadBorder.BorderBrush = new SolidColorBrush(Colors.Black);
                removeTailBorder.BorderBrush = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Accepts text that parses as an integer or as an invariant-culture float. "2.5" and "1e3"
        /// pass, while "abc" and "2,5" fail.
        /// </summary>
        public bool IsValidNumber(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            // 去除首尾空格
            input = input.Trim();

            // 尝试解析为整数
            if (int.TryParse(input, out _))
                return true;

            // 尝试解析为浮点数（小数）
            if (double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                return true;

            return false;
        }

    }
}
