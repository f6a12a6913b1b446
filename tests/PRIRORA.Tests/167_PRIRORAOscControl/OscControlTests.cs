using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.ParameterIds;
using PRIRORA.PriroraRugOsc.Core;
using Xunit;

namespace PRIRORA.Tests.OscControl
{
    public class OscControlTests
    {
        internal static readonly Lazy<bool> s_initialised = new Lazy<bool>(() =>
        {
            OscDevices.Instance.Initialise(FreeUdpPort());
            return true;
        });

        private static ushort FreeUdpPort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return (ushort)((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        private static List<object> Receive(OscAddressCallback callback, OscMessage message)
        {
            var received = new List<object>();
            callback.AddCallback(m => received.AddRange(m.ToArray()));
            callback.InvokeHandlers(message);
            return received;
        }

        [Fact]
        public void ADeviceSendsAParameterValueAndItsHandlerReceivesIt()
        {
            Assert.True(s_initialised.Value);
            var port = FreeUdpPort();
            var id = new DeviceParameterId(ParameterType.StringParameter, 1);
            using (var device = new TranslatingOscDevice("Loopback", "127.0.0.1", port, port))
            {
                device.AddParameterSettings(new StringParameterSettings(id, "/test/name", null));
                device.SetEnabled(true);
                var received = new ManualResetEventSlim();
                object value = null;
                device.AddHandlerForParameter(id, m => { value = m[0]; received.Set(); }, out _);

                Assert.True(device.SendMessage(id, "hello"));

                Assert.True(received.Wait(5000));
                Assert.Equal("hello", value);
            }
        }

        [Fact]
        public void ADeviceSetBackToAllLocalInterfacesStillReceives()
        {
            Assert.True(s_initialised.Value);
            var port = FreeUdpPort();
            var id = new DeviceParameterId(ParameterType.StringParameter, 1);
            using (var device = new TranslatingOscDevice("Loopback", "127.0.0.1", port, port))
            {
                device.AddParameterSettings(new StringParameterSettings(id, "/test/name", null));
                device.SetEnabled(true);
                var received = new ManualResetEventSlim();
                device.AddHandlerForParameter(id, m => received.Set(), out _);

                device.SetLocalIpAddress(IPAddress.Loopback);
                device.SetLocalIpAddress(null);

                Assert.True(device.SendMessage(id, "hello"));
                Assert.True(received.Wait(5000));
            }
        }

        [Fact]
        public void AParameterLeftOutOfAReplacingLinkGetsItsOwnArgument()
        {
            var a = new DeviceParameterId(ParameterType.Real, 1);
            var b = new DeviceParameterId(ParameterType.Real, 2);
            var c = new DeviceParameterId(ParameterType.Real, 3);
            var registry = new ParameterLinkRegistry();
            registry.AddOrReplaceLink(new ParameterLink(b, c));
            registry.AddOrReplaceLink(new ParameterLink(a, b));

            Assert.Equal(new object[] { 0.5f }, Receive(new OscAddressCallback("/c", c, registry), new OscMessage("/c", 0.5f)));
        }

        [Fact]
        public void AHandlerGetsTheFirstArgumentOfAPlainParameter()
        {
            var callback = new OscAddressCallback("/fader", new DeviceParameterId(ParameterType.Real, 1), new ParameterLinkRegistry());

            Assert.Equal(new object[] { 0.5f }, Receive(callback, new OscMessage("/fader", 0.5f, 0.75f)));
        }

        [Fact]
        public void AnAliasedParameterTakesItsOwnArgumentOrABroadcastSingleOne()
        {
            var id = new AliasedDeviceParameterId(ParameterType.Real, 1, 2);
            var callback = new OscAddressCallback("/xyz", id, new ParameterLinkRegistry());

            Assert.Equal(new object[] { 3f }, Receive(callback, new OscMessage("/xyz", 1f, 2f, 3f)));
            Assert.Equal(new object[] { 7f }, Receive(new OscAddressCallback("/xyz", id, new ParameterLinkRegistry()), new OscMessage("/xyz", 7f)));
            Assert.Equal(new object[] { 1f, 2f }, Receive(new OscAddressCallback("/xyz", id, new ParameterLinkRegistry()), new OscMessage("/xyz", 1f, 2f)));
        }

        [Fact]
        public void ALinkedBitfieldParameterKeepsOnlyItsOwnBits()
        {
            var low = new BitfieldDeviceParameterId(0b0011, 1);
            var high = new BitfieldDeviceParameterId(0b1100, 2);
            var link = new ParameterLink(low, high);

            Assert.Equal(3, link.ExtractArgumentForParameter(new OscMessage("/bits", 0b1011), low));
            Assert.Equal(8, link.ExtractArgumentForParameter(new OscMessage("/bits", 0b1011), high));
            Assert.Null(link.ExtractArgumentForParameter(new OscMessage("/bits", 1, 2), low));
        }

        [Fact]
        public void ALinkedParameterReadsTheArgumentAtItsPositionOrNothing()
        {
            var first = new DeviceParameterId(ParameterType.Real, 1);
            var second = new DeviceParameterId(ParameterType.Real, 2);
            var link = new ParameterLink(first, second);

            Assert.Equal(0.25f, link.ExtractArgumentForParameter(new OscMessage("/pan", 0.75f, 0.25f), second));
            Assert.Null(link.ExtractArgumentForParameter(new OscMessage("/pan", 0.75f), second));
            Assert.Null(link.ExtractArgumentForParameter(new OscMessage("/pan", 0.75f), new DeviceParameterId(ParameterType.Real, 3)));
        }
    }
}
