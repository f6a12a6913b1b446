using PRIRORA.DisplayUtils.DisplayStrings;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    /// <summary>
    /// 060's Abbreviate, as the automation mode manager labels its mode switches with it: the stages
    /// (vowels, then spaces and punctuation, then lowercase letters) run in turn until the text fits.
    /// </summary>
    public class AbbreviateTests
    {
        [Fact]
        public void ALabelLosesVowelsThenPunctuationThenLowercaseUntilItFits()
        {
            Assert.Equal("FrSR", "Fader Snap/Rollback".Abbreviate(4));
            Assert.Equal("Fader", "Fader".Abbreviate(5));
        }
    }
}
