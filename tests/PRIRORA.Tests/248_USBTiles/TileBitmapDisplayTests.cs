using System.Drawing;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.NetworkTypes;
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
            public Lcd(PriroraDevice tile, int num, int height = 16) : base(tile, num, 48, height) { }
        }

        /// <summary>A function that shows the values it is given on its controls.</summary>
        private sealed class Shown : AssignerFunction
        {
            public Shown(string name) : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString) { }

            protected override void Input(ValueEventArgs e) { }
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
    
        [Fact]
        public void TheQuadBankDisplayDrawsEachBanksNameInItsRowAndTheSelectedBankInverted()
        {
            var bus = TileBed.Attach("TILE248-QUAD");
            var tile = new ConfiguredTile(0x0248, TileType.LiveChannel, TileBed.TileManager);
            tile.Connect(TileBed.Open("TILE248-QUAD"));
            tile.StartCommunicationThreads();
            var lcd = new Lcd(tile, 3, 32);
            string name = Surface.Unique("QuadBank");
            new QuadBankBitmapDisplayControl(tile, name, AssignerRegularity.PerBay, 0, 0, lcd);
            var bankName = new Shown(Surface.Unique("BankName"));
            var bankSelected = new Shown(Surface.Unique("BankSelected"));
            Assigner.TheAssigner.AssignByName(name + ".Name", AssignerRegularity.PerBank, 0, 1, bankName);
            Assigner.TheAssigner.AssignByName(name + ".Selected", AssignerRegularity.PerBank, 0, 2, bankSelected);

            bankName.SendToDisplays(new TextValueEventArgs("A"));
            bankSelected.SendToDisplays(LedValueEventArgs.On);

            // Each bank is a quarter of the display, one 8-row page: the first holds the name, the
            // second (selected, no name yet) is filled dark, the others stay clear.
            byte[] Page(byte page) => TileBed.Frames(bus).LastOrDefault(f => f.Item1 == MessageCodes.USB_SET_BITMAP_DISPLAY
                                                                               && f.Item2[0] == 3 && f.Item2[1] == page)?.Item2.Skip(2).ToArray();
            Assert.True(TileBed.WaitUntil(() => Page(1) != null && Page(1).All(column => column == 0xFF)));
            Assert.Contains(Page(0), column => column != 0);
            Assert.Contains(Page(0), column => column == 0);
            Assert.All(new byte[] { 2, 3 }, page => Assert.True(Page(page) == null || Page(page).All(column => column == 0)));
        }
    
        [Fact]
        public void TheQuadSoftKeyDisplayDrawsALabelInItsQuarterBesideTheDividers()
        {
            var bus = TileBed.Attach("TILE248-SOFTKEYS");
            var tile = new ConfiguredTile(0x0249, TileType.LiveChannel, TileBed.TileManager);
            tile.Connect(TileBed.Open("TILE248-SOFTKEYS"));
            tile.StartCommunicationThreads();
            var lcd = new Lcd(tile, 4, 32);
            string name = Surface.Unique("SoftKeys");
            new QuadUserSoftkeyDisplayControl(tile, name, AssignerRegularity.PerBay, 0, 0, lcd);
            var label = new Shown(Surface.Unique("SoftKeyLabel"));
            Assigner.TheAssigner.AssignByName(name + ".Label", AssignerRegularity.PerBay, 0, 3, label);

            label.SendToDisplays(new TextValueEventArgs("B"));

            // The lower right quarter (columns 26 on, rows 18 on) takes the label; the dividers at
            // column 24 and row 16 stay, the lower left quarter stays clear.
            byte[] Page(byte page) => TileBed.Frames(bus).LastOrDefault(f => f.Item1 == MessageCodes.USB_SET_BITMAP_DISPLAY
                                                                               && f.Item2[0] == 4 && f.Item2[1] == page)?.Item2.Skip(2).ToArray();
            Assert.True(TileBed.WaitUntil(() => Page(3) != null && Page(3).Skip(26).Any(column => column != 0)));
            Assert.All(Page(3).Take(24), column => Assert.Equal(0, column));
            Assert.Equal(0xFF, Page(2)[24]);
            Assert.All(Page(2).Take(24), column => Assert.Equal(0x01, column));
        }
    }
}
