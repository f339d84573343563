/*
 * Keeps only CJK ideographs, Latin letters, digits, whitespace and the listed punctuation, then
 * turns each run of CR, LF or tab into one space; null or empty input gives an empty string.
 */
using System.Text.RegularExpressions;

namespace soldavik.Utils
{
    public class FilterTextUtil
    {
        /// <summary>
        /// 合成前清理文本：去掉无法朗读的符号（表情、特殊符号等），
        /// 保留编辑器插入的 [0.5秒]、[字=pinyin]、[儿] 标记
        /// </summary>
        public static string filterText(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            string cleaned = Regex.Replace(text, @"[^\u3400-\u4dbf\u4e00-\u9fffA-Za-z0-9\s，。！？、；：“”‘’（）《》…—·,.!?;:'""()\[\]=%+\-]", "");
            return Regex.Replace(cleaned, @"[\r\n\t]+", " ");
        }
    }
}
