using System;
using System.IO;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Metering;
using PRIRORA.Tests.DanteDotNet;
using PRIRORA.UtilsLib;
using SolteRen;
using Xunit;

namespace PRIRORA.Tests.TempestDanteMetering
{
    /// <summary>
    /// A metering client of one browsed device, as the I/O device parameters make them.
    /// </summary>
    internal sealed class TestMeteringClient : MeteringClient
    {
        private readonly SlotRange slotRange;

        public int Dropped;

        public TestMeteringClient(DeviceId deviceId, uint slots) : base(deviceId, DanteChannelRanges.All)
        {
            slotRange = new SlotRange(slots);
        }

        public override SlotRange SlotRange => slotRange;

        protected override void HandleDroppedFromServer()
        {
            Dropped++;
        }
    }

    /// <summary>
    /// The Dante metering server: clients connect for a device's meters and get meter slots from
    /// one pool; disconnecting, removing the device or stopping the server frees them again.
    /// </summary>
    [Collection("Console")]
    public class MeteringServerTests
    {
        private static DeviceId Browse(string name)
        {
            DanteNetwork.AddDevice(name);
            global::SolteRen.Browsing.Device device = null;
            DanteTestBed.WaitFor(() => (device = PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice(name)) != null, name + " browsed");
            return device.DanteInstanceId.DanteDeviceId;
        }

        private static void StartConMon()
        {
            DanteTestBed.Start();
            DanteAPI.StartConMonClient();
        }

        [Fact]
        public void ConnectedClientsGetDistinctSlotsWhichDisconnectingFreesForTheNext()
        {
            StartConMon();
            var server = MeteringServer.Instance;
            using (DanteTestBed.Browse())
            {
                DeviceId device = Browse("Tdm-Metered-1");
                var first = new TestMeteringClient(device, 3);
                var second = new TestMeteringClient(device, 2);
                try
                {
                    Assert.True(server.ConnectClient(first));
                    Assert.True(server.ConnectClient(second));
                    Assert.False(server.ConnectClient(first));

                    int[] firstSlots = first.SlotRange.Numbers.ToArray();
                    int[] secondSlots = second.SlotRange.Numbers.ToArray();
                    Assert.Equal(3, firstSlots.Length);
                    Assert.DoesNotContain(0, firstSlots.Concat(secondSlots));
                    Assert.Equal(5, firstSlots.Concat(secondSlots).Distinct().Count());

                    server.DisconnectClient(first);
                    Assert.Equal(1, first.Dropped);
                    Assert.Equal(new[] { 0, 0, 0 }, first.SlotRange.Numbers);

                    var third = new TestMeteringClient(device, 3);
                    Assert.True(server.ConnectClient(third));
                    Assert.Equal(firstSlots.OrderBy(n => n), third.SlotRange.Numbers.OrderBy(n => n));
                    server.DisconnectClient(third);
                }
                finally
                {
                    server.DisconnectClient(first);
                    server.DisconnectClient(second);
                }
                Assert.Equal(1, first.Dropped);
                Assert.Equal(1, second.Dropped);
            }
        }

        [Fact]
        public void RemovingADeviceDropsItsClientsOnly()
        {
            StartConMon();
            var server = MeteringServer.Instance;
            using (DanteTestBed.Browse())
            {
                DeviceId removed = Browse("Tdm-Metered-2");
                DeviceId kept = Browse("Tdm-Metered-3");
                var onRemoved = new TestMeteringClient(removed, 2);
                var onKept = new TestMeteringClient(kept, 2);
                try
                {
                    Assert.True(server.ConnectClient(onRemoved));
                    Assert.True(server.ConnectClient(onKept));

                    server.RemoveDevice(removed);

                    Assert.Equal(1, onRemoved.Dropped);
                    Assert.Equal(new[] { 0, 0 }, onRemoved.SlotRange.Numbers);
                    Assert.Equal(0, onKept.Dropped);
                    Assert.DoesNotContain(0, onKept.SlotRange.Numbers);
                }
                finally
                {
                    server.DisconnectClient(onKept);
                }
            }
        }

        [Fact]
        public void RemovingADeviceThatWentOfflineStillDropsItsClients()
        {
            StartConMon();
            var server = MeteringServer.Instance;
            using (DanteTestBed.Browse())
            {
                DeviceId device = Browse("Tdm-Metered-6");
                var client = new TestMeteringClient(device, 2);
                try
                {
                    Assert.True(server.ConnectClient(client));
                    DanteNetwork.RemoveDevice("Tdm-Metered-6");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Tdm-Metered-6") == null, "Tdm-Metered-6 gone");

                    server.RemoveDevice(device);

                    Assert.Equal(1, client.Dropped);
                    Assert.Equal(new[] { 0, 0 }, client.SlotRange.Numbers);
                }
                finally
                {
                    server.DisconnectClient(client);
                }
            }
        }

