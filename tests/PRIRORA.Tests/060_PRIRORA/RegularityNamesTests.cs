using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    public class RegularityNamesTests
    {
        [Fact]
        public void Regularities_have_display_names_that_lead_back_to_them()
        {
            // The reverse lookup reads the regular ranges from the config folder, as the programs set it up.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            Assert.Equal("Input Channel", AssignerRegularity.PerChan.FullDisplayName());
            Assert.Equal("Channel", AssignerRegularity.PerChan.ShorterFullDisplayName());
            Assert.Equal("VCA", AssignerRegularity.PerVca.ShorterFullDisplayName());
            Assert.Equal("PerMuteGroup", AssignerRegularity.PerMuteGroup.FullDisplayName());

            Assert.Equal(AssignerRegularity.PerDryChan, "Dry Channel".GetRegularity());
            Assert.Equal(AssignerRegularity.PerBay, "Fader Tile".GetRegularity());
            Assert.Equal(AssignerRegularity.PerMuteGroup, "PerMuteGroup".GetRegularity());
            // A regularity with no regulars is not looked up, and an unknown name gives NotSet.
            Assert.Equal(AssignerRegularity.NotSet, "Monitor Section".GetRegularity());
            Assert.Equal(AssignerRegularity.NotSet, "input channel".GetRegularity());
        }

        [Fact]
        public void Path_regularities_give_long_and_short_name_prefixes()
        {
            Assert.Equal("*Aux", AssignerRegularity.PerDryAux.PathNameLabel());
            Assert.Equal("*a", AssignerRegularity.PerDryAux.PathNameShortLabel());
            Assert.Equal(string.Empty, AssignerRegularity.PerRackSlot.PathNameLabel());
            Assert.Equal("PerBay", AssignerRegularity.PerBay.PathNameShortLabel());
        }

        [Fact]
        public void Automation_sections_give_full_and_family_names()
        {
            Assert.Equal("Dry Aux", AutoSection.DryAuxBusRouting.FullDisplayName());
            Assert.Equal("Layer & Bank", AutoSection.Layers.FullDisplayName());
            Assert.Equal("Solo", AutoSection.Solo.FullDisplayName());
            Assert.Equal("Delay", AutoSection.AllPassFilter.ShortDisplayName());
            Assert.Equal("Fader", AutoSection.Fader2.ShortDisplayName());
            Assert.Equal("DspAuxBusRouting", AutoSection.DspAuxBusRouting.ShortDisplayName());
        }

        [Fact]
        public void Preset_sections_give_their_labels()
        {
            Assert.Equal("EQ+Filters", PresetPathElem.Equaliser.FullDisplayName());
            Assert.Equal("Proc Order", PresetPathElem.Flow.FullDisplayName());
            Assert.Equal("Unknown:None", PresetPathElem.None.FullDisplayName());
        }
    }
}
