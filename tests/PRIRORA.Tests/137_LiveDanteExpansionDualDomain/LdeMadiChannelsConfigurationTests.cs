using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.DspIO;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.BulkIO;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveDanteExpansionDualDomain
{
    /// <summary>
    /// The LDE configuration change handler's MADI step, composed from the part's catalog on 037's
    /// Dante expansion MADI driver: the current LDE configuration's VTL channels are marked on the
    /// driver's MADI port (integrated, for the test, on a DSP I/O registry and sub host of its own).
    /// </summary>
    [Collection("BulkIO")]
    public class LdeMadiChannelsConfigurationTests
    {
        [Fact]
        public void TheCurrentConfigurationsVtlChannelsAreMarkedOnTheExpansionsMadiPort()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            _ = PRIRORA.Tests.BlacklightIIBridgeDualDomain.BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            _ = LiveDanteExpansionDualDomainTests.MadiResources.Value;
            var initComponent = AttributedModelServices.GetContractName(typeof(ILiveDanteExpansionInitComponent));
            var part = new FilteredCatalog(new AssemblyCatalog(typeof(LdeProtocols).Assembly),
                d => d.ExportDefinitions.All(e => e.ContractName != initComponent));
            var container = new CompositionContainer(new AggregateCatalog(part, new TypeCatalog(typeof(DanteExpansionMadiDriver),
                typeof(LiveDanteExpansionDualDomainTests.TieLineCount), typeof(LiveDanteExpansionDualDomainTests.LocalHostEnvironment))), BulkIOFixture.Container);
            var applierType = typeof(LdeProtocols).Assembly.GetType("LiveDanteExpansion.DualDomain.DeploymentHelperDriveConverter", true);
            var applier = container.GetExports(applierType, null, null).Single().Value;
            var port = container.GetExportedValue<DanteExpansionMadiDriver>().PrimaryMadiPortDrivers.OfType<MainDspCorePrimaryMadiPortDriver>().Single();
            var environment = new TestEnvironment();
            environment.Services.Register(NetManager.Instance);
            environment.Services.Register((DspIoRegistry)Activator.CreateInstance(typeof(DspIoRegistry), true));
            var local = (Host)NetManager.Instance.Domains.GetDomain(new Address(NetManager.Instance.LocalId));
            port.IntegrateIntoEnvironment(environment, PRIRORA.Tests.RoutingEngine.RoutingFixture.LocalSubHost(local, 0x7A, "LDE MADI"));
            var domains = port.MadiPortNetDomains;
            try
            {
                LiveDanteExpansionDualDomainTests.TieLineCount.Set(16);
                applierType.GetMethod("EditProject", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(applier, null);

                Assert.Equal(16, domains.InputDomains.Count(d => (d.Layers & Layers.VirtualTieLines) != 0));
                Assert.Equal(16, domains.OutputDomains.Count(d => (d.Layers & Layers.VirtualTieLines) != 0));
            }
            finally
            {
                LiveDanteExpansionDualDomainTests.TieLineCount.Set(0);
            }
        }
    }
}
