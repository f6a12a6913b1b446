using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using Xunit;

#pragma warning disable 618 // the part marks these classes obsolete, yet serves them

namespace PRIRORA.Tests.TalbeVik
{
    public class HardwareConfigurationTests
    {
        [Fact]
        public void TilesAreOrderedTopRowFirstLeftToRight()
        {
            var tiles = HardwareConfigurationFile.Instance.Current.OrderedTiles;

            Assert.Equal(new[] { "Fader Tile 2", "Fader Tile 1", "Master Tile", "Fader Tile 3", "Control Tile" }, tiles.Select(t => t.Name));
        }

        [Fact]
        public void DspReportsCostAndCountPerEffect()
        {
            var dsp = HardwareConfigurationFile.Instance.Current.DSP;

            Assert.Equal(0.269, dsp.DspResourceCost(EffectsRackType.Reverb));
            Assert.Equal(26, dsp.NumProvidedFX(EffectsRackType.Reverb));
        }

        [Fact]
        public void UnmappedEffectCanNeverFit()
        {
            var dsp = HardwareConfigurationFile.Instance.Current.DSP;
            var unmapped = (EffectsRackType)9999;

            Assert.Equal(dsp.TotalAvailableResource * 100, dsp.DspResourceCost(unmapped));
            Assert.Equal(0, dsp.NumProvidedFX(unmapped));
        }

        [Theory]
        [InlineData("L500", Model.L500)]
        [InlineData("L350", Model.L350)]
        [InlineData("L9", Model.Unknown)]
        public void VersionOneDescriptionTakesItsModelFromItsName(string name, Model model)
        {
            var old = new HardwareConfiguration { Version = 1, Name = name, DSP = new DSP { HardwareVariant = 5 } };

            var read = RoundTrip(old);

            Assert.Equal(model, read.Model);
            Assert.Equal(TileHardwareVariant.Standard, read.DSP.HardwareVariant);
        }

        [Fact]
        public void CurrentVersionKeepsItsModelAndVariant()
        {
            var current = new HardwareConfiguration { Version = HardwareConfiguration.CurrentVersion, Name = "L500", Model = Model.L650, DSP = new DSP { HardwareVariant = 5 } };

            var read = RoundTrip(current);

            Assert.Equal(Model.L650, read.Model);
            Assert.Equal(5, read.DSP.HardwareVariant);
        }

        private static HardwareConfiguration RoundTrip(HardwareConfiguration configuration)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, configuration);
                stream.Position = 0;
                return (HardwareConfiguration)formatter.Deserialize(stream);
            }
        }
    }
}
