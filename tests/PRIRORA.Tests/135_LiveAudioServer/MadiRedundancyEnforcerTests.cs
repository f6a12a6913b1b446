using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.LocalIOGenericControl;
using PRIRORA.Tests.MadiGenericControl;
using Xunit;
using IServerBootstrapComponent = PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The live audio server's MADI buffer cards redundancy enforcer, a server bootstrap component composed with
    /// the global MADI buffer cards controller (145's test composes it): the redundancy of every primary port of
    /// the cards is forced on while the cards run at 96 kHz.
    /// </summary>
    [Collection("Routing engine")]
    public class MadiRedundancyEnforcerTests
    {
        [Fact]
        public void The_cards_ports_redundancy_is_forced_on_at_96_kHz_only()
        {
            CompositionContainer controllers = MadiGenericControlTests.Composed.Value;
            object viewerBefore = InternalIOBootstrapTests.ProgramSettings();
            try
            {
                // The console's rate, which the enforcer starts from, follows the settings viewer's (48 kHz).
                Assert.Equal(SampleRate.Rate48000, ConsoleSampleRateStatus.Instance.SampleRate);
                var container = new CompositionContainer(new TypeCatalog(Assembly.Load("LiveAudioServer").GetType("LiveAudioServer.MadiBufferCardsRedundancyEnforcer")), controllers);
                Assert.Single(container.GetExportedValues<IServerBootstrapComponent>());
            }
            finally
            {
                InternalIOBootstrapTests.ViewerField.SetValue(null, viewerBefore);
            }
            MadiPortRangeController card = controllers.GetExportedValue<GlobalMadiBufferCardsController>().MadiPortRangeControllers[0];
            Assert.All(card.PrimaryMadiPortControllers, port => Assert.False(port.RedundancyEnabledStateFunction.ForcingRedundancyOn));

            MadiGenericControlTests.CardRate.Set(SampleRate.Rate96000);
            try
            {
                Assert.All(card.PrimaryMadiPortControllers, port => Assert.True(port.RedundancyEnabledStateFunction.ForcingRedundancyOn));
            }
            finally
            {
                MadiGenericControlTests.CardRate.Set(SampleRate.Rate48000);
            }
            Assert.All(card.PrimaryMadiPortControllers, port => Assert.False(port.RedundancyEnabledStateFunction.ForcingRedundancyOn));
        }
    }
}
