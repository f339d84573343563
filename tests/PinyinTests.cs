using System.Linq;
using soldavik.Utils;
using Xunit;

namespace soldavik.Tests
{
    public class PinyinTests
    {
        [Fact]
        public void PolyphonicCharactersAreFoundOnceWithTheirCount()
        {
            // The input mixes a surrogate pair, single-reading characters, Latin letters and
            // punctuation. Only polyphonic Han characters are expected back.
            var list = PinyinUtil.GetPinYinList("𠮷嗯，银行行长说OK，我们走吧");

            // 行 occurs twice but is listed once, with Count 2.
            var hang = Assert.Single(list, w => w.Word == '行');
            Assert.Equal(2, hang.Count);
            Assert.Contains("hang2", hang.PolyphonicArray.Cast<soldavik.Models.Pinyin>().Select(p => p.title));
            Assert.Contains(list, w => w.Word == '长');
            Assert.DoesNotContain(list, w => w.Word == '银' || w.Word == '我' || w.Word == 'O' || w.Word == '，' || char.IsSurrogate(w.Word));
            // Each reading is lowercase letters plus a tone digit 1–5, e.g. "hang2".
            Assert.All(list.SelectMany(w => w.PolyphonicArray.Cast<soldavik.Models.Pinyin>()), p => Assert.Matches("^[a-z]+[1-5]$", p.title));
        }
    }
}
