using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using LiveAudioServer;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.Madi;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The audio server's LDE bootstrap component, composed as the server's bootstrap composes it (every
    /// exported bootstrap component made, with 137's LDE parts in the catalog): once the LDE's dual-domain
    /// configuration is published, the configured LDE is moved into the dual-domain routing group "DDR",
    /// and once it is removed, back to the group of other known devices.
    /// </summary>
    [Collection("BulkIO")]
    public class DualDomainDeviceGroupingTests
    {
        [Fact]
        public void TheConfiguredLdeIsGroupedForDualDomainRoutingUntilItIsRemoved()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            _ = PRIRORA.Tests.BlacklightIIBridgeDualDomain.BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            _ = PRIRORA.Tests.LiveDanteExpansionDualDomain.LiveDanteExpansionDualDomainTests.MadiResources.Value;
            PRIRORA.Tests.RoutingEngine.RoutingFixture.Router.ToString();
            var initComponent = AttributedModelServices.GetContractName(typeof(ILiveDanteExpansionInitComponent));
            var lde = new FilteredCatalog(new AssemblyCatalog(typeof(LdeProtocols).Assembly),
                d => d.ExportDefinitions.All(e => e.ContractName != initComponent));
            var container = new CompositionContainer(new AggregateCatalog(lde, new TypeCatalog(
                typeof(NameOptions).Assembly.GetType("LiveAudioServer.LiveDanteExpansionServerBootstrapComponent", true),
                typeof(LocalHostMadiConnectionFactory),
                typeof(PRIRORA.Tests.LiveDanteExpansionDualDomain.LiveDanteExpansionDualDomainTests.TieLineCount),
                typeof(PRIRORA.Tests.LiveDanteExpansionDualDomain.LiveDanteExpansionDualDomainTests.LocalHostEnvironment))));
            Assert.Single(container.GetExportedValues<IServerBootstrapComponent>());

            var driver = (DanteDeviceDriver)new DeviceBuilder(DanteDevicesHost.Instance).GetOrBuildDevice(
                173, GlobalDanteDeviceDriversFactory.Instance, PRIRORA.Tests.LiveDanteExpansionDriver.LiveDanteExpansionDriverTests.driverType.Value, DeviceOrigin.Forced);
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            driver.Name = "TALBEREN LDE";
            var host = (Host)NetManager.Instance.Domains.GetDomain(driver.NetHost.Address);
            Assert.NotEqual("DDR", host.GroupingID.GroupName);

            var configurations = (IProvidesDualDomainDevices)container.GetExports(
                typeof(LdeProtocols).Assembly.GetType("LiveDanteExpansion.DualDomain.ComponentOptionsDriveConverter", true), null, null).Single().Value;
            container.GetExportedValue<ConfiguredLiveDanteExpansionDetector>().HandleDualDomainConfigChanged(configurations.GetConfigurationOfDevice(driver.Name));
            Assert.Equal("DDR", host.GroupingID.GroupName);

            Assert.Equal(DeviceCollection.Result.Success, DanteDevicesHost.Instance.HostedDevices.Remove(driver, DeviceCollection.RemovalPolicy.Force));
            Assert.Equal(DefaultDeviceGroupingIdsProvider.DefaultGroupingId.GroupName, host.GroupingID.GroupName);
            driver.Dispose();
        }
    }
}
