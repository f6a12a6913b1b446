using System;
using System.Linq;
using PRIRORA.SerialFramework;
using Xunit;

namespace PRIRORA.Tests.SerialFramework
{
    public class SerialFrameworkTests
    {
        sealed class Tx : TxMessage
        {
            public Tx(bool crcSkipStartCode) : base(16, crcSkipStartCode) { }
        }

        sealed class Rx : RxMessage
        {
            public Rx() : base(3, 8, 1, 2) { }
        }

        static byte[] Frame(Tx tx)
        {
            tx.AddByte(0xAA);   // start code
            tx.AddByte(0x10);   // command code
            tx.AddByte(0);      // payload length, filled in by End
            tx.AddUShort(0x0201);
            tx.AddByte(0x7F);
            tx.End();
            return tx.Buffer.Take(tx.Length).ToArray();
        }

        [Fact]
        public void ATxMessageIsFramedWithItsPayloadLengthAndChecksum()
        {
            using (var tx = new Tx(true))
            {
                Assert.Equal(new byte[] { 0xAA, 0x10, 3, 0x01, 0x02, 0x7F, 0x10 + 3 + 1 + 2 + 0x7F }, Frame(tx));
                Assert.Equal("aa 10 03 | 01 02 7f | 95 ", tx.ToString());
            }
        }

        [Fact]
        public void TheChecksumCoversTheStartCodeUnlessToldToSkipItAndWrapsAt256()
        {
            using (var tx = new Tx(false))
            {
                Assert.Equal((byte)((0xAA + 0x10 + 3 + 1 + 2 + 0x7F) & 0xFF), Frame(tx).Last());

                tx.Reset();
                Assert.Equal(0x7F + 0x10 + 3 + 1 + 2 + 0xAA - 256, Frame(tx).Last());
                Assert.Equal(7, tx.Length);
            }
        }

        [Fact]
        public void AnRxMessageReadsItsHeaderAndPayloadInOrder()
        {
            using (var rx = new Rx())
            {
                Array.Copy(new byte[] { 0x55, 0x21, 6 }, rx.HeaderBuffer, 3);
                Array.Copy(new byte[] { 0x34, 0x12, 0x12, 0x34, (byte)'o', (byte)'k', 0, 0x99 }, rx.PayloadBuffer, 8);

                Assert.Equal(0x55, rx.StartCode);
                Assert.Equal(0x21, rx.Code);
                Assert.Equal(6, rx.PayloadLength);
                Assert.Equal(0x1234, rx.GetUShort());
                Assert.Equal(0x1234, rx.GetUShortBigEndian());
                Assert.Equal("ok", rx.GetString());
                Assert.Equal("55 21 06 | 34 12 12 34 6f 6b | 00 ", rx.ToString());

                rx.Reset();
                Assert.Equal(0x34, rx.GetByte());
            }
        }

        [Fact]
        public void TheDataBufferHandsOutOnlyWholeReadsAndKeepsWhatIsShort()
        {
            var buffer = new SerialDataBuffer();
            buffer.WriteData(new byte[] { 1, 2, 3 });
            var output = new byte[4];

            Assert.False(buffer.ReadData(4, output));
            Assert.True(buffer.ReadData(2, output));
            Assert.Equal(new byte[] { 1, 2 }, output.Take(2));

            buffer.WriteData(new byte[] { 4 });
            Assert.True(buffer.ReadData(2, output));
            Assert.Equal(new byte[] { 3, 4 }, output.Take(2));

            buffer.WriteData(new byte[] { 5 });
            Assert.True(buffer.Flush());
            Assert.False(buffer.ReadData(1, output));
        }

        sealed class RecordingDriver : CommsDriver
        {
            public string Opened;
            public TxMessage Sent;
            public string Read;
            public override bool IsRunning => Opened != null;
            public override bool Open(string deviceId) { Opened = deviceId; return true; }
            public override bool Close() { Opened = null; return true; }
            public override bool Flush() { return true; }
            public override bool SendMessage(TxMessage txMessage) { Sent = txMessage; return true; }
            protected override bool ReadData(uint numBytesToRead, byte[] dataBuffer, int timeOutSeconds = 0)
            {
                Read = numBytesToRead + "/" + dataBuffer.Length + "/" + timeOutSeconds;
                return true;
            }
        }

        sealed class TestConnection : Connection
        {
            public TestConnection(CommsDriver driver) : base("SN42", driver) { }
            public bool Read(byte[] buffer, uint count) => ReadWhenReady(buffer, count, 2);
        }

        [Fact]
        public void AConnectionDrivesItsDeviceBySerialNumber()
        {
            var driver = new RecordingDriver();
            var connection = new TestConnection(driver);
            using (var tx = new Tx(true))
            {
                Assert.True(connection.Open());
                Assert.Equal("SN42", driver.Opened);
                Assert.True(connection.ConnectionOpen());
                Assert.True(connection.Send(tx));
                Assert.Same(tx, driver.Sent);
                Assert.True(connection.Read(new byte[10], 4));
                Assert.Equal("4/10/2", driver.Read);
                connection.Close();
                Assert.False(connection.ConnectionOpen());
            }
        }
    }
}
