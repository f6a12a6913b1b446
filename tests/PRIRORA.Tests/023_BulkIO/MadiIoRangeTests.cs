using System.Linq;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.BulkIO.GenericControl
{
    /// <summary>
    /// The MADI I/O range over the audio engine's memory controllers and indexed I/O: an empty block (so
    /// no engine is asked for a controller) reads its channel count per connector from the shared sample
    /// rate status, at the rate that status holds now.
    /// </summary>
    public class MadiIoRangeTests
    {
        [Fact]
        public void TheChannelCountPerConnectorFollowsTheSharedRate()
        {
            var status = new TestSampleRateStatus();
            status.Set(SampleRate.Rate48000);
            var range = new MadiIoRange(new int[0], new int[0], new int[0], status);

            Assert.Empty(range.MadiConnectors);
            Assert.Equal(SampleRate.Rate48000, range.SampleRate);
            Assert.Equal(64, range.ConnectedIOCountPerConnector);

            status.Set(SampleRate.Rate96000);
            Assert.Equal(32, range.ConnectedIOCountPerConnector);
        }
    }
}
