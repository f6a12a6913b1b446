using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.NetworkTypes
{
    /// <summary>
    /// The processing sections a path offers on this (Live) console with dry paths: a slave (DSP-side)
    /// path takes its master's sections, and a dry path its wet path's without the DSP processing.
    /// </summary>
    public class ProcessingSectionHelpersTests
    {
        [Fact]
        public void SlavePathsTakeTheirMastersSectionsAndDryPathsLoseTheDspProcessing()
        {
            Assert.True(AssignerRegularity.PerChan.GetProcessingSections(out IReadOnlyList<ProcessingSection> channel));
            Assert.True(AssignerRegularity.PerDspChan.GetProcessingSections(out IReadOnlyList<ProcessingSection> dspChannel));
            Assert.Same(channel, dspChannel);

            Assert.True(AssignerRegularity.PerDryChan.GetProcessingSections(out IReadOnlyList<ProcessingSection> dry));
            Assert.Equal(new[] { ProcessingSection.Input, ProcessingSection.MuteGroupAndVca, ProcessingSection.Fader,
                                 ProcessingSection.StemRouting, ProcessingSection.AuxRouting, ProcessingSection.MasterRouting,
                                 ProcessingSection.Pan }, dry);
            Assert.True(AssignerRegularity.PerDspDryChan.GetProcessingSections(out IReadOnlyList<ProcessingSection> dspDry));
            Assert.Same(dry, dspDry);

            Assert.False(AssignerRegularity.PerDspChan.GetSlaveRegularity() != AssignerRegularity.NotSet);
        }
    }
}
