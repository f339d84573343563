/*
 * Bundles a text string, a double Time and a TextBlock; the empty constructor leaves all three at
 * their defaults.
 */
using System.Windows.Controls;

namespace soldavik.Models
{
    public class LrcModel
    {
        public TextBlock c_LrcTb { get; set; }
        public string LrcText { get; set; }

        public double Time { get; set; }
        public LrcModel()
        { }
    }
}
