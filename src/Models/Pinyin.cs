/*
 * Pairs a single char with a title string; both stay writable after construction.
 */
namespace soldavik.Models
{
    public class Pinyin
    {
        public char word { get; set; }

        public string title { get; set; }
        public Pinyin(char word, string title)
        {
            this.word = word;
            this.title = title;
        }
    }
}
