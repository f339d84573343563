/*
 * Reads the whole response body into memory, then writes it to path and overwrites any existing
 * file; an HTTP error status throws, and no file is written.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace soldavik.Utils
{
    public class DownloadImage
    {
        /// <summary>
        /// 下载网络文件到本地路径
        /// </summary>
        public static async Task DownloadFile(string url, string path)
        {
            using (var client = new HttpClient())
            {
                byte[] data = await client.GetByteArrayAsync(url);
                await File.WriteAllBytesAsync(path, data);
            }
        }
    }
}
