/*
 * Re-encodes a chosen MP3 with a sample rate, bit rate and channel mode picked by the user, either
 * as a preview played in the app or as an export to a chosen file. Two sliders index into fixed
 * lists of sample rates and bit rates, and three buttons set channelMode to 0, 1 or 2. Besides the
 * paths, these fields are what FFmpegUtil.Extract receives. Preview and export share the login
 * check, the AudioPlayer toggle and the FFmpeg call on a worker thread. Only export also needs the
 * VIP flag and a save dialog.
 */
using FfmpegSdk;
using NAudio.Wave;
using soldavik.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;


namespace soldavik.UserComponent.ToolsComponent
{
    /// <summary>
    /// Extract.xaml 的交互逻辑
    /// </summary>
    public partial class Extract : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Looked up once at construction, and null if no MainWindow is open at that time.
        /// </summary>
        private MainWindow _mainWindow = Application.Current.Windows.Cast<System.Windows.Window>()
                                               .FirstOrDefault(window => window is MainWindow) as MainWindow;


        /// <summary>
        /// Path of the source MP3. An empty value means none has been chosen, which blocks both
        /// preview and export.
        /// </summary>
        private string SelectAudioUrl = "";

        private string AudioUrl = "";

        /// <summary>
        /// Encode settings sent to FFmpegUtil.Extract as text. The rate handlers overwrite them
        /// with list entries selected by slider index.
        /// </summary>
        private int sampleRate = 8000;

        private int bitRate = 32;

        /// <summary>
        /// Holds 0, 1 or 2, set by ClickType1, ClickType2 and ClickType3. What each value means is
        /// decided inside FFmpegUtil.Extract.
        /// </summary>
        private int channelMode = 0;

