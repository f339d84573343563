// Stand-in for the Aliyun OSS SDK (no package served): the bucket is a local folder,
// and a signed URL is the file's URL with an expiry and an HMAC signature of it.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Aliyun.OSS
{
    public class OssClient
    {
        public static string StorageRoot = Path.Combine(Path.GetTempPath(), "oss");
        private readonly string accessKeySecret;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            this.accessKeySecret = accessKeySecret;
        }

        public void PutObject(string bucketName, string key, string fileToUpload)
        {
            string target = ObjectPath(bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(fileToUpload, target, true);
        }

        public Uri GeneratePresignedUri(string bucketName, string key, DateTime expiration)
        {
            string path = ObjectPath(bucketName, key);
            if (!File.Exists(path)) throw new FileNotFoundException("no such object", key);
            long expires = new DateTimeOffset(expiration).ToUnixTimeSeconds();
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(accessKeySecret ?? "")))
            {
                string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(bucketName + "/" + key + "\n" + expires)));
                return new Uri(new Uri(path).AbsoluteUri + "?Expires=" + expires + "&Signature=" + Uri.EscapeDataString(signature));
            }
        }

        private static string ObjectPath(string bucketName, string key)
        {
            return Path.Combine(StorageRoot, bucketName, key.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
