using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Utils;
using Xunit;

namespace soldavik.Tests
{
    [Collection("settings")]
    public class SettingsAndCipherTests
    {
        [Fact]
        public void SettingWrittenReadsBackAndAbsentOneIsEmpty()
        {
            UserInfo.UpdateSettingString("testSetting", "配音鱼 1.3.1");
            Assert.Equal("配音鱼 1.3.1", UserInfo.GetSettingString("testSetting"));
            Assert.Equal("", UserInfo.GetSettingString("neverWrittenSetting"));
        }

        [Theory]
        [InlineData("KEY_HERE")]
        [InlineData("1001abcd")]
        [InlineData("my2005wi")]
        public void DesRoundTripsAndRefusesOtherKeyOrBadText(string key)
        {
            string cipher = DesUtil.Encrypt("{\"text\":\"大家好，我是智靖\"}", key);
            Assert.Equal("{\"text\":\"大家好，我是智靖\"}", DesUtil.Decrypt(cipher, key));
            Assert.Equal("error", DesUtil.Decrypt(cipher, key + "x"));
            Assert.Equal("error", DesUtil.Decrypt("不是密文", key));
        }

        [Fact]
        public void AesCiphersRoundTripWithTheCallersKeys()
        {
            string aes = AesUtil.Encrypt("合成文本", "winp12001abcd", "");
            Assert.Equal("合成文本", AesUtil.Decrypt(aes, "winp12001abcd", ""));
            string aes256 = AES256Util.EncryptWithAES("10008", "winpyy", "1733800000", "游客登录");
            Assert.Equal("游客登录", AES256Util.DecryptWithAES("10008", "winpyy", "1733800000", aes256));
            Assert.Equal("error", AES256Util.DecryptWithAES("10008", "winpyy", "1733800001", aes256));
        }

        [Fact]
        public void RequestParamCarriesCommandBaseParamAndVipType()
        {
            JObject param = new JObject { { "text", "你好" } };
            UserInfo.UpdateSettingString("vipstatus", "1");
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
            string text = FilterTextUtil.filterText("今天[0.5秒]天气真好😀★，一起去银[行=hang2]玩[儿]吧！");
            Assert.Equal("今天[0.5秒]天气真好，一起去银[行=hang2]玩[儿]吧！", text);
        }
    }
}
