using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using Xunit;

namespace PRIRORA.Tests.UIConfig
{
    /// <summary>
    /// The DAW control's channels and MIDI ports: eight channels a port, in order (the strip panel's DAW
    /// pages put a channel's centre scribble on its port).
    /// </summary>
    public class DawPortChanMappingTests
    {
        [Fact]
        public void The_ninth_channel_is_on_the_second_port()
        {
            int firstPort = AssignerRegularityHelper.Min(AssignerRegularity.PerDawControlMidiPort);
            int firstChan = AssignerRegularityHelper.Min(AssignerRegularity.PerDawChan);

            Assert.Equal(firstPort + 1, DawPortChanMapping.PortForDawChan(firstChan + 8));
            DawPortChanMapping.DawChansForPort(firstPort + 1, out int first, out int last);
            Assert.Equal(firstChan + 8, first);
            Assert.Equal(firstChan + 15, last);
        }
    }
}
