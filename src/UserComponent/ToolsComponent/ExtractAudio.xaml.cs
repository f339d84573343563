/*
 * Pulls the audio out of a chosen MP4 and saves it as a file the user names; only logged-in VIP
 * users can export. ClickSelect stores the video path and tries to read its length with NAudio.
 * ClickExport checks login and VIP status, asks for a destination, and runs
 * FFmpegUtil.ExtractAudio on a worker thread while the loading overlay shows. There is no preview,
 * and the shared audio player is not touched.
 */
using FfmpegSdk;
using NAudio.Wave;
using soldavik.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MessageBox = System.Windows.MessageBox;

namespace soldavik.UserComponent.ToolsComponent
{
    /// <summary>
    /// ExtractAudio.xaml 的交互逻辑
    /// </summary>
    public partial class ExtractAudio : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Found once at construction, and null if no MainWindow is open then.
        /// </summary>
        private MainWindow _mainWindow = Application.Current.Windows.Cast<System.Windows.Window>()
                                           .FirstOrDefault(window => window is MainWindow) as MainWindow;

        private string SelectAudioUrl = "";


        /// <summary>
        /// Video length in milliseconds as read by NAudio, or 0 when it cannot be read.
        /// </summary>
        private int TotalMilliseconds = 0;
        public ExtractAudio()
        {
            InitializeComponent();
        }


        private async void ClickSelect(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "配音鱼选择视频";
            openFileDialog.RestoreDirectory = true; // 是否恢复到上次打开的文件夹 
            openFileDialog.Multiselect = false;     // 只选一个文件
            openFileDialog.Filter = "mp4文件|*.mp4";

            if (openFileDialog.ShowDialog() == true)
            {
                SelectAudioUrl = openFileDialog.FileName;
                OneAudio.Text = Path.GetFileName(openFileDialog.FileName);

                try
                {
                    // AudioFileReader is opened on the .mp4 directly. The using block disposes it
                    // before export opens the same file.
                    using (AudioFileReader audioFile = new AudioFileReader(SelectAudioUrl))
                    {
                        int duration = (int)audioFile.TotalTime.TotalMilliseconds;
                        TotalMilliseconds = duration;
                    }
                }
                catch (Exception)
                {
                    //读不出音频时长时仍交由导出提取，提取不到会提示生成失败
                    TotalMilliseconds = 0;
                }
            }
        }

        private async void ClickExport(object sender, RoutedEventArgs e)
        {

            // When no user id is stored, a synchronous guest login is attempted. Only a failed
            // attempt shows the login popup.
            if (UserInfo.GetSettingString("userid") == null || ""== UserInfo.GetSettingString("userid"))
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

            if ("" == SelectAudioUrl)
            {
                MessageBox.Show("请先选择视频...");
                return ;
            }

            string fileNameNoExt = Path.GetFileNameWithoutExtension(SelectAudioUrl);
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // For example, clip.mp4 suggests clip_音频提取.mp3. The chosen path is passed to FFmpeg
            // unchanged.
            saveFileDialog.FileName = fileNameNoExt + "_音频提取.mp3";
            saveFileDialog.DefaultExt = ".mp3";
            saveFileDialog.Filter = "所有文件|*.*";

            if (saveFileDialog.ShowDialog() == true)
            {
                // 获取选择的文件路径
                string SavePath = saveFileDialog.FileName;
                _mainWindow.ShowLoading();

                bool result = false;

                // Extraction runs off the UI thread. result is checked after the await, and
                // failures show a generic message.
                await Task.Run( () =>
                {
                    result = FFmpegUtil.ExtractAudio(SelectAudioUrl, SavePath);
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
    }
}
