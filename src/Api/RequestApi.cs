/*
 * Maps each server operation to one HTTP request. It builds a query URL that carries a numeric
 * command code plus the APP version, app id and timestamp. It then hands that URL, an operation
 * name and the caller's JSON to the Request helper chosen for that endpoint family. General data
 * calls use the data base URL, work and video processing use the main base URL, and the
 * resource-system lists go through NewRequest and are unpacked before returning. Only ResourceData
 * awaits; every other method returns the pending task as is.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using soldavik.Common;

namespace soldavik.Api
{
    //接口
    public class RequestApi
    {
        private static string DataUrl(string c)
        {
            // Example: c = "1003" gives BaseUrl_data + "?c=1003&v=" + Version + "&a=" + AppId +
            // "&t=" + TimeStamp. The APP values are read on every call, so a changed timestamp or
            // version applies to the next request.
            return APP.BaseUrl_data + "?c=" + c + "&v=" + APP.Version + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
        }

        private static string MainUrl(string c)
        {
            return APP.BaseUrl_mainData + "?c=" + c + "&v=" + APP.Version + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
        }

        private static string ResourceUrl(string c)
        {
            // Unlike the two builders above, no '?' is inserted before c, so APP.ResourceUrl
            // itself has to end with the query separator. It also sends NewVersion instead of
            // Version.
            return APP.ResourceUrl + "c=" + c + "&v=" + APP.NewVersion + "&a=" + APP.AppId + "&t=" + APP.TimeStamp;
        }

        //资源系统：新接口加密请求，解出 data
        private static async Task<JObject> ResourceData(string c, string cmd, JObject param)
        {
            // The raw response is passed to ResolveResourceData together with the same command
            // code, app id and timestamp. If the resolved value is not a JSON object, the 'as'
            // cast yields null rather than throwing.
            return NewRequest.ResolveResourceData(await NewRequest.RequestData(ResourceUrl(c), cmd, param), c, APP.AppId, APP.TimeStamp) as JObject;
        }

        //服务器时间戳
        public static Task<JObject> GetTimestamp(JObject param)
        {
            // This is the only call here that goes through requestTimeStamp instead of request.
            return Request.requestTimeStamp(DataUrl("1000"), "GetTimestamp", param);
        }
        //灰度控制：版本更新、微信支付开关、录音识别密钥、主播数据版本
        public static Task<JObject> GrayControl(JObject param)
        {
            return Request.request(DataUrl("1001"), "GrayControl", param);
        }
        //退出登录
        public static Task<JObject> UserLogout(JObject param)
        {
            return Request.request(DataUrl("1002"), "UserLogout", param);
        }
        //主播列表
        public static Task<JObject> getAnchorDatas(JObject param)
        {
            return Request.request(DataUrl("1003"), "getAnchorDatas", param);
        }
        //主播分类
        public static Task<JObject> getAnchorType(JObject param)
        {
            return Request.request(DataUrl("1004"), "getAnchorType", param);
        }
        //资源系统主播列表
        public static Task<JObject> getAnchorDatas_new(JObject param)
        {
            // The resource-system anchor calls use codes 13001 and 13002 with their own command
            // names, and they return whatever ResourceData resolved, which may be null.
            return ResourceData("13001", "getResourceList", param);
        }
        //资源系统主播分类
        public static Task<JObject> getAnchorType_new(JObject param)
        {
            return ResourceData("13002", "getCategoryList", param);
        }
        //在线背景音乐
        public static Task<JObject> queryOnlineMusicList(JObject param)
        {
            return Request.request(DataUrl("1005"), "queryOnlineMusicList", param);
        }
        //合成音频拼接
        public static Task<JObject> ConnectAudio(JObject param)
        {
            // No URL is built for this call; the request is left wholly to
            // NewRequestApi.connectAudio.
            return NewRequestApi.connectAudio(param);
        }
        //音频生成视频
        public static Task<JObject> GenerateMp4(JObject param)
        {
            // Codes 2002 to 2005 all go to the main base URL through requestWorks.
            // getUserWorks_new sends the operation name without its _new suffix.
            return Request.requestWorks(MainUrl("2002"), "GenerateMp4", param);
        }
        //小工具（去除头尾静音等）
        public static Task<JObject> SmallTools(JObject param)
        {
            return Request.requestWorks(MainUrl("2003"), "SmallTools", param);
        }
        //删除作品
        public static Task<JObject> deleteWorks(JObject param)
        {
            return Request.requestWorks(MainUrl("2004"), "deleteWorks", param);
        }
        //我的作品
        public static Task<JObject> getUserWorks_new(JObject param)
        {
            return Request.requestWorks(MainUrl("2005"), "getUserWorks", param);
        }
        //账单
        public static Task<JObject> getBills()
        {
            // This call takes no input and sends an empty JSON object as the payload.
            return Request.request(DataUrl("1006"), "getBills", new JObject());
        }
        //申请发票
        public static Task<JObject> ApplyInvoice(JObject param)
        {
            return Request.request(DataUrl("1007"), "ApplyInvoice", param);
        }
        //意见反馈
        public static Task<JObject> SendAdvice(JObject param)
        {
            return Request.request(DataUrl("1008"), "SendAdvice", param);
        }
        //公众号登录二维码
        public static Task<JObject> WxLoginQrcode(JObject param)
        {
            return Request.request(DataUrl("1009"), "WxLoginQrcode", param);
        }
        //公众号扫码结果
        public static Task<JObject> GetWxLoginInfo(JObject param)
        {
            return Request.request(DataUrl("1010"), "GetWxLoginInfo", param);
        }
        //短信验证码
        public static Task<JObject> sendAuthCode(JObject param)
        {
            return Request.request(DataUrl("1011"), "sendAuthCode", param);
        }
        //文案提取：短视频链接去水印（返回 code 与 DES 加密的 data）
        public static Task<JObject> RemoveWatermark(JObject param)
        {
            // The three copywriting calls repeat their command code as the last argument of
            // requestCopywriting, in addition to the code in the URL.
            return Request.requestCopywriting(DataUrl("3001"), "RemoveWatermark", param, "3001");
        }
        //文案提取：提交视频识别
        public static Task<JObject> VideoParse(JObject param)
        {
            return Request.requestCopywriting(DataUrl("3002"), "VideoParse", param, "3002");
        }
        //文案提取：识别结果
        public static Task<JObject> GetTransResult(JObject param)
        {
            return Request.requestCopywriting(DataUrl("3003"), "GetTransResult", param, "3003");
        }
        //视频去水印链接
        public static Task<JObject> videoParse(JObject param)
        {
            // The lowercase videoParse on code 3004 is a separate endpoint from VideoParse on
            // 3002.
            return Request.request(DataUrl("3004"), "videoParse", param);
        }
    }
}