        [Fact]
        public void AClientRefusedForWantOfSlotsTakesNoneOfThem()
        {
            StartConMon();
            var server = MeteringServer.Instance;
            using (DanteTestBed.Browse())
            {
                DeviceId device = Browse("Tdm-Metered-7");
                var big = new TestMeteringClient(device, 8190);
                var refused = new TestMeteringClient(device, 2);
                var last = new TestMeteringClient(device, 1);
                try
                {
                    Assert.True(server.ConnectClient(big));
                    Assert.False(server.ConnectClient(refused));
                    Assert.True(server.ConnectClient(last));
                    Assert.Equal(new[] { 8191 }, last.SlotRange.Numbers);
                }
                finally
                {
                    server.DisconnectClient(big);
                    server.DisconnectClient(last);
                }
            }
        }

        private static void RunCommand(string line)
        {
            var oldIn = Console.In;
            var oldOut = Console.Out;
            try
            {
                Console.SetIn(new StringReader(line + "\n"));
                Console.SetOut(new StringWriter());
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
        }

        [Fact]
        public void TheFakeCommandFeedsTheConnectedClientsMeterSlotsWithDanteLevels()
        {
            StartConMon();
            var server = MeteringServer.Instance;
            using (DanteTestBed.Browse())
            {
                var client = new TestMeteringClient(Browse("Tdm-Metered-5"), 2);
                Assert.True(server.ConnectClient(client));
                try
                {
                    int[] slots = client.SlotRange.Numbers.ToArray();
                    Func<int, double> level = slot => PRIRORA.MeterSlotsLib.MeterSlots.GetRawMeterValue(new MeterEntry(MeterDomain.Dante, 0, slot));
                    RunCommand("DanteMeteringServer.FAKE");
                    try
                    {
                        DanteTestBed.WaitFor(() => slots.All(slot => level(slot) >= -20 && level(slot) < 0), "fake levels in the client's slots");
                    }
                    finally
                    {
                        RunCommand("DanteMeteringServer.FAKE");
                    }
                }
                finally
                {
                    server.DisconnectClient(client);
                }
            }
        }

        [Fact]
        public void StartingTwiceIsRefusedAndStoppingDropsEveryClient()
        {
            StartConMon();
            var server = MeteringServer.Instance;
            using (DanteTestBed.Browse())
            {
                var client = new TestMeteringClient(Browse("Tdm-Metered-4"), 4);
                server.Start();
                try
                {
                    Assert.True(server.IsStarted);
                    Assert.Throws<InvalidOperationException>(() => server.Start());
                    Assert.True(server.ConnectClient(client));
                }
                finally
                {
                    server.Stop();
                }
                Assert.False(server.IsStarted);
                Assert.Equal(1, client.Dropped);

                // Stopping frees the whole pool: a client connecting now gets the lowest slots.
                var next = new TestMeteringClient(client.DeviceId, 4);
                Assert.True(server.ConnectClient(next));
                int[] nextSlots = next.SlotRange.Numbers.ToArray();
                server.DisconnectClient(next);
                Assert.Equal(new[] { 1, 2, 3, 4 }, nextSlots);
            }
        }
    }

    /// <summary>
    /// Overload handlers are kept per meter slot; the slot updater clears a slot's latched
    /// overload in the Dante meter values.
    /// </summary>
    public class SignalOverloadTests
    {
        private sealed class Handler : IHandlesSignalOverload
        {
            public Handler(int slot) { MeterSlotNumber = slot; }
            public int MeterSlotNumber { get; }
            public void HandleOverload() { }
            public Func<IHandlesSignalOverload, bool> ResetLatchedOverloadCallback { get; set; }
        }

        [Fact]
        public void HandlersAreFoundByTheirSlotUntilDeregistered()
        {
            var registry = SignalOverloadListenerRegistry.Instance;
            var a = new Handler(7001);
            var b = new Handler(7001);
            registry.RegisterHandler(a);
            registry.RegisterHandler(b);
            Assert.Equal(new IHandlesSignalOverload[] { a, b }, registry.GetHandlers(7001));

            registry.DeregisterHandler(a);
            Assert.Equal(new IHandlesSignalOverload[] { b }, registry.GetHandlers(7001));
            registry.DeregisterHandler(b);
            Assert.Null(registry.GetHandlers(7001));
        }

        [Fact]
        public void ANegativeSlotIsRefused()
        {
            Assert.Throws<ArgumentException>(() => SignalOverloadListenerRegistry.Instance.RegisterHandler(new Handler(-1)));
            Assert.Throws<ArgumentException>(() => SignalOverloadListenerRegistry.Instance.DeregisterHandler(new Handler(-1)));
        }

        [Fact]
        public void LatchedOverloadsResetOnlyForSlotsOfTheDanteProfile()
        {
            Assert.True(SlotUpdater.Instance.ResetLatchedOverload(12));
            Assert.False(SlotUpdater.Instance.ResetLatchedOverload(8192));
        }
    }
}
