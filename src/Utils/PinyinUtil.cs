/*
 * Looks up Hanyu Pinyin readings through Pinyin4net to find polyphonic characters, meaning
 * characters with more than one reading. GetPinYinArray inspects only the first character and
 * tells the user by message box when that character has no reading or only one. GetPinYinList
 * scans a whole string silently and groups repeated polyphonic characters into one entry with a
 * count.
 */
using NPOI.SS.Formula;
using soldavik.Models;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using System.Windows;

namespace soldavik.Utils
{
    class PinyinUtil
    {
        /// <summary>
        /// Returns null if the lookup throws (for example on an empty string, where text[0] fails).
        /// It returns an empty list after a message box when the character has no reading or only
        /// one.
        /// </summary>
        public static ArrayList GetPinYinArray(string text)
        {
            string[] ss = null;
            try
            {
                ss = Pinyin4net.PinyinHelper.ToHanyuPinyinStringArray(text[0]);
            }
            catch (Exception)
            {
                MessageBox.Show("请选择汉字");
                return null;
            }

            ArrayList list = new ArrayList();
            if (ss == null)
            {
                MessageBox.Show("请选择汉字");
            }
            else if (ss.Length <= 1)
            {
                MessageBox.Show("当前文字不是多音字", "");
            }
            else
            {
                foreach (string s in ss)
                {
                    if (s == null) continue;
                    string py = s.ToLower();
                    // Each reading is lowercased and wrapped singly, so a character with three
                    // readings yields three entries.
                    list.Add(new polyphonic<string>(py));
                }
            }
            return list;
        }

        /// <summary>
        /// Characters with zero or one reading are skipped. Lookup errors on any character are
        /// swallowed, so bad input only shortens the result.
        /// </summary>
        public static ObservableCollection<PolyphonicWord> GetPinYinList(string text)
        {
            ObservableCollection<PolyphonicWord> resultList = new ObservableCollection<PolyphonicWord>();

            foreach (char c in text)
            {
                try
                {
                    string[] ss = Pinyin4net.PinyinHelper.ToHanyuPinyinStringArray(c);

                    if (ss == null) continue;
                    if (ss.Length <= 1) continue;

                    var py1 = new ArrayList();
                    foreach (string s in ss)
                    {
                        if (s == null) continue;
                        string py = s.ToLower();
                        py1.Add(new Pinyin(c, py));
                    }

                    // The count starts at 1. A later occurrence of the same character only
                    // increments the existing entry, e.g. "行行" gives one entry with Count 2.
                    var pw = new PolyphonicWord(1, c, py1);

                    // Linear search over the results, so duplicate detection costs time
                    // proportional to the number of distinct polyphonic characters found.
                    var tempModel = resultList.FirstOrDefault(w => w.Word == pw.Word);

                    if (tempModel != null)
                    {
                        tempModel.Count++;
                    }
                    else
                    {
                        resultList.Add(pw);
                    }
                }
                catch (Exception)
                { }
            }
            return resultList;
        }
    }
}
