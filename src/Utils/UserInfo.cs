/*
 * Reads and writes appSettings entries in the executable's config file, storing values
 * DES-encrypted with a fixed key through DesUtil. The constants are the setting names used as
 * keys. A write saves the file and refreshes the cached section so the next read sees the new
 * value. Reads return "" when a value is missing or empty, or when anything fails.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace soldavik.Utils
{
    class UserInfo
    {
        public const string userid = "userid";
        public const string isShowWechatPay = "isShowWechatPay";
        public const string vipstatus = "vipstatus";
        public const string vipendtime = "vipendtime";
        public const string userName = "userName";

        /// <summary>
        /// 本地获取数据
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        public static string GetSettingString(string settingName)
        {
            try
            {
                // 从配置文件中获取appSettings节点下settingName节点的值
                string value = ConfigurationManager.AppSettings[settingName];
                // Missing and empty values both return "" before decryption is attempted.
                if (value == null) { return ""; }
                if ("" == value) return "";
                // Any decryption error falls into the catch below and also yields "".
                return DesUtil.Decrypt(value, "KEY_HERE");
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 本地更新数据
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="valueName"></param>
        public static void UpdateSettingString(string settingName, string valueName)
        {
            var cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The old entry is removed first so that only the new encrypted value stays under the
            // key.
            if (ConfigurationManager.AppSettings[settingName] != null)
            {
                cfa.AppSettings.Settings.Remove(settingName);
            }
            cfa.AppSettings.Settings.Add(settingName, DesUtil.Encrypt(valueName, "KEY_HERE"));
            cfa.Save(ConfigurationSaveMode.Modified);
            // Without this refresh, ConfigurationManager.AppSettings would keep serving the value
            // cached before the save.
            ConfigurationManager.RefreshSection("appSettings");
        }

    }
}
