using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SerialFramework;
using PRIRORA.TempestSerialProtocol;
using Xunit;
using Connection = PRIRORA.TempestSerialProtocol.Connection;
using RxMessage = PRIRORA.TempestSerialProtocol.RxMessage;
using SerialPort = PRIRORA.TempestSerialProtocol.SerialPort;
using TxMessage = PRIRORA.TempestSerialProtocol.TxMessage;

namespace PRIRORA.Tests.TempestSerialProtocol
{
    /// <summary>
    /// A tile on the far end of a serial line: it keeps the frames the host sends, and answers
    /// each with the reply its responder gives (none when it gives null).
    /// </summary>
    internal sealed class TileLine : CommsDriver
    {
        private readonly Queue<byte> incoming = new Queue<byte>();

        public List<byte[]> Sent { get; } = new List<byte[]>();

        public Func<byte, byte[], byte[]> Responder { get; set; }

        public bool SendFails { get; set; }

        public bool Opened { get; private set; }

        public override bool IsRunning => Opened;

        public override bool Open(string deviceId) => Opened = true;

        public override bool Close()
        {
            Opened = false;
            return true;
        }

        public override bool Flush()
        {
            incoming.Clear();
            return true;
        }

        public override bool SendMessage(PRIRORA.SerialFramework.TxMessage txMessage)
        {
            if (SendFails)
                return false;
            byte[] frame = txMessage.Buffer.Take(txMessage.Length).ToArray();
            Sent.Add(frame);
            if (Responder != null && frame.Length >= 4)
            {
                byte[] reply = Responder(frame[1], frame.Skip(3).Take(frame[2]).ToArray());
                if (reply != null)
                    Reply(frame[1], reply);
            }
            return true;
        }

        /// <summary>
        /// Puts a reply frame on the line: start code, code, length, payload, then the checksum
        /// of code, length and payload.
        /// </summary>
        public void Reply(byte code, params byte[] payload)
        {
            Feed(255, code, (byte)payload.Length);
            Feed(payload);
            Feed((byte)(code + payload.Length + payload.Sum(b => b)));
        }

        public void Feed(params byte[] bytes)
        {
            foreach (byte b in bytes)
                incoming.Enqueue(b);
        }

        protected override bool ReadData(uint numBytesToRead, byte[] dataBuffer, int timeOutSeconds = 0)
        {
            if (incoming.Count < numBytesToRead)
                return false;
            for (int i = 0; i < numBytesToRead; ++i)
                dataBuffer[i] = incoming.Dequeue();
            return true;
        }
    }

    public class TileCommandTests
    {
        [Fact]
        public void ADeviceProxyReadsTheIdentityOfTheTileOnItsConnection()
        {
            var line = new TileLine
            {
                Responder = (code, payload) =>
                {
                    switch (code)
                    {
                        case MessageCodes.USB_GET_IS_TILE: return new byte[] { 0x34, 0x12 };
                        case MessageCodes.USB_GET_TILE_ID: return new byte[] { 7, 0 };
                        case MessageCodes.USB_GET_SOFTWARE_VERSION: return BitConverter.GetBytes(1250u);
                        default: return new byte[0];
                    }
                }
            };
            var connection = DeviceProxy.OpenAndInitConnection("TILE-1", line, out string error);

            var proxy = new DeviceProxy(connection, new UIntSoftwareVersionExtractor());

            Assert.Equal(string.Empty, error);
            Assert.True(proxy.SerialPropertiesRead);
            Assert.True(proxy.HasDevice);
            Assert.Equal(0x1234, proxy.DeviceIdent);
            Assert.Equal(7, proxy.TileType);
            Assert.Equal(1250u, proxy.SoftwareVersionOnHardware);
            Assert.Contains(line.Sent, frame => frame[1] == MessageCodes.USB_INIT_TILE);
        }

        [Fact]
        public void AFirmwareDownloadIsAnnouncedAndEachStepConfirmedByItsEcho()
        {
            var line = new TileLine { Responder = (code, payload) => payload };
            var connection = new Connection("TILE-2", line);

            Assert.True(connection.SendAndConfirmStartDownloadCommand(out string error));
            Assert.True(connection.SendAndConfirmSendBlockStartAddress(0x10000u, out error));
            Assert.True(connection.SendAndConfirmSendBlockTypeByte(3, out error));
            Assert.True(connection.SendAndConfirmProgramFileLength(4096u, out error));
            Assert.True(connection.SendSaveDownload(4096, new byte[] { 1, 2, 3 }, out error));
            Assert.Equal(string.Empty, error);

            byte[] save = line.Sent.Last();
            Assert.Equal(MessageCodes.USB_SAVE_DOWNLOAD_CMD, save[1]);
            Assert.Equal(new byte[] { 0, 16, 0, 0, 1, 2, 3 }, save.Skip(3).Take(save[2]).ToArray());
        }

