using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServerCommon
{
    /// <summary>
    /// The audio server's channel formats and panners (014, AudioServer.Common): the fixed formats that
    /// the early static construction registers, and the pan gains of a source onto those formats.
    /// </summary>
    public class AudioUtilsTests
    {
        public AudioUtilsTests()
        {
            EarlyStaticConstruction.ConstructThem();
        }

        [Fact]
        public void EarlyStaticConstructionRegistersTheFixedFormats()
        {
            var surround = Format.GetAllFormats().Single(f => f.DisplayName == "5.1");
            Assert.Equal(6, surround.NumComponents);
            // Only the LFE leg is a sub; the format is found again through its id.
            Assert.Equal(new[] { "5.1 LFE" }, surround.FormatComponents.Where(c => c.ComponentType == FormatComponentType.Sub).Select(c => c.Name));
            Assert.Same(surround, Format.FindById(surround.GetFormatId()));
            Assert.Same(StandardFormats.StereoFormat, Format.FindById(StandardFormats.StereoFormat.GetFormatId()));
        }

        [Fact]
        public void XyPannerSendsAHardLeftMonoSourceToTheLeftLegOnly()
        {
            var stereo = StandardFormats.StereoFormat.FormatComponents;
            var panner = new XyPanner();
            panner.SetSourceFormatComponents(StandardFormats.MonoFormat.FormatComponents);

            // Centred, both legs get the same gain.
            Assert.Equal(panner.GetPanningGain(stereo[0], 0), panner.GetPanningGain(stereo[1], 0), 6);
            Assert.True(panner.GetPanningGain(stereo[0], 0) > 0);

            Assert.True(panner.SetPanParameters(leftRightPan: -1));
            Assert.True(panner.GetPanningGain(stereo[0], 0) > 0.99);
            Assert.Equal(0, panner.GetPanningGain(stereo[1], 0), 6);
            // A leg the source does not have gets nothing.
            Assert.Equal(0, panner.GetPanningGain(stereo[0], 1));
        }

        private sealed class ChannelAddresser : GainListAddresser
        {
            public ChannelAddresser(int firstRegular)
                : base(new[] { AssignerRegularity.PerChan },
                       new Dictionary<AssignerRegularity, int> { { AssignerRegularity.PerChan, firstRegular } },
                       new Dictionary<AssignerRegularity, int> { { AssignerRegularity.PerChan, 3 } },
                       null, "test", 10)
            {
            }
        }

        [Fact]
        public void AnAddresserCountsItsSlotsFromItsOwnFirstRegular()
        {
            // Three channels from two above the lowest channel regular take slots 10 to 12.
            var addresser = new ChannelAddresser(AssignerRegularity.PerChan.Min() + 2);
            Assert.Equal(10, addresser.GetAddressSlot(AssignerRegularity.PerChan, AssignerRegularity.PerChan.Min() + 2));
            Assert.Equal(3, addresser.NumSlotsAfterAndIncludingRegularity(AssignerRegularity.PerChan));
        }

        [Fact]
        public void BalanceCutsTheOppositeSideOnly()
        {
            Assert.Equal(1, StereoBalanceGains.GetLeftBalanceGain(0));
            Assert.Equal(1, StereoBalanceGains.GetRightBalanceGain(0));
            Assert.Equal(0, StereoBalanceGains.GetRightBalanceGain(-1));
            Assert.Equal(System.Math.Sqrt(2), StereoBalanceGains.GetLeftBalanceGain(-1), 6);
        }
    }
}
