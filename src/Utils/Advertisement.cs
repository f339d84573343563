/*
 * Reports a membership-click event, with the stored ad code, to the advertisement endpoint on a
 * thread-pool task, so the caller returns at once.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Common;

namespace soldavik.Utils
{
    public class Advertisement
    {
        /// <summary>
        /// 上报“点击会员”事件（后台发送，失败不影响使用）
        /// </summary>
        public static void AdClickVip()
        {
            Task.Run(async () =>
            {
                // The Task is discarded, so errors are caught and logged here rather than left
                // unobserved.
                try
                {
                    JObject param = new JObject { { "event", "clickVip" }, { "adcode", APP.AdvertiseCode } };
                    await Request.requestAdvertisement(APP.BaseUrl_advertisement, "winpyeEvent", param);
                }
                catch (Exception ex)
                {
                    Log.log("（广告）点击会员上报失败：" + ex.Message);
                }
            });
        }
    }
}
