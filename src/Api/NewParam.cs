/*
 * Builds the JSON envelope that every API request carries. It holds a cmd name, a "base" object of
 * client and device fields, and the caller's param object. The base fields come from APP values,
 * stored user settings and a WMI lookup of the computer model. GetBaseString builds the same
 * envelope but serializes only its base part.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldavik.Common;
using soldavik.Utils;
using System;
using System.Management;
using System.Windows;

namespace soldavik.Api
{
    public class NewParam
    {
        /// <summary>
        /// Output shape is {"cmd": cmd, "base": {...}, "param": param}. The param object is
        /// attached as given, so a null param becomes a JSON null under "param".
        /// </summary>
        public static JObject requestParam(String cmd, JObject param, String time = "0")
        {
            JObject headerParam = new JObject();
            headerParam.Add("df", APP.Df);
            headerParam.Add("version", APP.CurrentVersion);

            // The userid is sent as a string when a non-empty setting exists, and as the number 0
            // otherwise. Receivers therefore see two different JSON types for this field.
            if (UserInfo.GetSettingString("userid") != null && UserInfo.GetSettingString("userid").Length > 0)
            {
                headerParam.Add("userid", UserInfo.GetSettingString("userid"));
            } else
            {
                headerParam.Add("userid", 0);
            }
            headerParam.Add("lg", "zh_hans");
            headerParam.Add("unionid", "0");
            headerParam.Add("osid", "win");
            headerParam.Add("pid", "iflytts");
            // WMI is queried again on every call, so each envelope build pays for one WMI search.
            String model = GetWMIValue("Win32_ComputerSystem", "Model");
            headerParam.Add("model", model);
            headerParam.Add("deviceid", UserInfo.GetSettingString("machineId"));
            JObject requestParam = new JObject();
            requestParam.Add("cmd", cmd);
            requestParam.Add("base", headerParam);
            requestParam.Add("param", param);
            return requestParam;
        }

        public static String GetBaseString()
        {
            // The "cmd" text and empty param are placeholders; only the base object is kept and
            // serialized.
            JObject requestParam = NewParam.requestParam("cmd", new JObject());
            JObject headerParam = (JObject)requestParam.GetValue("base");
            String headerStr = JsonConvert.SerializeObject(headerParam);
            return headerStr;
        }

        /// <summary>
        /// Returns the first non-null value of the property across all matching WMI instances. When
        /// no instance has a value, or the query throws, it returns the fixed fallback text at the
        /// end.
        /// </summary>
        private static string GetWMIValue(string className, string propertyName)
        {
            try
            {
                // Both names are concatenated into a WQL SELECT; requestParam passes only fixed
                // literals here.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + propertyName + " FROM " + className))
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        if (mo[propertyName] != null)
                        {
                            return mo[propertyName].ToString();
                        }
                    }
                }
            }
            catch { }
            return "未知";
        }
    }
}
