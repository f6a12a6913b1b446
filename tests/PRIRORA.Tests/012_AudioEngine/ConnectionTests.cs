using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using AudioEngine;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using Xunit;

namespace PRIRORA.Tests.AudioEngine
{
    /// <summary>
    /// The engine's link to a DSP: a Connection dials a local TCP listener that stands in for the
    /// DSP (NetworkConnection.DspPort points it at the listener's port), then commands from the
    /// controls must arrive framed as command, length and body, and messages the DSP sends must
    /// reach the handler registered for their code.
    /// </summary>
    public class ConnectionTests
    {
        internal sealed class Dsp : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private TcpClient client;

            public Connection Connection { get; }
            public DspConnections Connections { get; }
            public NetworkStream Stream { get; private set; }

            public Dsp()
            {
                listener.Start();
                NetworkConnection.DspPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                Connection = new Connection("Test DSP") { ManagementTrace = new SeverityTraceSource("ConnectionTests") };
                Connections = new DspConnections(Connection);
            }

            public void Connect()
            {
                Connection.Connect(new Dictionary<NetworkRank, string> { { NetworkRank.Primary, "127.0.0.1" } }, 0);
                Assert.True(Connection.Connected);
                client = listener.AcceptTcpClient();
                Stream = client.GetStream();
                Stream.ReadTimeout = 5000;
                // The network connection announces the console's session first.
                int[] header = ReadHeader();
                Assert.Equal(new[] { 2, 4 }, header);
                ReadBytes(4);
                Connection.Publish();
            }

            public byte[] ReadBytes(int count)
            {
                var buffer = new byte[count];
                int read = 0;
                while (read < count)
                {
                    int n = Stream.Read(buffer, read, count - read);
                    if (n == 0) throw new EndOfStreamException();
                    read += n;
                }
                return buffer;
            }

            public int[] ReadHeader()
            {
                byte[] bytes = ReadBytes(8);
                return new[] { BitConverter.ToInt32(bytes, 0), BitConverter.ToInt32(bytes, 4) };
            }

            public void Dispose()
            {
                Connection.Disconnect();
                client?.Close();
                listener.Stop();
            }
        }

        internal static byte[] Frame(int command, byte[] body)
        {
            var frame = new MemoryStream();
            var writer = new BinaryWriter(frame);
            writer.Write(command);
            writer.Write(body.Length);
            writer.Write(body);
            return frame.ToArray();
        }

        private static byte[] SequencedFrame(int command, uint sequence, byte[] body)
        {
            var frame = new MemoryStream();
            var writer = new BinaryWriter(frame);
            writer.Write(-1);
            writer.Write(12 + body.Length);
            writer.Write((short)2);
            writer.Write((short)12);
            writer.Write(command);
            writer.Write(sequence);
            writer.Write(body);
            return frame.ToArray();
        }

        private static byte[] SignalStates(params (int block, bool present)[] states)
        {
            var body = new MemoryStream();
            var writer = new BinaryWriter(body);
            writer.Write(states.Length);
            foreach (var state in states)
            {
                writer.Write(state.block);
                writer.Write(state.present);
            }
            return body.ToArray();
        }

        [Fact]
        public void CommandsFromTheControlsReachTheDspFramedWithCommandAndLength()
        {
            using (var dsp = new Dsp())
            {
                dsp.Connect();

                IControlsSrc src = new DanteBrooklynSrcController(dsp.Connections);
                src.ApplySrcInStateToHardware(true);
                Assert.Equal(new[] { 79, 1 }, dsp.ReadHeader());
                Assert.Equal(new byte[] { 1 }, dsp.ReadBytes(1));

                // The same state again sends nothing: the next frame is the output's route.
                src.ApplySrcInStateToHardware(true);
                Type outputType = typeof(Connection).Assembly.GetType("AudioEngine.DspCoreOutput");
                var output = (CoreOutput)Activator.CreateInstance(outputType, BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new object[] { dsp.Connections, 7 }, null);
                Assert.True(output.ResetInputRoute());
                Assert.Equal(new[] { 102, 8 }, dsp.ReadHeader());
                Assert.Equal(new byte[] { 7, 0, 0, 0, 0, 0, 0, 0 }, dsp.ReadBytes(8));

                var midi = (MidiDataController)Activator.CreateInstance(typeof(MidiDataController),
                    BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { dsp.Connections, 3 }, null);
                midi.SendData(new byte[] { 0x90, 0x40, 0x7F });
                Assert.Equal(new[] { 83, 15 }, dsp.ReadHeader());
                Assert.Equal(new byte[] { 3, 0, 0, 0, 0, 0, 0, 0, 3, 0, 0, 0, 0x90, 0x40, 0x7F }, dsp.ReadBytes(15));

                // The MADI redundancy states go out as a count and one byte per state; none are set yet.
                var madi = (MadiPortsRedundancyControl)Activator.CreateInstance(typeof(MadiPortsRedundancyControl),
                    BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { dsp.Connections, 4, 4 }, null);
                madi.ResendMessages(dsp.Connections);
                Assert.Equal(new[] { 60, 4 }, dsp.ReadHeader());
                Assert.Equal(new byte[] { 0, 0, 0, 0 }, dsp.ReadBytes(4));
            }
        }

