// Stand-in for the Aliyun OSS SDK (no package served): the bucket is a local folder,
// and a presigned URL is the stored file's plain file URL.
using System;
using System.IO;

namespace Aliyun.OSS
{
    public class OssClient
    {
        private static readonly string StorageRoot = Path.Combine(Path.GetTempPath(), "oss");

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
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
            return new Uri(path);
        }

        private static string ObjectPath(string bucketName, string key)
        {
            return Path.Combine(StorageRoot, bucketName, key.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
