using LiveAudioServer;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.BulkIO;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    public class LiveAudioServerMadiResourcesTests
    {
        /// <summary>
        /// The LDE's MADI resources, as the start registers them with DanteExpansionMadiResourcesBuilder:
        /// one range over the audio engine's Dante MADI connector, lock and redundancy indices (none here,
        /// so no engine is asked for a controller) at the console's rate; every range index is answered
        /// with the range's first connector, a single item that is null while the range has none.
        /// </summary>
        [Fact]
        public void TheLdeMadiResourcesAreOneRangeAtTheConsoleRate()
        {
            var consoleRate = new TestSampleRateStatus();
            consoleRate.Set(SampleRate.Rate96000);
            IProvidesDanteExpansionMadiResources resources = new DriveScopeActivityQueue(new int[0], new int[0], new int[0], consoleRate, null, null);

            Assert.Equal(32, resources.MadiIoRange.ConnectedIOCountPerConnector);
            Assert.Empty(resources.MadiIoRange.MadiConnectors);
            Assert.Null(Assert.Single(resources.GetMadiConnectors(3)));
        }
    }
}
