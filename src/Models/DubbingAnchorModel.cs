/*
 * Describes one selectable voice anchor: identity and descriptive fields, flags kept as strings, a
 * collection of DubbingAnchorSampleModel entries and a playing flag. Collection and isPlaying are
 * notifying wrappers over collection and IsPlaying, so views bound to them update only when the
 * value is written through the wrapper names.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using soldavik.Common;

namespace soldavik.Models
{
    public class DubbingAnchorModel : ViewModelBase
    {
        public string id { get; set; }
        public string name { get; set; }
        public string vaild { get; set; }
        public string url { get; set; }
        public string desc { get; set; }
        public string country { get; set; }
        public string price { get; set; }
        public string gender { get; set; }
        public string type { get; set; }
        public string lg { get; set; }
        public string character { get; set; }
        public string icon { get; set; }
        public string tag { get; set; }
        public string issvip { get; set; }
        public string issrt { get; set; }
        public string isEmotion { get; set; }
        public string degree { get; set; }
        public string style { get; set; }
        public bool show { get; set; }

        public string index { get; set; }

        public string collection { get; set; }
        public string Collection { get { return collection; } set { collection = value; onPropertyChanged("Collection"); } }
        /// <summary>
        /// Backing storage for isPlaying; assigning it directly raises no notification.
        /// </summary>
        public bool IsPlaying
        {
            get;
            set;
        }
        public bool isPlaying { get { return IsPlaying; } set { IsPlaying = value; onPropertyChanged("isPlaying"); } }
        /// <summary>
        /// Holds the reference passed to the constructor, so the caller's later changes to that
        /// collection appear here.
        /// </summary>
        public ObservableCollection<DubbingAnchorSampleModel> sample { get; set; }

        /// <summary>
        /// Sixteen positional parameters are required and seven optional ones follow. The optional
        /// isEmotionAnchor is stored in isEmotion, Collection defaults to "0", and isPlaying is set
        /// through its notifying wrapper. Collection is written through the wrapper and then
        /// directly with the same value, so both names end up equal.
        /// </summary>
        public DubbingAnchorModel(string id, string name, string vaild, string url, string desc, string country, string price, string gender, string type, string lg, string character, string icon,
            string tag, string issvip, string issrt, ObservableCollection<DubbingAnchorSampleModel> sample, bool show = false, string index = "0", string Collection = "0", string isEmotionAnchor = "0", string degree = "", string style = "",bool isPlaying = false)
        {
            this.id = id;
            this.name = name;
            this.vaild = vaild;
            this.url = url;
            this.desc = desc;
            this.country = country;
            this.price = price;
            this.gender = gender;
            this.type = type;
            this.lg = lg;
            this.character = character;
            this.icon = icon;
            this.tag = tag;
            this.issvip = issvip;
            this.issrt = issrt;
            this.sample = sample;
            this.show = show;
            this.index = index;
            this.Collection = Collection;
            this.collection = Collection;
            this.isEmotion = isEmotionAnchor;
            this.degree = degree;
            this.style = style;
            this.isPlaying = isPlaying;
        }
    }
}
