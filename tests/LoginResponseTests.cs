/*
 * Checks NewRequestApi login parsing. An AES-encrypted inner data field must be decrypted, and the
 * wrapper's sid must be kept beside it. A non-success code must throw with the service message.
 * WeChat auth fields must be renamed, with a unionid required.
 */
using System;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Utils;
using Xunit;

namespace soldavik.Tests
{
    public class LoginResponseTests
    {
        [Fact]
        public void NestedEncryptedDataIsUnwrappedAndSidKept()
        {
            // The same three key arguments encrypt here and decrypt in the delegate below, so the
            // round trip yields the original JSON.
            string inner = AES256Util.EncryptWithAES("10002", "winpyy", "1", "{\"userid\":\"42\",\"vipstatus\":\"0\"}");
            var response = JObject.Parse("{\"code\":\"0\",\"data\":{\"code\":\"200\",\"sid\":\"s-1\",\"data\":\"" + inner + "\"}}");

            JObject parsed = NewRequestApi.ParseLoginResponse(response, v => AES256Util.DecryptWithAES("10002", "winpyy", "1", v));

            Assert.Equal("42", (string)parsed["userid"]);
            Assert.Equal("s-1", (string)parsed["sid"]);
        }

        [Fact]
        public void ErrorCodeBecomesExceptionWithServiceMessage()
        {
            var response = JObject.Parse("{\"code\":\"500\",\"msg\":\"验证码错误\"}");
            var ex = Assert.Throws<InvalidOperationException>(() => NewRequestApi.ParseLoginResponse(response, v => v));
            Assert.Equal("验证码错误", ex.Message);
        }

        [Fact]
        public void WeChatFieldsAreCopiedAndMissingUnionidRefused()
        {
            // authtype "weixin" must become "WX", authpassword becomes openid and authunionid
            // becomes unionid. The second call shows that a missing unionid throws even when
            // openid is present.
            JObject built = NewRequestApi.BuildThirdPartyLoginParameters(new JObject { { "authtype", "weixin" }, { "authpassword", "open-1" }, { "authunionid", "union-1" } });
            Assert.Equal("WX", (string)built["authtype"]);
            Assert.Equal("open-1", (string)built["openid"]);
            Assert.Equal("union-1", (string)built["unionid"]);

            Assert.Throws<InvalidOperationException>(() =>
                NewRequestApi.BuildThirdPartyLoginParameters(new JObject { { "authtype", "WX" }, { "openid", "open-1" } }));
        }
    }
}