        public Extract()
        {
            InitializeComponent();
            // Slider ranges are 0 to Count-1 so that every position is a valid list index: 0 to 7
            // for sample rates and 0 to 6 for bit rates.
            sampleRateSlider.Maximum = GetSampleRates().Count - 1;
            bitRateSlider.Maximum = GetBitRates().Count - 1;

            // Starts both sliders at index 2 and writes the matching labels, 16000hz and 96k,
            // directly.
            sampleRateSlider.Value = 2;
            bitRateSlider.Value = 2;
            sampleRateText.Text = GetSampleRates()[2].ToString() + "hz";
            bitRateText.Text = GetBitRates()[2].ToString() + "k";
            Utils.PyeTools.DeleteMusicDirectory();
        }
        #region 
        /// <summary>
        /// Works as a toggle. A click while the shared player is playing only stops it; otherwise
        /// the handler checks the source, renders a preview and plays it.
        /// </summary>
        private async void ClickAudition(object sender, RoutedEventArgs e)
        {
            // 快速检查登录状态
            if (Utils.UserInfo.GetSettingString("userid") == null || "" == Utils.UserInfo.GetSettingString("userid"))
            {
                // When no user id is stored, a synchronous guest login is tried first. The login
                // popup is shown only if that attempt fails.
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

            _mainWindow.ShowLoading();

            var newFolderPath = Utils.PyeTools.GetMusicPath();

            bool result = false;
            // Renders to the temporary music path on a worker thread. The result is played only if
            // FFmpeg reported success.
            await Task.Run( () =>
            {
               result= FFmpegUtil.Extract(SelectAudioUrl, newFolderPath, sampleRate.ToString(), bitRate.ToString(), channelMode.ToString());
            });

            _mainWindow.CloseLoading();
            if (result)
            {
                PlayAudio(newFolderPath);
            }
            else
            {
                MessageBox.Show("生成失败！");
            }

        }

        /// <summary>
        /// Export follows the same path as preview, plus a VIP check and a save dialog. The output
        /// goes straight to the chosen file.
        /// </summary>
        private async void ClickExport(object sender, RoutedEventArgs e)
        {
            // 快速检查登录状态
            if (UserInfo.GetSettingString("userid") == null || ""== UserInfo.GetSettingString("userid"))
            {
                bool success = GuestLogin.EnsureLoggedInSync(); // 尝试同步登录
                if (!success)
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }

            // Export is blocked unless the vipstatus setting is exactly "1".
            if (Utils.UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null); ;
                return;
            }

            // Any running preview is stopped before the source is validated, so even a rejected
            // export resets the play button.
            if (Utils.AudioPlayer.Instance._isPlaying)
            {
                Utils.AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                Utils.AudioPlayer.Instance._isPlaying = false;
            }

            if (SelectAudioUrl == "")
            {
                MessageBox.Show("请先选择音频...");
                return;
            }

            if (Utils.AudioPlayer.Instance._isPlaying)
            {
                Utils.AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                Utils.AudioPlayer.Instance._isPlaying = false;
            }

            string fileNameNoExt = Path.GetFileNameWithoutExtension(SelectAudioUrl);
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // The suggested name is the source base name plus a suffix, so song.mp3 becomes
            // song_音频修改.mp3.
            saveFileDialog.FileName = fileNameNoExt + "_音频修改.mp3";
            saveFileDialog.DefaultExt = ".mp3";
            // Any extension is allowed here. DefaultExt is used only when the user types no
            // extension.
            saveFileDialog.Filter ="所有文件|*.*";    

            if (saveFileDialog.ShowDialog() == true)
            {
                // 获取选择的文件路径
                string SavePath = saveFileDialog.FileName;
                _mainWindow.ShowLoading();

                bool result=false;

                // The encode runs on a worker thread while the loading overlay shows. result is
                // read after the await.
                await Task.Run( () =>
                {
                    result = FFmpegUtil.Extract(SelectAudioUrl, SavePath, sampleRate.ToString(), bitRate.ToString(), channelMode.ToString());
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
        /// If the player is playing, stops it. Otherwise it plays Url and subscribes
        /// OnPlaybackStopped so the caption returns to idle when playback ends.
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
        /// Raised when playback ends or is stopped, and resets the caption and the shared flag.
        /// </summary>
        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            playbtn.Content = "试听效果";
            Utils.AudioPlayer.Instance._isPlaying = false;
        }
        #endregion


        /// <summary>
        /// Stops any preview, then records the chosen path and shows its file name. No duration is
        /// read here.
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
            }
        }

        /// <summary>
        /// The three channel buttons set channelMode to 0, 1 and 2 in order.
        /// </summary>
        private void ClickType1(object sender, RoutedEventArgs e)
        {
            channelMode = 0;
        }
        private void ClickType2(object sender, RoutedEventArgs e)
        {
            channelMode = 1;
        }
        private void ClickType3(object sender, RoutedEventArgs e)
        {
            channelMode = 2;
        }

        /// <summary>
        /// Truncates the slider value to an index and applies it only when it is in range. For
        /// example, a value of 6 selects 44100 and shows 44100hz.
        /// </summary>
        private void sampleRateChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int index= (int)(sampleRateSlider.Value); 
            if (index<GetSampleRates().Count)
            {
                sampleRate = GetSampleRates()[index];
                sampleRateText.Text = sampleRate.ToString() + "hz";
            }
        }

        /// <summary>
        /// Same indexing for bit rates. A value of 3 selects 128 and shows 128k.
        /// </summary>
        private void bitRateChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int index = (int)(bitRateSlider.Value);
            if (index < GetBitRates().Count)
            {
                bitRate = GetBitRates()[index];
                bitRateText.Text = bitRate.ToString() + "k";
            }
        }

        /// <summary>
        /// Builds a new list on every call. The order matters because slider positions index into
        /// it and the constructor derives the slider Maximum from its Count.
        /// </summary>
        private List<int> GetSampleRates()
        {
            List<int> SampleRates = new List<int>();
            SampleRates.Add(8000);
            SampleRates.Add(11025);
            SampleRates.Add(16000);
            SampleRates.Add(22050);
            SampleRates.Add(24000);
            SampleRates.Add(32000);
            SampleRates.Add(44100);
            SampleRates.Add(48000);
            return SampleRates;
        }

        /// <summary>
        /// Bit rates in kbps, ascending, indexed by bitRateSlider in the same way as the
        /// sample-rate list.
        /// </summary>
        private List<int> GetBitRates()
        {
            List<int> SampleRates = new List<int>();
            SampleRates.Add(32);
            SampleRates.Add(64);
            SampleRates.Add(96);
            SampleRates.Add(128);
            SampleRates.Add(160);
            SampleRates.Add(192);
            SampleRates.Add(320);
            return SampleRates;
        }
    }
}
