using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.ReflectionModel;
using System.Linq;
using PRIRORA.DanteRouting.AutoAdjustment;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.Tests.DanteRouting;
using Xunit;

namespace PRIRORA.Tests.LiveDanteExpansionDualDomain
{
    /// <summary>
    /// The LDE's resources usage reporter and sample rate handler, composed from the part's catalog (the
    /// handler its init component) on the Dante routes reinitialiser and 238's streaming node builder:
    /// the console's sample rate, as its settings viewer is shown it, sets the LDE's Dante bandwidth.
    /// </summary>
    [Collection("Routing engine")]
    public class LdeResourcesUsageTests
    {
        [Fact]
        public void AConsoleSampleRateChangeHasTheLdeReportItsBandwidthAtTheNewRate()
        {
            PRIRORA.UtilsLib.ProcessUtil.SetSoftwarePlatform(PRIRORA.UtilsLib.SoftwarePlatform.Linux);
            _ = PRIRORA.Tests.BlacklightIIBridgeDualDomain.BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            _ = LiveDanteExpansionDualDomainTests.MadiResources.Value;
            // The program's settings viewer, made once per process (its sample rate control is the assigner's).
            object viewerBefore = PRIRORA.Tests.LocalIOGenericControl.InternalIOBootstrapTests.ProgramSettings();
            var sampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate;
            try
            {
                var initComponent = AttributedModelServices.GetContractName(typeof(ILiveDanteExpansionInitComponent));
                var part = new FilteredCatalog(new AssemblyCatalog(typeof(LdeProtocols).Assembly),
                    d => d.ExportDefinitions.All(e => e.ContractName != initComponent) || ReflectionModelServices.GetPartType(d).Value.Name == "LdeDeviceSampleRateHandler");
                var container = new CompositionContainer(new AggregateCatalog(part, new TypeCatalog(
                    typeof(StreamingNodeBuilder), typeof(StreamingNodeBuilder).Assembly.GetType("PRIRORA.TempestDante.IODevice.Routing.StaticAudioStreamsProvider", true),
                    typeof(LiveDanteExpansionDualDomainTests.TieLineCount), typeof(LiveDanteExpansionDualDomainTests.LocalHostEnvironment))));
                container.ComposeExportedValue(PRIRORA.Tests.RoutingEngine.RoutingFixture.Nodes);
                container.ComposeExportedValue<DanteRoutesReinitialiser>(ReinitialiserBed.Reinitialiser);
                Assert.Single(container.GetExportedValues<ILiveDanteExpansionInitComponent>());
                var reporter = container.GetExportedValue<LdeDeviceResourcesUsageReporter>();
                var changes = 0;
                reporter.UsageChanged += (sender, e) => changes++;

                sampleRate.Prepare(new PrepareEventArgs { OutputValid = OutputValidity.OutputValid });
                sampleRate.Display(EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs(SampleRate.Rate96000));

                Assert.Equal(32u, reporter.Usage.BandwidthUsageByDanteDirection[SignalFlows.Rx].MaximumBandwidth);
                Assert.Equal(32u, reporter.Usage.BandwidthUsageByDanteDirection[SignalFlows.Tx].MaximumBandwidth);
                Assert.Equal(1, changes);
            }
            finally
            {
                sampleRate.Display(EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs(SampleRate.Rate48000));
                PRIRORA.Tests.LocalIOGenericControl.InternalIOBootstrapTests.ViewerField.SetValue(null, viewerBefore);
            }
        }
    }
}
