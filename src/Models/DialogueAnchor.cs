/*
 * Pairs text, way, url and speed strings with an AnchorModel; with no constructor, all start null,
 * and only writes through Text notify.
 */
using soldavik.Common;

namespace soldavik.Models
{
    public class DialogueAnchor : ViewModelBase
    {
        public string way { get; set; }
        public string text { get; set; }
        public string Text { get { return text; } set { text = value; onPropertyChanged("Text"); } }
        public string url { get; set; }
        public string speed { get; set; }
        public AnchorModel anchorModel { get; set; }
    }
}
