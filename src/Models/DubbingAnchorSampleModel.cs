/*
 * Describes one voice sample of an anchor with degree, style, url, icon and text fields. It also
 * has a playing flag whose wrapper isPlaying writes IsPlaying and raises "isPlaying".
 */
using soldavik.Common;

namespace soldavik.Models
{
    public class DubbingAnchorSampleModel : ViewModelBase
    {
        public string degree { get; set; }

        public string desc { get; set; }

        public string name { get; set; }

        public string style { get; set; }

        public string url { get; set; }

        public string id { get; set; }
        public string anchorName { get; set; }
        public string icon { get; set; }
        public string issrt { get; set; }
        public string emoticon { get; set; }
        public bool IsPlaying
        {
            get;
            set;
        }
        public bool isPlaying { get { return IsPlaying; } set { IsPlaying = value; onPropertyChanged("isPlaying"); } }
        /// <summary>
        /// Nine strings are required. When omitted, emoticon falls back to a fixed relative image
        /// path under Assets, and isPlaying to false.
        /// </summary>
        public DubbingAnchorSampleModel(string degree, string desc, string name, string style, string url,string id, string anchorName, string icon, string issrt, string emoticon = "../Assets/Images/Mood/.png", bool isPlaying = false) {
            this.degree = degree;
            this.desc = desc;
            this.name = name;
            this.style = style;
            this.url = url;
            this.id = id;
            this.anchorName = anchorName;
            this.icon = icon;
            this.issrt = issrt;
            this.emoticon = emoticon;
            this.isPlaying = isPlaying;
        }
    }
}
