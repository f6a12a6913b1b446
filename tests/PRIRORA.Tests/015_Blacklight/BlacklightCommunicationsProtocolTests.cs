using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using Xunit;

namespace PRIRORA.Tests.Blacklight
{
    public class BlacklightCommunicationsProtocolTests
    {
        [Fact]
        public void A_connection_is_built_with_the_rank_asked_for()
        {
            var id = new ConnectionID(new Terminal(new HostID(0x1A), 1), new Terminal(new HostID(0x1B), 2), SignalFlows.Transmit);

            Assert.Equal(RedundancyRank.Backup, BlacklightCommunicationsProtocol.Instance.BuildConnection(id, RedundancyRank.Backup).Redundancy);
            Assert.Equal(RedundancyRank.Main, BlacklightCommunicationsProtocol.Instance.BuildConnection(id).Redundancy);
        }
    }
}
