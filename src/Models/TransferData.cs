/*
 * Carries anchor, speed, text and result URL values as public fields. The constructor sets six of
 * them and leaves ossMp3Url null until it is assigned.
 */
namespace soldavik.Models
{
    public class TransferData
    {
        public string anchorId ;
        public string anchorName;
        public string speed;
        public string text;
        public string intactUrl;
        public string isSrt;
        public string ossMp3Url;
        public TransferData(string anchorId, string anchorName, string speed, string text, string intactUrl, string isSrt) {
            this.anchorId = anchorId;
            this.anchorName = anchorName;
            this.speed = speed;
            this.text = text;
            this.intactUrl = intactUrl;
            this.isSrt = isSrt;
        }
    }

}
