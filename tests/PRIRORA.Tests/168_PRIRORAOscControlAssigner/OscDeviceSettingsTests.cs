using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner;
using Xunit;

namespace PRIRORA.Tests.OscControlAssigner
{
    public class OscDeviceSettingsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private const int GenericDeviceIndex = 4;

        public OscDeviceSettingsTests()
        {
            _ = s_assigner.Value;
            Assert.True(OscControl.OscControlTests.s_initialised.Value);
        }

        private static OscDeviceData Device(OscDeviceType type) =>
            OscDeviceSettingsManager.Instance.GetDevicesSettings().OscDevices.Single(device => device.DeviceType == type);

        private static string Describe(OscDeviceData device) =>
            $"{device.DeviceIndex} {device.Name} {device.IncomingPort} {device.HostRxPort} echo {device.EchoParametersToDevice} enabled {device.DeviceEnabled}";

        [Fact]
        public void TheDefaultDevicesAreOneOfEachProtocolWithItsPortsAndEchoRule()
        {
            OscDeviceSettingsManager.Instance.BuildOscDevicesSettingsFromData(null);

            Assert.Equal(new[]
            {
                "1 Sigma 9000 7000 echo True enabled False",
                "2 L-ISA 8811 8880 echo False enabled False",
                "3 Spacemap Go 4001 38033 echo False enabled False",
                "4 Generic OSC   echo True enabled False",
                "5 d&b Soundscape 50011 50010 echo False enabled False",
            }, OscDeviceSettingsManager.Instance.GetDevicesSettings().OscDevices.Select(Describe));
        }

        [Fact]
        public void ADeviceEditedOnADisplayTakesTheNameAndPortAndTheSettingsDisplayShowsThem()
        {
            OscDeviceSettingsManager.Instance.BuildOscDevicesSettingsFromData(null);
            OscDeviceIpSettings shown = null;
            var settingsDisplay = new EventAssignerControl("OscDevicesIpSettingsDisplay", AssignerRegularity.PerConsole, 0, 0);
            settingsDisplay.DisplayChanged += (sender, e) => shown = ((OscDevicesIpSettingsValueEventArgs)e).DeviceSettings.Single(device => device.DeviceIndex == GenericDeviceIndex);
            s_assigner.Value.AssignById(settingsDisplay, new FunctionId("OscDevicesIpSettings", AssignerRegularity.PerConsole, 0, 0));
            var name = new EventAssignerControl("OscDeviceNameEntry", AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(name, new FunctionId("OscDeviceName", AssignerRegularity.PerOscDevice, GenericDeviceIndex, 0));
            var port = new EventAssignerControl("OscDeviceIncomingPortEntry", AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(port, new FunctionId("OscDeviceIncomingPort", AssignerRegularity.PerOscDevice, GenericDeviceIndex, 0));

            name.Send(new TextValueEventArgs("Desk"));
            port.Send(new IntValueEventArgs(9100));

            Assert.Equal("4 Desk 9100  echo True enabled False", Describe(Device(OscDeviceType.Generic)));
            Assert.Equal("Desk", shown.Name);
            Assert.Equal("9100", shown.IncomingPort);

            // A display shows an unset port as 0, so entering 0 unsets it.
            port.Send(new IntValueEventArgs(0));

            Assert.Null(Device(OscDeviceType.Generic).IncomingPort);
            Assert.Equal(string.Empty, shown.IncomingPort);
        }

        [Fact]
        public void SavedDevicesAreRestoredAndProtocolsMissingFromTheDataGetTheirDefaults()
        {
            var saved = new OscDevicesData(new[]
            {
                new OscDeviceData("Saved", "127.0.0.1", 9100, 9200, false, false, new OscDeviceParameterData[0], OscDeviceType.Generic, GenericDeviceIndex, 4),
                new OscDeviceData("L-ISA", string.Empty, 8811, 8880, true, false, null, OscDeviceType.Lisa, 2, 1),
            });

            OscDeviceSettingsManager.Instance.BuildOscDevicesSettingsFromData(saved);

            Assert.Equal("4 Saved 9100 9200 echo False enabled False", Describe(Device(OscDeviceType.Generic)));
            Assert.Equal("127.0.0.1", Device(OscDeviceType.Generic).IpAddress);
            // The protocol never echoes, whatever the data asks for.
            Assert.False(Device(OscDeviceType.Lisa).EchoParametersToDevice);
            Assert.Equal("1 Sigma 9000 7000 echo True enabled False", Describe(Device(OscDeviceType.Sigma)));
            Assert.Equal(5, OscDeviceSettingsManager.Instance.GetDevicesSettings().OscDevices.Length);
        }
    }
}
