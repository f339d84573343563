// Stand-in for the Tencent Cloud ASR SDK (no package served): it numbers each
// recognition task and answers its TaskId; no speech is recognised here.
using System.Text.Json;

namespace TencentCloud.Common
{
    public class Credential
    {
        public string SecretId { get; set; }
        public string SecretKey { get; set; }
    }

    public abstract class AbstractModel
    {
        public static string ToJsonString<T>(T model) where T : AbstractModel
        {
            return JsonSerializer.Serialize(model);
        }
    }
}

namespace TencentCloud.Common.Profile
{
    public class HttpProfile
    {
        public string Endpoint { get; set; }
    }

    public class ClientProfile
    {
        public HttpProfile HttpProfile { get; set; }
    }
}

namespace TencentCloud.Asr.V20190614.Models
{
    public class CreateRecTaskRequest : Common.AbstractModel
    {
        public string EngineModelType { get; set; }
        public ulong? ChannelNum { get; set; }
        public long? SpeakerDiarization { get; set; }
        public long? SpeakerNumber { get; set; }
        public long? ResTextFormat { get; set; }
        public ulong? SourceType { get; set; }
        public string Url { get; set; }
    }

    public class Task
    {
        public ulong TaskId { get; set; }
    }

    public class CreateRecTaskResponse : Common.AbstractModel
    {
        public Task Data { get; set; }
    }
}

namespace TencentCloud.Asr.V20190614
{
    using TencentCloud.Asr.V20190614.Models;

    public class AsrClient
    {
        private static long taskCount;

        public AsrClient(Common.Credential credential, string region, Common.Profile.ClientProfile profile)
        {
        }

        /// <summary>
        /// Answers at once with the next number from a process-wide counter and ignores the request
        /// and credentials, whereas the Tencent Cloud SDK sends the request to the ASR service.
        /// </summary>
        public CreateRecTaskResponse CreateRecTaskSync(CreateRecTaskRequest request)
        {
            return new CreateRecTaskResponse { Data = new Task { TaskId = (ulong)System.Threading.Interlocked.Increment(ref taskCount) } };
        }
    }
}
