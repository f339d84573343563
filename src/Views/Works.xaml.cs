/*
 * Lists the signed-in user's recent works from the API and opens one in a detail view that plays
 * its audio through NAudio and scrolls its timed lyrics. It also offers export, link-copy, delete
 * and re-edit actions on works. EditWorks stores the chosen work's URLs, title, text and anchor in
 * the pre* fields, and the save, copy and re-edit handlers later read those fields, so those
 * handlers need a work chosen first. Playback state lives in _device, _reader and the timer dt.
 * Each tick calls LrcRoll, which moves the position display and the highlighted lyric line. Loaded
 * fetches the list and subscribes to the external stop signal; Unloaded unsubscribes and pauses.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Common;
using soldavik.Models;
using soldavik.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using NAudio.Wave;

namespace soldavik.Views
{
    /// <summary>
    /// Works.xaml 的交互逻辑
    /// </summary>
    public partial class Works : UserControl
    {
        private Collection<WorksModel> WorksList = new Collection<WorksModel>();
        /// <summary>
        /// Lyric lines keyed by timestamp in milliseconds. LrcRoll takes the last passed entry in
        /// enumeration order, so lines are expected in ascending time order. A second line with an
        /// already-used timestamp makes Add throw, and EditWorks catches that and discards the
        /// parsed lines.
        /// </summary>
        public Dictionary<double, LrcModel> Lrcs = new Dictionary<double, LrcModel>();
        public int FocusLrcLocation { get; set; } = -1;
        /// <summary>
        /// Recreated each time a detail view opens and stopped before the old reader is disposed;
        /// its Tick drives LrcRoll.
        /// </summary>
        DispatcherTimer dt;
        /// <summary>
        /// Currently highlighted lyric line. Null after a new load, so the first LrcRoll call
        /// highlights the first line.
        /// </summary>
        public LrcModel focusLrc { get; set; }
        public SolidColorBrush NormalLrcColor = new SolidColorBrush(Colors.Black);
        public SolidColorBrush FocusLrcColor = new SolidColorBrush(Colors.Red);

        /// <summary>
        /// Resolved once, when the control is constructed, by searching the application's open
        /// windows. It is used for loading overlays, the VIP popup and the silence-removal dialog.
        /// </summary>
        private MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().
             FirstOrDefault(window => window is MainWindow) as MainWindow;

        /// <summary>
        /// Context for the last chosen work. EditWorks and PreDownloadWorks fill these, and Save,
        /// the export handlers, CopyUrl, DeleteWorks and EditWorksAgain read them later.
        /// </summary>
        private string anchorId = string.Empty;
        private string anchorName_ = string.Empty;
        private string preDeleteWorksId = string.Empty;
        private string preSaveWorksUrl = string.Empty;

        private string preSaveWorksSrt = string.Empty;
        private string preSaveWorksLrc = string.Empty;
        private string preSaveWorksName = string.Empty;
        private string preEditWorksContent = string.Empty;

        /// <summary>
        /// Output device and decoder for the open work. Both are replaced together on every
        /// EditWorks call, and the device is always initialized on the current reader.
        /// </summary>
        private IWavePlayer _device;
        private MediaFoundationReader _reader;
        private CancellationTokenSource _cts;
        /// <summary>
        /// True between mouse down and mouse up on the progress control, so the timer does not
        /// overwrite the position while the user drags.
        /// </summary>
        private bool _sliderLock;
        /// <summary>
        /// Re-entrancy guard: EditWorks awaits network calls, and a second click during that time
        /// would otherwise start a parallel load over the same fields.
        /// </summary>
        private bool _detailLoading;
        /// <summary>
        /// Best known total length. It stays zero until the reader or the download fallback reports
        /// a positive value.
        /// </summary>
        private TimeSpan _audioDuration;

        public Works()
        {
            InitializeComponent();
            // Loaded and Unloaded can each fire more than once. Subscribing in one and
            // unsubscribing in the other keeps the stop-signal handler attached at most once.
            this.Loaded += Works_Loaded;
            this.Unloaded += Works_Unloaded;
        }

        private void Works_Loaded(object sender, RoutedEventArgs e)
        {
            SelecteWorks();
            Delegate_WorksPlayStopped.Get += Works_PlayStopped;
        }

        private void Works_PlayStopped(string val)
        {
            // An external stop request fully stops the device, not just pauses it, and resets the
            // play/pause buttons.
            mediaElement_MediaEnded(null, null);
        }

        private void Works_Unloaded(object sender, RoutedEventArgs e)
        {
            Delegate_WorksPlayStopped.Get -= Works_PlayStopped;
            // Pausing here keeps the reader position, so leaving the control does not keep audio
            // playing in the background.
            Button_Click_1(null, null);
        }

        private async void EditWorks(object sender, MouseButtonEventArgs e)
        {
            if (_detailLoading) return;
            // The clicked element's DataContext is the list row's model; any other sender is
            // ignored.
            WorksModel worksModel = (sender as FrameworkElement)?.DataContext as WorksModel;
            if (worksModel == null) return;
            _detailLoading = true;
            // The overlay is closed in the finally block, including after the early return on an
            // audio failure.
            _mainWindow.ShowLoading("");
            try
            {
                // 点击保存的时候用到
                preSaveWorksSrt = worksModel.srtUrl;//字幕
                preSaveWorksLrc = worksModel.lrcUrl;//歌词
                anchorId = worksModel.anchor;
                anchorName_ = worksModel.anchorName;
                preSaveWorksUrl = worksModel.url;
                preSaveWorksName = worksModel.title;
                preEditWorksContent = worksModel.text;
                anchorNameForWokrsdetail.Text = worksModel.anchorName;
                titleForWokrsdetail.Text = worksModel.title;
                backgroundMusicNameForWokrsdetail.Text = worksModel.musicname;
                var lrcUrl = worksModel.lrcUrl;
                var url = lrcUrl;
                // Stays empty when there is no lyric URL or the download fails. LoadLrc then adds
                // no lines, and the work's plain text is shown instead.
                string response = "";
                if (!string.IsNullOrWhiteSpace(url))
                {
                    try
                    {
                        using (var client = new HttpClient())
                        {
                            client.Timeout = TimeSpan.FromSeconds(10);
                            response = await client.GetStringAsync(url);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("作品详情歌词加载失败：" + ex);
                    }
                }
                // Reset the position and duration display before loading, so values from the
                // previous work are not shown during the await.
                sd.Value = 0;
                metime.Text = "00:00";
                _audioDuration = TimeSpan.Zero;
                mttime.Text = "获取中";
                try
                {
                    // Stop the timer before disposing, so a tick cannot read a disposed reader.
                    // The stop handler is unhooked so a stop event from the old device is not
                    // handled against the new one.
                    dt?.Stop();
                    if (_device != null) _device.PlaybackStopped -= Device_OnPlaybackStopped;
                    _device?.Dispose();
                    _reader?.Dispose();
                    _device = null;
                    _reader = null;
                    // The reader is built on the thread pool because opening a network URL can
                    // block, and the UI thread must stay responsive under the loading overlay.
                    _reader = await Task.Run(() => new MediaFoundationReader(worksModel.url));
                    _device = new WaveOutEvent();
                    _device.Init(_reader);
                }
                catch (Exception ex)
                {
                    _device?.Dispose();
                    _reader?.Dispose();
                    _device = null;
                    _reader = null;
                    System.Diagnostics.Trace.WriteLine("作品详情音频加载失败：" + ex);
                    MessageBox.Show("作品音频暂时无法加载，请检查网络后重试；刚生成的作品请稍后重试。", "提示");
                    // On audio failure the list view stays visible and the detail panel is never
                    // shown.
                    return;
                }
                // Clear lyrics and the highlight before parsing, so LrcRoll never points at a line
                // from the previous work.
                Lrcs.Clear();
                c_lrc_items.Children.Clear();
                //清空歌词集合
                focusLrc = null;

                try
                {
                    LoadLrc(response);
                }
                catch (Exception ex)
                {
                    // 长歌词或外部歌词格式异常不应让整个作品详情打开失败，播放和字幕入口仍然保留。
                    System.Diagnostics.Trace.WriteLine("作品详情歌词解析失败：" + ex);
                    Lrcs.Clear();
                    c_lrc_items.Children.Clear();
                }

                // No timed lines were parsed, so the work's text is shown centred as a static
                // block.
                if (Lrcs.Count == 0)
                {
                    c_lrc_items.Children.Add(new TextBlock()
                    {
                        Text = worksModel.text,
                        TextWrapping = TextWrapping.Wrap,
                        HorizontalAlignment = HorizontalAlignment.Center,
                    });
                }

                showWorks.Visibility = Visibility.Hidden;
                showEditWorks.Visibility = Visibility.Visible;

                // Ticks every 100 ms, so the position and the highlighted line update about ten
                // times a second while the timer runs.
                dt = new DispatcherTimer();
                dt.Interval = TimeSpan.FromSeconds(0.1);
                dt.Tick += (ee, c) =>
                {
                    LrcRoll();//播放的时候会不停的刷新
                };
                // Opening a work does not start playback; it only sets the buttons to the
                // not-playing state until Button_Click.
                Play(false);
                // If the reader reports no length, the fallback runs without being awaited. It
                // receives the current reader so it can tell whether the user has since opened
                // another work.
                RefreshAudioDuration();
                if (_audioDuration <= TimeSpan.Zero)
                {
                    LoadAudioDurationFallback(_reader, worksModel.url);
                }
            }
            finally
            {
                _detailLoading = false;
                _mainWindow.CloseLoading();
            }
        }

        /// <summary>
        /// Minutes are not wrapped at an hour and fractions of a second are dropped. For example,
        /// 75 min 5.9 s formats as "75:05".
        /// </summary>
        private static string FormatAudioTime(TimeSpan time)
        {
            return ((int)time.TotalMinutes).ToString("00") + ":" + time.Seconds.ToString("00");
        }

        /// <summary>
        /// Only a positive TotalTime overwrites the stored duration, so a value found by the
        /// fallback survives later zero readings. The maximum is set in milliseconds, the same unit
        /// the timer writes as the position.
        /// </summary>
        private void RefreshAudioDuration()
        {
            if (_reader == null) return;
            var duration = _reader.TotalTime;
            if (duration > TimeSpan.Zero) _audioDuration = duration;
            if (_audioDuration > TimeSpan.Zero)
            {
                sd.Maximum = _audioDuration.TotalMilliseconds;
                mttime.Text = FormatAudioTime(_audioDuration);
            }
        }

        /// <summary>
        /// Downloads the whole file to a GUID-named temp .mp3 and reads its length with
        /// AudioFileReader. The await continuations resume on the calling UI thread, so the text
        /// updates below run on that thread.
        /// </summary>
        private async void LoadAudioDurationFallback(MediaFoundationReader reader, string url)
        {
            string tempPath = null;
            try
            {
                tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mp3");
                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    // ResponseHeadersRead streams the body straight to the file instead of
                    // buffering the whole file in memory first.
                    using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();
                        using (var file = File.Create(tempPath))
                        {
                            await response.Content.CopyToAsync(file);
                        }
                    }
                }

                TimeSpan duration = await Task.Run(() =>
                {
                    using (var audioReader = new AudioFileReader(tempPath))
                    {
                        return audioReader.TotalTime;
                    }
                });
                // The user opened another work during the download, so this result belongs to a
                // reader that is no longer current and is dropped.
                if (_reader != reader) return;
                if (duration > TimeSpan.Zero) _audioDuration = duration;
                RefreshAudioDuration();
                if (_audioDuration <= TimeSpan.Zero) mttime.Text = "时长未知";
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("作品总时长读取失败：" + ex);
                // The "unknown" label is shown only if this is still the current work and no
                // length was found another way.
                if (_reader == reader && _audioDuration <= TimeSpan.Zero)
                {
                    mttime.Text = "时长未知";
                }
            }
            finally
            {
                try
                {
                    // The temp file is removed on success and on failure; a failed delete is only
                    // logged.
                    if (tempPath != null) File.Delete(tempPath);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("清理时长临时文件失败：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs on every timer tick and after a seek: it refreshes the duration, then syncs the
        /// position display and the lyric highlight to the reader's current time.
        /// </summary>
        private void LrcRoll()
        {
            RefreshAudioDuration();
            var nowtime = _reader?.CurrentTime ?? TimeSpan.Zero;
            if (!_sliderLock)
            {
                // The position is written in milliseconds, the same unit as the maximum. For
                // example, 83.456 s becomes 83456.
                sd.Value = (int)nowtime.TotalMilliseconds;
                metime.Text = FormatAudioTime(nowtime);
            }
            LrcRoll(nowtime.TotalMilliseconds);
        }

        /// <summary>
        /// Only swaps which of the two buttons is visible; true means the playing state. It does
        /// not touch the device or the timer.
        /// </summary>
        private void Play(bool s)
        {
            if (s)
            {
                pbtn.Visibility = Visibility.Hidden;
                sbtn.Visibility = Visibility.Visible;
            }
            else
            {
                pbtn.Visibility = Visibility.Visible;
                sbtn.Visibility = Visibility.Hidden;
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var hasDevice = CheckAudioDevice();
            if (hasDevice)
            {
            }

            if (!hasDevice)
            {
                MessageBox.Show("系统暂无可用音频设备导致本次播放失败，建议检查耳机等设备是否接入、检查声卡驱动、重启客户端或重启电脑", "error");
            }
            else
            {
                // The timer is created in EditWorks, so this path expects a work to have been
                // opened first.
                Play(true);
                dt.Start();
                // Removing before adding keeps exactly one handler attached, however many times
                // play is clicked.
                _device.PlaybackStopped -= Device_OnPlaybackStopped;
                _device.PlaybackStopped += Device_OnPlaybackStopped;
                _device.Play();
            }

        }

        /// <summary>
        /// Runs when playback ends or the device is stopped, including the Stop in
        /// mediaElement_MediaEnded. It rewinds the reader so the next play starts from the
        /// beginning.
        /// </summary>
        private void Device_OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (_reader != null) _reader.Position = 0;
            Button_Click_1(null, null);
        }

        /// <summary>
        /// 停止播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Pause keeps the reader position, unlike mediaElement_MediaEnded, which calls Stop.
            Play(false);
            dt?.Stop();
            _device?.Pause();
        }

        /// <summary>
        /// Returns true when at least one active render (output) endpoint exists. Disabled or
        /// unplugged devices are not counted.
        /// </summary>
        public bool CheckAudioDevice()
        {
            using NAudio.CoreAudioApi.MMDeviceEnumerator DevEnum = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            NAudio.CoreAudioApi.MMDeviceCollection DevCollection = DevEnum.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active);
            if (DevCollection.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Rounds with Convert.ToInt32 (to even on .5) and keeps only the minute and second
        /// components, so hours are dropped. For example, 3725.5 becomes 3726 s, which is 1 h 2 min
        /// 6 s, giving m=2 and s=6.
        /// </summary>
        public STime GetStime(double v)
        {
            STime t = new STime();

            TimeSpan oTimespan = new TimeSpan(0, 0, Convert.ToInt32(v)); ;
            t.m = oTimespan.Minutes;
            t.s = oTimespan.Seconds;
            return t;
        }

        public class STime
        {
            public int m { get; set; }
            public int s { get; set; }
        }

        /// <summary>
        /// Each non-empty line containing a colon must start with a [mm:ss.xx] tag followed by
        /// text. Otherwise GetTime or the ']' split throws, and EditWorks discards every line
        /// parsed so far. The kept text is the part between the first and second ']'.
        /// </summary>
        public void LoadLrc(string lrcstr)
        {
            foreach (var item in lrcstr.Split('\n'))
            {
                if (item.Length > 0)
                {
                    if (item.IndexOf(":") != -1)
                    {
                        TimeSpan cTime = GetTime(item);
                        //去掉歌词的时间后剩下文本  
                        string cContent = item.Split(']')[1];
                        TextBlock dataRowLrc = new TextBlock();
                        dataRowLrc.Text = cContent;
                        dataRowLrc.MaxWidth = 800;
                        dataRowLrc.ToolTip = cContent;
                        dataRowLrc.HorizontalAlignment = HorizontalAlignment.Center;
                        dataRowLrc.FontSize = 13;
                        dataRowLrc.FontFamily = new FontFamily("微软雅黑");
                        dataRowLrc.Opacity = 0.5;

                        // Only lines after the first get a top margin, so the first line sits
                        // flush with the top of the container.
                        if (c_lrc_items.Children.Count > 0)
                        {
                            dataRowLrc.Margin = new Thickness(0, 10, 0, 0);
                        }
                        Lrcs.Add(cTime.TotalMilliseconds, new LrcModel() { c_LrcTb = dataRowLrc, LrcText = cContent, Time = cTime.TotalMilliseconds });
                        c_lrc_items.Children.Add(dataRowLrc);
                    }
                }
            }
        }

        /// <summary>
        /// The first call only highlights the first line, with no scroll. Later calls highlight the
        /// last entry whose timestamp is at or before the current time. For example, with keys 0,
        /// 2500 and 5000 at 3000 ms, the 2500 line is chosen. Before the first timestamp nothing
        /// has passed and the highlight is unchanged.
        /// </summary>
        public void LrcRoll(double nowtime)
        {
            if (Lrcs.Count == 0) return;
            if (focusLrc == null)
            {
                focusLrc = Lrcs.Values.First();
                focusLrc.c_LrcTb.Foreground = FocusLrcColor;
            }
            else
            {
                var passedLrcs = Lrcs.Where(m => nowtime >= m.Key);
                if (passedLrcs.Count() > 0)
                {
                    var passedLrc = passedLrcs.Last().Value;

                    focusLrc.c_LrcTb.Foreground = NormalLrcColor;
                    focusLrc = passedLrc;
                    focusLrc.c_LrcTb.Foreground = FocusLrcColor;
                    // This runs on every tick once any line has passed, so manual scrolling of the
                    // lyric view is overridden while playing.
                    ResetLrcviewScroll();
                }

            }

        }

        /// <summary>
        /// Returns DateTime1 minus DateTime2 in milliseconds; the result is negative when DateTime1
        /// is earlier, and 0 is returned if the subtraction throws.
        /// </summary>
        public double DateDiff(DateTime DateTime1, DateTime DateTime2)
        {
            double dateDiff = 0;
            try
            {
                TimeSpan ts1 = new TimeSpan(DateTime1.Ticks);
                TimeSpan ts2 = new TimeSpan(DateTime2.Ticks);
                TimeSpan ts3 = ts1 - ts2;
                dateDiff = ts3.TotalMilliseconds;
            }
            catch
            {

            }
            return dateDiff;
        }

        /// <summary>
        /// Scrolls so the highlighted line sits near the middle of the viewport. For example, a
        /// line at Y=400 in a 300-high viewport gives an offset of 400 − 150 + 10 = 260.
        /// </summary>
        public void ResetLrcviewScroll()
        {
            GeneralTransform gt = focusLrc.c_LrcTb.TransformToVisual(c_lrc_items);
            Point point = gt.Transform(new Point(0, 0));
            //溢出部分高度
            Debug.WriteLine(c_scrollviewer.VerticalOffset + "/" + point.Y);
            var toScroll = point.Y - c_scrollviewer.ActualHeight / 2 + 10;
            c_scrollviewer.ScrollToVerticalOffset(toScroll);
        }


        /// <summary>
        /// 解析歌词中的时间  
        /// </summary> 

        public TimeSpan GetTime(string str)
        {
            //去掉左右中括号  
            string cTime = str.Substring(1, 8);
            // The eight characters after the opening bracket hold the time. For example,
            // "[01:23.45]" yields minutes 1, seconds 23 and 45 hundredths, so 450 ms and a total
            // of 83450 ms. A three-digit fraction such as "[01:23.456]" is cut to the same value.
            int minutes = Convert.ToInt32(cTime.Split(':')[0]);
            int seconds = 0;
            int milliseconds = 0;
            //继续解析秒  
            if (cTime.Split(':')[1].IndexOf(".") != -1)
            {
                seconds = Convert.ToInt32(cTime.Split(':')[1].Split('.')[0]);
                // The two-digit fraction is in hundredths of a second, and multiplying by 10
                // converts it to milliseconds.
                milliseconds = Convert.ToInt32(cTime.Split(':')[1].Split('.')[1]) * 10;
            }
            else
            {
                seconds = Convert.ToInt32(cTime.Split(':')[1]);
            }
            Debug.WriteLine(minutes.ToString() + "-" + seconds.ToString() + "-" + milliseconds.ToString() + "->" + new TimeSpan(0, 0, minutes, seconds, milliseconds).TotalMilliseconds.ToString());
            //返回解析结果  
            return new TimeSpan(0, 0, minutes, seconds, milliseconds);
        }

        #region 删除作品
        /// <summary>
        /// Only works flagged "new" may be deleted. The id is stored in a field because DeleteWorks
        /// takes no work argument.
        /// </summary>
        void PreDeleteWorks(object sender, MouseButtonEventArgs e)
        {
            WorksModel worksModel = (sender as FrameworkElement).DataContext as WorksModel;
            if (worksModel.newOrOld != "new")
            {
                MessageBox.Show("更新后老作品不支持删除！");
                return;
            }
            preDeleteWorksId = worksModel.id;
            var confirmResult = MessageBox.Show("是否确定删除此作品？", "配音鱼", MessageBoxButton.YesNo);
            switch (confirmResult)
            {
                case MessageBoxResult.Yes:
                    DeleteWorks(null, null);
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Sends the stored id. Only a response code of "200" reloads the list; any other code
        /// leaves the list as it is and shows no message.
        /// </summary>
        async void DeleteWorks(object sender, RoutedEventArgs e)
        {
            JObject param = new JObject();
            param.Add("id", preDeleteWorksId);
            JObject resultDatas = await RequestApi.deleteWorks(param);

            if ("200" == resultDatas["code"].ToString())
            {
                SelecteWorks();
            }
        }
        #endregion
        #region 查询作品


        /// <summary>
        /// True shows the list and false shows the empty-state panel; both hide the detail panel.
        /// </summary>
        void worksStatus(bool status)
        {

            if (status)
            {
                showWorksList.Visibility = Visibility.Visible;
                showEditWorks.Visibility = Visibility.Hidden;
                showNonWorks.Visibility = Visibility.Hidden;
            }
            else
            {
                showWorksList.Visibility = Visibility.Hidden;
                showEditWorks.Visibility = Visibility.Hidden;
                showNonWorks.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// With no stored user id, the empty state is shown and no request is made. Otherwise the
        /// list panel is shown even when no work passes the filters.
        /// </summary>
        public async void SelecteWorks()
        {
            ObservableCollection<WorksModel> worksLists = new ObservableCollection<WorksModel>();
            string userId = UserInfo.GetSettingString("userid");
            if (UserInfo.GetSettingString("userid") == "" || UserInfo.GetSettingString("userid") == null)
            {
                worksStatus(false);
                return;
            }

            var newWorks = await RequestApi.getUserWorks_new(null);
            if ("200" == newWorks["code"].ToString() && newWorks["data"].ToString() != "")
            {
                foreach (JObject newWork in newWorks["data"])
                {
                    // Works more than seven days old by DiffDays are skipped. The time string is
                    // parsed with the current culture.
                    if (DateTimeDiff.DiffDays(Convert.ToDateTime(newWork["time"].ToString()), DateTime.Now) > 7)
                    {
                        continue;
                    }

                    // A work is listed only if these six keys exist; other missing keys become
                    // empty strings.
                    if (newWork.ContainsKey("audiourl")
                        && newWork.ContainsKey("title")
                        && newWork.ContainsKey("anchor")
                        && newWork.ContainsKey("time")
                        && newWork.ContainsKey("musicname")
                        && newWork.ContainsKey("lrcurl")
                        )
                    {
                        // Inserting at the front reverses the API's order, so the last work
                        // returned appears first.
                        worksLists.Insert(0, new WorksModel(
                                      !newWork.ContainsKey("id") ? "" : newWork["id"].ToString(),
                                      !newWork.ContainsKey("title") ? "" : newWork["title"].ToString(),
                                      !newWork.ContainsKey("audiourl") ? "" : newWork["audiourl"].ToString(),
                                      !newWork.ContainsKey("fee") ? "" : newWork["fee"].ToString(),
                                      !newWork.ContainsKey("text") ? "" : newWork["text"].ToString(),
                                      !newWork.ContainsKey("speed") ? "" : newWork["speed"].ToString(),
                                      !newWork.ContainsKey("musicurl") ? "" : (newWork["musicurl"].ToString() == "" ? "" : newWork["musicurl"].ToString()),
                                      !newWork.ContainsKey("musicname") ? "" : newWork["musicname"].ToString(),
                                      !newWork.ContainsKey("anchorid") ? "" : newWork["anchorid"].ToString(),
                                      !newWork.ContainsKey("anchorVolume") ? "" : newWork["anchorVolume"].ToString(),
                                      !newWork.ContainsKey("afterTextTime") ? "" : newWork["afterTextTime"].ToString(),
                                      !newWork.ContainsKey("beforeTextTime") ? "" : newWork["beforeTextTime"].ToString(),
                                      !newWork.ContainsKey("loopTime") ? "" : newWork["loopTime"].ToString(),
                                      !newWork.ContainsKey("musicStartTime") ? "" : newWork["musicStartTime"].ToString(),
                                      !newWork.ContainsKey("musicEndTime") ? "" : newWork["musicEndTime"].ToString(),
                                      !newWork.ContainsKey("musicVolumeRatio") ? "" : newWork["musicVolumeRatio"].ToString(),
                                      !newWork.ContainsKey("textInterval") ? "" : newWork["textInterval"].ToString(),
                                      !newWork.ContainsKey("textVolumeRatio") ? "" : newWork["textVolumeRatio"].ToString(),
                                      !newWork.ContainsKey("time") ? "" : newWork["time"].ToString(),
                                      !newWork.ContainsKey("lrcurl") ? "" : newWork["lrcurl"].ToString(),
                                      !newWork.ContainsKey("srturl") ? "" : newWork["srturl"].ToString(),
                                      !newWork.ContainsKey("iconurl") ? "" : newWork["iconurl"].ToString(),
                                      !newWork.ContainsKey("anchor") ? "" : newWork["anchor"].ToString(),
                                      !newWork.ContainsKey("description") ? "" : newWork["description"].ToString(),
                                      "new"));

                    }
                }
            }

            worksStatus(true);

            worksList.ItemsSource = worksLists;
        }
        #endregion

        /// <summary>
        /// Fills only the export fields, not the anchor or text, so a later re-edit still uses the
        /// work opened in the detail view.
        /// </summary>
        void PreDownloadWorks(object sender, MouseButtonEventArgs e)
        {
            WorksModel worksModel = (sender as FrameworkElement).DataContext as WorksModel;
            preSaveWorksName = worksModel.title;
            preSaveWorksUrl = worksModel.url;
            preSaveWorksSrt = worksModel.srtUrl;
            preSaveWorksLrc = worksModel.lrcUrl;
            Save();
        }

        /// <summary>
        /// Stop, unlike Pause, triggers the stopped handler, which rewinds the reader to the start.
        /// </summary>
        public void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            Play(false);
            _device?.Stop();
        }

        /// <summary>
        /// Stops playback and clears the lyric lines before returning to the list. focusLrc is left
        /// set until the next EditWorks call resets it.
        /// </summary>
        public void GoBack(object sender, MouseButtonEventArgs e)
        {
            mediaElement_MediaEnded(null, null);
            Lrcs.Clear();
            c_lrc_items.Children.Clear();
            showEditWorks.Visibility = Visibility.Hidden;
            showWorks.Visibility = Visibility.Visible;
        }

        private void DownLoadWorks(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Toggles the export popup. When opening it, the subtitle option is hidden if the stored
        /// subtitle URL equals APP.Default_Srt.
        /// </summary>
        private void Save()
        {
            if (showExportPopup.IsOpen)
            {
                showExportPopup.IsOpen = false;
            }
            else
            {
                if (preSaveWorksSrt == APP.Default_Srt)
                {
                    srt.Visibility = Visibility.Hidden;
                }
                else
                {
                    srt.Visibility = Visibility.Visible;
                }

                showExportPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Export handlers are clicked from inside the open popup, so the first Save call closes it
        /// before the VIP check.
        /// </summary>
        private async void SaveWorkForMp3(object sender, MouseButtonEventArgs e)
        {
            Save();
            var result = CheckVip();
            if ("0" == result)
            {
                return;
            }
            PyeTools.DownloadSave(preSaveWorksUrl, "mp3", preSaveWorksName);
        }

        private async void SaveWorkForMp4(object sender, MouseButtonEventArgs e)
        {
            Save();
            var result = CheckVip();
            if ("0" == result) return;

            // Only the audio URL carries data. A loading overlay is shown around the request, and
            // a null result is reported to the user as an expired work.
            JObject param = new JObject();
            param.Add("coverUrl", " ");
            param.Add("imageUrl", " ");
            param.Add("musicUrl", preSaveWorksUrl);
            _mainWindow.ShowLoadingMP4(); //显示 loading
            JObject resultDatas = await RequestApi.GenerateMp4(param);
            _mainWindow.CloseLoadingMP4(); //关闭 loading
            if (resultDatas != null)
            {
                PyeTools.DownloadSave(resultDatas["mp4Url"].ToString(), "mp4", preSaveWorksName);
            }
            else
            {
                MessageBox.Show("作品已过期，请重新合成！");
            }
        }

        private void SaveWorkForSrt(object sender, MouseButtonEventArgs e)
        {
            Save();
            var result = CheckVip();
            if ("0" == result)
            {
                return;
            }
            else
            {
                // An empty subtitle URL gets a message instead of a download.
                if (preSaveWorksSrt == "")
                {
                    MessageBox.Show("该主播不支持生成字幕！");
                }
                else
                    PyeTools.DownloadSave(preSaveWorksSrt, "srt", preSaveWorksName);
            }
        }

        private void SaveWorkForLrc(object sender, MouseButtonEventArgs e)
        {
            Save();
            var result = CheckVip();
            if ("0" == result)
            {
                return;
            }
            else
                PyeTools.DownloadSave(preSaveWorksLrc, "lrc", preSaveWorksName);
        }

        private void CopyUrl(object sender, MouseButtonEventArgs e)
        {
            Save();
            var result = CheckVip();
            if ("0" == result)
            {
                return;
            }
            else
            {
                // Copies the stored audio URL of the last chosen work.
                Clipboard.SetText(preSaveWorksUrl);
                MessageBox.Show("作品链接已经复制，请在浏览器打开", "");
            }
        }

        /// <summary>
        /// Returns "1" only when the vipstatus setting is "1"; otherwise it opens the VIP popup and
        /// returns "0", which callers treat as a stop.
        /// </summary>
        private string CheckVip()
        {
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

        /**
          再次编辑作品
         */
        private void EditWorksAgain(object sender, RoutedEventArgs e)
        {
            // Pauses playback, then hands the stored text and anchor through Delegate_Text and
            // Delegate_Anchor. Both values come from the last EditWorks call.
            Button_Click_1(null, null);

            //填充代入编辑原文, 和改变主播
            Delegate_Text.Send = preEditWorksContent;
            Delegate_Anchor.Send = new Edit_Anchor(anchorId, anchorName_);
        }

        public event EventHandler<EventArgs> SelectedItemChanged;

        /// <summary>
        /// With no subscriber this does nothing. Otherwise it stops playback and returns to the
        /// list before forwarding the event.
        /// </summary>
        public void tv_Course_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.SelectedItemChanged != null)
            {
                GoBack(null, null);
                this.SelectedItemChanged(sender, e);
            }
        }

        /// <summary>
        /// During a drag the shown time follows the dragged value. The "mm" format uses the minutes
        /// component, so past an hour it differs from FormatAudioTime; for example, 75 min 5 s
        /// shows "15:05".
        /// </summary>
        private void sliderProgress_ValueChanged(object sender, EventArgs e)
        {
            if (_sliderLock)
            {
                metime.Text = TimeSpan.FromMilliseconds(sd.Value).ToString(@"mm\:ss");
            }
        }

        private void sliderProgress_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _sliderLock = true;
        }

        /// <summary>
        /// On release, seek the reader to the dragged value, resync the highlight, then unlock so
        /// the timer writes the position again.
        /// </summary>
        private void sliderProgress_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_reader == null) return;
            _reader.CurrentTime = TimeSpan.FromMilliseconds(sd.Value);
            LrcRoll();
            _sliderLock = false;
        }

        #region 去掉前后静音

        /// <summary>
        /// Passes the clicked row's model to the main window's silence-removal dialog.
        /// </summary>
        private void RemoveHead(object sender, MouseButtonEventArgs e)
        {
            WorksModel worksModel = (sender as FrameworkElement).DataContext as WorksModel;
            _mainWindow.ShowRemoveHead(worksModel);
        }

        #endregion
    }
}
