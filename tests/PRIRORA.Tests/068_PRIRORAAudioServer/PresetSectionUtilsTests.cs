using System.Collections.Generic;
using PRIRORA.AudioServer.Presets;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServerSnapshots
{
    /// <summary>
    /// The preset engine's section helpers (068): a path regularity's processing sections and their
    /// automation sections (each once), and section names read back with the unknown ones dropped.
    /// </summary>
    public class PresetSectionUtilsTests
    {
        [Fact]
        public void APathsSectionsGiveEachOfTheirAutoSectionsOnce()
        {
            IReadOnlyList<ProcessingSection> sections = PresetSectionUtils.GetValidSectionsForRegularity(AssignerRegularity.PerDryChan);
            Assert.Contains(ProcessingSection.Fader, sections);
            Assert.Empty(PresetSectionUtils.GetValidSectionsForRegularity(AssignerRegularity.PerConsole));

            List<AutoSection> autoSections = PresetSectionUtils.GetAutoSections(new[] { ProcessingSection.Fader, ProcessingSection.Fader });
            Assert.Contains(AutoSection.Fader, autoSections);
            Assert.Equal(new HashSet<AutoSection>(autoSections).Count, autoSections.Count);
            Assert.Equal(new List<AutoSection>(PresetSectionUtils.GetAutoSections(ProcessingSection.Fader)).Count, autoSections.Count);
        }

        [Fact]
        public void SectionNamesThatDoNotParseAreDropped()
        {
            Assert.Equal(new List<AutoSection> { AutoSection.Fader }, PresetSectionUtils.ParseAutoSectionsFromNames(new[] { "Fader", "NoSuchSection" }));
            Assert.Equal(new List<ProcessingSection> { ProcessingSection.Pan }, PresetSectionUtils.ParseProcSectionsFromNames(new[] { "NoSuchSection", "Pan" }));
        }
    }
}