        [Fact]
        public void MessagesFromTheDspReachTheirHandlersAndRepeatedSequencesAreDropped()
        {
            using (var dsp = new Dsp())
            {
                var detector = new SignalDetectorRxMessageHandler(dsp.Connections, 4);
                var changes = new List<(int, bool)>();
                var lastChange = new AutoResetEvent(false);
                detector.IsSignalPresentChanged += (block, present) =>
                {
                    lock (changes) changes.Add((block, present));
                    if (block == 3) lastChange.Set();
                };
                var lockHandler = (MadiPortsLockStatusPushHandler)Activator.CreateInstance(typeof(MadiPortsLockStatusPushHandler),
                    BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { dsp.Connections, 2 }, null);
                var locks = new List<string>();
                lockHandler.HardwareRangeSignalLockUpdateHandler = new HardwareRangeSignalLockUpdateHandler();
                lockHandler.HardwareRangeSignalLockUpdateHandler.SignalLockStatusChanged += (sender, args) =>
                {
                    lock (locks) locks.Add(args.DspRedundancyRank + " " + args.Index + " " + args.Status);
                };
                dsp.Connect();

                byte[] lockStatus = Frame(64, new byte[] { 2, 0, 0, 0, 1, 0 });
                byte[] plain = Frame(9508, SignalStates((1, true)));
                // The copy of sequence 5 (as from the second network) must be dropped, so block 2
                // stays absent; sequence 6 is handled.
                byte[] first = SequencedFrame(9508, 5, SignalStates((0, true)));
                byte[] repeat = SequencedFrame(9508, 5, SignalStates((2, true)));
                byte[] next = SequencedFrame(9508, 6, SignalStates((3, true)));
                foreach (byte[] frame in new[] { lockStatus, plain, first, repeat, next })
                {
                    dsp.Stream.Write(frame, 0, frame.Length);
                }

                Assert.True(lastChange.WaitOne(5000));
                lock (changes)
                {
                    Assert.Equal(new List<(int, bool)> { (1, true), (0, true), (3, true) }, changes);
                }
                Assert.False(detector.IsSignalPresent(2));
                lock (locks)
                {
                    Assert.Equal(new List<string> { "Main 0 Locked", "Main 1 Unlocked" }, locks);
                }
                Assert.Equal(1, dsp.Connection.DiagCounters.NumRxMessagesIgnored);
            }
        }
        [Fact]
        public void AReplyThatComesAfterItsWaitTimedOutIsNotTakenAsTheNextRequestsReply()
        {
            using (var dsp = new Dsp())
            {
                dsp.Connect();
                MethodInfo sendWaitReply = typeof(Connection).GetMethod("SendMessageWaitReply", BindingFlags.NonPublic | BindingFlags.Instance);
                Func<int, object> request = code => sendWaitReply.Invoke(dsp.Connection, new object[] { TxMessage.Allocate(code, 128), true });

                // The DSP answers the first request only after the wait has timed out.
                Assert.Null(request(14));
                Assert.Equal(new[] { 14, 0 }, dsp.ReadHeader());
                byte[] late = Frame(14, new byte[] { 1, 0, 0, 0 });
                dsp.Stream.Write(late, 0, late.Length);
                Thread.Sleep(500);

                // The next request gets its own reply.
                var answer = new Thread(() =>
                {
                    dsp.ReadHeader();
                    byte[] reply = Frame(15, new byte[] { 2, 0, 0, 0 });
                    dsp.Stream.Write(reply, 0, reply.Length);
                });
                answer.Start();
                object second = request(15);
                answer.Join();
                Assert.NotNull(second);
                Assert.Equal(15, second.GetType().GetProperty("CommandNum").GetValue(second));
            }
        }

        [Fact]
        public void DspCpuTemperaturesReachTheHardwareMonitorBySensorIndex()
        {
            using (var dsp = new Dsp())
            {
                var handler = (DspHardwareMonitorMessageHandler)Activator.CreateInstance(typeof(DspHardwareMonitorMessageHandler),
                    BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { dsp.Connection }, null);
                Dictionary<int, float> temps = null;
                var received = new AutoResetEvent(false);
                handler.DspCpuTempsRecvd += (sender, args) =>
                {
                    temps = args.IntFloatDictionaryValue;
                    received.Set();
                };
                dsp.Connect();

                // The SFP status (66), four threshold sets and one module's current, maximum and
                // minimum readings, is read through before the temperatures (40) arrive.
                var sfp = new MemoryStream();
                var sfpWriter = new BinaryWriter(sfp);
                for (int i = 0; i < 16; i++) sfpWriter.Write(1f);
                sfpWriter.Write(1);
                for (int i = 0; i < 3; i++)
                {
                    sfpWriter.Write(false);
                    for (int j = 0; j < 4; j++) sfpWriter.Write(2f);
                }
                var body = new MemoryStream();
                var writer = new BinaryWriter(body);
                writer.Write(2);
                writer.Write(41.5f);
                writer.Write(77f);
                foreach (byte[] frame in new[] { Frame(66, sfp.ToArray()), Frame(40, body.ToArray()) })
                {
                    dsp.Stream.Write(frame, 0, frame.Length);
                }

                Assert.True(received.WaitOne(5000));
                Assert.Equal(new Dictionary<int, float> { { 0, 41.5f }, { 1, 77f } }, temps);
            }
        }
    }
}
