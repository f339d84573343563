/*
 * Holds a char, a count and an untyped ArrayList; Count is stored separately, and nothing here
 * keeps it equal to the list's length.
 */
using System.Collections;

namespace soldavik.Models
{
    internal class PolyphonicWord
    {
        public int Count { get; set; }
        public char Word { get; set; }
        public ArrayList PolyphonicArray { get; set; }
        public PolyphonicWord(int count, char word, ArrayList polyphonicArray)
        {
            this.Count = count;
            this.Word = word;
            this.PolyphonicArray = polyphonicArray;
        }
    }
}
