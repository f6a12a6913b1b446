using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using FTD2XX_NET;
using PRIRORA.FtdiComms;
using PRIRORA.TempestSerialProtocol;
using Xunit;

namespace PRIRORA.Tests.FtdiComms
{
    public class FtdiCommsDriverTests
    {
        // A serial connection over the FTDI driver, as the card managers build one.
        static Connection Open(string serial, out FtdiDevice device)
        {
            device = FtdiBus.Attach(serial);
            var connection = new Connection(serial, new FtdiCommsDriver());
            Assert.True(connection.Open());
            return connection;
        }

        static bool Send(Connection connection, byte code, params byte[] payload)
        {
            var message = TxMessage.Allocate(code);
            message.AddBuffer(payload);
            message.End();
            bool sent = connection.Send(message);
            TxMessage.Return(message);
            return sent;
        }

        [Fact]
        public void ADeviceIsOpenedAndFramesGoOutAndComeIn()
        {
            var connection = Open("FTDI-FRAMES", out var device);
            device.OnHostWrite = written => device.Send(0xFF, 0x21, 1, 0x05, 0x21 + 1 + 0x05);

            Assert.True(connection.ConnectionOpen());
            Assert.True(Send(connection, 0x21, 0x05));

            Assert.Equal(new byte[] { 0xFF, 0x21, 1, 0x05, 0x21 + 1 + 0x05 }, device.Written);
            var reply = connection.Receive(1);
            Assert.NotNull(reply);
            Assert.Equal(0x21, reply.Code);
            Assert.Equal(0x05, reply.GetByte());
            RxMessage.Return(reply);
            connection.Close();
            Assert.False(connection.ConnectionOpen());
        }

        [Fact]
        public void BytesArrivingLaterAreWaitedFor()
        {
            var connection = Open("FTDI-LATE", out var device);

            new Thread(() => { Thread.Sleep(200); device.Send(0xFF, 0x07, 0, 0x07); }).Start();
            var reply = connection.Receive(2);

            Assert.NotNull(reply);
            Assert.Equal(0x07, reply.Code);
            RxMessage.Return(reply);
            connection.Close();
        }

        [Fact]
        public void AReadWithNothingSentTimesOut()
        {
            var connection = Open("FTDI-SILENT", out _);

            Assert.Null(connection.Receive(1));
            connection.Close();
        }

        [Fact]
        public void OpeningFailsForAnAbsentOrAlreadyOpenDevice()
        {
            var absent = new FtdiCommsDriver();
            Assert.False(absent.Open("FTDI-ABSENT"));
            Assert.False(absent.IsRunning);
            Assert.Null(absent.OpenDeviceSerial);
            Assert.False(absent.Close());
            var message = TxMessage.Allocate(1);
            Assert.False(absent.SendMessage(message));
            TxMessage.Return(message);

            FtdiBus.Attach("FTDI-HELD");
            var first = new FtdiCommsDriver();
            Assert.True(first.Open("FTDI-HELD"));
            Assert.False(new FtdiCommsDriver().Open("FTDI-HELD"));

            first.DropFtdiDevice();
            Assert.Null(first.FtdiDevice);
            Assert.True(new FtdiCommsDriver().Open("FTDI-HELD"));
        }

        [Fact]
        public void SendingToAnUnpluggedDeviceFails()
        {
            var connection = Open("FTDI-UNPLUGGED", out var device);

            device.Unplug();

            Assert.False(Send(connection, 1));
        }

        [Fact]
        public void FlushSendsABlockOfZeros()
        {
            var connection = Open("FTDI-FLUSH", out var device);

            Assert.True(connection.Flush());

            Assert.Equal(256, device.Written.Length);
            Assert.All(device.Written, b => Assert.Equal(0, b));
        }

        [Fact]
        public void WithoutTheFtdiLibraryNothingIsListedOrOpened()
        {
            List<FtdiDriver.FT_DEVICE_LIST_INFO_NODE> found;
            Assert.Equal(FtdiDriver.FT_STATUS.FT_OTHER_ERROR, FtdiDeviceDetection.DetectDevices(out found));
            Assert.Empty(found);

            FTDI.FT_DEVICE_INFO_NODE[] listed;
            Assert.Equal(FTDI.FT_STATUS.FT_OTHER_ERROR, new ActivatorSetRegistryTree().DetachBookmark(out listed));
            Assert.Empty(listed);

            var native = new PriroraProtocolFtdiConnection("FTDI-NATIVE");
            Assert.False(native.Open());
            Assert.False(native.ConnectionOpen);
            Assert.Null(native.SendMessageWaitForReply(0x10));
        }
    }
}
