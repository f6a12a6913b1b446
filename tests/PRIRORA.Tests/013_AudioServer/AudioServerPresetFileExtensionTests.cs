using PRIRORA.AudioServer.Presets.Metadata;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    public class AudioServerPresetFileExtensionTests
    {
        /// <summary>
        /// The presets' browser reads a path preset's regularity back from its file name's suffix (the suffixes are
        /// NetworkTypes' PresetPathRegularitySuffixes.cfg); an unknown suffix or another kind of file gives NotSet.
        /// </summary>
        [Fact]
        public void A_path_presets_regularity_is_read_from_its_file_suffix()
        {
            // The program sets its platform at start; the settings file is looked for in that platform's config folder.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var parser = new PresetFileExtensionParser();

            Assert.Equal(AssignerRegularity.PerAux, parser.GetRegularityFromFileNameExtension("/presets/Vocal.aux.preset"));
            Assert.Equal(AssignerRegularity.PerChan, parser.GetRegularityFromFileNameExtension("Kick.chan.preset"));
            Assert.Equal(AssignerRegularity.NotSet, parser.GetRegularityFromFileNameExtension("Kick.nothing.preset"));
            Assert.Equal(AssignerRegularity.NotSet, parser.GetRegularityFromFileNameExtension("Kick.chan.fxpre"));
        }
    }
}
