using System.Drawing;
using System.Linq;
using PRIRORA.DeviceManagement;
using PRIRORA.Tests.DeviceManagement;
using PRIRORA.USBTiles;
using Xunit;
using FontList = PRIRORA.USBTiles.TileBitmapDisplayFonts.FontList;
using MessageCodes = PRIRORA.TempestSerialProtocol.MessageCodes;

namespace PRIRORA.Tests.USBTiles
{
    public class TileBitmapDisplayTests
    {
        /// <summary>A tile's 48 x 16 LCD (two 8-row pages), as the tile types make them.</summary>
        private sealed class Lcd : TileBitmapDisplay
        {
            public Lcd(PriroraDevice tile, int num) : base(tile, num, 48, 16) { }
        }

        [Fact]
        public void ADrawnBitmapReachesTheTileAsPagesAndOnlyChangedPagesAreSentAgain()
        {
            var bus = TileBed.Attach("TILE248-LCD");
            var tile = new TestTile(0x0248);
            tile.Connect(TileBed.Open("TILE248-LCD"));
            tile.StartCommunicationThreads();
            var lcd = new Lcd(tile, 2);

            lcd.Bitmap.DrawString("AB", 0, 0, 48, 8, FontList.Small, alignment: StringAlignment.Near, verticalAlignment: StringAlignment.Near);
            lcd.Send();
            Assert.True(TileBed.WaitUntil(() => TileBed.Frames(bus).Count(f => f.Item1 == MessageCodes.USB_SET_BITMAP_DISPLAY) == 2));
            var pages = TileBed.Frames(bus).Where(f => f.Item1 == MessageCodes.USB_SET_BITMAP_DISPLAY).ToList();
            Assert.Equal(new byte[] { 2, 0 }, pages[0].Item2.Take(2));
            Assert.Equal(50, pages[0].Item2.Length);
            Assert.Equal(new byte[] { 2, 1 }, pages[1].Item2.Take(2));
            Assert.Contains(pages[0].Item2.Skip(2), column => column != 0);
            Assert.All(pages[1].Item2.Skip(2), column => Assert.Equal(0, column));

            // Only the lower page changes; the inversion goes out as a message of its own.
            lcd.Bitmap.DrawString("C", 0, 8, 48, 8, FontList.Small, alignment: StringAlignment.Near, verticalAlignment: StringAlignment.Near);
            lcd.Send();
            lcd.InverseDisplay(true);
            Assert.True(TileBed.WaitUntil(() => TileBed.Frames(bus).Count(f => f.Item1 == MessageCodes.USB_SET_BITMAP_DISPLAY) == 3
                                                && TileBed.Frames(bus).Any(f => f.Item1 == MessageCodes.USB_INVERSE_DISPLAY)));
            var frames = TileBed.Frames(bus);
            Assert.Equal(new byte[] { 2, 1 }, frames.Where(f => f.Item1 == MessageCodes.USB_SET_BITMAP_DISPLAY).Last().Item2.Take(2));
            Assert.Equal(new byte[] { 2, 1 }, frames.Single(f => f.Item1 == MessageCodes.USB_INVERSE_DISPLAY).Item2);
        }
    }
}
