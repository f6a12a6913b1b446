using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    public class ValueLabelsTests
    {
        [Fact]
        public void TheEndpointsOfADisplayTypeGetTheirLabelOtherValuesNone()
        {
            Assert.Equal("L", DisplayAs.DisplayAsPanLeftRight.ValueLabel(-1));
            Assert.Equal("C", DisplayAs.DisplayAsPanLeftRight.ValueLabel(0));
            Assert.Null(DisplayAs.DisplayAsPanLeftRight.ValueLabel(0.5));
            Assert.Equal("R", DisplayAs.DisplayAsPanFrontRear.ValueLabel(1));
            Assert.Equal("T", DisplayAs.DisplayAsPanBottomTop.ValueLabel(1));
            Assert.Equal("Fast", DisplayAs.DisplayAsTransientShaperSpeed.ValueLabel(0));
            Assert.Equal("∞", DisplayAs.DisplayAsAutoPanNumberOfSteps.ValueLabel(17));
            Assert.Null(DisplayAs.DisplayAsAutoPanNumberOfSteps.ValueLabel(16));
            Assert.Null(DisplayAs.DisplayAsGain.ValueLabel(0));
        }
    }
}
