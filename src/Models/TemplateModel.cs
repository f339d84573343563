/*
 * Holds a title and content pair as two strings that stay writable after construction.
 */
namespace soldavik.Models
{
    public class TemplateModel
    {
        public string title { get; set; }
        public string content { get; set; }
        public TemplateModel(string title, string content) {
            this.title = title;
            this.content = content;
        }
    }
}
