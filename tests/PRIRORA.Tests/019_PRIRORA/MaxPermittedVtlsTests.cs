using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteRouting.AutoAdjustment;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Tests.Blacklight;
using PRIRORA.Tests.BulkIO;
using PRIRORA.Tests.DanteRouting;
using Xunit;

namespace PRIRORA.Tests.BlacklightIIBridgeDualDomain
{
    /// <summary>
    /// The bridges' maximum permitted virtual tie lines, composed as the audio server composes them: one
    /// reporter for each Blacklight port and direction, the port's accessible TDM channels less the
    /// busiest of its bridge's Dante directions that the reporter's flow selects.
    /// </summary>
    [Collection("Blacklight")]
    public class MaxPermittedVtlsTests
    {
        private sealed class Resources : IProvidesBlacklightBridgeMadiResources
        {
            public MadiIoRange MadiIoRange => null;
            public IControlsSrc SrcController => null;
            public SampleRateStatus GetDanteSampleRateStatus(int index) => new TestSampleRateStatus();
            public IEnumerable<MadiConnector> GetMadiConnectors(int rangeIndex = 0) => BulkIOFixture.Connectors;
        }

        [Fact]
        public void EachPortAndDirectionIsPermittedItsTdmChannelsLessItsBridgesUsage()
        {
            _ = BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            var container = new CompositionContainer(new TypeCatalog(typeof(BlacklightBridgeResourcesUsageReportersProvider), typeof(BlacklightBridgeMaxPermittedVtlsReporterManager)), BlacklightFixture.Container);
            container.ComposeExportedValue<DanteRoutesReinitialiser>(ReinitialiserBed.Reinitialiser);
            container.ComposeExportedValue<IProvidesBlacklightBridgeMadiResources>(new Resources());
            var manager = container.GetExportedValue<BlacklightBridgeMaxPermittedVtlsReporterManager>();

            Assert.Equal(256u, manager.GetReporter(1, SignalFlows.Receive).MaximumVtls);
            Assert.Equal(256u, manager.GetReporter(1, SignalFlows.Transmit).MaximumVtls);
            Assert.Null(manager.GetReporter(1, SignalFlows.TransmitOrReceive));
        }
    }
}
