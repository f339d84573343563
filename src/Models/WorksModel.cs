/*
 * Holds one saved work: its text, speed and result URL, background music settings, anchor details,
 * lyric and subtitle URLs, and a description. Every value, including volumes, ratios and times, is
 * a string, and nothing here parses or range-checks them.
 */
namespace soldavik.Models
{
    public class WorksModel
    {
        public string id { get; set; }
        public string title { get; set; }
        public string url { get; set; }
        public string fee { get; set; }
        public string text { get; set; }
        public string speed { get; set; }
        public string musicurl { get; set; }
        public string musicname { get; set; }
        public string anchor { get; set; }
        public string anchorVolume { get; set; }
        public string afterTextTime { get; set; }
        public string beforeTextTime { get; set; }
        public string loopTime { get; set; }
        /// <summary>
        /// Music start and end times, like the other timing and volume fields, are stored as given
        /// with no unit or format enforced.
        /// </summary>
        public string musicStartTime { get; set; }
        public string musicEndTime { get; set; }
        public string musicVolumeRatio { get; set; }
        public string textInterval { get; set; }
        public string textVolumeRatio { get; set; }
        public string time { get; set; }
        public string lrcUrl { get; set; }
        public string srtUrl { get; set; }
        public string anchorImgUrl { get; set; }
        public string anchorName { get; set; }
        public string newOrOld { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Twenty-four parameters are required; only newOrOld is optional and defaults to "old".
        /// description is the last required parameter even though its property is declared after
        /// newOrOld, so positional callers must follow this parameter order, not the property
        /// order.
        /// </summary>
        public WorksModel(string id, string title, string url, string fee, string text, string speed, string musicurl, string musicname, string anchor, string anchorVolume,
            string afterTextTime,string beforeTextTime,string loopTime,string musicStartTime,string musicEndTime,string musicVolumeRatio,string textInterval,
            string textVolumeRatio,string time,string lrcUrl,string srtUrl,
            string anchorImgUrl,string anchorName,string description,string newOrOld="old"
            ) {
            this.id = id;
            this.title = title;
            this.url = url;
            this.fee = fee;
            this.text = text;
            this.speed = speed;
            this.musicurl = musicurl;
            this.musicname = musicname;
            this.anchor = anchor;
            this.anchorVolume = anchorVolume;
            this.afterTextTime = afterTextTime;
            this.beforeTextTime = beforeTextTime;
            this.loopTime = loopTime;
            this.musicStartTime = musicStartTime;
            this.musicEndTime = musicEndTime;
            this.musicVolumeRatio = musicVolumeRatio;
            this.textInterval = textInterval;
            this.textVolumeRatio = textVolumeRatio;
            this.time = time;
            this.lrcUrl = lrcUrl; 
            this.srtUrl = srtUrl;
            this.anchorImgUrl = anchorImgUrl;
            this.anchorName = anchorName;
            this.newOrOld = newOrOld;
            this.description = description;
        }
    }
}
