/*
 * Reads every paragraph of a .docx file with NPOI and joins the paragraph texts into one
 * HTML-style string. Each paragraph is followed by a line break and two non-breaking spaces. A
 * missing file yields an empty string, and read errors are rethrown after the stream is closed.
 */
using NPOI.XWPF.UserModel;
using System;
using System.IO;

namespace soldavik.Utils
{
    public class ReadDocxUtil
    {
        /// <summary>
        /// 读取docx文件内容
        /// </summary>
        /// <param name="filePath">文件物理路径</param>
        /// <returns></returns>
        public static string ReadFileContentDoc(string filePath)
        {
            // Stays empty when the file does not exist, so callers cannot tell a missing file from
            // an empty document.
            string text = "";
            if (File.Exists(filePath))
            {
                FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                try
                {
                    //读取docx文件
                    XWPFDocument docx = new XWPFDocument(file);
                    //获取word所有内容
                    var paragraphs = docx.Paragraphs;
                    //逐段读取docx文件中的段落，每段后面增加一个br标签，不然会出现格式的问题
                    foreach (var item in paragraphs)
                    {
                        // For paragraphs "A" and "B" the result is
                        // "A<br>&nbsp&nbspB<br>&nbsp&nbsp", so the separator also trails the last
                        // paragraph.
                        text += item.ParagraphText + "<br>&nbsp&nbsp";
                    }
                    file.Close();
                }
                catch (Exception)
                {
                    // Closes the stream before rethrowing, so a failed parse does not leave the
                    // file open.
                    file.Close();
                    throw;
                }
            }
            return text;
        }
    }
}
