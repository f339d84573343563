/*
 * Pairs an anchor id with its name as two strings, with no change notification.
 */
namespace soldavik.Models
{
    public class Edit_Anchor
    {
        public string anchorId { get; set; }
        public string anchorName { get; set; }
        public Edit_Anchor(string anchorId, string anchorName) {
            this.anchorId = anchorId;
            this.anchorName = anchorName;
        }
    }
}
