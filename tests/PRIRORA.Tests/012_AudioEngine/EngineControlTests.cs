using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AudioEngine;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TalbeVik.IO;
using PRIRORA.AudioEngineLib.Misc;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using Xunit;
using Dsp = PRIRORA.Tests.AudioEngine.ConnectionTests.Dsp;

namespace PRIRORA.Tests.AudioEngine
{
    /// <summary>
    /// The controls and handlers the engine creates for each DSP, against the TCP stand-in for the
    /// DSP: the redundancy state, the PSU status, the clock select and sample rate, and the load
    /// data.
    /// </summary>
    public class EngineControlTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class SampleRateProvider : ISystemSampleRateProvider
        {
            public SampleRate CurrentSampleRate => SampleRate.Rate48000;
            public event EventHandler CurrentSampleRateChanged { add { } remove { } }
        }

        private sealed class ClockListener : ClockControl.IClockSelectListener
        {
            public readonly List<ClockSelectData> Pushed = new List<ClockSelectData>();
            public readonly AutoResetEvent Received = new AutoResetEvent(false);

            public void PushedClockSelectHandler(ClockSelectData pushedClockSelectData)
            {
                lock (Pushed) Pushed.Add(pushedClockSelectData);
                Received.Set();
            }
        }

        private sealed class MemoryListener : MemoryController.IListener
        {
            public readonly AutoResetEvent Changed = new AutoResetEvent(false);

            public void MemoryChangeHandler(int daisyChainIndex, int address, int count, uint[] changedMemory)
            {
                // Setting the listener reports each chain's whole memory first; the push is a part.
                if (count < MemoryController.MemorySize) Changed.Set();
            }
        }

