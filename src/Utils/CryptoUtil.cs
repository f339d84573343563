/*
 * Symmetric text encryption: each class hashes strings into a key and IV, and CryptoText does the
 * shared UTF-8 encoding, transform and Base64 step using the algorithm's default CBC mode and
 * PKCS7 padding. AES256Util reuses AesUtil.Create with key strings built from three parts.
 * Decryption returns the literal "error" instead of throwing, so callers must test for that value.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace soldavik.Utils
{
    /// <summary>
    /// DES 加解密：密钥与向量由任意长度的密钥串经 MD5 得到，密文为 Base64
    /// </summary>
    public class DesUtil
    {
        public static string Encrypt(string text, string key)
        {
            using (DES des = Create(key)) return CryptoText.Encrypt(des, text);
        }

        public static string Decrypt(string text, string key)
        {
            using (DES des = Create(key)) return CryptoText.Decrypt(des, text);
        }

        /// <summary>
        /// MD5 gives 16 bytes: the first 8 become the DES key and the last 8 the IV, so a single
        /// key string fixes both.
        /// </summary>
        private static DES Create(string key)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(key));
            DES des = DES.Create();
            des.Key = hash[..8];
            des.IV = hash[8..];
            return des;
        }
    }

    /// <summary>
    /// AES 加解密：密钥为密钥串的 SHA256，向量为向量串的 MD5
    /// </summary>
    public class AesUtil
    {
        public static string Encrypt(string text, string key, string iv)
        {
            using (Aes aes = Create(key, iv)) return CryptoText.Encrypt(aes, text);
        }

        public static string Decrypt(string text, string key, string iv)
        {
            using (Aes aes = Create(key, iv)) return CryptoText.Decrypt(aes, text);
        }

        /// <summary>
        /// SHA256 gives the 32-byte key that AES-256 needs, and MD5 gives the 16-byte IV. The
        /// method is internal so that AES256Util can reuse it.
        /// </summary>
        internal static Aes Create(string key, string iv)
        {
            Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(iv));
            return aes;
        }
    }

    /// <summary>
    /// 接口 AES256 加解密：密钥由接口号、应用标识与时间戳共同得出
    /// </summary>
    public class AES256Util
    {
        public static string EncryptWithAES(string c, string appKey, string timestamp, string text)
        {
            // For example, c "a", appKey "k" and timestamp "1" give the key string "ak1" and the
            // IV string "k1", so both sides must use the same timestamp.
            using (Aes aes = AesUtil.Create(c + appKey + timestamp, appKey + timestamp)) return CryptoText.Encrypt(aes, text);
        }

        public static string DecryptWithAES(string c, string appKey, string timestamp, string text)
        {
            using (Aes aes = AesUtil.Create(c + appKey + timestamp, appKey + timestamp)) return CryptoText.Decrypt(aes, text);
        }
    }

    internal static class CryptoText
    {
        /// <summary>
        /// Throwing on invalid bytes makes decrypted output that is not valid UTF-8 return "error"
        /// rather than text with replacement characters.
        /// </summary>
        private static readonly Encoding strictUtf8 = new UTF8Encoding(false, true);

        public static string Encrypt(SymmetricAlgorithm algorithm, string text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(algorithm.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
        }

        /// <summary>
        /// 无法解密时返回 "error"
        /// </summary>
        public static string Decrypt(SymmetricAlgorithm algorithm, string text)
        {
            try
            {
                byte[] cipher = Convert.FromBase64String(text);
                return strictUtf8.GetString(algorithm.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
            catch (Exception)
            {
                return "error";
            }
        }
    }
}
