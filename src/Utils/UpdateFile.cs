/*
 * Lets the user pick one local file of the given extension, uploads it through AliyunOssUtil under
 * a date- and user-based key, and returns the result as a dictionary. A successful upload gives
 * "FileName" (the name before its first dot) and "FileUrl". A cancelled dialog or a failed upload
 * gives only "FileName" = "FileNameIsNo", which callers have to test for.
 */
using NAudio.SoundFont;
using Newtonsoft.Json.Linq;
using soldavik.Common;
using System;
using System.Collections.Generic;

namespace soldavik.Utils
{
    class UpdateFile
    {

        public static Dictionary<string,string> UpdateSingleType(string Type) {
            Dictionary<string, string> dicData = new Dictionary<string, string>();

            string fileFormatString = "-选择音乐";
            string fileType = "music";
            // Only the exact string "mp4" switches to video labels and folder; every other type is
            // treated as music.
            if (Type.Equals("mp4"))
            {
                fileFormatString = "-选择视频";
                fileType = "video";
            }
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Title = "配音鱼" + fileFormatString;
            fileDialog.RestoreDirectory = true;
            fileDialog.Multiselect = false;
            // The filter allows a single extension, e.g. "mp3文件|*.mp3".
            fileDialog.Filter = Type + "文件|*." + Type;
            if (fileDialog.ShowDialog() == true)
            {
                string filePath = fileDialog.FileName;
                // Takes the text after the last backslash, the file name with its extension.
                string fileName=filePath.Substring(filePath.LastIndexOf("\\")+1);
                var dt = DateTime.Now;
                // Month and day are not zero-padded, and the user id is joined directly to the
                // Unix seconds with no separator. Two uploads by one user of one type within the
                // same second get the same key.
                var urlPath = "web2/" + fileType + "/" + dt.Year + "/" + dt.Month + "/" + dt.Day + "/" + APP.UserId+ DateTimeOffset.Now.ToUnixTimeSeconds() + "."+Type;
                Uri URL;
                try
                {
                    URL = AliyunOssUtil.upload(urlPath, filePath);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("上传失败：" + ex.Message);
                    dicData.Add("FileName", "FileNameIsNo");
                    return dicData;
                }
                // Cuts at the first dot, so "my.song.mp3" becomes "my".
                dicData.Add("FileName", fileName.Split('.')[0]);
                dicData.Add("FileUrl", URL.ToString());
                return dicData;

            }
            else
            {
                dicData.Add("FileName", "FileNameIsNo");
                return dicData;
            }
        }

    }
}
