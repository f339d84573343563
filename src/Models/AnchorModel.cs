/*
 * Holds one anchor's display data as plain strings, with flags such as issvip and isEmotion kept
 * as text rather than bools. There is no change notification, so later edits are not pushed to
 * bound views.
 */
namespace soldavik.Models
{
    public class AnchorModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string icon { get; set; }
        public string issvip { get; set; }
        public string isEmotion { get; set; }
        public string enotionName { get; set; }
        public string degree { get; set; }
        public string style { get; set; }
        /// <summary>
        /// Only id, name, icon and issvip are required; isEmotion defaults to "0", and enotionName,
        /// degree and style default to empty strings.
        /// </summary>
        public AnchorModel(string id, string name, string icon, string issvip, string isEmotion = "0", string enotionName = "", string degree = "", string style = "") {
            this.id = id;
            this.name = name;
            this.icon = icon;
            this.issvip = issvip;
            this.isEmotion = isEmotion;
            this.enotionName = enotionName;
            this.degree = degree;
            this.style = style;
        }
    }
}
