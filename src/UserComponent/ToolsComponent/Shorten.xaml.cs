/*
 * Shortens long pauses in one MP3 through FFmpegUtil.Shorten, with a slider setting the pause
 * length in milliseconds. The same pauseMilliseconds value feeds both paths. ClickAudition needs
 * only a login, renders to PyeTools.GetMusicPath and plays the result. ClickExport also needs VIP
 * status and writes to a path the user chooses. Playback state lives in the shared
 * AudioPlayer.Instance, and each handler that stops or starts playback, along with
 * OnPlaybackStopped, keeps its _isPlaying flag and the playbtn label in step.
 */
using FfmpegSdk;
using NAudio.Wave;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using soldavik.Models;
using soldavik.Utils;

namespace soldavik.UserComponent.ToolsComponent
{
    public partial class Shorten : UserControl
    {
        /// <summary>
        /// Resolved once at construction from the open windows; null if no MainWindow is open.
        /// </summary>
        MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
        private string SelectAudioUrl = "";
        private string AudioUrl = "";
        /// <summary>
        /// Pause length in milliseconds used by both audition and export; it stays 120 until the
        /// slider changes it.
        /// </summary>
        private int pauseMilliseconds = 120;
        public Shorten()
        {
            InitializeComponent();
            // The music directory is cleared here, before any audition writes its rendered file to
            // PyeTools.GetMusicPath.
            PyeTools.DeleteMusicDirectory();
        }

        private async void ClickAudition(object sender, RoutedEventArgs e)
        {
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid")) { 
                if (!GuestLogin.EnsureLoggedInSync()) {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }

            // The button acts as a toggle: while audio plays, a click only stops it and restores
            // the label, without rendering again.
            if (AudioPlayer.Instance._isPlaying)
            {
                AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                AudioPlayer.Instance._isPlaying = false;
                return;
            }

            if (SelectAudioUrl == "")
            {
                MessageBox.Show("请先选择音频...");
                return;
            }
            _mainWindow.ShowLoading("");
            string newFolderPath = PyeTools.GetMusicPath();
            bool result = false;
            // Rendering runs on a worker thread; the result is read after the await, back on the
            // UI thread.
            await Task.Run(() =>
            {
                result = FFmpegUtil.Shorten(SelectAudioUrl, newFolderPath, pauseMilliseconds);
            });
            _mainWindow.CloseLoading();
            if (result)
            { 
                // Playback was stopped above, so PlayAudio takes its start branch here.
                PlayAudio(newFolderPath);
            }
            else { 
                MessageBox.Show("生成失败！");
            } 
            
        }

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
            if (UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null);
                return;
            }
            if (SelectAudioUrl == "")
            {
                MessageBox.Show("请先选择音频...");
                return;
            }
            // Playback is stopped before export so the label and the shared flag are reset while
            // the save dialog is open.
            if (AudioPlayer.Instance._isPlaying)
            {
                AudioPlayer.Instance.player.Stop();
                playbtn.Content = "试听效果";
                AudioPlayer.Instance._isPlaying = false;
            }
            string fileNameNoExt = Path.GetFileNameWithoutExtension(SelectAudioUrl);
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // Example: "talk.mp3" suggests "talk_缩短停顿.mp3".
            saveFileDialog.FileName = fileNameNoExt + "_缩短停顿.mp3";
            saveFileDialog.DefaultExt = ".mp3";
            saveFileDialog.Filter = "所有文件|*.*";
            bool? result = saveFileDialog.ShowDialog();
            if (result.Value)
            {
                string SavePath = saveFileDialog.FileName;
                _mainWindow.ShowLoading("");
                bool ExportResult = false;
                await Task.Run(() =>
                {
                    ExportResult = FFmpegUtil.Shorten(SelectAudioUrl, SavePath, pauseMilliseconds);
                });
                _mainWindow.CloseLoading();
                if (ExportResult) { MessageBox.Show("导出完成！"); } else { MessageBox.Show("生成失败！"); }
            }
        }

        /// <summary>
        /// Toggles playback of Url: if something is playing, it stops it and resets the label;
        /// otherwise it starts playback, hooks OnPlaybackStopped on the player and sets the label
        /// and the shared flag.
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
        //播放停止，回调事件
        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            // Resets the label and the shared flag once the player reports that playback ended, so
            // the next click starts playback again.
            playbtn.Content = "试听效果";
            AudioPlayer.Instance._isPlaying = false;
        }


        private void shortChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated to whole milliseconds, e.g. 150.7 becomes 150, and
            // both labels repeat it; at 200 the note says pauses longer than 200 ms become 200 ms.
            pauseMilliseconds = (int)shortSlider.Value;
            shortText.Text = pauseMilliseconds.ToString() + "ms";
            shortDescText.Text = "注：将时长大于" + pauseMilliseconds.ToString() + "毫秒的停顿缩短到" + pauseMilliseconds.ToString() + "毫秒";
        }

        private void ClickSelect(object sender, MouseButtonEventArgs e)
        {
            // Any playing audition is stopped before a new file is chosen.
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
            bool? result = openFileDialog.ShowDialog();
            if (result.Value)
            {
                SelectAudioUrl = openFileDialog.FileName;
                OneAudio.Text = Path.GetFileName(openFileDialog.FileName);
            }
        }
    }
}