        [Fact]
        public void AFrameIsStartCodeCodeLengthPayloadAndASumThatLeavesOutTheStartCode()
        {
            var line = new TileLine();
            var message = TxMessage.Allocate(MessageCodes.USB_SEND_BLOCK_START_ADDR);
            try
            {
                message.AddUInt(0x04030201);
                message.End();
                line.SendMessage(message);
            }
            finally
            {
                TxMessage.Return(message);
            }

            byte code = MessageCodes.USB_SEND_BLOCK_START_ADDR;
            Assert.Equal(new byte[] { 255, code, 4, 1, 2, 3, 4, (byte)(code + 4 + 1 + 2 + 3 + 4) }, line.Sent.Single());
        }

        [Fact]
        public void AReceiveSkipsBytesBeforeTheStartCodeAndDropsAFrameWithABadChecksum()
        {
            var line = new TileLine();
            var connection = new Connection("TILE-3", line);

            line.Feed(0x00, 0x42);
            line.Reply(9, 5, 6);
            RxMessage message = connection.Receive(1);
            Assert.NotNull(message);
            Assert.Equal(9, message.Code);
            Assert.Equal(2, message.PayloadLength);
            RxMessage.Return(message);

            line.Feed(255, 9, 1, 5, 0);
            Assert.Null(connection.Receive(1));
            Assert.Null(connection.Receive(1));
        }

        [Fact]
        public void AnEchoOfAnotherValueFailsSilentlyAndAReplyOfAnotherCodeIsAnAcknowledgeFailure()
        {
            var line = new TileLine { Responder = (code, payload) => new byte[] { 0, 0, 0, 0 } };
            var connection = new Connection("TILE-4", line);

            Assert.False(connection.SendAndConfirmSendBlockStartAddress(5u, out string error));
            Assert.Equal(string.Empty, error);

            line.Responder = null;
            line.Reply(MessageCodes.USB_PROGRAM_ERROR);
            Assert.False(connection.SendAndConfirmProgramFileLength(5u, out error));
            Assert.Equal($"USB_SEND_BLOCK_LENGTH acknowledge failed with code {MessageCodes.USB_PROGRAM_ERROR}", error);
        }

        [Fact]
        public void NoReplyTimesOutAndAFailedSendNamesTheConnection()
        {
            var line = new TileLine();
            var connection = new Connection("TILE-5", line);

            Assert.False(connection.SendAndConfirmStartDownloadCommand(out string error));
            Assert.Equal("Timed-out at 1s waiting for reply to USB_START_DOWNLOAD_CMD", error);

            line.SendFails = true;
            Assert.False(connection.SendReloadFpga(out error));
            Assert.Equal("Connection failed to send USB_RELOAD_FPGA to [TILE-5]", error);
            List<string> raw = connection.SendAndConfirmRawData(new byte[] { 0x0A, 0x1B });
            Assert.Equal(new[] { "TX: gets: 0A-1B", "Unable to send txMessage." }, raw);
        }

        [Fact]
        public void AVersionStringCountsInThousandthsAndTextThatIsNoNumberIsVersionZero()
        {
            var line = new TileLine();
            var connection = new Connection("TILE-6", line);
            var extractor = new StringSoftwareVersionExtractor();

            uint Extract(string text)
            {
                line.Reply(MessageCodes.USB_GET_SOFTWARE_VERSION, text.Select(c => (byte)c).Concat(new byte[] { 0 }).ToArray());
                RxMessage reply = connection.Receive(1);
                try
                {
                    return extractor.ExtractSoftwareVersion(reply);
                }
                finally
                {
                    RxMessage.Return(reply);
                }
            }

            Assert.Equal(1250u, Extract("1.25"));
            Assert.Equal(0u, Extract("v1"));
        }
    }

    public class SerialPortTests
    {
        private sealed class Proxy : DeviceProxy
        {
            private readonly string id;

            public Proxy(Connection connection, string id) : base(connection, new UIntSoftwareVersionExtractor()) { this.id = id; }

            public override string DeviceId => id;
        }

        [Fact]
        public void DroppingAllPortsClosesTheirConnectionsAndTellsOnceButAnEmptyStoreTellsNothing()
        {
            var store = new SerialPortsStore();
            int changes = 0;
            store.PortsChanged += (sender, e) => changes++;
            store.DropAllPorts();
            Assert.Equal(0, changes);

            var line = new TileLine();
            var connection = new Connection("TILE-7", line);
            connection.Open();
            var port = new SerialPort(new Proxy(connection, "desk-7"));
            store.AddPort(port);

            Assert.Same(port, store.Ports.GetPortByRemoteDeviceId("desk-7"));
            Assert.Null(store.Ports.GetPortByRemoteDeviceId("desk-8"));

            store.DropAllPorts();
            Assert.Equal(2, changes);
            Assert.Empty(store.Ports);
            Assert.False(line.Opened);
            Assert.Null(port.Connection);
        }

        [Fact]
        public void AnFpgaRestartNeedsAConnection()
        {
            var port = new SerialPort(new Proxy(null, "desk-9"));
            var manager = new Manager(new SerialPortsStore());

            Assert.False(manager.RestartFpgaAtPort(port, out string error));
            Assert.Equal("Connection on port is null", error);
        }

        private sealed class Manager : RemoteSerialDevicesManager
        {
            public Manager(SerialPortsStore store) : base(store) { }

            public override void RescanSerialPorts() { }
        }
    }
}
