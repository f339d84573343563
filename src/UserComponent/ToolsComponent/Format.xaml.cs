/*
 * Lets the user pick one MP3, choose a target type by button and export a converted copy through
 * FFmpegUtil.Format. ClickSelect stores the chosen path in SelectAudioUrl, and the ClickType
 * handlers only set FormatType. ClickExport checks login and VIP status, builds the suggested save
 * name from both fields, then runs the conversion on a worker thread while the main window shows
 * its loading overlay. The chosen type reaches the conversion only through the extension of the
 * save path.
 */
using FfmpegSdk;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using soldavik.Utils;

namespace soldavik.UserComponent.ToolsComponent
{
    public partial class Format : UserControl
    {
        /// <summary>
        /// Looked up once, when the control is built, among the application's open windows; it is
        /// null if no MainWindow is open, and all popup and loading calls go through it.
        /// </summary>
        MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
        private string SelectAudioUrl = "";
        private string FormatType = "aac";
        private string AudioUrl = "";
        public Format()
        {
            InitializeComponent();
            FormatType = "aac";
        }

        private async void ClickSelect(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "配音鱼选择音频";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = "mp3文件|*.mp3";
            bool? result = openFileDialog.ShowDialog();
            // ShowDialog returns false on cancel, which leaves any earlier selection in place.
            if (result.Value)
            {
                SelectAudioUrl = openFileDialog.FileName;
                OneAudio.Text = System.IO.Path.GetFileName(openFileDialog.FileName);
            }
        }

        private async void ClickExport(object sender, RoutedEventArgs e)
        {
            // A missing or empty user id first tries a guest login; only if that fails does the
            // login popup open and the export stop.
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }
            // Export needs vipstatus to be exactly the string "1"; any other value, including
            // null, opens the VIP popup.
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
            string fileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(SelectAudioUrl);
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // Example: "song.mp3" with FLAC chosen suggests "song_格式转换.flac".
            saveFileDialog.FileName = fileNameNoExt + "_格式转换."+ FormatType;
            saveFileDialog.DefaultExt = ".mp3";
            saveFileDialog.Filter = "所有文件|*.*";
            bool? result = saveFileDialog.ShowDialog();
            if (result.Value)
            {
                string SavePath = saveFileDialog.FileName;
                _mainWindow.ShowLoading("");
                bool isFormatSuccess = false;
                // The conversion runs off the UI thread; execution resumes on the UI thread after
                // the await, so the overlay is closed and the message shown from there.
                await Task.Run(() =>
                {
                    isFormatSuccess = FFmpegUtil.Format(SelectAudioUrl, SavePath);
                });
                _mainWindow.CloseLoading();
                if (isFormatSuccess) { MessageBox.Show("导出完成！"); } else { MessageBox.Show("生成失败！"); }
            }
        }

        private void ClickType1(object sender, RoutedEventArgs e)
        {
            FormatType = "aac";
        }

        private void ClickType2(object sender, RoutedEventArgs e)
        {
            FormatType = "mov";
        }

        private void ClickType3(object sender, RoutedEventArgs e)
        {
            FormatType = "wav";
        }

        private void ClickType4(object sender, RoutedEventArgs e)
        {
            FormatType = "flac";
        }

        private void ClickType5(object sender, RoutedEventArgs e)
        {
            FormatType = "m4a";
        }
    }
}
