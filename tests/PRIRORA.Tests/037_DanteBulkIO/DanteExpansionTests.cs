using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.Tests.BulkIO;
using Xunit;

namespace PRIRORA.Tests.DanteBulkIO
{
    /// <summary>
    /// The Dante expansion's MADI driver, composed on the local MADI DSP I/O configurer, and its recorder
    /// configuration: the recorder on the expansion's MADI port, with its recorder number and rehearse mode
    /// functions on the assigner.
    /// </summary>
    [Collection("BulkIO")]
    public class DanteExpansionTests
    {
        [Fact]
        public void TheMadiDriverDrivesTheExpansionsFirstConnectorAndAssignsItsDspIO()
        {
            _ = PRIRORA.Tests.LiveDanteExpansionDualDomain.LiveDanteExpansionDualDomainTests.MadiResources.Value;
            var container = new CompositionContainer(new TypeCatalog(typeof(DanteExpansionMadiDriver)), BulkIOFixture.Container);

            var driver = container.GetExportedValue<DanteExpansionMadiDriver>();

            Assert.Equal("Dante Expander", driver.Name);
            Assert.Equal(DanteExpansionRecorderConfiguration.Regularity, driver.Regularity);
            Assert.Same(DanteExpansionMadiResourcesBuilder.Instance(), driver.MadiResourcesProvider);
            var port = Assert.Single(driver.PrimaryMadiPortDrivers);
            Assert.Same(driver.MadiResourcesProvider.GetMadiConnectors(0).First(), port.MadiConnector);
            var tx = BulkIOFixture.Container.GetExportedValue<LocalHostMadiConnectionFactory>().GetLocalMadiTerminal(port, SignalFlows.Tx);
            Assert.Same(port.MadiConnector.AllRoutableInputs.First(), DspAudioSlotAssignmentRegistry.Sources.GetAssignment(new TerminalSlot(tx, 1)));
        }

        [Fact]
        public void TheRecorderConfigurationBuildsTheRecorderAndItsFunctionsFollowIt()
        {
            var assigner = PRIRORA.Tests.BlacklightIIBridgeDualDomain.BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            var configuration = new DanteExpansionRecorderConfiguration();
            Recorder configured = null;
            var raised = 0;
            configuration.ConfiguredDanteExpansionRecorder += (sender, e) => { configured = e.Recorder; raised++; };

            configuration.ConfigureDanteExpansionRecorder(new MadiPortNetDomains(BulkIOFixture.Connectors[5], (ushort)15));
            var recorder = configuration.Recorder;
            try
            {
                Assert.Same(recorder, configured);
                Assert.Equal("Dante", recorder.Name);
                Assert.Equal(new RecorderHostId(AssignerRegularity.PerNetworkIOCard, 1, 0), recorder.RecorderHostId);
                Assert.Contains(recorder, Recorder.Recorders);

                var internals = (IAssignerInternals)assigner;
                var number = (IntRealGenericFunction)((GenericAssignerFunction)internals.FindFunctionLocally(
                    new FunctionId("RecorderNumber", AssignerRegularity.PerNetworkIOCard, 1, 1))).GenericFunction;
                var rehearse = (BoolGenericFunction)((GenericAssignerFunction)internals.FindFunctionLocally(
                    new FunctionId("RehearseModeState", AssignerRegularity.PerNetworkIOCard, 1, 1))).GenericFunction;
                Assert.IsType<RecorderNumberFunction>(number);
                Assert.IsType<RecorderSlotRehearseStateFunction>(rehearse);

                // The functions show the recorder's number and state, and set them.
                recorder.RecorderNumber = 3;
                Assert.Equal(3, number.CurrentIntValue);
                number.SetValue(new RealValueEventArgs(5));
                Assert.Equal(5, recorder.RecorderNumber);
                recorder.RehearseModeEngaged = true;
                Assert.True(rehearse.CurrentBoolValue.BoolValue);
                rehearse.SetValue(BoolValueEventArgs.False);
                Assert.False(recorder.RehearseModeEngaged);

                Assert.Equal(1, raised);
            }
            finally
            {
                recorder.Dispose();
            }
        }
    }
}
