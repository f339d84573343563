/*
 * Appends timestamped lines to log.txt in the application base directory. The lock keeps writers
 * in this process from interleaving, and any failure is swallowed, so logging does not throw to
 * its caller.
 */
using System;
using System.IO;

namespace soldavik.Utils
{
    public class Log
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 在程序目录下的 log.txt 追加一行带时间的日志
        /// </summary>
        public static void log(string message)
        {
            try
            {
                lock (locker)
                {
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
