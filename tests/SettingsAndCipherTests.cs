/*
 * Checks that settings can be read back, how Param.requestParam builds the request body from
 * vipstatus and an optional timestamp, and which characters FilterTextUtil.filterText removes.
 */
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Utils;
using Xunit;

namespace soldavik.Tests
{
    /// <summary>
    /// Shares the settings collection with RequestTests, so xUnit runs them one after another, as
    /// both write the same UserInfo settings.
    /// </summary>
    [Collection("settings")]
    public class SettingsAndCipherTests
    {
        [Fact]
        public void SettingWrittenReadsBackAndAbsentOneIsEmpty()
        {
            // Non-ASCII text round-trips, and a key never written reads as an empty string rather
            // than null.
            UserInfo.UpdateSettingString("testSetting", "配音鱼 1.3.1");
            Assert.Equal("配音鱼 1.3.1", UserInfo.GetSettingString("testSetting"));
            Assert.Equal("", UserInfo.GetSettingString("neverWrittenSetting"));
        }

        [Fact]
        public void RequestParamCarriesCommandBaseParamAndVipType()
        {
            JObject param = new JObject { { "text", "你好" } };
            UserInfo.UpdateSettingString("vipstatus", "1");
            // With vipstatus 1 viptype becomes 0, and with 0 it becomes -1. The optional third
            // argument lands in base.timestamp.
            JObject vip = Param.requestParam("synth", param);
            UserInfo.UpdateSettingString("vipstatus", "0");
            JObject free = Param.requestParam("synth", param, "1733800000");

            Assert.Equal("synth", (string)vip["cmd"]);
            Assert.Equal("你好", (string)vip["param"]["text"]);
            Assert.Equal("winpyy", (string)vip["base"]["appid"]);
            Assert.Equal("0", (string)vip["base"]["viptype"]);
            Assert.Equal("-1", (string)free["base"]["viptype"]);
            Assert.Equal("1733800000", (string)free["base"]["timestamp"]);
        }

        [Fact]
        public void FilterTextDropsSymbolsAndKeepsEditorMarks()
        {
            // The emoji and the star are dropped, while the bracketed marks and the full-width
            // punctuation stay.
            string text = FilterTextUtil.filterText("今天[0.5秒]天气真好😀★，一起去银[行=hang2]玩[儿]吧！");
            Assert.Equal("今天[0.5秒]天气真好，一起去银[行=hang2]玩[儿]吧！", text);
        }
    }
}
