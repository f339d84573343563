/*
 * Static helpers for query-string parsing, saving a remote file through a save dialog,
 * whole-number price parsing, seconds left in the day, and managing a "music" folder under the
 * application base directory. GetMusicPath creates that folder and builds a new file path inside
 * it. DeleteMusicDirectory removes the folder with everything in it.
 */
using Microsoft.Win32;
using soldavik.Common;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Policy;
using System.Text.RegularExpressions;
using System.Windows;

namespace soldavik.Utils
{
    class PyeTools
    {
        /// <summary>
        /// Scans key=value pairs split by '&amp;' and returns the first value whose key equals name
        /// exactly. For "a=1&amp;b=2" and name "b", the second match gives "2". It returns "" when
        /// no key matches.
        /// </summary>
        public static String GetQueryString(string name,string url)
        {
            Regex reg = new Regex(@"(^|&)?(\w+)=([^&]+)(&|$)?", RegexOptions.Compiled);
            MatchCollection mc = reg.Matches(url);
            foreach (Match m in mc)
            {
                if (m.Result("$2").Equals(name))
                {
                    return m.Result("$3");
                }
            }
            return "";
        }

        /// <summary>
        /// async void: callers cannot await completion or catch errors. The result is reported only
        /// through message boxes.
        /// </summary>
        public static async void DownloadSave(string url,string type, string title)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "配音鱼-保存";
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.Filter = null;
            saveFileDialog.FileName = title;
            saveFileDialog.DefaultExt = "."+type;
            if (saveFileDialog.ShowDialog() == true)
            {
                string filePaths = saveFileDialog.FileName;
                // Sets the allowed TLS versions process-wide before the download, which affects
                // every later ServicePointManager-based request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                using WebClient wc = new WebClient();
                try
                {
                    await wc.DownloadFileTaskAsync(url, filePaths);
                }
                catch (Exception)
                {
                    // On failure it returns early, so the completion message appears only after a
                    // successful download.
                    MessageBox.Show("下载出错，请重新合成！");
                    return;
                }
                MessageBox.Show("作品下载完成","");
            }
        }

        /// <summary>
        /// Keeps only the digits before the first '.', so "12.99" gives 12. Input such as ".5" or a
        /// non-numeric string makes int.Parse throw.
        /// </summary>
        public static int GetInt(string price)
        {
            if (price.Contains("."))
            {
                string[] str = price.Split('.');
                return int.Parse(str[0]);
            }
            else
            {
                return int.Parse(price);
            }
        }

        /// <summary>
        /// Measures up to 23:59:59 local time, not midnight, and truncates fractions; at 23:00:00
        /// it returns 3599.
        /// </summary>
        public static int GetSecondsToEndOfDay()
        {
            DateTime nowTime = DateTime.Now;
            DateTime endTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, 23, 59, 59);
            TimeSpan ts = endTime.Subtract(nowTime);
            return (int)ts.TotalSeconds; // 从现在到今天结束的总秒数
        }


        /// <summary>
        /// Names the file after the milliseconds from the start of 1970 to the local current time.
        /// Two calls within the same millisecond therefore return the same path.
        /// </summary>
        public static string GetMusicPath()
        {
            long ms = (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalMilliseconds;
            string destinationFilePath= ms + ".mp3";
            string path = AppDomain.CurrentDomain.BaseDirectory +"music/";
            // Creates the folder if it is missing and does nothing if it already exists, so the
            // returned path's folder is always present.
            Directory.CreateDirectory(path);
            var file = Path.Combine(path, destinationFilePath);
            return file;
        }

        /// <summary>
        /// Returns true only when the folder existed and was deleted with all its contents. It
        /// returns false when the folder is absent or deletion throws.
        /// </summary>
        public static bool DeleteMusicDirectory()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "music/";
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true); // true 表示递归删除子目录和文件
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("删除目录失败: " + ex.Message);
                return false;
            }
        }

    }
}
