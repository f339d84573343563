/*
 * Runs Request and RequestApi against an HttpListener on a free loopback port that plays the
 * server. Each test sets the answer delegate first. The background Serve loop decrypts each posted
 * body with a key built from the c query value and records the parsed JSON. It then writes back
 * either a timestamp reply for code 1000 or the delegate's text. Tests assert on both the client's
 * result and the recorded request.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Common;
using soldavik.Utils;
using Xunit;

namespace soldavik.Tests
{
    /// <summary>
    /// Request 与 RequestApi 对着本机 127.0.0.1 上代替服务端的监听器
    /// </summary>
    [Collection("settings")]
    public class RequestTests : IDisposable
    {
        private const string MachineId = "ABCDEFGHIJKLMNOPQRSTUVWX";
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUrl;
        /// <summary>
        /// Written on the Serve task and read by the test after the awaited call returns.
        /// </summary>
        private JObject lastRequest;
        private Func<string, string, string> answer;

        public RequestTests()
        {
            // Binding port 0 makes the OS choose a free port, which is released at once so
            // HttpListener can claim it below.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            // Fixes the device id that the first test later expects in base.deviceid, and points
            // the client's data URL at the listener.
            UserInfo.UpdateSettingString("machineId", MachineId);
            APP.BaseUrl_data = baseUrl + "win";
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose stops the listener, which ends this loop.
                try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                // Assumes the query starts with c, e.g. ?c=1001&v=4.0 gives 1001. The decryption
                // key is that value followed by a fixed suffix.
                string c = context.Request.Url.Query.Replace("?c=", "").Split('&')[0];
                string key = c + "DHLP";
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                JObject request = JObject.Parse(DesUtil.Decrypt(body, key));
                // Code 1000 gets the current Unix time and is not recorded, so lastRequest keeps
                // the command under test.
                if (c != "1000") lastRequest = request;
                string reply = c == "1000"
                    ? DesUtil.Encrypt("{\"timestamp\":" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + "}", key)
                    : answer(c, key);
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        [Fact]
        public async Task GrayControlSendsEncryptedCommandAndReadsEncryptedAnswer()
        {
            answer = (c, key) => DesUtil.Encrypt("{\"status\":\"0\",\"newversioncode\":\"1.3.2|0\",\"AnchorDetailVersion\":\"240\"}", key);
            // 时间戳从未取到过时，后续请求按时差 0 计
            Request.requestCount = 1;
            UserInfo.UpdateSettingString("time_diff", "");

            JObject result = await RequestApi.GrayControl(null);

            Assert.Equal("1.3.2|0", (string)result["newversioncode"]);
            Assert.Equal("GrayControl", (string)lastRequest["cmd"]);
            Assert.Equal(MachineId, (string)lastRequest["base"]["deviceid"]);
            Assert.True(lastRequest.ContainsKey("param"));
        }

        [Fact]
        public async Task AnswerThatDoesNotDecryptGivesNullAfterRetries()
        {
            int calls = 0;
            // Interlocked because the count is bumped on the Serve task; the plain text cannot be
            // decrypted by the client.
            answer = (c, key) => { Interlocked.Increment(ref calls); return "not encrypted"; };

            JObject result = await Request.request(baseUrl + "win?c=1001&v=4.0", "GrayControl", new JObject { { "a", 1 } });

            Assert.Null(result);
            // Three posts are expected before null comes back, and the given object is expected
            // nested under param.
            Assert.Equal(3, calls);
            Assert.Equal(1, (int)lastRequest["param"]["a"]);
        }
    }
}
