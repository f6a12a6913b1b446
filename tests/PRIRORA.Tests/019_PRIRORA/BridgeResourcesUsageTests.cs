using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DanteRouting.AutoAdjustment;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Tests.Blacklight;
using PRIRORA.Tests.DanteRouting;
using Xunit;

namespace PRIRORA.Tests.BlacklightIIBridgeDualDomain
{
    /// <summary>
    /// The bridges' resources usage reporters (one a Blacklight port, on the Dante routes reinitialiser)
    /// and 016's usage updater, which the configuration change handler takes, composed on the Blacklight
    /// part of <see cref="BlacklightFixture"/>: once the port drivers are built, each primary port's
    /// driver is handed to its reporter, which counts its bridge's usage while the port is in a bridge
    /// mode.
    /// </summary>
    [Collection("Blacklight")]
    public class BridgeResourcesUsageTests
    {
        [Fact]
        public void APortInABridgeModeHasItsReporterCountTheBridgesUsage()
        {
            _ = BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            var updater = typeof(BlacklightBridgeConfigurationManager).Assembly.GetType("Blacklight.Bridge.BridgeResourcesUsageUpdater", true);
            var container = new CompositionContainer(new TypeCatalog(typeof(BlacklightBridgeResourcesUsageReportersProvider), updater), BlacklightFixture.Container);
            container.ComposeExportedValue<DanteRoutesReinitialiser>(ReinitialiserBed.Reinitialiser);
            var reporter = container.GetExportedValue<BlacklightBridgeResourcesUsageReportersProvider>().TryGetBlacklightBridgeDeviceUsageReporter(1);
            Assert.Same(ResourcesUsage.None, reporter.Usage);

            BlacklightFixture.Modes.Configured.BlacklightPortMode = BlacklightPortMode.BlacklightBridge;
            try
            {
                _ = container.GetExports(updater, null, null).Single().Value;

                Assert.Equal(256u, reporter.Usage.BandwidthUsageByDanteDirection[SignalFlows.Rx].MaximumBandwidth);
                Assert.Equal(0u, reporter.Usage.BandwidthUsageByDanteDirection[SignalFlows.Tx].ChannelsInUse);
            }
            finally
            {
                BlacklightFixture.Modes.Configured.BlacklightPortMode = BlacklightPortMode.None;
            }
        }
    }
}
