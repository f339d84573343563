// Stand-in for Pinyin4net (no package served): the readings of a Han character,
// from the Unihan kXHC1983 table shipped beside this file.
using System.Collections.Generic;
using System.IO;

namespace Pinyin4net
{
    public static class PinyinHelper
    {
        private static Dictionary<char, string[]> table;

        public static string[] ToHanyuPinyinStringArray(char ch)
        {
            if (table == null)
            {
                var map = new Dictionary<char, string[]>();
                using (var stream = typeof(PinyinHelper).Assembly.GetManifestResourceStream("Pinyin4net.pinyin.txt"))
                using (var reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length < 3 || line[0] == '#') continue;
                        map[line[0]] = line.Substring(2).Split(' ');
                    }
                }
                table = map;
            }
            return table.TryGetValue(ch, out var readings) ? (string[])readings.Clone() : null;
        }
    }
}
