/*
 * Tracks progress for audio produced in pieces: frame counters for synthesis and playback, the
 * text still to request, the per-piece audio URLs, and URLs for merged or whole results.
 */
namespace soldavik.Models
{
    public class SplitDataModel
    {
        public string audioCacheKey { get; set; }//缓存key
        public int currentSynthFrame { get; set; }//当前合成的帧
        public int currentPlayFrame { get; set; }//当前播放的帧
        public int totalFrames { get; set; }//总的帧数
        public string[] textArray { get; set; }//还没请求的文本
        public string[] urlArray { get; set; }//文本对应音频url
        public string taskId { get; set; }//merge时使用的taskId
        public string bgmUrl { get; set; }//背景音url
        public string intactUrl { get; set; }//完整音频url--声音预听
        public string ossMp3Url { get; set; } // 服务端混音得到的 MP3 URL（降级用）
        /// <summary>
        /// audioCacheKey and ossMp3Url are not set here and stay null until assigned; taskId,
        /// bgmUrl and intactUrl default to empty strings, and both arrays keep the caller's
        /// references.
        /// </summary>
        public SplitDataModel(int currentSynthFrame, int currentPlayFrame, int totalFrames, string[] textArray, string[] urlArray, string taskId = "", string bgmUrl = "", string intactUrl = "") {
            this.currentSynthFrame = currentSynthFrame;
            this.currentPlayFrame = currentPlayFrame;
            this.totalFrames = totalFrames;
            this.textArray = textArray;
            this.urlArray = urlArray;
            this.taskId = taskId;
            this.bgmUrl = bgmUrl;
            this.intactUrl = intactUrl;
        }
    }
}
