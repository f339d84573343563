/*
 * Builds the common request wrapper used by Request's send methods. The wrapper has a base object
 * of device, app, user, version, timestamp and membership fields, with cmd, the caller's param and
 * appid at the top level.
 */
using System;
using Newtonsoft.Json.Linq;
using soldavik.Common;
using soldavik.Utils;

namespace soldavik.Api
{
    public class Param
    {
        public static JObject requestParam(string cmd, JObject param, string time = "0")
        {
            JObject requestJson = new JObject();

            requestJson.Add("ap", "wifi");
            requestJson.Add("appid", APP.AppId);
            // Both d and deviceid carry the stored machineId.
            requestJson.Add("d", UserInfo.GetSettingString("machineId"));
            requestJson.Add("deviceid", UserInfo.GetSettingString("machineId"));
            requestJson.Add("lg", "zh_hans");
            requestJson.Add("df", APP.Df);
            requestJson.Add("osid", "win");
            requestJson.Add("sid", "YOUR_SID");
            requestJson.Add("apiVersion", "8");
            requestJson.Add("ua", "HUAWEI|PAR-AL00|PAR-AL00|8.1.0|1080*2218");
            requestJson.Add("userid", UserInfo.GetSettingString("userId"));

            requestJson.Add("sha1", "YOUR_SHA1");
            requestJson.Add("sign", "YOUR_SIGN");
            requestJson.Add("version", APP.CurrentVersion);//app最新版本号

            // A time of "0" means use the current UTC milliseconds since the Unix epoch; any other
            // value, such as the seconds value computed by Request.request, is sent unchanged.
            requestJson.Add("timestamp", time == "0" ? Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds).ToString() : time);
            string viptype = string.Empty;
            // viptype is 0 only when vipstatus is exactly "1"; any other or missing status gives
            // -1.
            if ("1" == UserInfo.GetSettingString("vipstatus"))//VIP会员
            {
                viptype = "0";
            }
            else//不是VIP
            {
                viptype = "-1";
            }
            requestJson.Add("viptype", viptype);
            JObject requestParamChip = new JObject();
            requestParamChip.Add("cmd", cmd);
            requestParamChip.Add("base", requestJson);
            requestParamChip.Add("param", param);
            requestParamChip.Add("appid", APP.AppId);
            return requestParamChip;
        }

    }
}
