/*
 * Lets the user pick a voice MP3 and a background-music MP3, set two volume multipliers, a start
 * delay and a tail length, and then preview or export the mix. The file pickers and slider
 * handlers only store values in fields. ClickAudition and ClickExport read those fields, compute
 * the output length as Delay + Continuation + voice duration, and pass everything to
 * FFmpegUtil.AddBgm on a worker thread. A preview is written to the path from
 * PyeTools.GetMusicPath and played through the shared AudioPlayer singleton. Every handler keeps
 * that player's _isPlaying flag and the play button's caption in step.
 */
using FfmpegSdk;
using NAudio.Wave;
using soldavik.Utils;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;

namespace soldavik.UserComponent.ToolsComponent
{
    /// <summary>
    /// AddBgm.xaml 的交互逻辑
    /// </summary>
    public partial class AddBgm : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Resolved once, when the control is built, by finding the open MainWindow. The loading
        /// overlay and the login and VIP popups are reached through it, and it is null if no
        /// MainWindow is open at that moment.
        /// </summary>
        private MainWindow _mainWindow = Application.Current.Windows.Cast<System.Windows.Window>()
                                           .FirstOrDefault(window => window is MainWindow) as MainWindow;


        /// <summary>
        /// Full paths of the voice track and the background track. An empty string means nothing
        /// has been chosen yet, and both preview and export refuse to run.
        /// </summary>
        private string SelectAudioUrl = "";
        private string SelectAudioUrl2 = "";

        private string AudioUrl = "";

        /// <summary>
        /// Volume multipliers passed to FFmpegUtil.AddBgm as text. The slider handlers only ever
        /// write whole numbers, so a slider at 2.7 gives "2".
        /// </summary>
        private string AudioVolume = "1";
        private string BgmVolume = "1";

        /// <summary>
        /// Seconds of background music before the voice starts, and seconds the music keeps playing
        /// after the voice ends.
        /// </summary>
        private int Delay = 0;
        private int Continuation = 0;

        /// <summary>
        /// Length of the voice track in whole seconds, rounded up when the voice file is picked. It
        /// stays 0 until a file is picked.
        /// </summary>
        private int TotalTime = 0;

        public AddBgm()
        {
            InitializeComponent();
            // Runs PyeTools.DeleteMusicDirectory each time the control is created, before any
            // preview is generated.
            Utils.PyeTools.DeleteMusicDirectory();
        }

        #region 
        /// <summary>
        /// Works as a toggle. If the shared player is playing, the click only stops it; otherwise
        /// the handler validates both files, renders a mix and plays it.
        /// </summary>
        private async void ClickAudition(object sender, RoutedEventArgs e)
        {
            // 快速检查登录状态
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                // When no user id is stored, a synchronous guest login is tried first. The login
                // popup appears only if that attempt fails.
                bool success = GuestLogin.EnsureLoggedInSync(); // 尝试同步登录
                if (!success)
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }

            if (Utils.AudioPlayer.Instance._isPlaying)
            {
                Utils.AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                Utils.AudioPlayer.Instance._isPlaying = false;
                return;
            }

            if (SelectAudioUrl == "")
            {
                MessageBox.Show("请先选择音频...");
                return;
            }

            if (SelectAudioUrl2 == "")
            {
                MessageBox.Show("请选择背景音乐...");
                return;
            }

            _mainWindow.ShowLoading();

            // Total output length. For example, Delay 3, Continuation 5 and a 62-second voice give
            // 70 seconds, so the music covers the lead-in, the voice and the tail.
            int musicSeconds = Delay + Continuation + TotalTime;


            var newFolderPath = Utils.PyeTools.GetMusicPath();

            bool result = false;
            // The FFmpeg call runs off the UI thread so the loading overlay can show. result is
            // read only after the await returns.
            await Task.Run(() =>
            {
                result = FFmpegUtil.AddBgm(SelectAudioUrl, SelectAudioUrl2, newFolderPath, AudioVolume, BgmVolume, Delay, musicSeconds);
            });

