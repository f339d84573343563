/*
 * Lets the user pick one MP3, preview it either from the start or between typed start and end
 * seconds, and export that range through FFmpegUtil.CutAudio on a worker thread. StartPlayback
 * opens a MediaFoundationReader on the chosen file and plays it through a WaveOutEvent. It also
 * starts a 50 ms DispatcherTimer whose UpdateProgress calls move the slider and stop playback once
 * previewEndTime is reached. Playing is the shared teardown: it stops the timer, unhooks and
 * disposes the device and reader, clears the preview range and restores the idle icon, so the
 * entry points call it before starting anything new. Before a preview or export, any sound from
 * the shared AudioPlayer singleton is stopped as well.
 */
using NAudio.Wave;
using soldavik.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace soldavik.UserComponent
{
    /// <summary>
    /// CutAudio.xaml 的互動邏輯
    /// </summary>
    public partial class CutAudio : UserControl
    {
        /// <summary>
        /// Full path of the chosen file; an empty string means nothing is selected, which
        /// CheckReady and StartPlayback test for.
        /// </summary>
        String SelectAudioUrl = "";
        String SelectAudioName = "";
        string AudioUrl = "";
        /// <summary>
        /// _device and _reader exist only while a local preview runs; Playing disposes and nulls
        /// both, and UpdateProgress reads the position from _reader.
        /// </summary>
        public IWavePlayer _device;
        public MediaFoundationReader _reader;
        /// <summary>
        /// Found once at construction by scanning the open windows; used for the login, VIP and
        /// loading popups, and null if no MainWindow is open at that moment.
        /// </summary>
        MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
        public CutAudio()
        {
            InitializeComponent();
            PyeTools.DeleteMusicDirectory();

            // Resetting on both Loaded and Unloaded means that leaving or re-entering the page
            // stops any preview and clears the selection, so a stale path or device does not carry
            // over.
            Loaded += (sender, e) => ResetAudioSelection();
            Unloaded += (sender, e) => ResetAudioSelection();
        }

        /// <summary>
        /// Returns the control to its idle state: stops playback, drops the timer and token source,
        /// and clears the selection, time boxes and slider.
        /// </summary>
        public void ResetAudioSelection()
        {
            // Playing must run before dt is set to null, because it is what stops the timer;
            // dropping the reference alone would leave the old timer ticking.
            Playing(null, null);
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
            dt = null;
            previewStartTime = TimeSpan.Zero;

            SelectAudioUrl = "";
            SelectAudioName = "";
            AudioUrl = "";
            audioMusic.Text = "预览音频";
            audioContent.Visibility = Visibility.Collapsed;
            startTime.Text = "";
            endTime.Text = "";
            sliderProgress.Minimum = 0;
            sliderProgress.Value = 0;
            sliderProgress.Maximum = 0;
            lblPosition.Text = "00:00";
            lblDuration.Text = "00:00";
        }

        /// <summary>
        /// Stops both the local preview and the shared AudioPlayer before opening the dialog. For a
        /// chosen file it resets the slider and time boxes, then sizes the slider from a
        /// short-lived reader, e.g. a 3:25 file gives Maximum 205000 and label 03:25. A cancelled
        /// dialog keeps the previous selection.
        /// </summary>
        private async void ClickSelect(object sender, MouseButtonEventArgs e)
        {
            ChangePlayStatus("-1");
            Playing(null, null);

            if (AudioPlayer.Instance._isPlaying)
            {
                AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                AudioPlayer.Instance._isPlaying = false;
            }
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "配音鱼选择音频";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = "mp3文件|*.mp3";
            if (openFileDialog.ShowDialog() == true)
            {
                SelectAudioUrl = openFileDialog.FileName;
                audioMusic.Text = Path.GetFileName(openFileDialog.FileName);
                audioContent.Visibility = Visibility.Visible;
                ChangePlayStatus("-1");
                sliderProgress.Minimum = 0;
                sliderProgress.Value = 0;
                sliderProgress.Maximum = 0;
                lblPosition.Text = "00:00";
                lblDuration.Text = "00:00";
                startTime.Text = string.Empty;
                endTime.Text = string.Empty;

                try
                {
                    using (var reader = new MediaFoundationReader(SelectAudioUrl))
                    {
                        sliderProgress.Maximum = reader.TotalTime.TotalMilliseconds;
                        lblDuration.Text = reader.TotalTime.ToString(@"mm\:ss");
                    }
                }
                catch (Exception ex)
                {
                    // A file the reader cannot open stays selected, but the slider stays at 0 and
                    // the duration label at 00:00.
                    MessageBox.Show("读取音频时长失败：" + ex.Message);
                }
            }
        }
        private void PrePlay(object sender, RoutedEventArgs e)
        {
            // No end value, so UpdateProgress never cuts this preview short; it ends only when the
            // device reaches the end of the file.
            StartPlayback(TimeSpan.Zero);
        }

        /// <summary>
        /// Guards: a file must be chosen and an active render endpoint must exist. It then tears
        /// down any earlier preview, shows the loading icon and builds the reader, device and
        /// timer. A null end means play to the end of the file; a value makes UpdateProgress stop
        /// there.
        /// </summary>
        private void StartPlayback(TimeSpan start, TimeSpan? end = null)
        {
            if (string.IsNullOrEmpty(SelectAudioUrl))
            {
                MessageBox.Show("请先选择音频...");
                return;
            }
            if (!CheckAudioDevice()) return;

            ChangePlayStatus("-1");

            Playing(null, null);

            if (AudioPlayer.Instance._isPlaying)
            {
                AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                AudioPlayer.Instance._isPlaying = false;
            }
            ChangePlayStatus("0");
            try
            {
                _reader = new MediaFoundationReader(SelectAudioUrl);
                // On a 60 s file, a start of 60 or an end of 61 is rejected, while an end of
                // exactly 60 is allowed.
                if (start >= _reader.TotalTime || (end.HasValue && end.Value > _reader.TotalTime))
                {
                    Playing(null, null);
                    MessageBox.Show("裁剪时间不能超过音频时长");
                    return;
                }
                // The seek and the stored range are set before the timer starts, because
                // UpdateProgress compares the reader position with previewEndTime from its first
                // tick.
                _reader.CurrentTime = start;
                previewStartTime = start;
                previewEndTime = end;
                _device = new WaveOutEvent();
                _device.Init(_reader);
                var dur = _reader.TotalTime;

                sliderProgress.Maximum = (int)dur.TotalMilliseconds;
                lblDuration.Text = dur.ToString(@"mm\:ss");

                _cts = new CancellationTokenSource();

                dt = new DispatcherTimer();
                // At 50 ms per tick, a ranged preview stops within about one tick after the reader
                // passes previewEndTime.
                dt.Interval = TimeSpan.FromMilliseconds(50);
                dt.Tick += (a, c) =>
                {
                    UpdateProgress();
                };
                dt.Start();

                // Playing unsubscribes this handler before it calls Stop, so its own teardown does
                // not re-enter Device_OnPlaybackStopped_.
                _device.PlaybackStopped += Device_OnPlaybackStopped_;
            }
            catch (Exception ex)
            {
                // Playing disposes whatever reader or device was already built before the error.
                Playing(null, null);
                MessageBox.Show(ex.ToString());
                return;
            }
            _device?.Play();

            ChangePlayStatus("1");
            // Only a ranged preview shows the stop caption; ClickAudition checks previewEndTime to
            // treat a second press as stop.
            playbtn.Content = end.HasValue ? "停止播放" : "试听效果";

            UpdateProgress();
        }
        public void Playing(object sender, RoutedEventArgs e)
        {
            // Every step checks for null or sets a plain value, so this can run when nothing is
            // playing.
            dt?.Stop();
            previewEndTime = null;
            if (_device != null)
            {
                _device.PlaybackStopped -= Device_OnPlaybackStopped_;
                _device.Stop();
                _device.Dispose();
                _device = null;
            }
            _reader?.Dispose();
            _reader = null;
            // 重置滑块锁
            _sliderLock = false;

            playbtn.Content = "试听效果";
            ChangePlayStatus("-1");
        }

        /// <summary>
        /// Three mutually exclusive icons: "-1" idle, "0" loading, "1" playing; any other string
        /// changes nothing.
        /// </summary>
        private void ChangePlayStatus(string status)
        {
            if (status == "-1")
            {
                prePlay_.Visibility = Visibility.Visible;
                playLoading_.Visibility = Visibility.Collapsed;
                playing_.Visibility = Visibility.Collapsed;
            }
            if (status == "0")
            {
                prePlay_.Visibility = Visibility.Collapsed;
                playLoading_.Visibility = Visibility.Visible;
                playing_.Visibility = Visibility.Collapsed;
            }
            if (status == "1")
            {
                prePlay_.Visibility = Visibility.Collapsed;
                playLoading_.Visibility = Visibility.Collapsed;
                playing_.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Called on each timer tick and after seeks; with no reader the position counts as zero.
        /// With an end of 20 s and a position of 20.04 s, the slider is pinned to 20000, the label
        /// shows 00:20 and playback is torn down. Otherwise the slider mirrors the position unless
        /// a drag holds _sliderLock.
        /// </summary>
        private void UpdateProgress()
        {
            try
            {
                var current = _reader?.CurrentTime ?? TimeSpan.Zero;
                if (previewEndTime.HasValue && current >= previewEndTime.Value)
                {
                    sliderProgress.Value = previewEndTime.Value.TotalMilliseconds;
                    lblPosition.Text = previewEndTime.Value.ToString(@"mm\:ss");
                    Playing(null, null);
                    return;
                }
                if (!_sliderLock)
                {
                    sliderProgress.Value = (int)current.TotalMilliseconds;
                    lblPosition.Text = current.ToString(@"mm\:ss");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void Device_OnPlaybackStopped_(object sender, StoppedEventArgs e)
        {
            // PlaybackStopped may arrive off the UI thread, so the work is marshalled to the
            // Dispatcher. The sender check ignores a stop from a device that has since been
            // replaced or cleared.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (sender != _device) return;
                UpdateProgress();
                Playing(null, null);
            }));
        }

        /// <summary>
        /// Needs a user id, trying guest login first. It then acts as a toggle: a running ranged
        /// preview is stopped, and a busy shared player is only stopped; otherwise the typed
        /// seconds are checked and previewed.
        /// </summary>
        private void ClickAudition(object sender, RoutedEventArgs e)
        {
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }
            if (previewEndTime.HasValue)
            {
                Playing(null, null);
                return;
            }
            if (!CheckReady()) return;

            if (AudioPlayer.Instance._isPlaying)
            {
                AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                AudioPlayer.Instance._isPlaying = false;
                return;
            }

            double s, e2;
            // Decimal seconds are accepted, and the upper bound keeps TimeSpan.FromSeconds from
            // overflowing. For example, start 5 and end 12.5 previews 5 s to 12.5 s, while start
            // 10 and end 10 is rejected.
            if (!double.TryParse(startTime.Text, out s) ||
                !double.TryParse(endTime.Text, out e2) ||
                double.IsNaN(s) || double.IsInfinity(s) ||
                double.IsNaN(e2) || double.IsInfinity(e2) ||
                s < 0 || e2 <= s || e2 >= TimeSpan.MaxValue.TotalSeconds)
            {
                MessageBox.Show("请输入有效的裁剪时间，结束时间必须大于开始时间");
                return;
            }

            StartPlayback(TimeSpan.FromSeconds(s), TimeSpan.FromSeconds(e2));
        }

        /// <summary>
        /// Export needs a login and vipstatus "1". It stops all playback, checks that both boxes
        /// are filled, then passes the raw box text to FFmpegUtil.CutAudio on a worker thread.
        /// </summary>
        private async void ClickExport(object sender, RoutedEventArgs e)
        {
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }
            if(UserInfo.GetSettingString("vipstatus") != "1"){
                _mainWindow.ShowVipPopup(null, null);
                return;
            };
            ChangePlayStatus("-1");
            Playing(null, null);

            if (AudioPlayer.Instance._isPlaying)
            {
                AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                AudioPlayer.Instance._isPlaying = false;
            }

            if (!CheckReady()) return;

            string fileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(SelectAudioUrl);
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = fileNameNoExt + "_音频裁剪.mp3";
            saveFileDialog.DefaultExt = ".mp3";
            saveFileDialog.Filter = "所有文件|*.*";
            if (saveFileDialog.ShowDialog() == true)
            {

                String SavePath = saveFileDialog.FileName;

                // The box text and path are copied into locals on the UI thread, because WPF
                // controls cannot be read from the Task.Run worker.
                var time1 = startTime.Text;
                var time2 = endTime.Text;
                var sourcePath = SelectAudioUrl;
                _mainWindow.ShowLoading("");

                bool result = false;
                await Task.Run(() =>
                {
                    result = FfmpegSdk.FFmpegUtil.CutAudio(sourcePath, SavePath, time1, time2);
                });
                _mainWindow.CloseLoading();
                if (result)
                {
                    MessageBox.Show("导出完成！");
                }
                else
                {
                    MessageBox.Show("生成失败！");
                }
            }
        }
        /// <summary>
        /// Checks only that a file is chosen and that both boxes are non-empty, not that they hold
        /// numbers.
        /// </summary>
        private bool CheckReady()
        {
            if (SelectAudioUrl == "")
            {
                MessageBox.Show("请先选择音频...");
                return false;
            }
            if (startTime.Text.Length == 0)
            {
                MessageBox.Show("请选择开始时间");
                return false;
            }
            if (endTime.Text.Length == 0)
            {
                MessageBox.Show("请选择结束时间");
                return false;
            }
            return true;
        }
        public bool CheckAudioDevice()
        {
            // Counts active render endpoints through Core Audio; with zero, WaveOutEvent would
            // have no output, so the user is told and playback is skipped.
            using var enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            var endpoints = enumerator.EnumerateAudioEndPoints(
                NAudio.CoreAudioApi.DataFlow.Render,
                NAudio.CoreAudioApi.DeviceState.Active);
            if (endpoints.Count > 0){
                return true;
            } else {
                MessageBox.Show("系统暂无可用音频设备导致本次播放失败，建议检查耳机等设备是否接入、检查声卡驱动、重启客户端或重启电脑");
                return false;
            }
            
        }

        /// <summary>
        /// True while the mouse is held on the slider, so timer updates do not move the thumb
        /// during a drag.
        /// </summary>
        public bool _sliderLock = false;
        public CancellationTokenSource _cts;
        private DispatcherTimer dt;
        /// <summary>
        /// A value here means a ranged preview is running; previewStartTime is its lower bound when
        /// seeking.
        /// </summary>
        private TimeSpan? previewEndTime = null;
        private TimeSpan previewStartTime = TimeSpan.Zero;

        private void sliderProgress_ValueChanged(object sender, EventArgs e)
        {
            if (_sliderLock)
            {
                // During a drag the label follows the thumb instead of the reader.
                lblPosition.Text = TimeSpan.FromMilliseconds(sliderProgress.Value).ToString(@"mm\:ss");
            }
        }

        private void sliderProgress_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _sliderLock = true;
        }

        /// <summary>
        /// Seeks on release. In a ranged preview the target is clamped, e.g. with a range of 10–20
        /// s, a drop at 25 s seeks to 20 s, and UpdateProgress then finds the end reached and
        /// stops.
        /// </summary>
        private void sliderProgress_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _sliderLock = false;
            if (_reader == null) return;
            var newTime = TimeSpan.FromMilliseconds(sliderProgress.Value);
            if (previewEndTime.HasValue)
            {
                if (newTime < previewStartTime) newTime = previewStartTime;
                if (newTime > previewEndTime.Value) newTime = previewEndTime.Value;
            }
            _reader.CurrentTime = newTime;
            UpdateProgress();
        }

        private void ClickStart(object sender, MouseButtonEventArgs e)
        {
            // Whole seconds, truncated: a thumb at 12.9 s writes 12.
            startTime.Text = ((int)TimeSpan.FromMilliseconds(sliderProgress.Value).TotalSeconds).ToString();
        }
        private void ClickEnd(object sender, MouseButtonEventArgs e)
        {
            endTime.Text = ((int)TimeSpan.FromMilliseconds(sliderProgress.Value).TotalSeconds).ToString();
        }
    }
}
