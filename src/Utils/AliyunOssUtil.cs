/*
 * Uploads a local file to the OSS bucket under the given object key and returns a signed URL for
 * it that expires one day after the call, in local time.
 */
using System;
using Aliyun.OSS;

namespace soldavik.Utils
{
    public class AliyunOssUtil
    {
        private const string Endpoint = "oss-cn-hangzhou.aliyuncs.com";
        private const string AccessKeyId = "YOUR_OSS_ACCESS_KEY_ID";
        private const string AccessKeySecret = "YOUR_OSS_ACCESS_KEY_SECRET";
        private const string BucketName = "pyy-files";

        /// <summary>
        /// 上传本地文件，返回带签名的访问地址
        /// </summary>
        public static Uri upload(string objectKey, string localPath)
        {
            var client = new OssClient(Endpoint, AccessKeyId, AccessKeySecret);
            // A new client is built on every call, and upload errors are not caught here but reach
            // the caller.
            client.PutObject(BucketName, objectKey, localPath);
            return client.GeneratePresignedUri(BucketName, objectKey, DateTime.Now.AddDays(1));
        }
    }
}
