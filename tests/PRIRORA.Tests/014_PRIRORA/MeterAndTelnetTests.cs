using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.MeterDataCollation;
using PRIRORA.AudioServer.Common.Utils;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServerCommon
{
    /// <summary>
    /// The audio server's meter data collation (meter slots sent as one UDP packet to a local
    /// receiver) and the console's telnet access switch.
    /// </summary>
    public class MeterAndTelnetTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void PressingTheTelnetSwitchTogglesItsLed()
        {
            Assert.NotNull(s_assigner.Value);
            // The function reads the telnet file from the config folder, which needs a platform.
            if (PRIRORA.UtilsLib.ProcessUtil.SoftwarePlatform == PRIRORA.UtilsLib.SoftwarePlatform.Unset)
                PRIRORA.UtilsLib.ProcessUtil.SetSoftwarePlatform(PRIRORA.UtilsLib.SoftwarePlatform.Linux);
            Assert.NotNull(TelnetAccessFunction.Instance);
            var shown = new List<LedStatus>();
            var control = new EventAssignerControl("AudioServerCommonTests.Telnet", AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => { if (e is LedValueEventArgs led) shown.Add(led.LedStatus); };
            s_assigner.Value.AssignById(control, new FunctionId("TelnetAccess", AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole), 0));

            // Each press flips the switch, whatever the telnet file set at start; a release does not.
            int before = shown.Count;
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.Equal(before + 1, shown.Count);
            LedStatus first = shown.Last();
            control.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            Assert.Equal(before + 1, shown.Count);
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.Equal(first == LedStatus.On ? LedStatus.Off : LedStatus.On, shown.Last());
            Assert.Contains(first, new[] { LedStatus.On, LedStatus.Off });
        }

        [Fact]
        public void ADspMeterCollatorSendsTheSetSlotsInOnePacket()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                receiver.Client.ReceiveTimeout = 5000;
                int port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;
                var collator = new DspMeterDataCollator(default(MeterDomain), 7, "Test", 4, new MeterUdpSender(port));

                collator.SetMeterLevel(2, -12.5);
                collator.SetMeterOverload(2, true);
                collator.SetMeterLevel(9, 0);   // no such slot: dropped

                // A packet goes every 40 ms, set or not; wait for the one with the set slot.
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] packet;
                int packets = 0;
                do
                {
                    packet = receiver.Receive(ref from);
                }
                while ((BitConverter.ToSingle(packet, 20 + 2 * 5) != -12.5f || packet[20 + 2 * 5 + 4] != 1) && ++packets < 100);
                // Header: domain, meter type, address, first and last slot; then five bytes a slot.
                Assert.Equal(20 + 4 * 5, packet.Length);
                Assert.Equal(7, BitConverter.ToInt32(packet, 4));
                Assert.Equal(3, BitConverter.ToInt32(packet, 16));
                Assert.Equal(-12.5f, BitConverter.ToSingle(packet, 20 + 2 * 5));
                Assert.Equal(1, packet[20 + 2 * 5 + 4]);
                Assert.True(float.IsNaN(BitConverter.ToSingle(packet, 20)));
            }
        }
    }
}
