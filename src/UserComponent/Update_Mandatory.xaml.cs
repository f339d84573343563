/*
 * Runs a mandatory update in two user steps. The download click shows the progress panel and
 * fetches the update file asynchronously into the working directory. Progress events drive the bar
 * and the percent label, and completion shows either the prompt again with an error or the
 * completion panel. The install click closes the main window and moves the current executable
 * aside as a backup. It then moves the downloaded file into its place, restoring the backup if
 * that move fails, and starts the new executable. Both steps use the same file name in the working
 * directory, so install expects the download to have finished there.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.ComponentModel;

namespace soldavik.UserComponent
{
    public partial class Update_Mandatory : UserControl
    {
        /// <summary>
        /// Looked up once at construction from the open windows; the as-cast gives null if no
        /// MainWindow is open.
        /// </summary>
        private MainWindow _mainWindow =
            Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

        public Update_Mandatory()
        {
            InitializeComponent();
        }


        private void downloadNewVersionAPP(object sender, MouseButtonEventArgs e)
        {
            // Only one of the three panels is shown at a time; this switches to the progress
            // panel.
            showMandatoryUpdatePopup.Visibility = Visibility.Hidden;
            showDownloadProgress.Visibility = Visibility.Visible;
            showDownloadComplete.Visibility = Visibility.Hidden;

            WebClient wc = new WebClient();

            //更新地址
            string url = "https://downloads.example/windows/app/soldavik_update.new";
            // The destination is the process working directory, which UpdateApp also reads, so
            // both must build the same path.
            string currentDirectory = Directory.GetCurrentDirectory();
            string downloadFileName = "soldavik_update.new";
            string destinationPath = Path.Combine(currentDirectory, downloadFileName);
            // Handlers are attached before the download starts so its events reach them.
            wc.DownloadProgressChanged += wc_DownloadProgressChanged;
            wc.DownloadFileCompleted += wc_DownloadFileCompleted;
            // Returns at once; the third argument is the user token handed to the events.
            wc.DownloadFileAsync(new Uri(url), destinationPath, downloadFileName);

           
            wc.Dispose();

        }

        //进度条
        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The range is set in bytes on every event, so 1,250,000 of 5,000,000 received fills a
            // quarter of the bar, while the label shows the event's own percentage.
            proBarDownLoad.Minimum = 0;

            proBarDownLoad.Maximum = (int)e.TotalBytesToReceive;
            proBarDownLoad.Value = (int)e.BytesReceived;

            lblPercent.Text = e.ProgressPercentage.ToString() + "%";
        }
        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // On cancellation e.Error is null, hence the null-conditional; the message then ends
            // with no error text.
            if (e.Error != null || e.Cancelled)
            {
                showMandatoryUpdatePopup.Visibility = Visibility.Visible;
                showDownloadProgress.Visibility = Visibility.Hidden;
                MessageBox.Show("下载失败，请重试：" + e.Error?.Message);
                return;
            }
            showMandatoryUpdatePopup.Visibility = Visibility.Hidden;
            showDownloadProgress.Visibility = Visibility.Hidden;
            showDownloadComplete.Visibility = Visibility.Visible;
           

        }

        private void UpdateApp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //获取工作目录
                string currentDirectory = Directory.GetCurrentDirectory();

                //定义更新文件
                string updateFile = Path.Combine(currentDirectory, "soldavik_update.new");

                //定义当前主程序
                string mainAppPath = Path.Combine(currentDirectory, "belvano.exe");
                //定义旧的主程序
                string oldFile = Path.Combine(currentDirectory, "belvano.old");

                // The main window is closed before the file swap, and the rest of this handler
                // still runs afterwards.
                _mainWindow.Close();

                //删除上次更新留下的旧程序
                if (File.Exists(oldFile))
                {
                    // File.Move throws if its target exists, so the backup left by an earlier
                    // update is removed first.
                    File.Delete(oldFile);
                }

                //更改当前主程序名
                File.Move(mainAppPath, oldFile);

                //更新文件改名为主程序名，失败时还原主程序
                try
                {
                    // If this fails, for example when no downloaded file exists, the backup is
                    // moved back so the executable name is present again, and the rethrow reaches
                    // the outer handler.
                    File.Move(updateFile, mainAppPath);
                }
                catch (Exception)
                {
                    File.Move(oldFile, mainAppPath);
                    throw;
                }

                //启动主程序
                Process.Start(mainAppPath);
            }
            catch (Exception ex)
            {
                // Any failure in the swap or the start shows its message and then opens the
                // download page through explorer.
                MessageBox.Show(ex.Message);
                Process.Start("explorer.exe", "https://www.example/downloads");
            }



        }
    }
}
