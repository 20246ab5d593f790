/*
 * Checks that GetPinyin turns each Chinese character found in its table into a toneless syllable,
 * and that GetInitials turns it into that syllable's first letter. Digits, Latin letters,
 * full-width brackets, unlisted characters and empty input pass through unchanged.
 */
using Xunit;

namespace SearchMod.Tests
{
    public class PinyinHelperTests
    {
        [Fact]
        public void ChineseCharactersBecomeTheirSyllablesAndEverythingElseStays()
        {
            Assert.Equal("changancheng", PinyinHelper.GetPinyin("长安城"));
            Assert.Equal("cac", PinyinHelper.GetInitials("长安城"));
            Assert.Equal("di3guanBoss", PinyinHelper.GetPinyin("第3关Boss"));
            Assert.Equal("d3gBoss", PinyinHelper.GetInitials("第3关Boss"));
            // The syllable lü is spelled with v, so 绿 gives lv.
            Assert.Equal("lvzuo", PinyinHelper.GetPinyin("绿座"));
            // A syllable that is a single letter is its own initial.
            Assert.Equal("a", PinyinHelper.GetInitials("啊"));
        }

        [Fact]
        public void CharactersOutsideTheTableStayAndEmptyStaysEmpty()
        {
            Assert.Equal("亳長（）", PinyinHelper.GetPinyin("亳長（）"));
            Assert.Equal("亳長（）", PinyinHelper.GetInitials("亳長（）"));
            Assert.Equal("", PinyinHelper.GetPinyin(""));
            Assert.Equal("", PinyinHelper.GetInitials(""));
        }
    }
}
