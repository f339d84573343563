/*
 * Checks docx import and VIP product ordering. A two-paragraph document written with NPOI must
 * read back as both texts in order, and an unreadable file must throw. A mixed product list must
 * split into VIP products sorted by duration and fuel packs, with distinct indexes and the first
 * item of each list checked.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NPOI.XWPF.UserModel;
using soldavik.Common;
using soldavik.Utils;
using Xunit;

namespace soldavik.Tests
{
    public class DocxAndListTests
    {
        [Fact]
        public void DocxImportReadsEveryParagraphInOrder()
        {
            string path = Path.Combine(Path.GetTempPath(), "pyy-" + Guid.NewGuid().ToString("N") + ".docx");
            var document = new XWPFDocument();
            document.CreateParagraph().CreateRun().SetText("第一段文案");
            document.CreateParagraph().CreateRun().SetText("第二段文案");
            using (var stream = File.Create(path)) document.Write(stream);

            string content = ReadDocxUtil.ReadFileContentDoc(path);

            // The text is split on <br> after &nbsp is removed, so only the paragraph texts and
            // their order are compared.
            Assert.Equal(new[] { "第一段文案", "第二段文案" }, content.Replace("&nbsp", "").Split("<br>", StringSplitOptions.RemoveEmptyEntries));

            // 读不了的文档报错，而不是当作空文案
            File.WriteAllText(path, "不是 docx");
            Assert.ThrowsAny<Exception>(() => ReadDocxUtil.ReadFileContentDoc(path));
        }

        [Fact]
        public void VipProductsOrderedByDurationLifetimeLastAndOilApart()
        {
            var model = new VipViewModel();
            model.SetProducts(JArray.Parse(@"[
                {""title"":""年会员"",""productid"":""p365"",""realprice"":""198"",""producttype"":""1"",""duration"":""365""},
                {""title"":""终身会员"",""productid"":""pall"",""realprice"":""398"",""producttype"":""1"",""duration"":""36500""},
                {""title"":""加油包1000"",""productid"":""oil1"",""realprice"":""10"",""producttype"":""2"",""duration"":""0""},
                {""title"":""月会员"",""productid"":""p30"",""realprice"":""38"",""producttype"":""1"",""duration"":""30""},
                {""title"":""加油包5000"",""productid"":""oil5"",""realprice"":""40"",""producttype"":""2"",""duration"":""0""}]"));

            // Durations 30, 365 and 36500 sort ascending, so the lifetime item ends up last even
            // though it is listed second. The producttype 2 items are expected in their input
            // order.
            Assert.Equal(new[] { "p30", "p365", "pall" }, model.VipInfoModels.Select(p => p.productid));
            Assert.Equal(new[] { "oil1", "oil5" }, model.OilInfoModels.Select(p => p.productid));
            // Indexes must be unique across both lists: five items give five distinct values.
            Assert.Equal(5, model.VipInfoModels.Concat(model.OilInfoModels).Select(p => p.index).Distinct().Count());
            Assert.True(model.VipInfoModels[0].IsChecked && model.OilInfoModels[0].IsChecked);
            Assert.False(model.VipInfoModels[2].IsChecked);
        }
    }
}