        private static object CreateEngineType(string name, params object[] args)
        {
            Type type = typeof(Connection).Assembly.GetType("AudioEngine." + name);
            return Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);
        }

        private static T Create<T>(params object[] args)
        {
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);
        }

        private static int[] ReadInts(Dsp dsp, int count)
        {
            byte[] bytes = dsp.ReadBytes(count * 4);
            var ints = new int[count];
            for (int i = 0; i < count; i++) ints[i] = BitConverter.ToInt32(bytes, i * 4);
            return ints;
        }

        [Fact]
        public void RedundancyControlSendsTheActiveOrDormantState()
        {
            using (var dsp = new Dsp())
            {
                dsp.Connect();
                var control = Create<DspRedundancyControl>(dsp.Connection);

                control.SetDspActiveState(true);
                Assert.Equal(new[] { TxCmd.RedundancyState, 1 }, dsp.ReadHeader());
                Assert.Equal(new byte[] { 1 }, dsp.ReadBytes(1));

                control.SetDspActiveState(false);
                control.ResendMessages();
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal(new[] { TxCmd.RedundancyState, 1 }, dsp.ReadHeader());
                    Assert.Equal(new byte[] { 0 }, dsp.ReadBytes(1));
                }
            }
        }

        [Fact]
        public void PsuStatusAnnouncesOnlyThePowerSuppliesThatChanged()
        {
            using (var dsp = new Dsp())
            {
                var handler = new DspPsuStatusMessageHandler(dsp.Connections);
                var changes = new List<string>();
                var received = new SemaphoreSlim(0);
                handler.DspPsuStatusChanged += (sender, args) =>
                {
                    lock (changes) changes.Add(DspPsuStatusMessageHandler.TraceMessageBuilder(args.DspPsuStatus));
                    received.Release();
                };
                dsp.Connect();

                // Both supplies start off: the first message turns the backup on, the second
                // repeats it and turns the main one on.
                foreach (byte[] frame in new[] { ConnectionTests.Frame(RxCmd.PmbusStatus, new byte[] { 0, 1 }),
                    ConnectionTests.Frame(RxCmd.PmbusStatus, new byte[] { 1, 1 }) })
                {
                    dsp.Stream.Write(frame, 0, frame.Length);
                }

                Assert.True(received.Wait(5000));
                Assert.True(received.Wait(5000));
                lock (changes)
                {
                    Assert.Equal(new List<string> { "Main Dsp, Backup Psu: True", "Main Dsp, Main Psu: True" }, changes);
                }
            }
        }

        [Fact]
        public void ClockSelectGoesOutInTheDspNumberingAndPushedClockComesBack()
        {
            using (var dsp = new Dsp())
            {
                var clock = Create<ClockControl>(dsp.Connections, new SampleRateProvider());
                var listener = new ClockListener();
                clock.AddClockSelectListener(listener, RedundancyRank.Main);
                dsp.Connect();

                // OCP is 7 to the DSP; MADI over Blacklight goes out as Blacklight (6) with the
                // MADI port as its sub-input, on the fallback level's command.
                clock.SetClockSelect(ClockLevel.Main, SyncSource.Ocp, zeroBasedOcpInput: 2);
                Assert.Equal(new[] { 52, 12 }, dsp.ReadHeader());
                Assert.Equal(new[] { 7, 2, -1 }, ReadInts(dsp, 3));
                clock.SetClockSelect(ClockLevel.Fallback, SyncSource.MadiOnBlacklight, zeroBasedBlacklightInput: 1,
                    zeroBasedMadiOnBlacklightInput: 5);
                Assert.Equal(new[] { 92, 12 }, dsp.ReadHeader());
                Assert.Equal(new[] { 6, 1, 5 }, ReadInts(dsp, 3));

                // The DSP pushes its actual clock: 48 kHz locked to OCP input 3.
                var body = new MemoryStream();
                var writer = new BinaryWriter(body);
                writer.Write(48000.0);
                writer.Write(7);
                writer.Write(2);
                writer.Write(uint.MaxValue);
                writer.Write(7);
                writer.Write(3);
                writer.Write(uint.MaxValue);
                byte[] frame = ConnectionTests.Frame(54, body.ToArray());
                dsp.Stream.Write(frame, 0, frame.Length);

                Assert.True(listener.Received.WaitOne(5000));
                lock (listener.Pushed)
                {
                    ClockSelectData pushed = Assert.Single(listener.Pushed);
                    Assert.Equal(SyncSource.Ocp, pushed.ActualClockSource);
                    Assert.Equal(3, pushed.ActualClockOcpInput);
                    Assert.Equal(0, pushed.ActualClockMadiInput);
                }
            }
        }

        [Fact]
        public void PushedClockTellsListenersWhetherBlacklightCarriesMadi()
        {
            using (var dsp = new Dsp())
            {
                var clock = Create<ClockControl>(dsp.Connections, new SampleRateProvider());
                var listener = new ClockListener();
                clock.AddClockSelectListener(listener, RedundancyRank.Main);
                dsp.Connect();

                // The DSP locks to Blacklight input 1 with no sub-input, then to MADI port 5 on it.
                foreach (uint subInput in new[] { uint.MaxValue, 5u })
                {
                    var body = new MemoryStream();
                    var writer = new BinaryWriter(body);
                    writer.Write(48000.0);
                    writer.Write(6);
                    writer.Write(1);
                    writer.Write(subInput);
                    writer.Write(6);
                    writer.Write(1);
                    writer.Write(subInput);
                    byte[] frame = ConnectionTests.Frame(54, body.ToArray());
                    dsp.Stream.Write(frame, 0, frame.Length);
                    Assert.True(listener.Received.WaitOne(5000));
                }

                lock (listener.Pushed)
                {
                    Assert.Equal(new[] { SyncSource.Blacklight, SyncSource.MadiOnBlacklight },
                        listener.Pushed.Select(pushed => pushed.BlacklightSource).ToArray());
                    Assert.Equal(5, listener.Pushed[1].ActualMadiPort);
                }
            }
        }

        [Fact]
        public void LoadMonitorClearsAndReadsTheDspLoadData()
        {
            using (var dsp = new Dsp())
            {
                // The monitor's assigner function registers with the console's assigner.
                lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
                Type monitorType = typeof(Connection).Assembly.GetType("AudioEngine.DspLoadMonitor");
                object monitor = Activator.CreateInstance(monitorType, dsp.Connections);
                dsp.Connect();

                monitorType.GetMethod("ClearLoadData").Invoke(monitor, new object[] { dsp.Connection });
                Assert.Equal(new[] { TxCmd.ClearLoadData, 0 }, dsp.ReadHeader());

                Task<object> read = Task.Run(() => monitorType.GetMethod("GetLoadData").Invoke(monitor, new object[] { dsp.Connection }));
                Assert.Equal(new[] { TxCmd.GetLoadData, 0 }, dsp.ReadHeader());
                // Errors and counts, no computes, then one thread's times.
                var body = new MemoryStream();
                var writer = new BinaryWriter(body);
                writer.Write(2u);
                writer.Write(9u);
                writer.Write(1000ul);
                writer.Write(4u);
                writer.Write(uint.MaxValue);
                writer.Write(1u);
                foreach (float time in new[] { 0.5f, 0.75f, 1.5f, 2f }) writer.Write(time);
                byte[] frame = ConnectionTests.Frame(TxCmd.GetLoadData, body.ToArray());
                dsp.Stream.Write(frame, 0, frame.Length);

                Assert.True(read.Wait(10000));
                var loadData = (LoadData)read.Result;
                Assert.Equal(2u, loadData.DmaErrors);
                Assert.Equal(9u, loadData.TotalDmaErrors);
                Assert.Equal(1000ul, loadData.SampleCount);
                Assert.Equal(4u, loadData.RebalanceCount);
                Assert.Empty(loadData.Computes);
                Assert.Equal(2f, Assert.Single(loadData.Threads).AllMaxTime);
            }
        }

        [Fact]
        public void ZenleLinControllersSendEachBlacklightPortItsSrcAndSyncState()
        {
            using (var dsp = new Dsp())
            {
                dsp.Connect();
                int ports = AssignerRegularityHelper.Max(AssignerRegularity.PerBlacklightCard);

                // Both send on creation: every port's converter off, and every port synced to
                // Blacklight, node IDs counted from 0.
                new ZenleLinSrcStateController(dsp.Connections);
                new ZenleLinSyncStateController(dsp.Connections);
                for (int port = 0; port < ports; port++)
                {
                    Assert.Equal(new[] { 86, 12 }, dsp.ReadHeader());
                    Assert.Equal(new[] { port, 1, 2 }, ReadInts(dsp, 3));
                }
                for (int port = 0; port < ports; port++)
                {
                    Assert.Equal(new[] { 87, 12 }, dsp.ReadHeader());
                    Assert.Equal(new[] { port, 1, 1 }, ReadInts(dsp, 3));
                }
            }
        }

        [Fact]
        public void BlacklightRedundancyIsSentOnlyOnceAStateWasApplied()
        {
            using (var dsp = new Dsp())
            {
                dsp.Connect();
                var control = new BlacklightPortsRedundancyControl(dsp.Connections, 1, 4);

                // Nothing to resend yet: the first frame is the applied state.
                control.ResendMessages(dsp.Connections);
                ((IAppliesRedundancyToHardware)control).ApplyRedundantStatesToHardware(new[] { true });
                Assert.Equal(new[] { 33, 1 }, dsp.ReadHeader());
                Assert.Equal(new byte[] { 1 }, dsp.ReadBytes(1));
            }
        }

        [Fact]
        public void IoMemoryIsWrittenToTheDspAndPushedMemoryIsStored()
        {
            using (var dsp = new Dsp())
            {
                var controllers = Array.CreateInstance(typeof(Connection).Assembly.GetType("AudioEngine.IOMemoryController"), 2);
                for (int i = 0; i < 2; i++) controllers.SetValue(CreateEngineType("IOMemoryController", dsp.Connections, i), i);
                CreateEngineType("IOMemoryMessageHandler", dsp.Connections, controllers);
                var controller = (MemoryController)controllers.GetValue(1);
                var listener = new MemoryListener();
                controller.SetListener(listener);
                dsp.Connect();

                // Memory, daisy chain, address and word count, then the words.
                controller.SetMemory(1, 10, new ushort[] { 0x1234, 0xABCD });
                Assert.Equal(new[] { 76, 20 }, dsp.ReadHeader());
                Assert.Equal(new[] { 1, 1, 10, 2 }, ReadInts(dsp, 4));
                Assert.Equal(new byte[] { 0x34, 0x12, 0xCD, 0xAB }, dsp.ReadBytes(4));

                // The DSP pushes two words read back from chain 0 of the second memory.
                var body = new MemoryStream();
                var writer = new BinaryWriter(body);
                foreach (int value in new[] { 1, 0, 20, 2 }) writer.Write(value);
                writer.Write(7u);
                writer.Write(9u);
                byte[] frame = ConnectionTests.Frame(77, body.ToArray());
                dsp.Stream.Write(frame, 0, frame.Length);

                Assert.True(listener.Changed.WaitOne(5000));
                Assert.Equal(new uint[] { 0, 7, 9, 0 }, controller.GetMemory(0, 19, 4));
            }
        }

        [Fact]
        public void MidiFromMadiReachesTheControllerOfItsConnector()
        {
            using (var dsp = new Dsp())
            {
                var controllers = new MidiDataController[2];
                for (int i = 0; i < 2; i++) controllers[i] = Create<MidiDataController>(dsp.Connections, i);
                CreateEngineType("MidiFromMadiHandler", dsp.Connections, controllers);
                byte[] received = null;
                int daisyChain = -1;
                var arrived = new AutoResetEvent(false);
                controllers[1].ReceivedData += (sender, args) =>
                {
                    received = args.Data.Take(args.Length).ToArray();
                    daisyChain = args.DaisyChainIndex;
                    arrived.Set();
                };
                dsp.Connect();

                // A connector past the last controller is dropped; the next message is delivered.
                var body = new MemoryStream();
                var writer = new BinaryWriter(body);
                foreach (int value in new[] { 5, 0, 1 }) writer.Write(value);
                writer.Write((byte)0xF8);
                foreach (int value in new[] { 1, 2, 3 }) writer.Write(value);
                writer.Write(new byte[] { 0x90, 0x40, 0x7F });
                byte[] bytes = body.ToArray();
                byte[] dropped = ConnectionTests.Frame(84, bytes.Take(13).ToArray());
                byte[] delivered = ConnectionTests.Frame(84, bytes.Skip(13).ToArray());
                dsp.Stream.Write(dropped, 0, dropped.Length);
                dsp.Stream.Write(delivered, 0, delivered.Length);

                Assert.True(arrived.WaitOne(5000));
                Assert.Equal(2, daisyChain);
                Assert.Equal(new byte[] { 0x90, 0x40, 0x7F }, received);
            }
        }

        [Fact]
        public void DanteExpansionMacAddressIsAnnouncedAsTheConnectedDevice()
        {
            using (var dsp = new Dsp())
            {
                var monitor = (IAnnouncesConnectedDeviceChanged)CreateEngineType("LiveDanteExpansionMonitor", dsp.Connections);
                ConnectedDeviceEventArgs device = null;
                var announced = new AutoResetEvent(false);
                monitor.ConnectedDeviceChanged += (sender, args) =>
                {
                    device = args;
                    announced.Set();
                };
                dsp.Connect();

                byte[] frame = ConnectionTests.Frame(89, new byte[] { 0x00, 0x1D, 0xC1, 0x02, 0x03, 0x04 });
                dsp.Stream.Write(frame, 0, frame.Length);

                Assert.True(announced.WaitOne(5000));
                Assert.Equal(0, device.ConnectionIndex);
                Assert.Equal(PhysicalAddress.Parse("00-1D-C1-02-03-04"), device.MacAddress);
            }
        }

        [Fact]
        public void AutoBpmTemposOfTheActiveDspAreStoredAndAnnounced()
        {
            using (var dsp = new Dsp())
            {
                var receiver = new AutoBpmDataPushReceiver(dsp.Connections, 2);
                var received = new AutoResetEvent(false);
                receiver.DataReceived += sender => received.Set();
                dsp.Connect();

                // Three tempos for a store of two: the third is not read.
                var body = new MemoryStream();
                var writer = new BinaryWriter(body);
                writer.Write(3u);
                foreach (float tempo in new[] { 120f, 98.5f, 60f }) writer.Write(tempo);
                byte[] frame = ConnectionTests.Frame(6929, body.ToArray());
                dsp.Stream.Write(frame, 0, frame.Length);

                Assert.True(received.WaitOne(5000));
                Assert.Equal(120f, receiver.GetValue(0));
                Assert.Equal(98.5f, receiver.GetValue(1));
            }
        }

        [Fact]
        public void DanteExpansionSampleRateSetsTheRateAndTheFittedFlag()
        {
            using (var dsp = new Dsp())
            {
                var handler = Create<DanteSampleRatePushHandler>(dsp.Connections);
                var fittedChanged = new AutoResetEvent(false);
                handler.DanteIsFittedChanged += (sender, args) => fittedChanged.Set();
                var rateChanged = new AutoResetEvent(false);
                handler.SampleRateChanged += (sender, args) => rateChanged.Set();
                dsp.Connect();

                // Code 4 (the table's 48 kHz): the rate is published and the card counts as fitted.
                byte[] frame = ConnectionTests.Frame(55, BitConverter.GetBytes(4));
                dsp.Stream.Write(frame, 0, frame.Length);
                Assert.True(fittedChanged.WaitOne(5000));
                Assert.True(handler.DanteIsFitted);
                // The rate is set on the receiving thread just after the fitted flag.
                Assert.True(rateChanged.WaitOne(5000));
                Assert.Equal(SampleRate.Rate48000, handler.SampleRate);

                // Code 0, an unknown rate: no card fitted.
                frame = ConnectionTests.Frame(55, BitConverter.GetBytes(0));
                dsp.Stream.Write(frame, 0, frame.Length);
                Assert.True(fittedChanged.WaitOne(5000));
                Assert.False(handler.DanteIsFitted);
            }
        }

        [Fact]
        public void LiveBlacklightStatusIsAnnouncedWithTheHcDeviceOfItsPort()
        {
            using (var dsp = new Dsp())
            {
                var handler = (PRIRORA.Blacklight.IAnnouncesBlacklightHardwareStatusChanges)CreateEngineType("LiveBlacklightStatusPushHandler", dsp.Connections);
                var statuses = new List<PRIRORA.Blacklight.BlacklightDeviceStatusEventArgs>();
                var announced = new AutoResetEvent(false);
                handler.BlacklightDeviceStatusChanged += (sender, args) =>
                {
                    lock (statuses) statuses.Add(args);
                    announced.Set();
                };
                dsp.Connect();

                // The HC device status of every Blacklight port (message 88): a Dante bridge on the
                // first port (code 1), nothing on the others.
                int ports = AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerBlacklightCard);
                var body = new MemoryStream();
                var writer = new BinaryWriter(body);
                writer.Write((uint)ports);
                for (int port = 0; port < ports; port++)
                {
                    writer.Write(port == 0 ? 1u : 0u);
                    writer.Write(4u);
                    writer.Write(new byte[] { 0x00, 0x1D, 0xC1, 0x0A, 0x0B, (byte)port });
                }
                byte[] frame = ConnectionTests.Frame(88, body.ToArray());
                dsp.Stream.Write(frame, 0, frame.Length);

                // The live cards' versions (message 65): both lower versions, then both upper ones.
                body = new MemoryStream();
                writer = new BinaryWriter(body);
                foreach (uint version in new uint[] { 0x0100, 0, 0, 0 }) writer.Write(version);
                frame = ConnectionTests.Frame(65, body.ToArray());
                dsp.Stream.Write(frame, 0, frame.Length);

                Assert.True(announced.WaitOne(5000));
                PRIRORA.Blacklight.BlacklightDeviceStatus first;
                lock (statuses) first = statuses[0].BlacklightDeviceStatus;
                Assert.Equal(0, first.BlacklightPortIndex);
                Assert.Equal(PRIRORA.Blacklight.HcDeviceType.ZenleLinBridge, first.HcType);
                Assert.Equal(PhysicalAddress.Parse("00-1D-C1-0A-0B-00"), first.MacAddress);
                Assert.Equal(SampleRate.Rate48000, first.DanteSampleRateStatus.SampleRate);
            }
        }
    }
}
