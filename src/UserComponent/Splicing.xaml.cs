/*
 * Lets the user pick two MP3 files and a pause length, then joins them through FFmpegUtil.Splicing
 * on a worker thread. The output goes either to the path from PyeTools.GetMusicPath for a preview
 * or to a user-chosen file for export. Playback goes through the shared AudioPlayer singleton; its
 * _isPlaying flag and the playbtn caption are set together by each handler that starts or stops
 * it. delay holds the pause as whole seconds in text and is sent unchanged to both the preview and
 * the export.
 */
using NAudio.Dsp;
using soldavik.Utils;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlTypes;

namespace soldavik.UserComponent
{
    /// <summary>
    /// Splicing.xaml 的交互逻辑
    /// </summary>
    public partial class Splicing : UserControl
    {
        /// <summary>
        /// Found once at construction among the open windows; used for the login, VIP and loading
        /// popups.
        /// </summary>
        MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
        String SelectAudioUrl = "";
        String SelectAudioUrl2 = "";
        string AudioUrl = "";
        /// <summary>
        /// Starts at "1" and is changed only by PauseValueChanged.
        /// </summary>
        String delay = "";
        public Splicing()
        {
            delay = "1";
            InitializeComponent();
            PyeTools.DeleteMusicDirectory();
        }

        /// <summary>
        /// Stops any shared playback first; a cancelled dialog keeps the earlier choice of first
        /// file.
        /// </summary>
        private async void ClickSelect(object sender, MouseButtonEventArgs e)

        {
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
                OneAudio.Text = Path.GetFileName(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Same flow as ClickSelect, but it fills the second file slot.
        /// </summary>
        private async void ClickSelect2(object sender, MouseButtonEventArgs e)
        {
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
                SelectAudioUrl2 = openFileDialog.FileName;
                TwoAudio.Text = Path.GetFileName(openFileDialog.FileName);
            }
        }
        /// <summary>
        /// After the login check this acts as a toggle: a busy shared player is only stopped.
        /// Otherwise both files must be chosen, and the joined result is written to the music path
        /// and played.
        /// </summary>
        private async void ClickAudition(object sender, RoutedEventArgs e)
        {
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }
            if (AudioPlayer.Instance._isPlaying)
            {
                AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                AudioPlayer.Instance._isPlaying = false;
                return;
            }
            if (SelectAudioUrl == "")
            {
                MessageBox.Show("请先选择第一个音频...");
                return;
            }
            if (SelectAudioUrl2 == "")
            {
                MessageBox.Show("请选择第二个音频...");
                return;
            }
            _mainWindow.ShowLoading("");

            // The output path is taken on the UI thread before the worker starts, and the same
            // path is later passed to PlayAudio.
            string newFolderPath = PyeTools.GetMusicPath();
            bool result = false;
            await Task.Run(() =>
            {
                result = FfmpegSdk.FFmpegUtil.Splicing(SelectAudioUrl, SelectAudioUrl2, newFolderPath, delay);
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
        /// Needs a login and vipstatus "1". It stops shared playback and asks for a target file,
        /// then runs the same Splicing call as the preview, writing to that file.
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
            if (SelectAudioUrl == "")
            {
                MessageBox.Show("请先选择第一个音频...");
                return;
            }
            if (SelectAudioUrl2 == "")
            {
                MessageBox.Show("请选择第二个音频...");
                return;
            }
            if (AudioPlayer.Instance._isPlaying)
            {
                AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                AudioPlayer.Instance._isPlaying = false;
            }
            string fileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(SelectAudioUrl);
            string fileNameNoExt2 = System.IO.Path.GetFileNameWithoutExtension(SelectAudioUrl2);
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // Suggested name from both inputs, e.g. a.mp3 and b.mp3 give a_b_音频拼接.mp3.
            saveFileDialog.FileName = fileNameNoExt + "_" + fileNameNoExt2 + "_音频拼接.mp3";
            saveFileDialog.DefaultExt = ".mp3";
            saveFileDialog.Filter = "所有文件|*.*";
            if (saveFileDialog.ShowDialog() == true)
            {
                String SavePath = saveFileDialog.FileName;
                _mainWindow.ShowLoading("");
                bool result = false;
                await Task.Run(() =>
                {
                    result = FfmpegSdk.FFmpegUtil.Splicing(SelectAudioUrl, SelectAudioUrl2, SavePath, delay);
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
        /// Toggles the shared player. If idle, it starts Url and hooks OnPlaybackStopped so the
        /// caption and flag reset when the track ends.
        /// </summary>
        private void PlayAudio(string Url)
        {
            if (AudioPlayer.Instance._isPlaying)
            {
                AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                AudioPlayer.Instance._isPlaying = false;
            }
            else
            {
                AudioPlayer.Instance.Play(Url, false);
                AudioPlayer.Instance.player.PlaybackStopped += OnPlaybackStopped;
                playbtn.Content = "停止播放";
                AudioPlayer.Instance._isPlaying = true;
            }
        }


        private void OnPlaybackStopped(object sender, NAudio.Wave.StoppedEventArgs e)
        {
            playbtn.Content = "试听效果";
            AudioPlayer.Instance._isPlaying = false;
        }

        private void PauseValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Truncates to whole seconds, e.g. a slider value of 2.7 gives "2", and shows it in
            // the description.
            delay = ((int)pauseSlider.Value).ToString();
            descText.Text = "插入" + delay + "秒停顿";
        }
    }
}