            _mainWindow.CloseLoading();
            if (result)
            {
                // Plays the rendered preview from the temporary music path.
                PlayAudio(newFolderPath);
            }
            else
            {
                MessageBox.Show("生成失败！");
            }

        }

        /// <summary>
        /// Unlike preview, export also requires the vipstatus setting to equal "1". It asks for a
        /// destination before rendering the same mix.
        /// </summary>
        private async void ClickExport(object sender, RoutedEventArgs e)
        {
            // 快速检查登录状态
            if (UserInfo.GetSettingString("userid") == null || ""==UserInfo.GetSettingString("userid"))
            {
                bool success = GuestLogin.EnsureLoggedInSync(); // 尝试同步登录
                if (!success)
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }

            if (Utils.UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null);
                return;
            }

            if (SelectAudioUrl == "")
            {
                MessageBox.Show("请先选择音频...");
                return;
            }

            if (SelectAudioUrl2 == "")
            {
                MessageBox.Show("请选择背景音乐...");
                return;
            }

            // Stops any running preview so the caption and the shared flag are reset before the
            // export starts.
            if (Utils.AudioPlayer.Instance._isPlaying)
            {
                Utils.AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                Utils.AudioPlayer.Instance._isPlaying = false;
            }

            string fileNameNoExt = Path.GetFileNameWithoutExtension(SelectAudioUrl);
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // The suggested name is the voice file's base name plus a suffix, so talk.mp3 becomes
            // talk_添加背景音乐.mp3.
            saveFileDialog.FileName = fileNameNoExt + "_添加背景音乐.mp3";
            saveFileDialog.DefaultExt = ".mp3";
            // The filter accepts any extension, so the chosen name may not end in .mp3. DefaultExt
            // is added only when the user types no extension.
            saveFileDialog.Filter = "所有文件|*.*";

            if (saveFileDialog.ShowDialog() == true)
            {
                // 获取选择的文件路径
                string SavePath = saveFileDialog.FileName;
                _mainWindow.ShowLoading();
                int musicSeconds = Delay + Continuation + TotalTime;
                bool result = false;

                await Task.Run( () =>
                {
                    result = FFmpegUtil.AddBgm(SelectAudioUrl, SelectAudioUrl2, SavePath, AudioVolume, BgmVolume, Delay, musicSeconds);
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
        /// If the player is playing, stops it and resets the caption. Otherwise it starts Url and
        /// subscribes OnPlaybackStopped so the idle caption comes back when playback ends.
        /// </summary>
        private void PlayAudio(string Url)
        {
            if (Utils.AudioPlayer.Instance._isPlaying)
            {
                Utils.AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                Utils.AudioPlayer.Instance._isPlaying = false;
            }
            else
            {
                Utils.AudioPlayer.Instance.Play(Url, false);
                Utils.AudioPlayer.Instance.player.PlaybackStopped += OnPlaybackStopped; 
                playbtn.Content = "停止播放";
                Utils.AudioPlayer.Instance._isPlaying = true;
            }
        }

        /// <summary>
        /// Raised when the player stops, either at the end of the file or through Stop. Restores
        /// the idle caption and clears the shared flag.
        /// </summary>
        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            playbtn.Content = "试听效果";
            Utils.AudioPlayer.Instance._isPlaying = false;
        }
        #endregion


        #region 音频选择
        /// <summary>
        /// Stops any preview, lets the user pick one MP3 as the voice track, and measures its
        /// length with NAudio.
        /// </summary>
        private async void ClickSelect(object sender, MouseButtonEventArgs e)
        {
            if (Utils.AudioPlayer.Instance._isPlaying)
            {
                Utils.AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                Utils.AudioPlayer.Instance._isPlaying = false;
            }

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "配音鱼选择音频";
            openFileDialog.RestoreDirectory = true; // 是否恢复到上次打开的文件夹 
            openFileDialog.Multiselect = false;     // 只选一个文件
            openFileDialog.Filter = "mp3文件|*.mp3";

            if (openFileDialog.ShowDialog() == true)
            {
                SelectAudioUrl = openFileDialog.FileName;
                OneAudio.Text = Path.GetFileName(openFileDialog.FileName);

                using (var audioFile = new AudioFileReader(SelectAudioUrl.ToString()))
                {
                    // Rounded up to whole seconds, so 61.2 s becomes 62. This keeps the computed
                    // output length from cutting off the last partial second of the voice.
                    TotalTime = (int)System.Math.Ceiling(audioFile.TotalTime.TotalSeconds);
                }
            }
        }


        /// <summary>
        /// Picks the background track. Its length is not read, because the output length depends
        /// only on the voice track and the two sliders.
        /// </summary>
        private async void ClickSelect2(object sender, MouseButtonEventArgs e)
        {
            if (Utils.AudioPlayer.Instance._isPlaying)
            {
                Utils.AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                Utils.AudioPlayer.Instance._isPlaying = false;
            }

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "配音鱼选择音频";
            openFileDialog.RestoreDirectory = true; // 是否恢复到上次打开的文件夹 
            openFileDialog.Multiselect = false;     // 只选一个文件
            openFileDialog.Filter = "mp3文件|*.mp3";

            if (openFileDialog.ShowDialog() == true)
            {
                SelectAudioUrl2 = openFileDialog.FileName;
                TwoAudio.Text = Path.GetFileName(openFileDialog.FileName);
            }
        }


        /// <summary>
        /// Truncates the slider value to a whole multiplier and shows it with a 倍 suffix.
        /// </summary>
        private void PauseOriVolumeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            AudioVolume = ((int)audioSlider.Value).ToString();
            oriText.Text = AudioVolume + "倍";
        }

        private void PauseBgmVolumeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            BgmVolume = ((int)bgmSlider.Value).ToString();
            bgmText.Text = BgmVolume + "倍";
        }

        /// <summary>
        /// Delay in whole seconds. The description line is rebuilt with the same number so it
        /// states when the voice begins.
        /// </summary>
        private void DelayChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Delay = (int)(delaySlider.Value);
            delayText.Text = Delay.ToString() + "秒";
            delayDesc.Text = "原声播放延迟（背景音乐播放" + Delay.ToString() + "秒后开始播放原声）" ;
        }

        /// <summary>
        /// Tail length in whole seconds, truncated from the slider. It feeds the musicSeconds total
        /// in both preview and export.
        /// </summary>
        private void ContinuationChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Continuation = (int)(continuationSlider.Value);
            continuationText.Text =Continuation.ToString() + "秒";
            continuationSliderDesc.Text = "背景音乐续播（原声播放结束" + Continuation.ToString() + "秒后背景音乐停止）";
        }
        #endregion
    }
}
