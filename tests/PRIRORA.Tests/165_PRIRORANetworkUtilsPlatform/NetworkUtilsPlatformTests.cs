using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ProtoBuf.ServiceModel;
using Xunit;

namespace PRIRORA.Tests.NetworkUtilsPlatform
{
    public class KeepAliveServiceTests
    {
        [Fact]
        public void AKeepAliveOverTcpIsAnsweredAndReportedWithTheCallersAddress()
        {
            var service = new KeepAliveService();
            KeepAliveService.KeepAliveReceivedEventArgs received = null;
            service.KeepAliveReceived += (sender, e) => received = e;

            var address = new Uri($"net.tcp://127.0.0.1:{FreePort()}/");
            var host = new ServiceHost(service, address);
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            host.AddServiceEndpoint(typeof(IKeepAlive), DefaultBindings.MakeDefaultTcpBinding(), address);
            host.Open();
            try
            {
                var factory = new ChannelFactory<IKeepAlive>(DefaultBindings.MakeDefaultTcpBinding(), new EndpointAddress(address));
                var client = factory.CreateChannel();

                Assert.Equal(1, client.KeepAliveVersion());
                Assert.StartsWith("Keep alive reply sent from KeepAliveService", client.KeepAlive("are you there"));
                Assert.Equal("are you there", received.KeepAliveMessage);

                factory.Close();
            }
            finally
            {
                host.Close();
            }
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    public class ProtoBufBehaviourReplacerTests
    {
        [Fact]
        public void EveryOperationGetsTheProtoBufSerializerWithTheSameGraphLimit()
        {
            var contract = ContractDescription.GetContract(typeof(IKeepAlive));
            foreach (var operation in contract.Operations)
            {
                // .NET gives each operation this behaviour; Mono leaves it to the channel stack.
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new DataContractSerializerOperationBehavior(operation) { MaxItemsInObjectGraph = 1234 });
            }

            new ProtoBufBehaviourReplacer().ReplaceOperationContractBehavior(contract);

            Assert.All(contract.Operations, operation =>
            {
                var serializer = Assert.Single(operation.Behaviors.FindAll<DataContractSerializerOperationBehavior>());
                Assert.Equal(1234, Assert.IsType<ProtoOperationBehavior>(serializer).MaxItemsInObjectGraph);
            });
        }
    }

    public class SettingsRestoreUtilsTests
    {
        [Fact]
        public void AStaticAdaptersIpSettingsAreSavedAndReadBack()
        {
            var id = UseConfigDir("nic");
            var settings = new IpSettings("10.1.2.3") { NetMask = "255.255.0.0", Gateway = "10.1.0.1", DnsAddrs = "10.1.0.2" };
            try
            {
                new SettingsRestoreUtils(id, "Connectivity").SaveIpSettings(settings);
                var memento = new SettingsRestoreUtils(id, "Connectivity").LoadIpSettings();

                Assert.False(memento.DhcpMode);
                Assert.Equal("10.1.2.3", memento.IpAddress);
                Assert.Equal("255.255.0.0", memento.NetMask);
                Assert.Equal("10.1.0.1", memento.GatewayAddress);
                Assert.Equal("Connectivity", memento.ConnectionName);
            }
            finally
            {
                File.Delete(SettingsFile(id));
            }
        }

        [Fact]
        public void DhcpSettingsAreSavedWithoutTheirAddresses()
        {
            var id = UseConfigDir("nic");
            try
            {
                new SettingsRestoreUtils(id, "Connectivity").SaveIpSettings(new IpSettings("10.1.2.3") { DhcpMode = true });
                var memento = new SettingsRestoreUtils(id, "Connectivity").LoadIpSettings();

                Assert.True(memento.DhcpMode);
                Assert.Equal("0.0.0.0", memento.IpAddress);
            }
            finally
            {
                File.Delete(SettingsFile(id));
            }
        }

