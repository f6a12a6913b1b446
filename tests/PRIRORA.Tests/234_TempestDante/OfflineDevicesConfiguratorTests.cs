using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.RemotingFramework;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Service;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.Tests.TempestDanteIODevice;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODeviceOfflineSetupImplementation
{
    /// <summary>A Dante unit whose driver names its classification, as the units' drivers do.</summary>
    [DeviceClassification("H234.OfflineUnit", false)]
    internal sealed class OfflineTestUnitDriver : TestUnitDriver
    {
        public OfflineTestUnitDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) { }
    }

    /// <summary>
    /// The offline setup as the program composes it: 230's and 234's parts (and 233's commands) in one
    /// MEF container with the device environment, the ConMon client handed to the exported receivers as
    /// the program's client owner does. The offline driver builder is one per process, so the tests share
    /// this one container.
    /// </summary>
    internal static class RealOfflineSetupBed
    {
        public static readonly DanteDeviceClassification Classification = new TestUnitClassification("H234.OfflineUnit");

        private sealed class DeviceEnvironment : IEnvironment
        {
            public DeviceEnvironment()
            {
                Services.Register(NetManager.Instance);
            }

            public Container Services { get; } = new Container();
        }

        private static readonly Lazy<CompositionContainer> container = new Lazy<CompositionContainer>(() =>
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(
                new TestUnitDriverFactory<OfflineTestUnitDriver>(Classification, (h, i) => new OfflineTestUnitDriver(h, i)));
            DanteDevicesHost.Instance.RegisterSupportedClassification(Classification);

            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(DanteDevicesHost).Assembly),
                new AssemblyCatalog(typeof(IConfiguresOfflineDevices).Assembly),
                new AssemblyCatalog(typeof(PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics.IOfflineSetupCommand).Assembly),
                new AssemblyCatalog(typeof(SpecifiesOfflineDeviceExtensions).Assembly));
            var result = new CompositionContainer(catalog);
            result.ComposeExportedValue<IEnvironment>(new DeviceEnvironment());

            // The client owner hands its ConMon client to every exported receiver.
            var clientEnvironment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment();
            var receiverType = typeof(DanteDevicesHost).Assembly.GetType("PRIRORA.TempestDante.IODevice.DockingPaneSetDriveConverter", true);
            foreach (var receiver in result.GetExports(receiverType, null, null))
            {
                receiverType.GetMethod("ReplacePage").Invoke(receiver.Value, new object[] { clientEnvironment.Client });
            }

            // 230's IODevice level joins the DANTE level as 041 adds each exported command.
            var level = new CmdLevel("TDOS", "The Dante commands on the offline setup under test.");
            foreach (var command in result.GetExportedValues<PRIRORA.DanteDotNet.Diagnostics.ICommand>())
            {
                command.AddToLevel(level);
            }

            Singleton<Interp>.Instance.AddCmd(level);
            return result;
        });

        public static IConfiguresOfflineDevices Setup => container.Value.GetExportedValue<IConfiguresOfflineDevices>();

        public static T Get<T>() => container.Value.GetExportedValue<T>();

        public static IOfflineSetupService Service => (IOfflineSetupService)container.Value.GetExportedValues<IDescribesService>()
            .Single(d => d.ServiceContractType == typeof(IOfflineSetupService)).CreateInstanceOfService();

        public static string Type(params string[] lines)
        {
            _ = container.Value;
            return InterpTests.RunLines(interp => interp.CmdInterpLoop(), lines);
        }
    }

    [Collection("Console")]
    public class OfflineDevicesConfiguratorTests
    {
        [Fact]
        public void ACreatedConfigurationBuildsAnIntegratedOfflineDriverThatItsDeletionPurges()
        {
            var setup = RealOfflineSetupBed.Setup;

            var configuration = setup.CreateConfiguration(RealOfflineSetupBed.Classification, new Capabilities(false, 2, 2));

            var driver = configuration.LinkedDevice;
            Assert.IsType<OfflineTestUnitDriver>(driver);
            Assert.True(driver.IsIntegrated);
            Assert.Contains(driver, DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>());
            Assert.Same(configuration, setup.GetOfflineDeviceConfiguration(driver));
            Assert.StartsWith("H234.OfflineUnit-", driver.Name);

            Assert.True(setup.DeleteConfiguration(configuration.Uid));

            Assert.DoesNotContain(driver, DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>());
            Assert.Null(setup.GetOfflineDeviceConfiguration(configuration.Uid));
            Assert.False(setup.DeleteConfiguration(configuration.Uid));
        }

        [Fact]
        public void TheOfflineSetupCommandsPrepareOnTheProgramsSetupAndPurgeRemovesTheOfflineDriver()
        {
            var setup = RealOfflineSetupBed.Setup;

            var output = RealOfflineSetupBed.Type("TDOS.IODevice.OfflineSetup.PREPare h234.offlineunit");

            var configuration = setup.AllOfflineDeviceConfigurations.Last();
            var driver = configuration.LinkedDevice;
            Assert.Contains("Prepared new offline device configuration", output);
            Assert.Equal("H234.OfflineUnit", configuration.DeviceLink.Contract.DeviceClassification.Name);

            var name = driver.Name;
            var purged = RealOfflineSetupBed.Type("TDOS.IODevice.Purge " + name);

            Assert.Contains("Purged " + name + ".", purged);
            Assert.DoesNotContain(driver, DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>());
            // The configurator follows the host: the purged driver's configuration is unlinked.
            Assert.Null(setup.GetOfflineDeviceConfiguration(driver));
        }

        [Fact]
        public void TheOfflineSetupServiceCreatesAndDeletesOfflineDevicesOnTheProgramsSetup()
        {
            var service = RealOfflineSetupBed.Service;

            var created = service.CreateUnassignedOfflineDevice("H234.OfflineUnit");

            var driver = RealOfflineSetupBed.Setup.GetOfflineDeviceConfiguration(created.Uid).LinkedDevice;
            Assert.Contains(service.GetOfflineDevices(), device => device.Uid == created.Uid);
            Assert.True(service.DeleteOfflineDevice(created.Uid));
            Assert.DoesNotContain(service.GetOfflineDevices(), device => device.Uid == created.Uid);
            Assert.DoesNotContain(driver, DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>());
        }

        [Fact]
        public void ExportedSettingsAppliedAgainRebuildTheOfflineDeviceUnderItsName()
        {
            var setup = RealOfflineSetupBed.Setup;
            var exporter = RealOfflineSetupBed.Get<OfflineDeviceSettingsExporter>();
            var configuration = setup.CreateConfiguration(RealOfflineSetupBed.Classification, new Capabilities(false, 2, 2));
            var name = configuration.LinkedDevice.Name;
            var saved = new OfflineDeviceSettingsCollection(exporter.Settings.Where(settings => settings.LinkedDeviceSettings.Name == name));
            Assert.True(setup.DeleteConfiguration(configuration.Uid));

            RealOfflineSetupBed.Get<IAppliesOfflineDevicesSettings>().ApplySettings(saved);

            var restored = setup.AllOfflineDeviceConfigurations.Single(c => c.LinkedDevice != null && c.LinkedDevice.Name == name);
            Assert.Contains(restored.LinkedDevice, DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>());
            Assert.True(setup.DeleteConfiguration(restored.Uid));
        }
    }
}
