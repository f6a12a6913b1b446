using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using Xunit;

namespace PRIRORA.Tests.IODevice
{
    public class DevicePermissionsTests
    {
        /// <summary>A device whose signal flows the test sets.</summary>
        private sealed class FlowsDriver : DeviceDriverBase
        {
            private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("Tests.IODevice.FlowsDriver");

            public FlowsDriver(string deviceId)
                : base(new TestHost())
            {
                DeviceId = deviceId;
                FinishInit();
            }

            public void SetSignalFlows(SignalFlows signalFlows) => SignalFlows = signalFlows;

            public override SeverityTraceSource Trace => s_trace;

            public override SeverityTraceSource InfoTrace => s_trace;

            public override DeviceSettings Settings => new DeviceSettings();

            public override PRIRORA.SolraLor.Connections.CommunicationsProtocol CommunicationsProtocol => null;

            public override string DeviceId { get; }
        }

        private static Permission[] HeldOn(Address device) =>
            NetManager.Instance.Permissions.Permissions.Where(permission => permission.Target == device).ToArray();

        [Fact]
        public void RegisteringLetsTheLocalHostOwnTheDeviceAndTheDeviceItself()
        {
            var environment = new TestEnvironment();
            var driver = new FlowsDriver("dev-permissions");
            driver.IntegrateIntoEnvironment(environment);
            Address device = driver.NetHost.Address;
            Address local = new Address(NetManager.Instance.LocalId);
            var configuration = new DevicePermissionsConfiguration(driver);

            Assert.True(configuration.RegisterPermissions(environment));
            Assert.True(configuration.RegisterPermissions(environment));

            // Held in the order registered, and a device of the same address in another test may have left one first.
            Assert.Equal(new[]
                {
                    new Permission(local, device, OwnerLevel.Owner, Priority.Default, ControlLevel.Limited),
                    new Permission(device, device, OwnerLevel.Guest, Priority.Default, ControlLevel.Limited),
                }.OrderBy(permission => permission.ToString()),
                HeldOn(device).OrderBy(permission => permission.ToString()));
            Assert.Equal(local, NetManager.Instance.Permissions.GetOwnerOf(device).Address);
            driver.Dispose();
        }

        [Fact]
        public void RefreshingForADeviceTheHostCannotTransmitToMakesTheHostAGuestWithoutControl()
        {
            var environment = new TestEnvironment();
            var driver = new FlowsDriver("dev-permissions-tx");
            driver.IntegrateIntoEnvironment(environment);
            Address device = driver.NetHost.Address;
            var configuration = new DevicePermissionsConfiguration(driver);
            configuration.RegisterPermissions(environment);

            driver.SetSignalFlows(SignalFlows.Tx);

            Assert.True(configuration.RefreshPermissions(environment));
            Permission hostPermission = HeldOn(device).Single(permission => permission.AppliesTo != device);
            Assert.Equal(OwnerLevel.Guest, hostPermission.OwnerLevel);
            Assert.Equal(ControlLevel.None, hostPermission.ControlLevel);
            Assert.Null(NetManager.Instance.Permissions.GetOwnerOf(device));
            driver.Dispose();
        }
    }
}