        [Fact]
        public void StaticSettingsWithoutALegalAddressOrMaskAreNotSaved()
        {
            var id = UseConfigDir("nic");
            var utils = new SettingsRestoreUtils(id, "Connectivity");

            Assert.Null(utils.SaveIpSettings(new IpSettings("0.0.0.0") { NetMask = "255.255.0.0" }));
            Assert.Null(utils.SaveIpSettings(new IpSettings("10.1.2.3") { NetMask = "not a mask" }));
            Assert.Null(utils.LoadIpSettings());
        }

        [Fact]
        public void SettingsThatCannotBeWrittenAreNotReportedAsSaved()
        {
            var id = UseConfigDir("nic");
            // A folder in the settings file's place keeps the file from being written.
            Directory.CreateDirectory(SettingsFile(id));
            try
            {
                var settings = new IpSettings("10.1.2.3") { NetMask = "255.255.0.0" };

                Assert.Null(new SettingsRestoreUtils(id, "Connectivity").SaveIpSettings(settings));
            }
            finally
            {
                Directory.Delete(SettingsFile(id));
            }
        }

        internal static string UseConfigDir(string prefix)
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            Directory.CreateDirectory(SystemFilePaths.ConfigFileDir);
            return prefix + "-" + Guid.NewGuid().ToString("N");
        }

        private static string SettingsFile(string id) => Path.Combine(SystemFilePaths.ConfigFileDir, "AdapterIpSettings_" + id + ".xml");
    }

    public class SavedAdapterTests
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SavedAdapterTests");

        [Fact]
        public void TheChosenAdapterIsKeptOnDiskOnlyWhenAsked()
        {
            var name = SettingsRestoreUtilsTests.UseConfigDir("SavedAdapter");
            try
            {
                var saved = new SavedAdapter(s_trace, name);
                saved.SaveAdapterMemento(new ConnectionInfoMemento { UniqueIdentifier = "nic-1", GuidStr = "{1}", ConnectionName = "LAN" }, false);
                Assert.Equal("nic-1", saved.GetAdapterUniqueIdentifier());
                Assert.False(new SavedAdapter(s_trace, name).IsSavedMementoValid());

                saved.SaveAdapterMemento(new ConnectionInfoMemento { UniqueIdentifier = "nic-2", GuidStr = "{2}", ConnectionName = "LAN 2" }, true);
                var reloaded = new SavedAdapter(s_trace, name);
                Assert.True(reloaded.IsSavedMementoValid());
                Assert.Equal("nic-2", reloaded.GetAdapterUniqueIdentifier());
                Assert.Equal("LAN 2", reloaded.GetAdapterConnectionName());
            }
            finally
            {
                File.Delete(Path.Combine(SystemFilePaths.ConfigFileDir, name + ".xml"));
            }
        }
    }

    public class NetworkAdaptersTests
    {
        [Fact]
        public void APlatformWithoutAdapterHardwareCannotDetectAdapters()
        {
            ProcessUtil.SetHardwarePlatform(HardwarePlatform.Unset);
            try
            {
                var adapters = new NetworkAdapters();

                Assert.Throws<InvalidOperationException>(() => adapters.DetectAdapters(DetectionScope.LanOnly));
                Assert.Null(adapters.GetAdapterConfig(NetAdapterId.Lan));
                Assert.Null(adapters.GetLicenceAdapterConfiguration());
            }
            finally
            {
                ProcessUtil.SetHardwarePlatform(HardwarePlatform.PC);
            }
        }

        [Fact]
        public void ALicenceAdapterHandlerMustBeGiven()
        {
            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() => new NetworkAdapters().RegisterLicenceAdapterAssignedEventHandler(null));
        }
    }

    public class NetworkInterfaceUtilsTests
    {
        [Fact]
        public void AnUnknownInterfaceHasTheDefaultSettings()
        {
            var settings = new NetworkInterfaceUtils().GetIpSettings(Guid.NewGuid().ToString("B"));

            Assert.Equal(IpSettings.DefaultSettingsIpAddress, settings.IpAddr);
            Assert.False(settings.IpEnabled);
        }
    }
}
