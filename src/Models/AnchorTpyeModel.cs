/*
 * Groups a collection of DubbingAnchorModel entries under an id, name, type and tag. Two values
 * come in pairs: the lowercase property is plain storage, and the capitalised one writes that
 * storage and then calls the inherited onPropertyChanged with its own name. Only writes through
 * Name and IsEmotionAnchor notify.
 */
using System.Collections.ObjectModel;
using soldavik.Common;

namespace soldavik.Models
{
    public class AnchorTpyeModel : ViewModelBase
    {
        public string id { get; set; }
        public string name { get; set; }
        public string Name { get { return name; } set { name = value; onPropertyChanged("Name"); } }
        public string type { get; set; }
        public string tag { get; set; }
        public ObservableCollection<DubbingAnchorModel> anchorDatas { get; set; }

        public string isEmotionAnchor { get; set; }
        public string IsEmotionAnchor { get { return isEmotionAnchor; } set { isEmotionAnchor = value; onPropertyChanged("IsEmotionAnchor"); } }
        /// <summary>
        /// anchorDatas keeps the caller's collection reference, and IsEmotionAnchor defaults to
        /// "0".
        /// </summary>
        public AnchorTpyeModel(string id, string Name, string type, string tag, ObservableCollection<DubbingAnchorModel> anchorDatas, string IsEmotionAnchor = "0")
        {
            this.id = id;
            this.Name = Name;
            this.name = Name;
            this.type = type;
            this.tag = tag;
            this.anchorDatas = anchorDatas;
            this.IsEmotionAnchor = IsEmotionAnchor;
        }
    }
}
