/*
 * Reads the size and the play time of a media file, returning 0 instead of throwing when the file
 * cannot be read.
 */
using NAudio.Wave;
using System;

namespace soldavik.Utils
{
    /// <summary>
    /// 获取音/视频信息类
    /// </summary>
    public class MediaInfo
    {
        /// <summary>
        ///  获得媒体文件大小 M
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static  int GetMediaSize(string path)
        {
            try
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
                long size = fileInfo.Length; //获取文件对象的大小
                // Converts bytes to MiB. Convert.ToInt32 rounds to the nearest value with ties to
                // even, so 2.5 MiB gives 2, 2.6 gives 3, and files under 0.5 MiB give 0.
                double filesize = size / (1024.0 * 1024);
                return Convert.ToInt32(filesize);

            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// 获得媒体文件时长，结果以秒为单位：
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns></returns>
        public static double GetVideoTime(string path)
        {
            try
            {
                // The length comes from NAudio's AudioFileReader, so a file it cannot open goes to
                // the catch and returns 0.
                AudioFileReader audioReading = new AudioFileReader(path);
                double elapsedSeconds = audioReading.TotalTime.TotalSeconds;//总秒数
                audioReading.Dispose();
                return elapsedSeconds;

            }
            catch (Exception)
            {
                return 0;
            }
        }


    }
}
