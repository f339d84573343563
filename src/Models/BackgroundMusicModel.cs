/*
 * Describes one background track by id, name and url, with a playing flag.
 */
using soldavik.Common;

namespace soldavik.Models
{
    public class BackgroundMusicModel : ViewModelBase
    {
        public string id { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        public bool IsPlaying
        {
            get;
            set;
        }
        /// <summary>
        /// IsPlaying is the storage; this wrapper writes it and notifies under "isPlaying", so
        /// setting IsPlaying directly raises nothing.
        /// </summary>
        public bool isPlaying { get { return IsPlaying; } set { IsPlaying = value; onPropertyChanged("isPlaying"); } }
        public BackgroundMusicModel(string id, string name, string url, bool isPlaying = false)
        {
            this.id = id;
            this.name = name;
            this.url = url;
            this.isPlaying = isPlaying;
        }
    }
}
