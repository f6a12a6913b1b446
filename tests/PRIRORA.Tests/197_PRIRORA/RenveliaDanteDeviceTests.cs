using System.Reflection;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using Xunit;

namespace PRIRORA.Tests.RenveliaDanteDevice
{
    /// <summary>The Renvelia drivers are abstract; the concrete drivers are in later parts.</summary>
    internal sealed class TestRenveliaDriver : PRIRORA.RenveliaDanteDevice.DeviceDriver
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("Tests.RenveliaDanteDevice.TestRenveliaDriver");

        public TestRenveliaDriver(ushort index) : base(DanteDevicesHost.Instance, index) { }

        public override SeverityTraceSource Trace => s_trace;

        public override SeverityTraceSource InfoTrace => s_trace;

        protected override string ConnectionAddress { get; set; }

        protected override StringDeviceParameter GetConnectionAddressParameter() => null;

        protected override BoolDeviceParameter GetConnectionStatusParameter() => null;

        public string Frame(params string[] messages)
        {
            BuildData(messages, out var data);
            return data;
        }
    }

    internal enum TestParameterId
    {
        Gain,
    }

    internal sealed class TestGenericRenveliaDriver : PRIRORA.RenveliaDanteDevice.DeviceDriver<TestParameterId>
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("Tests.RenveliaDanteDevice.TestGenericRenveliaDriver");

        public TestGenericRenveliaDriver(ushort index) : base(DanteDevicesHost.Instance, index) { }

        public override SeverityTraceSource Trace => s_trace;

        public override SeverityTraceSource InfoTrace => s_trace;

        protected override string ConnectionAddress { get; set; }

        protected override StringDeviceParameter GetConnectionAddressParameter() => null;

        protected override BoolDeviceParameter GetConnectionStatusParameter() => null;
    }

    public class RenveliaDanteDeviceTests
    {
        // What the serial connection hands the driver when data arrives from the device.
        private static void Receive(SerialDanteDeviceDriver driver, string data)
        {
            typeof(SerialDanteDeviceDriver).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(driver, new object[] { data });
        }

        private static void ReceiveGeneric<T>(SerialDanteDeviceDriver<T> driver, string data) where T : struct
        {
            typeof(SerialDanteDeviceDriver<T>).GetMethod("HandleSerialDataReceived", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(driver, new object[] { data });
        }

        private static StringDeviceParameter Registered(IHostsSerialConnection driver, string name)
        {
            var parameter = new StringDeviceParameter(PRIRORA.Tests.TempestDanteIODevice.ParameterHost.Context(name));
            Assert.True(driver.RegisterForParameterUpdates(name, parameter));
            return parameter;
        }

        [Fact]
        public void EachFramedReplyUpdatesTheParameterRegisteredUnderItsChannelAndName()
        {
            var driver = new TestRenveliaDriver(81);
            var gain = Registered(driver, "1 GAIN");
            var mute = Registered(driver, "MUTE");

            Receive(driver, "noise< REP 1 GAIN {-10 dB} >< REP MUTE ON >< REP 2 GAIN 5 >");

            Assert.Equal("{-10 dB}", gain.ConfirmedFormattedValue);
            Assert.Equal("ON", mute.ConfirmedFormattedValue);
        }

        [Fact]
        public void RequestsAreFramedAndEmptyOnesRefused()
        {
            var driver = new TestRenveliaDriver(82);

            Assert.Equal("< GET GAIN >< SET MUTE ON >", driver.Frame("GET GAIN", null, "SET MUTE ON"));
            Assert.False(driver.SendGetMessage(""));
            Assert.False(driver.SendSetMessage("mute", ""));
            Assert.True(driver.SendSetMessage("mute", "on"));
        }

        [Fact]
        public void TheGenericDriverReadsASubChannelFromAFourTokenReply()
        {
            var driver = new TestGenericRenveliaDriver(83);
            var subChannel = Registered(driver, "1 GAIN 2");
            var top = Registered(driver, "MUTE");

            ReceiveGeneric(driver, "< REP 1 GAIN 2 {x y} >< REP MUTE OFF >");

            Assert.Equal("{x y}", subChannel.ConfirmedFormattedValue);
            Assert.Equal("OFF", top.ConfirmedFormattedValue);
        }

        [Fact]
        public void TheGenericDriverSkipsAShortOrNonNumericFrameAndReadsTheRest()
        {
            var driver = new TestGenericRenveliaDriver(86);
            var mute = Registered(driver, "MUTE");

            ReceiveGeneric(driver, "< ERR >< REP BAD COMMAND X >< REP MUTE ON >");

            Assert.Equal("ON", mute.ConfirmedFormattedValue);
        }

        [Fact]
        public void NoConnectionIsAllowedWhileTheProgramRegistersNoLicence()
        {
            Assert.False(LicensedFeaturesProviderRegistry.Instance.IsProviderRegistered);
            Assert.False(new TestRenveliaDriver(84).IsConnectionAllowed);
            Assert.False(new TestGenericRenveliaDriver(85).IsConnectionAllowed);
        }
    }
}
