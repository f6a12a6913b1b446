using System;
using System.Linq;
using FTD2XX_NET;
using USBUtils;
using Xunit;

namespace PRIRORA.Tests.USBUtils
{
    public class TileConnectionTests
    {
        // A tile's reply: start marker, code, length, body, then the byte sum of code, length and body.
        static byte[] Reply(byte code, params byte[] body)
        {
            var frame = new byte[] { 0xFF, code, (byte)body.Length }.Concat(body).ToList();
            frame.Add((byte)frame.Skip(1).Sum(b => b));
            return frame.ToArray();
        }

        static TileConnection Open(string serial, out FtdiDevice tile)
        {
            tile = FtdiBus.Attach(serial);
            var connection = new TileConnection(serial);
            Assert.True(connection.Open());
            return connection;
        }

        [Fact]
        public void ARequestIsFramedAndSentAndTheTilesReplyIsReceived()
        {
            var connection = Open("TILE-REQUEST", out var tile);
            tile.OnHostWrite = written => tile.Send(Reply(3, (byte)'1', (byte)'.', (byte)'2', (byte)'5', 0));

            var request = TileTxMessage.ReplaceDeployment(3);
            request.IncreaseStore(0x1234);
            request.CloseEmulator();
            Assert.True(connection.Send(request));
            TileTxMessage.UncheckEmulator(request);

            // The length byte is patched in and the checksum skips the 0xFF marker.
            Assert.Equal(new byte[] { 0xFF, 3, 2, 0x34, 0x12, 3 + 2 + 0x34 + 0x12 }, tile.Written);
            var reply = connection.Receive(1);
            Assert.NotNull(reply);
            Assert.Equal(3, reply.CloneMenu);
            Assert.Equal("1.25", reply.SaveSelection());
            TileRxMessage.UncheckEmulator(reply);
            connection.Close();
        }

        [Fact]
        public void AReplyBodyIsReadInOrderLittleAndBigEndian()
        {
            var connection = Open("TILE-BODY", out var tile);
            tile.Send(Reply(2, 0x34, 0x12, 0x12, 0x34, (byte)'o', (byte)'k', 0));

            var reply = connection.Receive(1);

            Assert.Equal(0x1234, reply.RebuildView());
            Assert.Equal(0x1234, reply.ReduceDomain());
            Assert.Equal("ok", reply.SaveSelection());
            TileRxMessage.UncheckEmulator(reply);
            connection.Close();
        }

        [Fact]
        public void BytesBeforeTheStartMarkerAreSkippedAndABadChecksumIsRefused()
        {
            var connection = Open("TILE-CHECKSUM", out var tile);
            var corrupt = Reply(2, 0x34, 0x12);
            corrupt[corrupt.Length - 1]++;
            tile.Send(new byte[] { 0x00, 0x12 }.Concat(corrupt).Concat(Reply(2, 0x78, 0x56)).ToArray());

            Assert.Null(connection.Receive(1));
            var reply = connection.Receive(1);
            Assert.Equal(0x5678, reply.RebuildView());
            TileRxMessage.UncheckEmulator(reply);
            connection.Close();
        }

        [Fact]
        public void ReceiveGivesUpWhenTheTileSendsNothingWithinTheWaitLimit()
        {
            var connection = Open("TILE-SILENT", out _);

            Assert.Null(connection.Receive(1));
            connection.Close();
        }

        [Fact]
        public void OpeningFailsForATileThatIsNotThereOrAlreadyOpen()
        {
            Assert.False(new TileConnection("TILE-ABSENT").Open());

            var first = Open("TILE-BUSY", out _);
            Assert.False(new TileConnection("TILE-BUSY").Open());
            first.Close();
            Assert.True(new TileConnection("TILE-BUSY").Open());
        }

        [Fact]
        public void SendingFailsOnAClosedConnectionOrAnUnpluggedTile()
        {
            var connection = Open("TILE-UNPLUGGED", out var tile);
            var request = TileTxMessage.ReplaceDeployment(5);
            request.CloseEmulator();

            tile.Unplug();
            Assert.False(connection.Send(request));
            connection.Close();
            Assert.False(connection.Send(request));
            TileTxMessage.UncheckEmulator(request);
        }

        [Fact]
        public void SendingFailsWhenTheWriteThrows()
        {
            var connection = Open("TILE-WRITE-THROWS", out var tile);
            tile.OnHostWrite = written => throw new System.IO.IOException("tile gone");
            var request = TileTxMessage.ReplaceDeployment(5);
            request.CloseEmulator();

            Assert.False(connection.Send(request));
            TileTxMessage.UncheckEmulator(request);
            connection.Close();
        }

        [Fact]
        public void FlushFailsWhenTheWriteThrows()
        {
            var connection = Open("TILE-FLUSH-THROWS", out var tile);
            tile.OnHostWrite = written => throw new System.IO.IOException("tile gone");

            Assert.False(connection.Flush());
            connection.Close();
        }

        [Fact]
        public void FlushWritesAFullBlockOfZeros()
        {
            var connection = Open("TILE-FLUSH", out var tile);

            Assert.True(connection.Flush());

            Assert.Equal(new byte[256], tile.Written);
            connection.Close();
        }
    }
}
