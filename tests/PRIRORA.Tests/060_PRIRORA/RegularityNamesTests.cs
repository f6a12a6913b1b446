using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    public class RegularityNamesTests
    {
        [Fact]
        public void Regularities_have_display_names_that_lead_back_to_them()
        {
            Assert.Equal("Input Channel", AssignerRegularity.PerChan.FullDisplayName());
            Assert.Equal("Channel", AssignerRegularity.PerChan.ShorterFullDisplayName());
            Assert.Equal("VCA", AssignerRegularity.PerVca.ShorterFullDisplayName());
            Assert.Equal("PerMuteGroup", AssignerRegularity.PerMuteGroup.FullDisplayName());

            Assert.Equal(AssignerRegularity.PerDryChan, "Dry Channel".GetRegularity());
            Assert.Equal(AssignerRegularity.PerBay, "Fader Tile".GetRegularity());
            Assert.Equal(AssignerRegularity.PerMuteGroup, "PerMuteGroup".GetRegularity());
            // A regularity with no regulars is not looked up, and an unknown name gives NotSet.
            Assert.Equal(AssignerRegularity.NotSet, "Rack Meter".GetRegularity());
            Assert.Equal(AssignerRegularity.NotSet, "input channel".GetRegularity());
        }
    }
}
