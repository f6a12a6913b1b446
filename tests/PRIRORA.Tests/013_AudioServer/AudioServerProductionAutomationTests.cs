using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.NetworkSerialStreaming;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The start's "Production Automation" step (013's ProdAutoSystem): the automation system's link, a
    /// NetworkSerialStream that NetworkStream frames, here on this machine's loopback address (the shipped
    /// NetworkSerialStreams.cfg) at the code's port 10001. The system is made once for the test run, as the
    /// start makes it once (its functions are registered once per process); afterwards its link is closed and
    /// the system's singleton put back.
    /// </summary>
    public sealed class ProdAutoSystemFixture : IDisposable
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly FieldInfo TheSystemField = typeof(ProdAutoSystem).GetField("theSystem", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly object previousSystem = TheSystemField.GetValue(null);
        private readonly ProdAutoSystem system = Make();

        private static ProdAutoSystem Make()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null) new TestAssigner();
            }
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            // The server registers the showfile storage items with its project client at start; the system's
            // item is allowed while it is made, and the client's list put back after.
            if (GenericStorageProjectItemDictionary.TheItemDictionary == null)
            {
                var newClient = new PRIRORA.ProjectLib.Client(ComponentType.AudioServer, "Test", 1, 1);
                newClient.SetAllowedLoadOrderedProjectItemNames(new List<string> { GenericStorageProjectItemType.Misc.ToString() });
                new GenericStorageProjectItemDictionary(newClient);
            }
            var client = (PRIRORA.ProjectLib.Client)typeof(GenericStorageProjectItemDictionary)
                .GetField("_theProjectClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GenericStorageProjectItemDictionary.TheItemDictionary);
            var allowed = (IEnumerable<string>)typeof(PRIRORA.ProjectLib.Client)
                .GetField("projectItemNames", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            client.SetAllowedLoadOrderedProjectItemNames(allowed.Concat(new[] { GenericStorageProjectItemType.ProductionAutomation.ToString() }).ToList());
            ProdAutoSystem system;
            try
            {
                system = new ProdAutoSystem();
            }
            finally
            {
                client.SetAllowedLoadOrderedProjectItemNames(allowed);
            }
            system.InitConnection();
            return system;
        }

        public void Dispose()
        {
            object comms = typeof(ProdAutoSystem).GetProperty("Comms", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            object link = comms.GetType().GetField("serialStream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(comms);
            link.GetType().GetField("enabled", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(link, false);
            link.GetType().GetMethod("RestartNetworkConnection").Invoke(link, null);
            TheSystemField.SetValue(null, previousSystem);
        }
    }

    public class AudioServerProductionAutomationTests : IClassFixture<ProdAutoSystemFixture>
    {

        /// <summary>
        /// A command frame: start byte, byte count (command id to the byte before the checksum), type, command id,
        /// body, two's complement checksum of the counted bytes.
        /// </summary>
        private static byte[] Frame(ushort cmdId, params byte[] body)
        {
            var frame = new List<byte> { 0xF1, (byte)(body.Length + 2), 0xFF, (byte)(cmdId >> 8), (byte)cmdId };
            frame.AddRange(body);
            int sum = frame.Skip(3).Sum(b => b);
            frame.Add((byte)(-sum & 0xFF));
            return frame.ToArray();
        }

        private static TcpClient Connect()
        {
            var client = new TcpClient("127.0.0.1", 10001) { ReceiveTimeout = 5000 };
            return client;
        }

        private static byte[] Read(TcpClient client, int count)
        {
            var data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = client.GetStream().Read(data, read, count - read);
                Assert.NotEqual(0, n);
                read += n;
            }
            return data;
        }

        [Fact]
        public void BytesSplitAcrossReadsAreFramedAndEachPacketAnswered()
        {
            using (var client = Connect())
            {
                var stream = client.GetStream();
                byte[] unknown = Frame(0x7123);
                // A stray byte first (dropped), then a frame in two pieces: one packet, answered with a Nack for
                // an unsupported command.
                stream.Write(new byte[] { 0x00 }.Concat(unknown.Take(3)).ToArray(), 0, 4);
                stream.Flush();
                System.Threading.Thread.Sleep(100);
                stream.Write(unknown, 3, unknown.Length - 3);

                Assert.Equal(new byte[] { 0x05, 0x40 }, Read(client, 2));

                // A frame with a bad checksum is answered with a checksum Nack.
                byte[] bad = Frame(0x7123);
                bad[bad.Length - 1] ^= 0x01;
                stream.Write(bad, 0, bad.Length);

                Assert.Equal(new byte[] { 0x05, 0x02 }, Read(client, 2));
            }
        }

        [Fact]
        public void AChannelFaderReadIsAckedAndAnsweredWithTheFadersSteps()
        {
            using (var client = Connect())
            {
                // Read channel fader 5 (command 0x0000, body: the index): an Ack, then the write command 0x8000
                // with the index and the fader's steps (no fader assigned: the default -10000 dB, step 0).
                byte[] request = Frame(0x0000, 0x00, 0x05);
                client.GetStream().Write(request, 0, request.Length);

                Assert.Equal(new byte[] { 0x04 }, Read(client, 1));
                Assert.Equal(Frame(0x8000, 0x00, 0x05, 0x00, 0x00), Read(client, 10));
            }
        }

        [Fact]
        public void AckAndNackFramesAreQueuedForTheCommsLoop()
        {
            // A NetworkStream without its link and comms thread, holding only its received queue.
            Type streamType = typeof(ProdAutoSystem).Assembly.GetType("PRIRORA.AudioServer.ProductionAutomation.NetworkStream");
            object stream = FormatterServices.GetUninitializedObject(streamType);
            FieldInfo queueField = streamType.GetField("rxQueue", BindingFlags.NonPublic | BindingFlags.Instance);
            queueField.SetValue(stream, Activator.CreateInstance(queueField.FieldType));
            streamType.GetField("rxLock", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stream, new object());

            byte[] ack = { 0x04 };
            byte[] nack = { 0x05, 0x02 };
            ((IHandlesNetworkStreamPacket)stream).ProcessPacket(ack.Length, i => ack[i]);
            ((IHandlesNetworkStreamPacket)stream).ProcessPacket(nack.Length, i => nack[i]);

            Assert.Equal(2, ((ICollection)queueField.GetValue(stream)).Count);
        }
    }
}
