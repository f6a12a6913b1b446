using PRIRORA.DisplayUtils.DisplayNames;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    public class DefaultUnitsTests
    {
        [Fact]
        public void ADisplayTypeGivesItsUnitsTimeByTheChosenUnits()
        {
            Assert.Equal("dB", DisplayAs.DisplayAsGain.GetDefaultUnits());
            Assert.Equal("%", DisplayAs.DisplayAsPercent.GetDefaultUnits());
            Assert.Equal("ms", DisplayAs.DisplayAsTime.GetDefaultUnits());
            Assert.Equal("s", DisplayAs.DisplayAsTime.GetDefaultUnits(DisplayUnits.DisplayUnitsSeconds));
            Assert.Equal("BPM", DisplayAs.DisplayAsTime.GetDefaultUnits(DisplayUnits.DisplayUnitsBpm));
            Assert.Equal(string.Empty, DisplayAs.DisplayAsMeter.GetDefaultUnits());
        }
    }
}
