/*
 * Lets the user pick one MP4 video and export a processed copy through FFmpegUtil.Md5. ClickSelect
 * stores the path in SelectVideoUrl and shows the file name. ClickExport checks login, then VIP
 * status, then that a video was chosen, and asks for a save path. It then runs the call on a
 * worker thread behind the main window's loading overlay and reports success or failure in a
 * message box.
 */
using FfmpegSdk;
using soldavik.Models;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using soldavik.Utils;
using static System.Net.WebRequestMethods;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;

namespace soldavik.UserComponent.ToolsComponent
{
    public partial class Md5 : UserControl
    {
        private string SelectVideoUrl = "";
        /// <summary>
        /// Found once at construction among the open windows; null if no MainWindow is open.
        /// </summary>
        MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
        public Md5()
        {
            InitializeComponent();
        }

        private async void ClickSelect(object sender, MouseButtonEventArgs e)
        {
            
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "配音鱼选择视频";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = "mp4文件|*.mp4";
            bool? result = openFileDialog.ShowDialog();
            // A cancelled dialog returns false and keeps any earlier selection.
            if (result.Value)
            {
                SelectVideoUrl = openFileDialog.FileName;
                OneAudio.Text = Path.GetFileName(openFileDialog.FileName);
            }
        }

        private async void ClickExport(object sender, RoutedEventArgs e)
        {
            // Without a user id, a guest login is tried first; the login popup opens only if that
            // fails.
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }
            // Only a vipstatus of exactly "1" may export.
            if (UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null);
                return;
            }
            if (SelectVideoUrl == "")
            {
                MessageBox.Show("请先选择视频...");
                return;
            }
            string fileNameNoExt = Path.GetFileNameWithoutExtension(SelectVideoUrl);
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // Example: "clip.mp4" suggests "clip_md5修改.mp4" in the save dialog.
            saveFileDialog.FileName = fileNameNoExt + "_md5修改.mp4";
            saveFileDialog.DefaultExt = ".mp4";
            saveFileDialog.Filter = "所有文件|*.*";
            bool? result = saveFileDialog.ShowDialog();
            if (result.Value)
            {
                string SavePath = saveFileDialog.FileName;
                _mainWindow.ShowLoading("");
                bool ExportResult = false;
                // ExportResult is written on the worker thread and read only after the await
                // completes, back on the UI thread.
                await Task.Run(() =>
                {
                    ExportResult = FFmpegUtil.Md5(SelectVideoUrl, SavePath);
                });
                _mainWindow.CloseLoading();
                if (ExportResult) { MessageBox.Show("导出完成！"); } else { MessageBox.Show("生成失败！"); }
            }
        }
    }
}
