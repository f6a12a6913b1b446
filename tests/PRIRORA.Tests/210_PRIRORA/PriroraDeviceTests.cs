using System.Linq;
using PRIRORA.DeviceManagement;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.DeviceManagement
{
    public class PriroraDeviceTests
    {
        [Fact]
        public void ATileOnTheBusIsIdentifiedConnectedAndDrivenThroughItsOutputs()
        {
            var bus = TileBed.Attach("TILE210-DRIVE", initFlags: 1);
            var protocol = TileBed.Open("TILE210-DRIVE");

            Assert.True(PriroraDevice.GetIsTile(protocol));
            // The category byte of the high word goes above the hardware version's low word.
            Assert.Equal(0x30012, PriroraDevice.ReadTileId(protocol));
            Assert.True(PriroraDevice.InitTile(protocol, out var flags));
            Assert.Equal(TileInitFlags.FaderTouchCalibrationCompleted, flags);

            var tile = new TestTile(0x30012);
            tile.Connect(protocol);
            Assert.True(tile.IsConnected);
            Assert.Equal("TILE210-DRIVE", tile.Serial);
            tile.StartCommunicationThreads();

            tile.Fader.Position = 1000;
            tile.Led.LedStatus = LedStatus.On;

            // The fader drive gets its number and position; the mono LED its main and alternative
            // levels and its value, each as a mono LED message with its action first.
            Assert.True(TileBed.WaitUntil(() => TileBed.Frames(bus).Count(f => f.Item1 == MessageCodes.USB_SET_MONO_LED) == 3));
            var frames = TileBed.Frames(bus);
            Assert.Contains(frames, f => f.Item1 == MessageCodes.USB_SET_FADER_POSITION && f.Item2.SequenceEqual(new byte[] { 1, 0xE8, 0x03 }));
            Assert.Contains(frames, f => f.Item1 == MessageCodes.USB_SET_MONO_LED && f.Item2.SequenceEqual(new byte[] { (byte)TileMessageAction.SetMonoLedMainLevel, 3, 0, 255 }));
            Assert.Contains(frames, f => f.Item1 == MessageCodes.USB_SET_MONO_LED && f.Item2.SequenceEqual(new byte[] { (byte)TileMessageAction.SetMonoLedAltLevel, 3, 0, 0 }));
            Assert.Contains(frames, f => f.Item1 == MessageCodes.USB_SET_MONO_LED && f.Item2.Take(3).SequenceEqual(new byte[] { (byte)TileMessageAction.SetMonoLedValue, 3, 0 }));
        }

        [Fact]
        public void ABacklitMonoLedGoesOutAtFullMainAndAlternativeLevels()
        {
            var bus = TileBed.Attach("TILE210-BACKLIT");
            var tile = new TestTile(0x30012);
            tile.Connect(TileBed.Open("TILE210-BACKLIT"));
            tile.StartCommunicationThreads();

            tile.Led.DisplayAsBacklit = true;

            Assert.True(TileBed.WaitUntil(() => TileBed.Frames(bus).Count(f => f.Item1 == MessageCodes.USB_SET_MONO_LED) == 3));
            var frames = TileBed.Frames(bus);
            Assert.Contains(frames, f => f.Item1 == MessageCodes.USB_SET_MONO_LED && f.Item2.SequenceEqual(new byte[] { (byte)TileMessageAction.SetMonoLedMainLevel, 3, 0, 255 }));
            Assert.Contains(frames, f => f.Item1 == MessageCodes.USB_SET_MONO_LED && f.Item2.SequenceEqual(new byte[] { (byte)TileMessageAction.SetMonoLedAltLevel, 3, 0, 255 }));
        }

        [Fact]
        public void AnythingElseThanTheTileSerialCodeIsNoTileAndALegacyIdIsItsLowWordAlone()
        {
            TileBed.Attach("TILE210-OTHER", serialCode: 0x4321, tileId: new byte[] { 0x34, 0x12 });
            var protocol = TileBed.Open("TILE210-OTHER");

            Assert.False(PriroraDevice.GetIsTile(protocol));
            Assert.Equal(0x1234, PriroraDevice.ReadTileId(protocol));
            protocol.Close();
        }

        [Fact]
        public void NothingGoesOutBeforeTheThreadsRunAndAReconnectRequestDisconnectsTheTile()
        {
            var bus = TileBed.Attach("TILE210-RECONNECT");
            var tile = new TestTile(0x0101);
            var changes = 0;
            tile.ConnectionChanged += (sender, e) => changes++;
            tile.Connect(TileBed.Open("TILE210-RECONNECT"));
            Assert.Equal(1, changes);

            tile.Fader.Position = 500;
            Assert.Empty(TileBed.Frames(bus));

            tile.StartCommunicationThreads();
            bus.Send(TileBed.Frame(MessageCodes.USB_RECONNECT_REQUIRED));

            Assert.True(TileBed.WaitUntil(() => !tile.IsConnected && changes == 2));
            Assert.Null(tile.Serial);
            Assert.Equal("TILE210-RECONNECT", tile.PreviousSerial);
            Assert.False(tile.AreCommunicationThreadsRunning());
        }
    }
}
