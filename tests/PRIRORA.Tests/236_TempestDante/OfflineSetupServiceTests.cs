using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Service;
using PRIRORA.Tests.NetworkUtilsPlatform;
using PRIRORA.Tests.TempestDanteIODevice;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODeviceOfflineSetupService
{
    /// <summary>
    /// Configurations handed to the service's descriptor through MEF in place of 234's configurator
    /// (234's tests use the real one): none stored, deletion answered from a set of uids.
    /// </summary>
    public sealed class HandedConfigurations : IConfiguresOfflineDevices
    {
        public readonly List<ushort> Deleted = new List<ushort>();
        public ISpecifiesOfflineDevice Held;

        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations => new ISpecifiesOfflineDevice[0];
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver) => null;
        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid) => Held != null && Held.Uid == configUid ? Held : null;
        public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed = null) => null;
        public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver) => false;
        public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification, Capabilities danteDeviceCapabilities = null) => throw new InvalidOperationException("not asked for");
        public bool Reconfigure(ushort configUid, Capabilities capabilities) => false;
        public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver) => false;
        public bool DeassignConfiguration(ushort configUid) => false;
        public bool DeleteConfiguration(ushort configUid)
        {
            Deleted.Add(configUid);
            return configUid == 5;
        }
        public void DeleteAllConfigurations() { }
        public event EventHandler<ConfigurationEventArgs> ConfigurationAdded;
        public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;
        public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;
        public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;
        public event EventHandler ConfigurationCollectionChanged;
    }

    /// <summary>A generic, not networked configuration held by the handed configurations.</summary>
    public sealed class HeldConfiguration : ISpecifiesOfflineDevice
    {
        public HeldConfiguration(ushort uid, DanteDeviceDriver linkedDevice)
        {
            Uid = uid;
            LinkedDevice = linkedDevice;
        }

        public ushort Uid { get; }
        public IDeviceLink DeviceLink => null;
        public OfflineDeviceSettings Settings => null;
        public DanteDeviceDriver LinkedDevice { get; }
        public bool IsNetworked => false;
        public bool WasEverNetworked => false;
        public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;
    }

    /// <summary>
    /// The offline setup service as the program hosts it: MEF composes its descriptor with the
    /// configurations, the descriptor builds the singleton service, and a client calls it over
    /// net.tcp on this machine.
    /// </summary>
    public class OfflineSetupServiceTests
    {
        [Fact]
        public void AClientOverTcpGetsTheVersionTheSupportedClassificationsAndTheListsAnswers()
        {
            DanteDevicesHost.Instance.RegisterSupportedClassification(new TestUnitClassification("H236.OfflineUnit"));
            var configurations = new HandedConfigurations();
            var container = new CompositionContainer(new AssemblyCatalog(typeof(SpecifiesOfflineDeviceExtensions).Assembly));
            container.ComposeExportedValue<IConfiguresOfflineDevices>(configurations);
            var descriptor = container.GetExportedValues<IDescribesService>().Single(d => d.ServiceContractType == typeof(IOfflineSetupService));

            var address = new Uri($"net.tcp://127.0.0.1:{KeepAliveServiceTests.FreePort()}/");
            var host = new ServiceHost(descriptor.CreateInstanceOfService(), address);
            host.AddServiceEndpoint(typeof(IOfflineSetupService), DefaultBindings.MakeDefaultTcpBinding(), address);
            host.Open();
            try
            {
                var factory = new DuplexChannelFactory<IOfflineSetupService>(new InstanceContext(new OfflineSetupServiceCallback()),
                    DefaultBindings.MakeDefaultTcpBinding(), new EndpointAddress(address));
                var client = factory.CreateChannel();

                Assert.Equal(1, client.OfflineSetupServiceVersion());
                Assert.Contains("H236.OfflineUnit", client.GetSupportedDeviceClassifications());
                Assert.Empty(client.GetOfflineDevices());
                // A name that resolves to no classification is answered with null; the list is not asked.
                Assert.Null(client.CreateUnassignedOfflineDevice("no such unit"));
                Assert.True(client.DeleteOfflineDevice(5));
                Assert.False(client.DeleteOfflineDevice(6));
                Assert.Equal(new ushort[] { 5, 6 }, configurations.Deleted);

                factory.Close();
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void AGenericDeviceReconfigurationThatTheConfigurationsRefuseIsAnsweredFalse()
        {
            // HandedConfigurations.Reconfigure refuses every reconfiguration.
            var configurations = new HandedConfigurations { Held = new HeldConfiguration(7, new TestUnitDriver(DanteDevicesHost.Instance, 23)) };
            var container = new CompositionContainer(new AssemblyCatalog(typeof(SpecifiesOfflineDeviceExtensions).Assembly));
            container.ComposeExportedValue<IConfiguresOfflineDevices>(configurations);
            var descriptor = container.GetExportedValues<IDescribesService>().Single(d => d.ServiceContractType == typeof(IOfflineSetupService));
            var service = (IOfflineSetupService)descriptor.CreateInstanceOfService();

            Assert.False(service.ConfigureGenericDeviceConfiguration(7, 4, 4));
        }
    }
}
