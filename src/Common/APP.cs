/*
 * Holds application-wide static state: fixed identity constants, user and device values loaded
 * from UserInfo settings, service endpoint strings, and the current distribution market. Nearly
 * all members are static, so every caller shares one copy for the process lifetime. SetMarket is
 * the only method; it normalises a launch-supplied channel code into Market, and Df always
 * reflects whatever Market holds at the moment it is read.
 */
using System;

namespace soldavik.Common
{
    public class APP
    {
        public APP()
        {
        }
        
        public static string AdvertiseCode = string.Empty;
        public static string TxRecordKey= "YOUR_TENCENT_SECRET_KEY";
        public static string TxRecordID = "YOUR_TENCENT_SECRET_ID";
        public const string AppName = "配音鱼";
        public const string WebSite = "www.dubstudio.example";
        public const string CurrentVersion = "1.3.1";
        public const string AppId = "winpyy";
        public const string WinKeyPreFix = "winp";
        /// <summary>
        /// The static initializers that call UserInfo.GetSettingString run once, when the type is
        /// first initialized. Settings saved later do not show up here unless these fields are
        /// assigned again.
        /// </summary>
        public static string MachineId = Utils.UserInfo.GetSettingString("machineId");
        //市场
        public static string Market = "win";
        /// <summary>
        /// This read-only property has no storage of its own and returns Market at each read, so a
        /// later SetMarket call changes Df as well.
        /// </summary>
        public static string Df { get => Market; }//数据来源
        //用户信息
        public static string UserId = Utils.UserInfo.GetSettingString("userid");
        public static string UserName = Utils.UserInfo.GetSettingString("userName");
        public static string UserImage = Utils.UserInfo.GetSettingString("userImage");
        public static string SId = Utils.UserInfo.GetSettingString("sid");
        public static string Telephone = Utils.UserInfo.GetSettingString("telephone");
        public static string VipStatus = Utils.UserInfo.GetSettingString("vipstatus");
        public static string VipEndTime = Utils.UserInfo.GetSettingString("vipendtime");
        public static string SvipEndTime = Utils.UserInfo.GetSettingString("svipendtime");
        public static string Version = "4.0";
        /// <summary>
        /// Computed once at type initialization as whole milliseconds since 1970-01-01 UTC, so the
        /// value does not advance afterwards. For example, a moment 1.5 seconds past the epoch
        /// gives "1500".
        /// </summary>
        public static string TimeStamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds).ToString();
        /// <summary>
        /// 接口地址
        /// </summary>
        public static string BaseUrl_data = "https://biz.voiceservice.example/win";//声音市场数据
        public static string BaseUrl_mainData = "https://ser.voiceservice.example/wintts/tts";//声音合成接口
        public static string Share_mainData = "https://ser.voiceservice.example/share/share";//外链分享接口
        public static string BaseUrl_advertisement = "https://ser.voiceservice.example/bizad/ad/winpyeEvent";//广告
        public static string BaseUrl_Tuiwen = "https://sert.voiceservice.example/tuiwen/tts";//推文试音    
        public static string Default_Lrc = "https://sv1.voiceservice.example/files/work/123.lrc";
        public static string Default_Srt = "https://sv1.voiceservice.example/files/work/123.srt";
        public static string NewUrl = "https://ser.ttsprovider.example/tts/api/";//新域名
        public static string ResourceUrl = "https://biz.ttsprovider.example/resource/api/";//资源接口
        public static string ProtocolUrl = "https://www.voiceservice.example/newapp/default/#/vipAgreement/xz?app=配音鱼&abb=示例信息&c=示例信息科技有限公司&type=mix2&appid=winpyy";//VIP协议
        public static int Coupon = 40;
        public static string Couponid = "0";

        public static string NewVersion = "9.1";
        /// <summary>
        /// 播放
        /// </summary>
        public NAudio.Wave.IWavePlayer _device;
        public NAudio.Wave.MediaFoundationReader _reader;
        /// <summary>
        /// Accepts either a numeric code "1" to "12" or one of the twelve market names. For
        /// example, "6" becomes "baidu", "baidu" stays "baidu", and "13", an empty string or null
        /// falls through to default and yields "win".
        /// </summary>
        public static void SetMarket(string market) {
            switch (market)
            {
                case "1":
                    Market = "360";//360市场
                    break;
                case "2":
                    Market = "huawei";//华为
                    break;
                case "3":
                    Market = "lenovo";//联想
                    break;
                case "4":
                    Market = "jinshan";//金山
                    break;
                case "5":
                    Market = "others";//其他
                    break;
                case "6":
                    Market = "baidu";//百度
                    break;
                case "7":
                    Market = "sougou";//搜狗
                    break;
                case "8":
                    Market = "microsoft";//微软应用商店
                    break;
                case "9":
                    Market = "tencent";//腾讯应用宝
                    break;
                case "10":
                    Market = "huajun";//华军
                    break;
                case "11":
                    Market = "zol";//zol
                    break;
                case "12":
                    Market = "dangxia";//当下软件园
                    break;
                // Known names are stored unchanged. Matching is case-sensitive, so "Huawei" is not
                // recognised and ends up as "win".
                case "360":
                case "huawei":
                case "lenovo":
                case "jinshan":
                case "others":
                case "baidu":
                case "sougou":
                case "huajun":
                case "zol":
                case "dangxia":
                case "tencent":
                case "microsoft":
                    Market = market;
                    break;
                default://非上面市场则为文件启动win
                    Market = "win";
                    break;
            }
        }
    }
}
